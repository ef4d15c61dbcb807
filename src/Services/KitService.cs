/*
 * The install kits and the progress of every tracked script. A tracked script is an elevated
 * PowerShell script that writes its progress as JSON to a file named after its run id, replacing
 * the file whole each time; ReadProgress reads that file back for the window. TrackedScript builds
 * the shared frame and WingetScript the winget installs on top of it, which the kits and the app
 * updates both use. The per-user parts of the kits (wallpaper, dark mode, desktop shortcuts) run
 * without elevation, after the script, so they land in the signed-in user's profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;

namespace VELNENEX.WinWizard.Services
{
    public static class KitService
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SystemParametersInfo(int action, int param, string value, int winIni);

        private const int SpiSetDeskWallpaper = 0x14;
        private const int SpifUpdateIniFileAndSendChange = 0x3;

        /// <summary>winget package ids and display names of each kit.</summary>
        private static readonly Dictionary<SetupKit, (string Id, string Name)[]> Apps = new Dictionary<SetupKit, (string, string)[]>
        {
            [SetupKit.Gaming] = new[] { ("Valve.Steam", "Steam"), ("EpicGames.EpicGamesLauncher", "Epic Games Launcher") },
            [SetupKit.Office] = new[] { ("Google.Chrome", "Google Chrome"), ("Zoom.Zoom", "Zoom") },
        };

        /// <summary>In the user's temp folder, which the temp cleaner empties after a day.</summary>
        internal static string ProgressFile(string runId) => Path.Combine(Path.GetTempPath(), "VELNENEX-progress-" + runId + ".json");

        /// <summary>
        /// The last report of the run. No file yet, or one that cannot be read, gives a fresh
        /// KitProgress; this never throws.
        /// </summary>
        public static KitProgress ReadProgress(string runId)
        {
            try
            {
                var p = JsonSerializer.Deserialize<KitProgress>(File.ReadAllText(ProgressFile(runId)));
                if (p != null)
                {
                    p.Installed ??= new List<string>();
                    p.Failed ??= new List<string>();
                    return p;
                }
            }
            catch { /* not written yet, or caught half-written */ }
            return new KitProgress();
        }

        /// <summary>The elevated part of a kit: its apps installed with winget.</summary>
        public static string BuildScript(SetupKit kit, string runId) => WingetScript(runId, "install", Apps[kit]);

        /// <summary>
        /// Runs "winget install" or "winget upgrade" for each package, silently. "No newer version"
        /// and "already installed" count as installed; the reboot codes count as installed and ask
        /// for a restart.
        /// </summary>
        internal static string WingetScript(string runId, string verb, IEnumerable<(string Id, string Name)> packages) =>
            TrackedScript(runId, string.Join("\n",
                    "$winget = (Get-Command winget.exe -ErrorAction SilentlyContinue).Source",
                    // An elevated session of another account has no App Installer alias on its PATH.
                    "if (-not $winget) { $winget = Get-ChildItem \"$env:ProgramFiles\\WindowsApps\\Microsoft.DesktopAppInstaller_*_x64__8wekyb3d8bbwe\\winget.exe\" -ErrorAction SilentlyContinue | Sort-Object FullName | Select-Object -Last 1 -ExpandProperty FullName }",
                    "if (-not $winget) { $p.NoWinget = $true; $p.Done = $true; Save-Progress; exit 1 }"),
                string.Join("\n",
                    // Older winget cuts a long Id with "…"; the part left matches without --exact.
                    "  $bare = $id.TrimEnd([char]0x2026); $exact = @('--exact'); if ($bare -ne $id) { $exact = @() }",
                    "  & $winget " + verb + " --id $bare @exact --silent --accept-package-agreements --accept-source-agreements --disable-interactivity | Out-Null",
                    "  $code = $LASTEXITCODE",
                    "  if ($code -eq 0 -or $code -eq -1978335189 -or $code -eq -1978335135) { $p.Installed += $name }",
                    "  elseif ($code -eq -1978334967 -or $code -eq -1978334966) { $p.Installed += $name; $p.RebootNeeded = $true }",
                    "  else { $p.Failed += $name }"),
                packages);

        /// <summary>
        /// The frame every tracked script shares: the progress report, then prepare, then body once
        /// per item with $id and $name set, and a final report with Done. Each report replaces the
        /// file through a rename, so a reader never sees half of one.
        /// </summary>
        internal static string TrackedScript(string runId, string prepare, string body, IEnumerable<(string Id, string Name)> items)
        {
            var list = items.ToList();
            var sb = new StringBuilder();
            sb.AppendLine("$progress = " + UpgradeScript.Q(ProgressFile(runId)));
            sb.AppendLine("$p = [ordered]@{ Started = $true; Done = $false; Current = ''; Percent = 0; NoWinget = $false; Installed = @(); Failed = @(); RebootNeeded = $false }");
            sb.AppendLine("function Save-Progress { $t = $progress + '.tmp'; $p | ConvertTo-Json -Compress | Set-Content -LiteralPath $t -Encoding UTF8; Move-Item -LiteralPath $t -Destination $progress -Force }");
            sb.AppendLine("Save-Progress");
            sb.AppendLine(prepare);
            sb.AppendLine("$total = " + list.Count + "; $finished = 0");
            sb.AppendLine("function Step([string]$id, [string]$name) {");
            sb.AppendLine("  $p.Current = $name; $p.Percent = [int](100 * $script:finished / $total); Save-Progress");
            sb.AppendLine(body);
            sb.AppendLine("  $script:finished++");
            sb.AppendLine("}");
            foreach (var (id, name) in list) sb.AppendLine("Step " + UpgradeScript.Q(id) + " " + UpgradeScript.Q(name));
            sb.AppendLine("$p.Current = ''; $p.Percent = 100; $p.Done = $true; Save-Progress");
            return sb.ToString();
        }

        // ------------------------------------------------------------ per-user parts

        /// <summary>
        /// The gaming kit's look: the neon wallpaper, copied out of the program folder so it stays,
        /// and dark mode for Windows and apps. True when the wallpaper was set.
        /// </summary>
        public static bool SetGamingLook()
        {
            using (var k = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"))
            {
                k.SetValue("AppsUseLightTheme", 0, RegistryValueKind.DWord);
                k.SetValue("SystemUsesLightTheme", 0, RegistryValueKind.DWord);
            }
            try
            {
                var target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VELNENEX", "WinWizard", "gaming-wallpaper.png");
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "gaming-wallpaper.png"), target, true);
                return SystemParametersInfo(SpiSetDeskWallpaper, 0, target, SpifUpdateIniFileAndSendChange);
            }
            catch { return false; }
        }

        /// <summary>
        /// Desktop shortcuts for Word, Excel, PowerPoint and Outlook when Office is installed, and
        /// for Chrome and Zoom. Returns the names of the shortcuts made and whether Office was found.
        /// </summary>
        public static (List<string> Created, bool OfficeFound) CreateOfficeShortcuts()
        {
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string pf86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string Office(string exe) => First(Path.Combine(pf, @"Microsoft Office\root\Office16", exe), Path.Combine(pf86, @"Microsoft Office\root\Office16", exe));
            var targets = new[]
            {
                ("Word", Office("WINWORD.EXE")), ("Excel", Office("EXCEL.EXE")),
                ("PowerPoint", Office("POWERPNT.EXE")), ("Outlook", Office("OUTLOOK.EXE")),
                ("Chrome", First(Path.Combine(pf, @"Google\Chrome\Application\chrome.exe"), Path.Combine(pf86, @"Google\Chrome\Application\chrome.exe"))),
                ("Zoom", First(Path.Combine(pf, @"Zoom\bin\Zoom.exe"), Path.Combine(appData, @"Zoom\bin\Zoom.exe"))),
            };
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var created = new List<string>();
            foreach (var (name, exe) in targets.Where(t => t.Item2 != null))
            {
                try { NewPcService.CreateShortcut(Path.Combine(desktop, name + ".lnk"), exe); created.Add(name); }
                catch { /* a shortcut that cannot be written is left out of the list */ }
            }
            return (created, targets.Take(4).Any(t => t.Item2 != null));
        }

        private static string First(params string[] paths) => paths.FirstOrDefault(File.Exists);
    }
}
