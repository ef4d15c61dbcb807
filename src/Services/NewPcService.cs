/*
 * Reads and changes the first-setup settings of the New PC page: the Hebrew keyboard and display
 * language, the plugged-in power timeouts, Smart App Control, the two Windows Update options, the
 * clock against internet time and the PC maker. Every read returns what Windows reports now, and
 * every change is either a direct call or a PowerShell script that RunPowerShellAsync runs hidden,
 * elevated when asked, returning the exit code and -1 when the administrator prompt is declined.
 * The text parsing and descriptions are plain functions, apart from the system calls around them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace VELNENEX.WinWizard.Services
{
    public static class NewPcService
    {
        public enum SmartAppState { On, Off, Evaluation, NotAvailable }

        /// <summary>Shell folder of the classic Printers window.</summary>
        private const string PrintersFolder = "shell:::{2227A280-3AEA-1069-A2DE-08002B30309D}";

        private const string CiPolicyKey = @"SYSTEM\CurrentControlSet\Control\CI\Policy";
        private const string UxSettingsKey = @"SOFTWARE\Microsoft\WindowsUpdate\UX\Settings";

        // ------------------------------------------------------------ PowerShell

        /// <summary>
        /// Runs the script hidden and waits for it. Elevated, Windows shows the administrator
        /// prompt; declining it gives -1.
        /// </summary>
        public static Task<int> RunPowerShellAsync(string script, bool elevate) => Task.Run(() =>
        {
            var psi = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, @"WindowsPowerShell\v1.0\powershell.exe"),
                "-NoProfile -NonInteractive -ExecutionPolicy Bypass -WindowStyle Hidden -EncodedCommand " + UpgradeScript.Encode(script))
            {
                // The runas verb needs the shell; the hidden window style keeps either kind out of sight.
                UseShellExecute = elevate,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = elevate ? "runas" : "",
            };
            try
            {
                using (var p = Process.Start(psi))
                {
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Win32Exception) { return -1; }
        });

        // ------------------------------------------------------------ keyboard and language

        /// <summary>True when any language in the user's list is Hebrew, the list Windows adds keyboards from.</summary>
        public static bool HasHebrewKeyboard()
        {
            using (var k = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\User Profile"))
                return (k?.GetValue("Languages") as string[] ?? new string[0])
                    .Any(t => t.StartsWith("he", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user's display language as a tag, never null.</summary>
        public static string DisplayLanguage()
        {
            try { return LanguageCatalog.FromLangId(SystemScanner.GetUserDefaultUILanguage()) ?? "en-US"; }
            catch { return System.Globalization.CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>
        /// Installs Hebrew from Windows Update and makes it the display language of this user,
        /// the welcome screen and new accounts. Exit code 0 means installed and set.
        /// </summary>
        public static string HebrewDisplayScript() => string.Join("\n",
            "$ErrorActionPreference = 'Stop'",
            "try {",
            "  Install-Language -Language he-IL -CopyToSettings | Out-Null",
            "  Set-WinUILanguageOverride -Language he-IL",
            "  $l = Get-WinUserLanguageList",
            "  if (-not ($l | Where-Object { $_.LanguageTag -like 'he*' })) { $l.Add('he-IL'); Set-WinUserLanguageList $l -Force }",
            "  exit 0",
            "} catch { exit 1 }",
            "");

        // ------------------------------------------------------------ time

        /// <summary>
        /// Jerusalem time zone, then a clock sync. Outside a domain the internet time server is set
        /// first; a domain PC keeps its domain's time source.
        /// </summary>
        public static string TimeScript() => string.Join("\n",
            "Set-TimeZone -Id 'Israel Standard Time'",
            "Set-Service w32time -StartupType Automatic",
            "Start-Service w32time -ErrorAction SilentlyContinue",
            "if (-not (Get-CimInstance Win32_ComputerSystem).PartOfDomain) { w32tm /config /manualpeerlist:time.windows.com,0x9 /syncfromflags:manual /update | Out-Null }",
            "w32tm /resync /force | Out-Null",
            "exit $LASTEXITCODE",
            "");

        /// <summary>
        /// How far the local clock is from internet time, positive when it is ahead; null when no
        /// time server answered. The server's Date header is taken at the middle of the round trip.
        /// </summary>
        public static TimeSpan? ClockOffset()
        {
            try
            {
                var sent = DateTime.UtcNow;
                using (var response = Http.HeadRequest("https://www.microsoft.com", TimeSpan.FromSeconds(10)))
                {
                    var received = DateTime.UtcNow;
                    if (response.Headers.Date is not DateTimeOffset server) return null;
                    // The header has whole seconds, so half a second is the best estimate of the rest.
                    return sent + TimeSpan.FromTicks((received - sent).Ticks / 2) - server.UtcDateTime.AddMilliseconds(500);
                }
            }
            catch { return null; }
        }

        // ------------------------------------------------------------ power

        /// <summary>Plugged-in sleep, hibernate and screen-off timeouts in seconds; null when the plan cannot be read.</summary>
        public static (uint, uint, uint)? PluggedInTimeouts()
        {
            var sleep = AcIndex(PowerCfg("/query SCHEME_CURRENT SUB_SLEEP STANDBYIDLE"));
            var hibernate = AcIndex(PowerCfg("/query SCHEME_CURRENT SUB_SLEEP HIBERNATEIDLE"));
            var screen = AcIndex(PowerCfg("/query SCHEME_CURRENT SUB_VIDEO VIDEOIDLE"));
            if (sleep == null || hibernate == null || screen == null) return null;
            return (sleep.Value, hibernate.Value, screen.Value);
        }

        /// <summary>
        /// The plugged-in value out of "powercfg /query" for one setting. Its labels are in the
        /// Windows language, so the numbers are read by order: the AC index and then the DC index
        /// are the last two hex values.
        /// </summary>
        internal static uint? AcIndex(string powercfgOutput)
        {
            var hex = Regex.Matches(powercfgOutput ?? "", @"0x([0-9a-fA-F]{8})\b");
            return hex.Count < 2 ? null : Convert.ToUInt32(hex[hex.Count - 2].Groups[1].Value, 16);
        }

        /// <summary>True when a Win32_Battery exists.</summary>
        public static bool HasBattery()
        {
            try { return SystemScanner.Wmi(@"root\cimv2", "SELECT Name FROM Win32_Battery").Length > 0; }
            catch { return false; }
        }

        /// <summary>Sets the plugged-in sleep, hibernate and screen timeouts to never; battery values are left alone.</summary>
        public static bool SetNeverSleepPluggedIn()
        {
            bool ok = true;
            foreach (var setting in new[] { "standby-timeout-ac", "hibernate-timeout-ac", "monitor-timeout-ac" })
                ok &= PowerCfg("/change " + setting + " 0") != null;
            return ok;
        }

        public static bool NeverSleeps((uint, uint, uint)? ac) =>
            ac is (0, 0, 0);

        /// <summary>0 is "never"; otherwise minutes or hours, as in "30 min" or "1 h 30 min".</summary>
        public static string DescribeTimeout(uint seconds)
        {
            if (seconds == 0) return "never";
            if (seconds < 60) return seconds + " sec";
            uint minutes = seconds / 60;
            if (minutes < 60) return minutes + " min";
            return minutes % 60 == 0 ? minutes / 60 + " h" : minutes / 60 + " h " + minutes % 60 + " min";
        }

        /// <summary>The output of powercfg.exe, or null when it fails.</summary>
        internal static string PowerCfg(string args)
        {
            try
            {
                var psi = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "powercfg.exe"), args)
                { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
                using (var p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(15000);
                    return p.ExitCode == 0 ? output : null;
                }
            }
            catch { return null; }
        }

        // ------------------------------------------------------------ Smart App Control

        /// <summary>VerifiedAndReputablePolicyState: 0 off, 1 on, 2 evaluation; no value means the PC does not have it.</summary>
        public static SmartAppState SmartApp()
        {
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var k = hklm.OpenSubKey(CiPolicyKey))
                    switch (k?.GetValue("VerifiedAndReputablePolicyState"))
                    {
                        case 0: return SmartAppState.Off;
                        case 1: return SmartAppState.On;
                        case 2: return SmartAppState.Evaluation;
                    }
            }
            catch { }
            return SmartAppState.NotAvailable;
        }

        public static string Describe(SmartAppState s) => s switch
        {
            SmartAppState.On => "On – blocks unknown installers",
            SmartAppState.Evaluation => "Evaluation mode – may start blocking installers",
            SmartAppState.Off => "Off – installers are allowed",
            _ => "Not available on this PC",
        };

        /// <summary>Writes the off state and asks Code Integrity to reload its policy where CiTool exists.</summary>
        public static string SmartAppOffScript() => string.Join("\n",
            "Set-ItemProperty -Path 'HKLM:\\" + CiPolicyKey + "' -Name VerifiedAndReputablePolicyState -Value 0 -Type DWord",
            "if (Get-Command CiTool.exe -ErrorAction SilentlyContinue) { CiTool.exe --refresh --json | Out-Null }",
            "exit 0",
            "");

        // ------------------------------------------------------------ Windows Update options

        /// <summary>"Receive updates for other Microsoft products"; null when the setting cannot be read.</summary>
        public static bool? MicrosoftUpdateEnabled() => UxFlag("AllowMUUpdateService");

        /// <summary>"Get the latest updates as soon as they're available"; null when it cannot be read.</summary>
        public static bool? LatestUpdatesEnabled() => UxFlag("IsContinuousInnovationOptedIn");

        /// <summary>Switches on both options, as the PowerShell update run does.</summary>
        public static string MicrosoftUpdateOnScript() => string.Join("\n", UxKeyLine, UpgradeScript.MicrosoftUpdateOn, UpgradeScript.RegisterMicrosoftUpdate, "");

        public static string LatestUpdatesOnScript() => string.Join("\n", UxKeyLine, UpgradeScript.LatestUpdatesOn, "");

        /// <summary>Creates the settings key only when it is missing, so the values already in it stay.</summary>
        private const string UxKeyLine = "$ux = 'HKLM:\\" + UxSettingsKey + "'; if (-not (Test-Path $ux)) { New-Item -Path $ux -Force | Out-Null }";

        private static bool? UxFlag(string name)
        {
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var k = hklm.OpenSubKey(UxSettingsKey))
                    return k?.GetValue(name) is int v && v == 1;
            }
            catch { return null; }
        }

        // ------------------------------------------------------------ printers

        public static void OpenClassicPrinters() =>
            Process.Start(new ProcessStartInfo("explorer.exe", PrintersFolder) { UseShellExecute = true });

        public static void CreatePrintersShortcut() =>
            CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Printers.lnk"),
                "explorer.exe", PrintersFolder);

        /// <summary>Writes a .lnk file through the Windows Script Host shell object.</summary>
        internal static void CreateShortcut(string path, string target, string arguments = null)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
            dynamic link = shell.CreateShortcut(path);
            link.TargetPath = target;
            if (arguments != null) link.Arguments = arguments;
            link.Save();
        }

        // ------------------------------------------------------------ PC maker

        /// <summary>The maker's app, support page, model family and serial; never null.</summary>
        public static VendorInfo DetectVendor(string manufacturer, string model)
        {
            var v = Vendor(manufacturer);
            v.Family = model;
            try
            {
                v.Serial = SystemScanner.Str(SystemScanner.Wmi(@"root\cimv2", "SELECT SerialNumber FROM Win32_BIOS").FirstOrDefault()?["SerialNumber"]);
                // Lenovo's model is a machine type such as 21AH; the product version holds the name.
                if (v.Brand == "Lenovo")
                    v.Family = SystemScanner.Str(SystemScanner.Wmi(@"root\cimv2", "SELECT Version FROM Win32_ComputerSystemProduct").FirstOrDefault()?["Version"]) ?? model;
            }
            catch { }
            // Virtual machines and home-built PCs report placeholders rather than a serial.
            if (v.Serial != null && Regex.IsMatch(v.Serial, "^(0+|To be filled.*|Default string|System Serial Number)$", RegexOptions.IgnoreCase)) v.Serial = null;
            return v;
        }

        /// <summary>Known makers by the manufacturer text; Brand stays null for any other.</summary>
        private static VendorInfo Vendor(string manufacturer)
        {
            string m = (manufacturer ?? "").ToLowerInvariant();
            VendorApp App(string name, string id) => new VendorApp { Name = name, StoreId = id };
            if (m.Contains("lenovo"))
                return new VendorInfo { Brand = "Lenovo", Primary = App("Lenovo Vantage", "9WZDNCRFJ4MV"), Secondary = App("Lenovo Commercial Vantage", "9NR5B8GVVM13"), SupportUrl = "https://pcsupport.lenovo.com" };
            if (m.Contains("asus"))
                return new VendorInfo { Brand = "ASUS", Primary = App("MyASUS", "9N7R5S6B0ZZH"), SupportUrl = "https://www.asus.com/support/" };
            if (m.Contains("microsoft"))
                return new VendorInfo { Brand = "Microsoft Surface", Primary = App("Surface", "9WZDNCRFJB8P"), SupportUrl = "https://support.microsoft.com/surface" };
            if (m.Contains("hewlett") || m == "hp" || m.StartsWith("hp "))
                return new VendorInfo { Brand = "HP", SupportUrl = "https://support.hp.com/drivers" };
            if (m.Contains("dell"))
                return new VendorInfo { Brand = "Dell", SupportUrl = "https://www.dell.com/support/home" };
            if (m.Contains("acer"))
                return new VendorInfo { Brand = "Acer", SupportUrl = "https://www.acer.com/support" };
            if (m.Contains("micro-star") || m == "msi")
                return new VendorInfo { Brand = "MSI", SupportUrl = "https://www.msi.com/support" };
            return new VendorInfo();
        }
    }
}
