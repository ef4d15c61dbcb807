/*
 * Works out how old a machine is from a firmware date and a history of install dates, and formats
 * that age for display. OriginalInstall reduces the history to its earliest plausible date, and
 * Since picks the display start from that date and the firmware date. Format and WasUpgraded both
 * use the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// PC-age logic. The input date (WMI BIOS date) is the last firmware/OEM image
    /// activity, not the first boot: when Windows is reloaded the OEM often ships a
    /// recovery/factory BIOS image (Lenovo does this routinely), which surfaces as the
    /// age jumping to all-zero or to last week. So we never trust a date alone - VELNENEX
    /// keeps an install history and uses the first (oldest) true detection.
    /// </summary>
    public static class PcAge
    {
        /// <summary>
        /// Dates before this floor are treated as bogus everywhere in this class.
        /// </summary>
        private static readonly DateTime Plausible = new DateTime(2005, 1, 1);

        /// <summary>
        /// Resolve the true original install date. A later BIOS/firmware date,
        /// Windows reinstall, clean install or Reset (new InstallDate) must never
        /// replace the original - so the answer is the earliest date ever seen.
        /// </summary>
        public static DateTime? OriginalInstall(DateTime? current, IEnumerable<DateTime> previous)
        {
            // A null history counts as empty, and implausible entries are dropped before the
            // minimum is taken.
            var all = (previous ?? Enumerable.Empty<DateTime>()).Where(d => d >= Plausible).ToList();
            if (current.HasValue && current.Value >= Plausible) all.Add(current.Value);
            // Future dates are kept here, unlike in Since; with no plausible date the result is
            // null.
            return all.Count == 0 ? null : all.Min();
        }

        /// <summary>
        /// Best display date: the earliest of the BIOS/firmware date and the original
        /// install date that is plausible and not in the future.
        /// </summary>
        public static DateTime? Since(DateTime? biosDate, DateTime? originalInstall, DateTime now)
        {
            // A value before the floor or after now is excluded, so a future firmware date can
            // never be the display date.
            var candidates = new[] { biosDate, originalInstall }
                .Where(d => d.HasValue && d.Value >= Plausible && d.Value <= now)
                .Select(d => d.Value).ToList();
            return candidates.Count == 0 ? null : candidates.Min();
        }

        /// <summary>"2 yr 3 mo", "7 mo", "<1 mo" - stable, no live counter.</summary>
        public static string Format(DateTime since, DateTime now)
        {
            // Counts whole months and subtracts one while the start day has not been reached; for
            // example, day 20 to day 10 twenty-seven calendar months later gives 26, which is
            // shown as "2 yrs 2 mo".
            int months = (now.Year - since.Year) * 12 + now.Month - since.Month
                       - (now.Day < since.Day ? 1 : 0);
            // This also covers a start date later than now, which makes the count negative.
            if (months < 1) return "<1 mo";
            int y = months / 12, m = months % 12;
            if (y == 0) return m + " mo";
            string yr = y == 1 ? "1 yr" : y + " yrs";
            return m > 0 ? yr + " " + m + " mo" : yr;
        }

        /// <summary>True when the current value post-dates the original (upgrade/reinstall/factory image).</summary>
        public static bool WasUpgraded(DateTime? original, DateTime? current)
        {
            // A full day's difference is required, and a current date earlier than the original
            // never counts.
            return original.HasValue && current.HasValue
                && (current.Value - original.Value).TotalDays >= 1;
        }
    }
}
