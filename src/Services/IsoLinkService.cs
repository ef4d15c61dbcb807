/*
 * Holds the direct Windows 11 ISO links for English and Hebrew and checks whether they still work.
 * The built-in links can be replaced by a links.ini file next to the EXE, which LoadOverrides reads
 * once at start; only links on Microsoft's download hosts are taken from it. Check judges a link
 * first by the expiry time Microsoft writes into its query, against the caller's clock, and then
 * by a HEAD request, so an unreachable server leaves the link unverified rather than expired.
 */
using System;
using System.IO;
using System.Net;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    public static class IsoLinkService
    {
        /// <summary>The override file the Details page tells the user about, next to the EXE.</summary>
        public const string LinksFileName = "VELNENEX.WinWizard.links.ini";

        /// <summary>Hosts Microsoft serves Windows downloads from; subdomains count too.</summary>
        private static readonly string[] OfficialHosts =
            { "download.prss.microsoft.com", "download.microsoft.com", "software-download.microsoft.com" };

        public static string EnglishUrl { get; private set; } = "https://software.download.prss.microsoft.com/dbazure/Win11_25H2_English_x64.iso";
        public static string HebrewUrl { get; private set; } = "https://software.download.prss.microsoft.com/dbazure/Win11_25H2_Hebrew_x64.iso";

        /// <summary>Where the two links came from, shown in the Details note.</summary>
        public static string LinksSource { get; private set; } = "built-in";

        /// <summary>
        /// Reads "english=" and "hebrew=" lines from the links file. A line with another key, a
        /// comment or a link that fails IsOfficialHost is ignored, and a missing or unreadable file
        /// keeps the built-in links.
        /// </summary>
        public static void LoadOverrides()
        {
            var file = Path.Combine(AppContext.BaseDirectory, LinksFileName);
            try
            {
                if (!File.Exists(file)) return;
                foreach (var raw in File.ReadAllLines(file))
                {
                    var eq = raw.IndexOf('=');
                    if (eq <= 0) continue;
                    var key = raw.Substring(0, eq).Trim().ToLowerInvariant();
                    var url = raw.Substring(eq + 1).Trim();
                    if (!IsOfficialHost(url)) continue;
                    if (key == "english") EnglishUrl = url;
                    else if (key == "hebrew") HebrewUrl = url;
                    else continue;
                    LinksSource = "links.ini";
                }
            }
            catch { /* a broken override file leaves the built-in links */ }
        }

        /// <summary>HTTPS on one of Microsoft's download hosts; anything else is refused.</summary>
        public static bool IsOfficialHost(string url) => DownloadCatalog.IsTrusted(url, OfficialHosts);

        /// <summary>
        /// Valid is true when the server answers the link, false when it expired or is refused,
        /// and null when it could not be checked. Expires comes from the link's own expiry time and
        /// SizeBytes from the server's Content-Length.
        /// </summary>
        public static LinkStatus Check(string url, DateTime now, TimeSpan? timeout = null)
        {
            var status = new LinkStatus { Url = url, IsOfficialHost = IsOfficialHost(url), Expires = Expiry(url) };
            if (status.Expires <= now)
            {
                status.Valid = false;
                status.Message = $"This direct Microsoft link expired on {status.Expires:dd/MM HH:mm}. Links from Microsoft's download page work for 24 hours.";
                return status;
            }
            try
            {
                using (var response = Http.HeadRequest(url, timeout ?? TimeSpan.FromSeconds(15)))
                {
                    var code = (int)response.StatusCode;
                    if (response.IsSuccessStatusCode)
                    {
                        status.Valid = true;
                        status.SizeBytes = response.Content.Headers.ContentLength;
                        status.Message = "Direct Microsoft link verified.";
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Gone)
                    {
                        status.Valid = false;
                        status.Message = $"This direct Microsoft link no longer works (HTTP {code}). Links from Microsoft's download page work for 24 hours.";
                    }
                    else status.Message = $"The direct link could not be verified (HTTP {code}).";
                }
            }
            catch (Exception ex) { status.Message = "The direct link could not be verified: " + ex.Message; }
            return status;
        }

        /// <summary>
        /// Microsoft's download links carry their expiry as Unix seconds in "e" or "P1"; a link
        /// without one gives null.
        /// </summary>
        private static DateTime? Expiry(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return null;
            foreach (var pair in u.Query.TrimStart('?').Split('&'))
            {
                var kv = pair.Split('=');
                if (kv.Length == 2 && (kv[0] == "e" || kv[0] == "P1") && long.TryParse(kv[1], out var seconds)
                    && seconds > 0 && seconds < 253402300800)   // FromUnixTimeSeconds throws past year 9999
                    return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
            }
            return null;
        }
    }
}
