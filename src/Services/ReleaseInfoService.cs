/*
 * Builds a table of Windows 11 release rows for display. Get tries the live page first:
 * ParseServicingTable cuts out the servicing table and turns each data row into a pipe-separated
 * line. ParseLine reads those lines, which use the same format as the built-in snapshot and the
 * cache file. A good live result is saved through ToLine and TrySaveCache. On any failure, Get
 * uses TryLoadCache, and if that yields nothing it uses the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Current Windows 11 release + build status. Live data comes from the Microsoft
    /// Release Health page - the authoritative source.
    /// That page is server-rendered HTML; the "Windows client - Servicing channels and
    /// timelines" table is parsed DIRECTLY from it every time (key = "servicing-channels",
    /// robust to the table's CSS class changing), and a good result is cached so the
    /// page still works offline. The "Full build number" column already carries base-UBR
    /// (26300.9725), so no extra parsing of updates or patch days is needed. Any fetch
    /// failure falls back to the cache or the built-in snapshot.
    /// </summary>
    public static class ReleaseInfoService
    {
        public const string ReleaseHealthUrl =
            "https://learn.microsoft.com/en-us/windows/release-health/windows11-release-information";

        /// <summary>
        /// The cache file lives under the per-user local application data folder.
        /// </summary>
        private static readonly string CacheFile = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "VELNENEX", "WinWizard", "release-cache.txt");

        /// <summary>
        /// This is both the timestamp reported for snapshot data and the minimum age a cache file
        /// must reach before it is accepted.
        /// </summary>
        private static readonly DateTime SnapshotDate = new DateTime(2026, 10, 28, 0, 0, 0, DateTimeKind.Utc);

        // Snapshot (Microsoft Release Health, verified 2026-10-28):
        // Version | Availability | EndConsumer | EndEnterprise | LatestUpdate | LatestRevDate | FullBuild
        private static readonly string[] Snapshot =
        {
            "26H2|2026-09-29|2028-10-10|2029-10-09|2026-10 OOB|2026-10-26|26300.9725",
            "26H1|2026-02-10|2028-03-14|2029-03-13|2026-10 OOB|2026-10-26|28000.3237",
            "25H2|2025-09-30|2027-10-12|2028-10-10|2026-10 OOB|2026-10-26|26200.9725",
            "24H2|2024-10-01|End of updates|2027-10-12|2026-10 OOB|2026-10-26|26100.9725",
            "23H2|2023-10-31|End of updates|2026-11-10|2026-10 OOB|2026-10-26|22631.7654"
        };

        /// <summary>Fetch live, cache on success; on any failure return cache or the snapshot.</summary>
        public static ReleaseData Get()
        {
            string liveError;
            try
            {
                // The fetch is given a 20-second timeout.
                List<ReleaseRow> live = ParseServicingTable(Http.GetString(ReleaseHealthUrl, TimeSpan.FromSeconds(20)));
                // An empty parse result is thrown as an error so that it takes the same fallback
                // path as a network failure.
                if (live.Count == 0) throw new InvalidDataException("Release Health page format not recognised.");
                var data = new ReleaseData
                {
                    Rows = live,
                    VerifiedUtc = DateTime.UtcNow,
                    IsLive = true,
                    Source = "Microsoft Windows Release Health (live)"
                };
                TrySaveCache(data);
                return data;
            }
            catch (Exception ex) { liveError = ex.Message; }

            // The fallback order is the cache first and the snapshot second. Snapshot lines that
            // fail to parse are dropped.
            ReleaseData cached = TryLoadCache();
            if (cached == null)
                cached = new ReleaseData
                {
                    Rows = Snapshot.Select(ParseLine).Where(r => r != null).ToList(),
                    VerifiedUtc = SnapshotDate,
                    Source = "Built-in snapshot"
                };
            // Both fallback sources are marked as not live and carry the message from the failed
            // live attempt.
            cached.IsLive = false;
            cached.FetchError = liveError;
            return cached;
        }

        /// <summary>Parse the "Servicing channels and timelines" table out of the Release
        /// Health page HTML. Anchored on id="servicing-channels", with a
        /// "winrelinfo_container" fallback. Columns:
        /// Version | Servicing option | Availability date | End of servicing (Home and Pro) |
        /// End of servicing (Enterprise and Education) | Latest update | Latest revision date | Full build number.</summary>
        public static List<ReleaseRow> ParseServicingTable(string html)
        {
            var rows = new List<ReleaseRow>();
            // Empty input and every unrecognised layout give an empty list rather than an
            // exception.
            if (string.IsNullOrEmpty(html)) return rows;
            int anchor = html.IndexOf("id=\"servicing-channels\"", StringComparison.OrdinalIgnoreCase);
            if (anchor < 0) anchor = html.IndexOf("winrelinfo_container", StringComparison.OrdinalIgnoreCase);
            if (anchor < 0) return rows;                                    // timeline table absent
            // Only the first table after the anchor is used. The substring stops just before its
            // closing tag.
            int tbl = html.IndexOf("<table", anchor, StringComparison.OrdinalIgnoreCase);
            int tblEnd = tbl < 0 ? -1 : html.IndexOf("</table>", tbl, StringComparison.OrdinalIgnoreCase);
            if (tblEnd < 0) return rows;                                    // table structure unrecognised
            string section = html.Substring(tbl, tblEnd - tbl);

            // The lazy match with Singleline lets each row span several source lines while
            // stopping at the first closing tr.
            foreach (Match trM in Regex.Matches(section, @"<tr[^>]*>(.*?)</tr>",
                RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                List<string> cells = Regex.Matches(trM.Groups[1].Value, @"<td[^>]*>(.*?)</td>",
                        RegexOptions.IgnoreCase | RegexOptions.Singleline)
                    .Cast<Match>().Select(m => Clean(m.Groups[1].Value)).ToList();
                // Only td cells are counted, so header rows and short rows are skipped.
                if (cells.Count < 8) continue;                              // header row has <th>, not <td>
                // The second column, the servicing option, is dropped, so the seven remaining
                // cells line up with the snapshot format.
                ReleaseRow row = ParseLine(string.Join("|", new[]
                {
                    cells[0], cells[2], cells[3], cells[4], cells[5], cells[6], cells[7]
                }));
                if (row != null) rows.Add(row);
            }
            return rows;
        }

        private static string Clean(string cell)
        {
            // Superscript elements are removed together with their text before the other tags are
            // stripped. Otherwise their footnote markers would stay in the cell text.
            cell = Regex.Replace(cell, @"<sup[^>]*>.*?</sup>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            cell = Regex.Replace(cell, @"<[^>]+>", "");
            // Entities are decoded only after the tags are gone, so decoded angle brackets cannot
            // be mistaken for markup.
            return System.Net.WebUtility.HtmlDecode(cell).Trim();
        }

        private static ReleaseRow ParseLine(string line)
        {
            string[] p = line.Split('|');
            // Lines with fewer than seven fields are rejected, and extra fields are ignored.
            if (p.Length < 7) return null;
            string[] b = p[6].Split('.');
            // The build field must be exactly two integers separated by a dot; for example,
            // "22631.7654" gives Build 22631 and Ubr 7654.
            if (b.Length != 2 || !int.TryParse(b[0], out int build) || !int.TryParse(b[1], out int ubr)) return null;
            return new ReleaseRow
            {
                Version = p[0].Trim(),
                Availability = ParseDate(p[1]) ?? DateTime.MinValue,
                EndConsumer = p[2].Trim(),
                EndEnterprise = p[3].Trim(),
                LatestUpdate = p[4].Trim(),
                LatestRevisionDate = ParseDate(p[5]),
                Build = build,
                Ubr = ubr
            };
        }

        public static DateTime? ParseDate(string s)
        {
            // Only the invariant yyyy-MM-dd form is accepted, and null is treated like an empty
            // string.
            return DateTime.TryParseExact((s ?? "").Trim(), "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : null;
        }

        private static string ToLine(ReleaseRow r)
        {
            // This writes the same seven fields that ParseLine reads back, with an empty field for
            // a missing revision date.
            return string.Join("|", new[]
            {
                r.Version, r.Availability.ToString("yyyy-MM-dd"), r.EndConsumer, r.EndEnterprise,
                r.LatestUpdate, r.LatestRevisionDate.HasValue ? r.LatestRevisionDate.Value.ToString("yyyy-MM-dd") : "",
                r.FullBuild
            });
        }

        private static void TrySaveCache(ReleaseData data)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                // The first line is a round-trip timestamp, and each row follows on its own line.
                var lines = new List<string> { data.VerifiedUtc.ToString("o") };
                lines.AddRange(data.Rows.Select(ToLine));
                File.WriteAllLines(CacheFile, lines, Encoding.UTF8);
            }
            catch { /* cache is best-effort */ }
        }

        private static ReleaseData TryLoadCache()
        {
            try
            {
                if (!File.Exists(CacheFile)) return null;
                string[] lines = File.ReadAllLines(CacheFile, Encoding.UTF8);
                // RoundtripKind keeps the UTC kind that was written, so the comparison with
                // SnapshotDate works on the same basis.
                DateTime verified = DateTime.Parse(lines[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                List<ReleaseRow> rows = lines.Skip(1).Select(ParseLine).Where(r => r != null).ToList();
                // A cache with no usable rows, or one older than the snapshot, is treated as
                // absent.
                if (rows.Count == 0 || verified < SnapshotDate) return null;   // never let cache downgrade the snapshot
                return new ReleaseData { Rows = rows, VerifiedUtc = verified, Source = "Cached Microsoft Release Health data" };
            }
            catch { return null; }
        }
    }
}
