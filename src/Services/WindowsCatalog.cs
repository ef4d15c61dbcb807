/*
 * Static lookup tables and pure functions that sort a build number into a Windows family and an
 * edition id into a display label and licensing groups. Build checks look at the two local
 * stable-build arrays first. They then fall back to the rows of an optional ReleaseData, so
 * callers can pass null when no live data was fetched. The edition predicates turn null into an
 * empty string, so none of them throws on missing input. IncludedInConsumerIso is built on
 * IsEnterpriseClass, so changing the prefixes there changes both answers.
 */
using System;
using System.Linq;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Curated metadata for build-number values and edition ids, used to turn a raw build number into a
    /// friendly Windows family and an edition id into a readable edition name.
    /// </summary>
    public static class WindowsCatalog
    {
        /// <summary>
        /// IsKnownStable searches this array linearly, and any build listed here counts as stable
        /// even when the release data lacks it.
        /// </summary>
        public static readonly int[] StableWindows10 =
            { 10240, 10586, 14393, 15063, 16299, 17134, 17763, 18362, 18363, 19041, 19042, 19043, 19044, 19045 };

        /// <summary>
        /// The largest entry here is the floor for MaxKnownBuild, so adding a higher build raises
        /// that result even without live data.
        /// </summary>
        public static readonly int[] StableWindows11 =
            { 22000, 22621, 22631, 26100, 26200, 26300, 28000 };

        public static readonly DateTime Windows10EndOfSupport = new DateTime(2025, 10, 14);

        /// <summary>
        /// The checks run from the highest threshold down, and 21996 is tested before the 20000
        /// range. For example, 21996 gives the pre-release family with a note, 20500 gives Insider
        /// Preview, 15000 gives Windows 10 and 9000 gives legacy. Note is null for every family
        /// except the two pre-release ones.
        /// </summary>
        public static (string Family, string Note) DescribeFamily(int build)
        {
            if (build >= 22000) return ("Windows 11", null);
            if (build == 21996) return ("Windows 11 (pre-release)", "Build 21996 is the early Windows 11 Dev preview from June 2021 - it was never a supported release.");
            if (build >= 20000) return ("Windows Insider Preview", "Dev Channel build from the Windows 10 -> 11 transition period - not a supported release.");
            if (build >= 10240) return ("Windows 10", null);
            if (build >= 9600) return ("Windows 8.1", null);
            return ("Windows (legacy)", null);
        }

        public static bool IsKnownStable(int build, ReleaseData release = null)
        {
            if (StableWindows10.Contains(build) || StableWindows11.Contains(build)) return true;
            // A null release means only the local arrays are consulted.
            return release != null && release.Rows.Any(r => r.Build == build);
        }

        /// <summary>Highest feature-update build we know about (live data, else the local table).</summary>
        public static int MaxKnownBuild(ReleaseData release)
        {
            // Starting from the local table keeps the result defined when release is null.
            // Skipping Max when Rows is empty avoids the exception Max throws on an empty
            // sequence.
            int max = StableWindows11.Max();
            if (release != null && release.Rows.Count > 0)
                max = Math.Max(max, release.Rows.Max(r => r.Build));
            return max;
        }

        /// <summary>Friendly edition label from the EditionID registry value.</summary>
        public static string FriendlyEdition(string editionId)
        {
            // The match is case-sensitive, and null becomes the empty-string case, which returns
            // Unknown. Any id not listed, such as "ServerStandard", is returned unchanged.
            switch (editionId ?? "")
            {
                case "Core": return "Home";
                case "CoreN": return "Home N";
                case "CoreSingleLanguage": return "Home Single Language";
                case "CoreCountrySpecific": return "Home China";
                case "Professional": return "Pro";
                case "ProfessionalN": return "Pro N";
                case "ProfessionalWorkstation": return "Pro for Workstations";
                case "ProfessionalEducation": return "Pro Education";
                case "Enterprise": return "Enterprise";
                case "EnterpriseN": return "Enterprise N";
                case "EnterpriseS": return "Enterprise LTSC";
                case "EnterpriseSN": return "Enterprise N LTSC";
                case "IoTEnterprise": return "IoT Enterprise";
                case "IoTEnterpriseS": return "IoT Enterprise LTSC";
                case "Education": return "Education";
                case "ServerRdsh": return "Enterprise multi-session";
                case "": return "Unknown";
                default: return editionId;
            }
        }

        /// <summary>True for the business editions (Enterprise, Education, IoT Enterprise, multi-session).</summary>
        public static bool IsEnterpriseClass(string editionId)
        {
            string e = editionId ?? "";
            // The prefix matches ignore case, so "EnterpriseS", "EducationN" and "IoTEnterpriseS"
            // all qualify, while "ServerRdsh" must match exactly.
            return e.StartsWith("Enterprise", StringComparison.OrdinalIgnoreCase)
                || e.StartsWith("Education", StringComparison.OrdinalIgnoreCase)
                || e.StartsWith("IoTEnterprise", StringComparison.OrdinalIgnoreCase)
                || e == "ServerRdsh";
        }

        /// <summary>True for the LTSC editions specifically — the long-term-servicing channel.</summary>
        public static bool IsLtsc(string editionId)
        {
            string e = editionId ?? "";
            // These are exact, case-sensitive comparisons, unlike the prefix tests in
            // IsEnterpriseClass.
            return e == "EnterpriseS" || e == "EnterpriseSN" || e == "IoTEnterpriseS";
        }

        /// <summary>
        /// True for editions a consumer image contains: every non-business edition plus the Education editions.
        /// </summary>
        public static bool IncludedInConsumerIso(string editionId)
        {
            // Among business editions only the Education prefix passes, and everything else,
            // including null or unrecognised ids, returns true. For example, "EnterpriseS" gives
            // false, "EducationN" gives true and "Core" gives true.
            if (IsEnterpriseClass(editionId))
                return (editionId ?? "").StartsWith("Education", StringComparison.OrdinalIgnoreCase);
            return true;
        }
    }
}
