/*
 * Finds preinstalled Store apps that can be removed, removes the chosen ones, and clears stale
 * temp files. FindInstalled asks PowerShell for every package as a Name|FullName|NonRemovable
 * line. ParsePackages keeps only the removable ones that match the Catalog, and Remove hands their
 * full names back to PowerShell one at a time after rechecking them against the same character
 * pattern. On the temp side, TempFiles lists files in the TempFolders roots that are untouched for
 * a day; MeasureTemp totals them, and CleanTemp deletes them and then prunes empty subfolders. All
 * state is static and read-only, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Pre-installed / OEM app removal and system temp cleanup.
    /// </summary>
    public static class CleanupService
    {
        // Catalog: package name (or prefix with *) → friendly name, category, preselect
        public static readonly (string Pkg, string Name, string Category, bool Selected)[] Catalog = new[]
        {
            // Unwanted ads/games that pre-install on most machines — preselected for removal
            ("king.com.*", "Candy Crush & King games", "Games & ads", true),
            ("Microsoft.MicrosoftSolitaireCollection", "Solitaire Collection", "Games & ads", true),
            ("SpotifyAB.SpotifyMusic", "Spotify (preinstalled)", "Games & ads", true),
            ("Disney.*", "Disney+", "Games & ads", true),
            ("BytedancePte.Ltd.TikTok", "TikTok", "Games & ads", true),
            ("Facebook.*", "Facebook / Instagram", "Games & ads", true),
            ("AmazonVideo.PrimeVideo", "Prime Video", "Games & ads", true),
            ("4DF9E0F8.Netflix", "Netflix", "Games & ads", true),
            // Microsoft preinstalls
            ("Microsoft.BingNews", "Microsoft News", "Microsoft extras", true),
            ("Microsoft.BingSearch", "Bing Search", "Microsoft extras", true),
            ("Microsoft.GetHelp", "Get Help", "Microsoft extras", true),
            ("Microsoft.Getstarted", "Tips", "Microsoft extras", true),
            ("Microsoft.WindowsFeedbackHub", "Feedback Hub", "Microsoft extras", true),
            ("Microsoft.MicrosoftOfficeHub", "Office hub (ads for Microsoft 365)", "Microsoft extras", true),
            ("Microsoft.MixedReality.Portal", "Mixed Reality Portal", "Microsoft extras", true),
            ("Microsoft.Microsoft3DViewer", "3D Viewer", "Microsoft extras", true),
            ("Microsoft.Print3D", "Print 3D", "Microsoft extras", true),
            ("Microsoft.MSPaint", "Paint 3D", "Microsoft extras", true),
            ("Microsoft.People", "People", "Microsoft extras", true),
            ("Microsoft.OneConnect", "Mobile Plans", "Microsoft extras", true),
            ("Microsoft.Messaging", "Messaging", "Microsoft extras", true),
            ("Microsoft.SkypeApp", "Skype (retired)", "Microsoft extras", true),
            ("Microsoft.549981C3F5F10", "Cortana (retired)", "Microsoft extras", true),
            ("Microsoft.ZuneVideo", "Movies & TV", "Microsoft extras", true),
            ("Clipchamp.Clipchamp", "Clipchamp", "Microsoft extras", false),
            ("Microsoft.PowerAutomateDesktop", "Power Automate", "Microsoft extras", false),
            ("Microsoft.BingWeather", "Weather", "Maybe useful", false),
            ("Microsoft.WindowsMaps", "Maps", "Maybe useful", false),
            ("Microsoft.Todos", "Microsoft To Do", "Maybe useful", false),
            ("Microsoft.YourPhone", "Phone Link", "Maybe useful", false),
            ("MicrosoftTeams", "Teams (personal / Chat)", "Maybe useful", false),
            ("microsoft.windowscommunicationsapps", "Mail and Calendar (legacy)", "Maybe useful", false),
            ("Microsoft.GamingApp", "Xbox app", "Maybe useful", false),
            ("Microsoft.XboxApp", "Xbox Console Companion", "Maybe useful", false),
            ("Microsoft.XboxGamingOverlay", "Xbox Game Bar", "Maybe useful", false),
            // OEM trialware
            ("5A894077.McAfeeSecurity", "McAfee (trial)", "Maybe useful", false),
        };

        // ---------- match package names → friendly apps ----------
        public static (string Name, string Category, bool Selected)? Match(string packageName)
        {
            // Entries are tried in Catalog order and the first hit wins, so an exact name listed
            // before a wildcard that also covers it takes precedence.
            foreach (var c in Catalog)
            {
                // A trailing * turns the entry into a case-insensitive prefix: "king.com.*" trims
                // to "king.com." and matches any package name starting with that, while every
                // other entry must equal the whole name, ignoring case.
                bool hit = c.Pkg.EndsWith("*")
                    ? packageName.StartsWith(c.Pkg.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)
                    : packageName.Equals(c.Pkg, StringComparison.OrdinalIgnoreCase);
                if (hit) return (c.Name, c.Category, c.Selected);
            }
            // No catalog entry matched, so the package is never offered.
            return null;
        }
        // ---------- installed apps ----------
        public static List<BloatApp> ParsePackages(string output)
        {
            var list = new List<BloatApp>();
            // Splitting on both CR and LF with empty entries dropped turns CRLF output into one
            // entry per line; null output gives an empty list.
            foreach (var line in (output ?? "").Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split('|');
                // A line without at least a name and a full name is skipped.
                if (parts.Length < 2) continue;
                var pkg = parts[0].Trim();
                var full = parts[1].Trim();
                // The full name is later placed inside a single-quoted PowerShell argument, so
                // only names made entirely of SafePackage's characters get through.
                if (!SafePackage.IsMatch(full)) continue;                 // injection guard
                // A third field reading "true" in any casing marks a system package; a missing
                // third field counts as removable.
                if (parts.Length > 2 && parts[2].Trim().Equals("true", StringComparison.OrdinalIgnoreCase))
                    continue;  // system non-removable
                var m = Match(pkg);
                if (m == null) continue;
                // A name already listed is dropped, so only the first full name seen for it is
                // kept; this comparison is case-sensitive.
                if (list.Any(x => x.PackageName == pkg)) continue;
                list.Add(new BloatApp { PackageName = pkg, PackageFullName = full,
                    DisplayName = m.Value.Name, Category = m.Value.Category, Selected = m.Value.Selected });
            }
            // Descending order on a bool puts preselected apps first, and each group is then
            // sorted by display name.
            return list.OrderByDescending(b => b.Selected).ThenBy(b => b.DisplayName).ToList();
        }

        public static List<BloatApp> FindInstalled()
        {
            // The third field is the package's NonRemovable value, which ParsePackages uses to
            // skip system packages; anything written to the error stream here is discarded.
            var txt = PowerShell("Get-AppxPackage | ForEach-Object { $_.Name + '|' + $_.PackageFullName + '|' + $_.NonRemovable }",
                out _);
            return ParsePackages(txt);
        }

        public static (int removed, List<string> errors) Remove(IEnumerable<BloatApp> apps)
        {
            // n counts the packages whose removal wrote no error output.
            int n = 0; var errors = new List<string>();
            foreach (var a in apps)
            {
                // Checked again because any BloatApp can be passed in, not only those from
                // ParsePackages; a null full name fails the check and is reported instead of run.
                if (!SafePackage.IsMatch(a.PackageFullName ?? "")) { errors.Add(a.DisplayName + ": invalid package name"); continue; }
                // -ErrorAction Stop makes a failed removal write to the error stream, and that
                // output is how success is judged below.
                PowerShell($"Remove-AppxPackage -Package '{a.PackageFullName}' -ErrorAction Stop", out var err);
                // Success means empty error output, not a zero exit code; on failure only the
                // first line of the message is kept, after the app's display name.
                if (string.IsNullOrWhiteSpace(err)) n++;
                else errors.Add(a.DisplayName + ": " + err.Trim().Split('\n')[0]);
            }
            // Returns the success count and one message per failed or rejected app, in input
            // order.
            return (n, errors);
        }

        // ---------- temp cleanup ----------

        /// <summary>Standard temp locations; the Windows one only for admins. Never touches Windows.Old.</summary>
        public static IEnumerable<string> TempFolders(bool admin)
        {
            // The current user's temp folder is always included.
            yield return Path.GetTempPath();
            if (admin) yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp");
        }

        public static (long bytes, int files) MeasureTemp(bool admin)
        {
            // Files that vanish or can't be read between listing and measuring are skipped, so the
            // total can come out low.
            long b = 0; int n = 0;
            foreach (var f in TempFiles(admin))
                try { var fi = new FileInfo(f); b += fi.Length; n++; } catch { }
            return (b, n);
        }

        public static (long freed, int deleted, int skipped) CleanTemp(bool admin)
        {
            long freed = 0; int del = 0, skip = 0;
            // The list is built in full before anything is deleted, so enumeration is finished
            // before the folders change. Size is read before the delete because it can't be read
            // afterwards.
            foreach (var f in TempFiles(admin).ToList())
                try { var sz = new FileInfo(f).Length; File.Delete(f); freed += sz; del++; }
                catch { skip++; }   // locked / in use -> skip
            // The second pass removes folders that are left empty; GetDirectories never returns
            // the roots themselves, so the roots remain.
            foreach (var root in TempFolders(admin))
                try
                {
                    // Longest paths first puts children before parents, so once an empty X\a\b is
                    // removed, X\a can be removed too if it is now empty. Folders that still hold
                    // anything, including files newer than the cutoff, are kept, and an unreadable
                    // root skips the whole pass.
                    foreach (var d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length))
                        try { if (!Directory.EnumerateFileSystemEntries(d).Any()) Directory.Delete(d); } catch { }
                }
                catch { }
            // freed and deleted cover files only; skipped counts the files that could not be
            // deleted.
            return (freed, del, skip);
        }

        /// <summary>Files older than 1 day in the temp locations.</summary>
        private static IEnumerable<string> TempFiles(bool admin)
        {
            // Uses local time one day back, so a file last written at 09:00 yesterday qualifies
            // when this runs after 09:00 today.
            var cutoff = DateTime.Now.AddDays(-1);
            foreach (var root in TempFolders(admin))
            {
                IEnumerable<string> files;
                // ToList forces the whole walk to happen inside the try; a lazy enumeration would
                // throw later, outside it, at the first unreadable subfolder.
                try { files = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).ToList(); }
                catch { files = SafeEnumerate(root); }   // unreadable subfolder -> walk folder by folder
                foreach (var f in files)
                {
                    DateTime written;
                    // A file whose timestamp can't be read, for instance because it was deleted
                    // meanwhile, is left out.
                    try { written = File.GetLastWriteTime(f); } catch { continue; }
                    if (written < cutoff) yield return f;
                }
            }
        }

        internal static IEnumerable<string> SafeEnumerate(string root)
        {
            // Walks depth-first with an explicit stack instead of recursion.
            var stack = new Stack<string>(new[] { root });
            while (stack.Count > 0)
            {
                var dir = stack.Pop();
                string[] files = new string[0], dirs = new string[0];
                // A folder that can't be listed adds nothing, and its subfolders are never
                // visited; if only the subfolder listing fails, the folder's files are still
                // yielded.
                try { files = Directory.GetFiles(dir); dirs = Directory.GetDirectories(dir); } catch { }
                foreach (var f in files) yield return f;
                foreach (var d in dirs) stack.Push(d);
            }
        }

        /// <summary>
        /// Uses binary units: 5,242,880 gives "5 MB", 1,610,612,736 gives "1.5 GB", and anything
        /// under 1 MB is shown in KB, so 0 gives "0 KB".
        /// </summary>
        public static string FormatBytes(long b)
        {
            if (b >= 1024L * 1024 * 1024) return string.Format("{0:0.0} GB", b / (1024.0 * 1024 * 1024));
            if (b >= 1024L * 1024) return string.Format("{0:0} MB", b / (1024.0 * 1024));
            return string.Format("{0:0} KB", b / 1024.0);
        }

        /// <summary>
        /// Runs one command in Windows PowerShell, returns its standard output, and passes standard
        /// error back through error.
        /// </summary>
        private static string PowerShell(string command, out string error)
        {
            // The executable is started by its full path under the system directory, not found
            // through PATH. -NoProfile skips profile scripts, and -NonInteractive keeps the
            // command from waiting at a prompt. Double quotes are backslash-escaped so the command
            // stays one quoted argument.
            var psi = new ProcessStartInfo(
                System.IO.Path.Combine(Environment.SystemDirectory, @"WindowsPowerShell\v1.0\powershell.exe"),
                "-NoProfile -NonInteractive -Command \"" + command.Replace("\"", "\\\"") + "\"")
            { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();           // read before waiting to avoid deadlock
                var output = p.StandardOutput.ReadToEnd();
                // Waits up to two minutes for the process to exit.
                p.WaitForExit(120000);
                error = err.Result;
                return output;
            }
        }

        /// <summary>
        /// Anchored at both ends, so the whole name may hold only letters, digits, dot, underscore,
        /// tilde and hyphen; spaces, quotes and semicolons are rejected.
        /// </summary>
        private static readonly Regex SafePackage = new Regex(@"^[A-Za-z0-9._~\-]+$");
    }
}
