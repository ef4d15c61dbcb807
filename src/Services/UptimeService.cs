/*
 * Reads time since boot, formats it, parses typed times and drives shutdown.exe to restart now,
 * schedule a timed restart or cancel it. A scheduled time is saved to a per-user file only after
 * shutdown.exe accepts it, so the panel can show it later. Every action returns RunShutdown's (Ok,
 * Error) pair.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Uptime and restart scheduling for the Restart panel. Restarts are run and scheduled with
    /// shutdown.exe; the planned time is remembered in a small state file so it can be shown and
    /// cancelled.
    /// </summary>
    public static class UptimeService
    {
        /// <summary>Milliseconds since boot.</summary>
        [DllImport("kernel32.dll")]
        private static extern ulong GetTickCount64();

        public static TimeSpan Uptime => TimeSpan.FromMilliseconds(GetTickCount64());

        public static DateTime BootTime(DateTime now) => now - Uptime;

        /// <summary>
        /// Drops seconds and picks the largest unit: 59 s gives &lt; 1 min, 90 s gives 1m, 3 h 5
        /// min gives 3h 05m, and 2 days 3 h 4 min gives 2d 3h 04m.
        /// </summary>
        public static string Format(TimeSpan t)
        {
            if (t < TimeSpan.FromMinutes(1)) return "< 1 min";
            if (t.TotalDays >= 1) return $"{(int)t.TotalDays}d {t.Hours}h {t.Minutes:00}m";
            if (t.TotalHours >= 1) return $"{t.Hours}h {t.Minutes:00}m";
            return $"{t.Minutes}m";
        }

        /// <summary>Next wall-clock occurrence of hh:mm: today if still ahead, otherwise tomorrow.</summary>
        public static DateTime NextOccurrence(DateTime now, int hour, int minute)
        {
            var candidate = now.Date.AddHours(hour).AddMinutes(minute);
            // A time equal to now counts as passed. At 14:30 with 13:00 asked, today's 13:00 is
            // already behind, so tomorrow's 13:00 is returned.
            return candidate > now ? candidate : candidate.AddDays(1);
        }

        /// <summary>Parses 1300, 13:00, 13.00 or "13 00" into (hour, minute); null when the text is not a valid time.</summary>
        public static (int Hour, int Minute)? ParseTime(string text)
        {
            // Dots and spaces become colons, so 13.00 and 13 00 follow the same path as 13:00;
            // extra separators make too many parts and are rejected.
            var s = (text ?? "").Trim().Replace('.', ':').Replace(' ', ':');
            int h, m = 0;
            if (s.Contains(':'))
            {
                var parts = s.Split(':');
                if (parts.Length != 2 || !int.TryParse(parts[0], out h) || !(parts[1].Length == 0 || (int.TryParse(parts[1], out m) && parts[1].Length <= 2)))
                    return null;
            }
            else
            {
                if (s.Length == 0 || s.Length > 4 || !s.All(char.IsDigit)) return null;
                // Two digits or fewer are the hour alone; longer text takes its last two digits as
                // minutes: 7 is 07:00, 930 is 09:30.
                if (s.Length <= 2) h = int.Parse(s);
                else { h = int.Parse(s.Substring(0, s.Length - 2)); m = int.Parse(s.Substring(s.Length - 2)); }
            }
            if (h < 0 || h > 23 || m < 0 || m > 59) return null;
            return (h, m);
        }

        /// <summary>Suggestion shown at 7 days uptime: restart recommended, not forced.</summary>
        public static bool NeedsRestart(TimeSpan uptime) => uptime.TotalDays >= 7;

        public static (bool Ok, string Error) RestartNow() => RunShutdown("/r /t 0");

        /// <summary>
        /// Restart shortly after <paramref name="at"/>: clears any earlier schedule, runs
        /// "shutdown /r /t seconds-remaining" and remembers the time so the app can show and cancel it.
        /// </summary>
        public static (bool Ok, string Error) ScheduleRestart(DateTime at, DateTime now)
        {
            // Rounded up, so a time 0.4 s ahead still becomes a one-second timer; a time now or in
            // the past gives 0 or less.
            var seconds = (int)Math.Ceiling((at - now).TotalSeconds);
            if (seconds < 1) return (false, "The selected time has already passed.");
            // Clears any pending shutdown so the new timer replaces it; a failure is not an error
            // because having nothing pending is normal.
            var aborted = RunShutdown("/a");
            var result = RunShutdown($"/r /t {seconds} /c \"Restart scheduled by VELNENEX Cloud & IT Services\"");
            // Saved only when shutdown.exe accepted the timer; when it refused, a saved time is
            // forgotten if the abort above removed that restart.
            if (result.Ok) SaveSchedule(at);
            else if (aborted.Ok) ClearSchedule();
            return result;
        }

        /// <summary>Aborts a pending scheduled restart and forgets it (1116 = nothing scheduled anymore).</summary>
        public static (bool Ok, string Error) CancelScheduled()
        {
            var result = RunShutdown("/a");
            // The 1116 check reads the exit code that RunShutdown puts into its message; on
            // success Error carries the confirmation text. A failed abort keeps the saved time,
            // since the restart is still pending.
            bool cancelled = result.Ok || result.Error.Contains("1116");
            if (cancelled) ClearSchedule();
            return cancelled ? (true, "Scheduled restart cancelled.") : result;
        }

        /// <summary>The remembered planned restart time, or null when there is none (or it has passed).</summary>
        public static DateTime? LoadSchedule(DateTime now)
        {
            try
            {
                if (!File.Exists(StateFile)) return null;
                var text = File.ReadAllText(StateFile).Trim();
                // RoundtripKind restores the kind from the o format SaveSchedule writes. An
                // unreadable or past time falls through, and the file is deleted.
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at) && at > now) return at;
                ClearSchedule();
            }
            catch { }
            return null;
        }

        private static void SaveSchedule(DateTime at)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                File.WriteAllText(StateFile, at.ToString("o", CultureInfo.InvariantCulture));
            }
            catch { }
        }

        private static void ClearSchedule()
        {
            try { if (File.Exists(StateFile)) File.Delete(StateFile); } catch { }
        }

        private static (bool Ok, string Error) RunShutdown(string args)
        {
            try
            {
                var psi = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), args)
                {
                    UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true
                };
                using (var proc = Process.Start(psi))
                {
                    // Standard error is read to the end before waiting, so a full pipe cannot
                    // stall the process; a non-zero exit code is included in the error text.
                    var err = proc.StandardError.ReadToEnd();
                    proc.WaitForExit(15000);
                    return proc.ExitCode == 0 ? (true, "") : (false, $"shutdown.exe failed (code {proc.ExitCode}). {err}".Trim());
                }
            }
            catch (Exception ex)
            {
                return (false, $"Could not run shutdown.exe: {ex.Message}");
            }
        }

        /// <summary>
        /// Per-user file under LocalApplicationData; SaveSchedule creates its folders.
        /// </summary>
        private static readonly string StateFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "VELNENEX", "WinWizard", "restart-schedule.txt");
    }
}
