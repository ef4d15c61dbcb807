/*
 * Turns one scan result into two finished reports: Text builds a fixed-width plain-text report,
 * and Html builds a single self-contained page with inline CSS and an embedded logo. Both cover
 * the same sections: computer, status, operating system, latest release, language, hardware, the
 * optional health and stability sections, recommendations and a footer. Both reuse the same
 * helpers for age, uptime, score, release source and update status, so a change to one of these
 * shows in both outputs. Text writes through Section and Kv. Html writes through Pairs and Items,
 * which pass every value through H before appending. Neither method changes the scan result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// One scored component: the points earned out of a maximum, with the measured value kept as
    /// text for display.
    /// </summary>
    public sealed class ScorePart
    {
        public string Name { get; }
        public string Value { get; }
        public int Points { get; }
        public int Max { get; }
        /// <summary>
        /// Share of the maximum that was earned, for example 15 of 20 points gives 0.75. When Max
        /// is 0 it returns 0, so a part with no possible points never divides by zero.
        /// </summary>
        public double Ratio => Max == 0 ? 0 : (double)Points / Max;
        public ScorePart(string name, string value, int points, int max)
        { Name = name; Value = value; Points = points; Max = max; }
    }

    public static class ReportBuilder
    {
        public static readonly string Version =
            typeof(ReportBuilder).Assembly.GetName().Version.ToString(3);

        // Brand lives in one place. The same credit line goes into the txt report
        // and the html report.
        public const string Brand = "VELNENEX";
        public const string Product = "VELNENEX Cloud & IT Services";
        public const string Tagline = "Windows diagnostics, like magic";
        public const string Author = "Dana Cohen";
        public const string Team = "VELNENEX - Cloud & IT Services";
        /// <summary>
        /// This credit line ends both reports and also forms part of the subtitle in the HTML
        /// header.
        /// </summary>
        public const string CreatedBy = "Created by Dana Cohen · 050-0000000 · sample-it.example";
        public const string Phone = "050-0000000";
        public const string Website = "https://sample-it.example";
        public const string CreditHebrew =
            "נוצר ע״י דנה כהן · 050-0000000 · לפרטים היכנסו לאתר שלנו SAMPLE-IT.EXAMPLE";

        /// <summary>
        /// Passes the BIOS date and the original install date to PcAge.Since, measured against the
        /// scan time. A null result prints Unknown; otherwise the row shows the approximate age
        /// followed by the start date it was counted from.
        /// </summary>
        public static string AgeText(ScanResult r)
        {
            var since = PcAge.Since(r.Hardware?.BiosDate, r.Os?.OriginalInstallDate, r.ScannedAt);
            return since == null ? "Unknown" : $"~{PcAge.Format(since.Value, r.ScannedAt)} (since {since.Value:yyyy-MM-dd})";
        }

        /// <summary>
        /// Builds the report top to bottom in one StringBuilder, with a 72-character rule framing
        /// the header and footer. It reads Os, Verdict, Language, Hardware and Compatibility
        /// directly, so those must be set. Network, Updates, HealthChecks, StabilityChecks and
        /// Stability may be null, and each null one drops its rows or section.
        /// </summary>
        public static string Text(ScanResult r)
        {
            var sb = new StringBuilder();
            var rule = new string('=', 72);
            sb.AppendLine(rule);
            sb.AppendLine($"  {Product} - {Tagline}");
            sb.AppendLine($"  {Product} {Version} - Diagnostic Report");
            sb.AppendLine(rule);
            Kv(sb, "Computer", r.Os.ComputerName);
            // The first line of the network summary is skipped. Each remaining line becomes its
            // own key/value row, so network details line up with the other header rows.
            if (r.Network != null)
                foreach (var line in NetworkInfoService.Summary(r.Network).Split('\n').Skip(1))
                {
                    var i = line.IndexOf(':'); Kv(sb, line.Substring(0, i), line.Substring(i + 1).Trim());
                }
            Kv(sb, "Scan date", r.ScannedAt.ToString("yyyy-MM-dd HH:mm"));
            // A scan that was not run as administrator still produces a report, but this row says
            // that some checks were limited.
            Kv(sb, "Run as admin", r.IsAdmin ? "Yes" : "No (some checks limited)");
            Kv(sb, "Uptime", UptimeText(r));
            Kv(sb, "Hardware score", ScoreText(r));
            sb.AppendLine();

            Section(sb, "STATUS");
            sb.AppendLine($"  {r.Verdict.Headline}");
            sb.AppendLine($"  {r.Verdict.Summary}");
            foreach (var d in r.Verdict.Details) sb.AppendLine($"  - {d}");
            sb.AppendLine();

            Section(sb, "OPERATING SYSTEM");
            Kv(sb, "Windows", r.Os.DisplayName);
            Kv(sb, "Version", r.Os.DisplayVersion);
            Kv(sb, "Build", r.Os.FullBuild);
            Kv(sb, "Architecture", r.Os.Architecture);
            Kv(sb, "Installed / last upgrade", r.Os.InstallDate?.ToString("yyyy-MM-dd") ?? "Unknown");
            Kv(sb, "Clean install (format)", r.Os.OriginalInstallDate?.ToString("yyyy-MM-dd") ?? "Unknown");
            Kv(sb, "PC age (estimate)", AgeText(r));
            Kv(sb, "Registry ProductName", r.Os.RegistryProductName);
            if (r.Os.FamilyNote != null) Kv(sb, "Note", r.Os.FamilyNote);
            Kv(sb, "Insider enrolled", r.Os.IsInsiderEnrolled ? $"Yes ({r.Os.InsiderChannel})" : "No");
            sb.AppendLine();

            Section(sb, "LATEST RELEASE (MICROSOFT)");
            Kv(sb, "Latest feature version",
                r.Verdict.LatestFeature is { } l ? $"{l.Version} ({l.FullBuild})" : "Unknown");
            Kv(sb, "Latest for installed version", r.Verdict.CurrentRow?.FullBuild ?? "n/a");
            Kv(sb, "Data source", ReleaseSourceText(r.Release));
            Kv(sb, "Windows Update (device)", UpdatesText(r.Updates));
            // Update titles are listed, indented under the summary row, only when the device scan
            // completed. The HTML report shows only the summary row.
            if (r.Updates is { Completed: true })
                foreach (var t in r.Updates.Titles) sb.AppendLine($"      {t}");
            sb.AppendLine();

            Section(sb, "LANGUAGE");
            Kv(sb, "Original Windows language", r.Language.Detected ?? "UNKNOWN");
            Kv(sb, "Recommended ISO language",
                LanguageCatalog.IsoName(r.Language.Detected) ?? "Undetermined - verify manually");
            Kv(sb, "Detected via", r.Language.Source ?? "-");
            Kv(sb, "Current display language", r.Language.CurrentUserUiLanguage);
            if (r.Language.Warning != null) Kv(sb, "Warning", r.Language.Warning);
            sb.AppendLine();

            Section(sb, "HARDWARE");
            Kv(sb, "Manufacturer / model", $"{r.Hardware.Manufacturer} {r.Hardware.Model}");
            Kv(sb, "Processor", r.Hardware.Cpu);
            Kv(sb, "Memory", $"{r.Hardware.RamGb:0.#} GB");
            // Each check prints its state text padded to 13 columns, as "[Warning      ] Name:
            // Value". The note is added in parentheses only when one is set.
            foreach (var item in r.Compatibility)
                sb.AppendLine($"  [{item.StateText,-13}] {item.Name}: {item.Value}" +
                              (item.Note != null ? $"  ({item.Note})" : ""));
            sb.AppendLine();

            // The health and stability sections appear only when those checks ran; a null list
            // skips the whole section, heading included.
            if (r.HealthChecks != null)
            {
                Section(sb, "HEALTH & SECURITY");
                Kv(sb, "Summary", HealthService.Summary(r.HealthChecks));
                foreach (var item in r.HealthChecks)
                    sb.AppendLine($"  [{item.StateText,-13}] {item.Name}: {item.Value}" +
                                  (item.Note != null ? $"  ({item.Note})" : ""));
                sb.AppendLine();
            }

            if (r.StabilityChecks != null)
            {
                Section(sb, $"STABILITY (LAST {StabilityService.Days} DAYS)");
                foreach (var item in r.StabilityChecks)
                    sb.AppendLine($"  [{item.StateText,-13}] {item.Name}: {item.Value}" +
                                  (item.Note != null ? $"  ({item.Note})" : ""));
                // App crashes are left out, so only blue screens and unexpected shutdowns are
                // listed. The first 10 are taken in the order Events holds them. If Stability or
                // Events is null, recent is null and the pattern below skips the block.
                var recent = r.Stability?.Events?.Where(e => e.Kind != StabilityEventKind.AppCrash)
                    .Take(10).ToList();
                if (recent is { Count: > 0 })
                {
                    sb.AppendLine("  Recent events:");
                    foreach (var e in recent)
                        sb.AppendLine($"      {e.Time:yyyy-MM-dd HH:mm}  {e.KindText,-20} {e.Detail}");
                }
                sb.AppendLine();
            }

            Section(sb, "VELNENEX RECOMMENDATION");
            // Recommendations are numbered from 1 in list order.
            int n = 1;
            foreach (var rec in r.Verdict.Recommendations) sb.AppendLine($"  {n++}. {rec}");
            sb.AppendLine();
            sb.AppendLine(rule);
            sb.AppendLine("  Read-only diagnostic. No settings were changed by this scan.");
            sb.AppendLine($"  {Product} {Version} - {CreatedBy}");
            sb.AppendLine(rule);
            return sb.ToString();
        }

        // Logo is embedded as a data URI so the report works as a single self-contained file.
        private static readonly Lazy<string> LogoDataUri = new(() =>
        {
            // Lazy runs this only once, on the first report that needs the logo, and every later
            // report reuses the cached string, even when that string is null.
            using var stream = typeof(ReportBuilder).Assembly
                .GetManifestResourceStream("VELNENEX.WinWizard.velnenex-logo.png");
            // If the resource is missing the value is null, and the HTML header then leaves out
            // the img tag instead of failing.
            if (stream == null) return null;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
        });

        /// <summary>
        /// Writes the whole page into one builder in this order: the head with inline CSS, the
        /// header with the optional logo, the status box, key/value tables through Pairs, check
        /// tables through Items, then recommendations and the footer. It needs the same parts of
        /// the scan to be set as Text does.
        /// </summary>
        public static string Html(ScanResult r)
        {
            // HtmlCtx only wraps the builder so the helpers can receive it by ref. The local sb is
            // the same StringBuilder, so appends made through either one land in one output.
            var a = new HtmlCtx { sb = new StringBuilder() };
            var sb = a.sb;
            // The verdict color is placed into the CSS for both the border and the headline of the
            // status box, so the box follows the verdict level.
            var statusColor = StatusColor(r.Verdict.Level);
            sb.Append("<!doctype html><html lang=\"en\"><head><meta charset=\"utf-8\">")
              .Append("<title>VELNENEX Cloud & IT Services Report - ").Append(H(r.Os.ComputerName)).Append("</title>")
              .Append("<style>")
              .Append("body{font-family:'Segoe UI',Arial,sans-serif;background:#eef2f7;margin:0;color:#1b2533}")
              .Append(".wrap{max-width:920px;margin:24px auto;background:#fff;border-radius:12px;overflow:hidden;")
              .Append("box-shadow:0 4px 24px rgba(10,30,60,.12)}")
              .Append("header{background:linear-gradient(120deg,#12204a,#28529D);color:#fff;padding:22px 28px;")
              .Append("display:flex;align-items:center;gap:20px;border-bottom:4px solid #20A2DB}")
              .Append(".logo{height:52px;background:#fff;border-radius:8px;padding:4px 8px}")
              .Append("header h1{margin:0;font-size:21px}header p{margin:2px 0 0;opacity:.75;font-size:13px}")
              .Append(".status{margin:22px 28px;border-left:6px solid ").Append(statusColor).Append(";")
              .Append("background:#f7f9fc;border-radius:8px;padding:16px 20px}")
              .Append(".status h2{margin:0 0 6px;color:").Append(statusColor).Append(";font-size:22px;letter-spacing:.5px}")
              .Append("section{padding:4px 28px 14px}h3{font-size:13px;text-transform:uppercase;letter-spacing:1px;")
              .Append("color:#4a5b72;border-bottom:1px solid #e3e8ef;padding-bottom:6px}")
              .Append("table{width:100%;border-collapse:collapse;font-size:14px}td{padding:6px 4px;border-bottom:1px solid #f0f2f5;")
              .Append("vertical-align:top}td:first-child{color:#5b6b80;width:36%}")
              .Append(".pill{display:inline-block;padding:2px 9px;border-radius:10px;font-size:11px;font-weight:700;color:#fff}")
              .Append("ol li{margin:5px 0}footer{background:#f7f9fc;color:#6b7a8f;font-size:12px;padding:12px 28px}")
              .Append(".warn{color:#c25e00}")
              .Append("@media print{body{background:#fff}.wrap{box-shadow:none;margin:0}}</style></head><body><div class=\"wrap\">");

            sb.Append("<header>");
            if (LogoDataUri.Value is { } uri)
                sb.Append("<img class=\"logo\" alt=\"VELNENEX\" src=\"").Append(uri).Append("\">");
            sb.Append("<div><h1>").Append(H(Product)).Append("</h1><p>").Append(H(Tagline))
              .Append(" · Diagnostic report · ").Append(H(CreatedBy)).Append("</p></div></header>");

            // Every piece of scan text passes through H, so markup characters in names or messages
            // appear as text rather than becoming HTML.
            sb.Append("<div class=\"status\"><h2>").Append(H(r.Verdict.Headline)).Append("</h2><div>")
              .Append(H(r.Verdict.Summary)).Append("</div>");
            // The list is written only when there are details, so no empty ul is emitted.
            if (r.Verdict.Details.Count > 0)
            {
                sb.Append("<ul>");
                foreach (var d in r.Verdict.Details) sb.Append("<li>").Append(H(d)).Append("</li>");
                sb.Append("</ul>");
            }
            sb.Append("</div>");

            // Uses the same colon split as the text report, so each line must hold a colon. With
            // no network data the Computer table simply has no network rows.
            var netPairs = r.Network == null
                ? Array.Empty<(string, string)>()
                : NetworkInfoService.Summary(r.Network).Split('\n').Skip(1).Select(l =>
                  { var i = l.IndexOf(':'); return (l.Substring(0, i), l.Substring(i + 1).Trim()); }).ToArray();
            // In the HTML layout the manufacturer/model row sits in the Computer table. The
            // operating system table below has no family note row.
            Pairs("Computer", new[] { ("Computer name", r.Os.ComputerName) }.Concat(netPairs).Concat(new[]
            {
                ("Scan date", r.ScannedAt.ToString("yyyy-MM-dd HH:mm")),
                ("Manufacturer / model", $"{r.Hardware.Manufacturer} {r.Hardware.Model}"),
                ("Run as administrator", r.IsAdmin ? "Yes" : "No (some checks limited)"),
                ("Uptime", UptimeText(r)),
                ("Hardware score", ScoreText(r)),
            }).ToArray(), ref a);
            Pairs("Operating system", new[]
            {
                ("Windows", r.Os.DisplayName),
                ("Version", r.Os.DisplayVersion),
                ("Build", r.Os.FullBuild),
                ("Architecture", r.Os.Architecture),
                ("Installed / last upgrade", r.Os.InstallDate?.ToString("yyyy-MM-dd") ?? "Unknown"),
                ("Clean install (format)", r.Os.OriginalInstallDate?.ToString("yyyy-MM-dd") ?? "Unknown"),
                ("PC age (estimate)", AgeText(r)),
                ("Registry ProductName", r.Os.RegistryProductName),
                ("Insider enrolled", r.Os.IsInsiderEnrolled ? $"Yes ({r.Os.InsiderChannel})" : "No"),
            }, ref a);
            Pairs("Latest release (Microsoft)", new[]
            {
                ("Latest feature version",
                    r.Verdict.LatestFeature is { } l ? $"{l.Version} ({l.FullBuild})" : "Unknown"),
                ("Latest for installed version", r.Verdict.CurrentRow?.FullBuild ?? "n/a"),
                ("Data source", ReleaseSourceText(r.Release)),
                ("Windows Update (device)", UpdatesText(r.Updates)),
            }, ref a);
            // The Warning row is always present here and shows None when there is no warning,
            // whereas the text report leaves the row out.
            Pairs("Language", new[]
            {
                ("Original Windows language", r.Language.Detected ?? "UNKNOWN"),
                ("Recommended ISO language", LanguageCatalog.IsoName(r.Language.Detected) ?? "Undetermined - verify manually"),
                ("Detected via", r.Language.Source ?? "-"),
                ("Current display language", r.Language.CurrentUserUiLanguage),
                ("Warning", r.Language.Warning ?? "None"),
            }, ref a);

            Items("Hardware compatibility", r.Compatibility, ref a);
            if (r.HealthChecks != null)
                Items($"Health & security · {HealthService.Summary(r.HealthChecks)}", r.HealthChecks, ref a);
            if (r.StabilityChecks != null)
            {
                // The stability heading also carries HealthService.Summary of the stability
                // checks, which the text report does not print.
                Items($"Stability (last {StabilityService.Days} days) · {HealthService.Summary(r.StabilityChecks)}",
                    r.StabilityChecks, ref a);
                var recent = r.Stability?.Events?.Where(e => e.Kind != StabilityEventKind.AppCrash)
                    .Take(10).ToList();
                if (recent is { Count: > 0 })
                    Pairs("Recent blue screens and unexpected shutdowns", recent
                        .Select(e => (e.Time.ToString("yyyy-MM-dd HH:mm"), $"{e.KindText} · {e.Detail}")).ToArray(), ref a);
            }

            sb.Append("<section><h3>VELNENEX recommendation</h3><ol>");
            foreach (var rec in r.Verdict.Recommendations) sb.Append("<li>").Append(H(rec)).Append("</li>");
            sb.Append("</ol></section>");
            // Version goes in without H because it comes from Version.ToString(3), which yields
            // only digits and dots.
            sb.Append("<footer>").Append(H(Product)).Append(' ').Append(Version)
              .Append(" · Read-only diagnostic - no settings were changed by this scan.")
              .Append("<br><b>").Append(H(CreatedBy)).Append("</b></footer></div></body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Boot time is derived as scan time minus uptime: a scan at 14:00 with 3 hours of uptime
        /// prints since 11:00 of that day. A null uptime prints Unknown.
        /// </summary>
        private static string UptimeText(ScanResult r) => r.Uptime == null ? "Unknown"
            : $"{UptimeService.Format(r.Uptime.Value)} (since {r.ScannedAt - r.Uptime.Value:yyyy-MM-dd HH:mm})";

        /// <summary>
        /// Prints the total out of 100 with its grade, then each part as "Name Points/Max", joined
        /// by commas. A null score reads Not scored.
        /// </summary>
        private static string ScoreText(ScanResult r) => r.Score == null ? "Not scored"
            : $"{r.Score.Score} / 100 ({r.Score.Grade}) - " +
              string.Join(", ", r.Score.Parts.Select(p => $"{p.Name} {p.Points}/{p.Max}"));

        /// <summary>One honest line about where the release data came from.</summary>
        public static string ReleaseSourceText(ReleaseData rel) =>
            rel == null ? "Unavailable"
            : rel.IsLive ? $"{rel.Source}, verified {rel.VerifiedUtc.ToLocalTime():yyyy-MM-dd HH:mm}"
            : $"Unable to verify latest Windows release - {rel.Source}, last verified {rel.VerifiedUtc.ToLocalTime():yyyy-MM-dd}";

        /// <summary>How many updates Windows Update still expects for this device.</summary>
        public static string UpdatesText(UpdateScan u) =>
            u == null ? "Not checked"
            : !u.Completed ? u.Error ?? "Not completed"
            : u.Pending == 0 ? "No pending updates"
            : $"{u.Pending} pending ({u.Security} security / cumulative)";

        // Standard traffic-light colors.
        public static string StatusColor(VerdictLevel l) => l switch
        {
            VerdictLevel.UpgradeRequired => "#D93025",
            VerdictLevel.UpToDate => "#1E8E3E",
            _ => "#E8710A",
        };

        /// <summary>
        /// Color for the HTML pill of each check: Ok is green, Warning amber, Fail red and Info
        /// blue, and any other state is grey. The green, amber and red match the verdict colors.
        /// </summary>
        public static string StateColor(CheckState s) => s switch
        {
            CheckState.Ok => "#1E8E3E",
            CheckState.Warning => "#E8710A",
            CheckState.Fail => "#D93025",
            CheckState.Info => "#2F6FDE",
            _ => "#7A8699",
        };

        /// <summary>
        /// Writes a plain-text heading underlined with as many dashes as the title has characters,
        /// so STATUS gets six dashes.
        /// </summary>
        private static void Section(StringBuilder sb, string title)
        {
            sb.AppendLine("  " + title);
            sb.AppendLine("  " + new string('-', title.Length));
        }

        /// <summary>
        /// Left-aligns the key and its colon in a 30-character column so values line up. A longer
        /// key pushes its value to the right instead of being cut.
        /// </summary>
        private static void Kv(StringBuilder sb, string k, string v)
            => sb.AppendLine($"  {k + ":",-30} {v}");

        /// <summary>
        /// Writes one HTML table for a list of checks. Each row shows the name, a colored state
        /// pill with the value, and the note on a new line in small text only when one is set.
        /// </summary>
        private static void Items(string title, IEnumerable<CheckItem> items, ref HtmlCtx a)
        {
            a.sb.Append("<section><h3>").Append(H(title)).Append("</h3><table>");
            foreach (var item in items)
                a.sb.Append("<tr><td>").Append(H(item.Name)).Append("</td><td>")
                  .Append("<span class=\"pill\" style=\"background:").Append(StateColor(item.State)).Append("\">")
                  .Append(H(item.StateText)).Append("</span> ").Append(H(item.Value))
                  .Append(item.Note != null ? "<br><small>" + H(item.Note) + "</small>" : "")
                  .Append("</td></tr>");
            a.sb.Append("</table></section>");
        }

        /// <summary>
        /// A null value becomes an empty string before encoding, so missing values render as empty
        /// cells. HtmlEncode escapes characters such as &lt;, &gt; and &amp;.
        /// </summary>
        internal static string H(string s) => WebUtility.HtmlEncode(s ?? "");

        /// <summary>
        /// Writes one HTML section of key/value rows, with both the key and the value encoded.
        /// </summary>
        private static void Pairs(string title, (string, string)[] rows, ref HtmlCtx a)
        {
            a.sb.Append("<section><h3>").Append(H(title)).Append("</h3><table>");
            foreach (var (k, v) in rows)
                a.sb.Append("<tr><td>").Append(H(k)).Append("</td><td>").Append(H(v)).Append("</td></tr>");
            a.sb.Append("</table></section>");
        }

        /// <summary>
        /// Holds the builder being written. StringBuilder is a reference type, so any copy or ref
        /// of this struct appends to the same output.
        /// </summary>
        private struct HtmlCtx { public StringBuilder sb; }
    }
}
