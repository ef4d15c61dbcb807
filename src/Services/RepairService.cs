/*
 * The Toolbox page's work: four quick fixes as elevated PowerShell scripts, the Windows product key
 * from the firmware, and the saved Wi-Fi networks with their keys. The fixes exit with 0 when every
 * step worked. Wi-Fi profiles are exported by an elevated netsh into a fresh folder and read back
 * from their XML, which is the same in every Windows language; the folder is deleted once read.
 * Also holds data for a driver's device, class, provider, version and date, and for a drive's free
 * and total gigabytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace VELNENEX.WinWizard.Services
{
    public static class RepairService
    {
        /// <summary>Clears the DNS cache and resets Winsock and TCP/IP; exit 1 when a step failed.</summary>
        public static string FixInternetScript() => string.Join("\n",
            "$failed = 0",
            "ipconfig /flushdns | Out-Null; if ($LASTEXITCODE -ne 0) { $failed++ }",
            "netsh winsock reset | Out-Null; if ($LASTEXITCODE -ne 0) { $failed++ }",
            "netsh int ip reset | Out-Null; if ($LASTEXITCODE -ne 0) { $failed++ }",
            "exit [int]($failed -gt 0)",
            "");

        /// <summary>Deletes the waiting print jobs between stopping and starting the spooler; exit 1 unless it runs again.</summary>
        public static string ClearPrintQueueScript() => string.Join("\n",
            "Stop-Service Spooler -Force -ErrorAction SilentlyContinue",
            "Remove-Item \"$env:SystemRoot\\System32\\spool\\PRINTERS\\*\" -Force -ErrorAction SilentlyContinue",
            "Start-Service Spooler -ErrorAction SilentlyContinue",
            "exit [int]((Get-Service Spooler).Status -ne 'Running')",
            "");

        /// <summary>
        /// Stops the update services, renames the download cache to SoftwareDistribution.old (an
        /// older one is removed first) and starts the services again; exit 1 when the cache could
        /// not be moved.
        /// </summary>
        public static string ResetWindowsUpdateScript() => string.Join("\n",
            "$services = 'wuauserv', 'bits', 'cryptsvc'",
            "Stop-Service $services -Force -ErrorAction SilentlyContinue",
            "$sd = Join-Path $env:SystemRoot 'SoftwareDistribution'",
            "Remove-Item \"$sd.old\" -Recurse -Force -ErrorAction SilentlyContinue",
            "$moved = $true; try { Rename-Item $sd 'SoftwareDistribution.old' -ErrorAction Stop } catch { $moved = $false }",
            "Start-Service $services -ErrorAction SilentlyContinue",
            "exit [int](-not $moved)",
            "");

        /// <summary>
        /// Ends Explorer in this session and waits for Windows to start it again for the signed-in
        /// user, rather than starting it from this elevated script; exit 1 when it does not come back.
        /// </summary>
        public static string RestartTaskbarScript() => string.Join("\n",
            "$session = (Get-Process -Id $PID).SessionId",
            "function Get-Shell { Get-Process explorer -ErrorAction SilentlyContinue | Where-Object SessionId -eq $session }",
            "Get-Shell | Stop-Process -Force -ErrorAction SilentlyContinue; Start-Sleep -Seconds 1",
            "for ($i = 0; $i -lt 20 -and -not (Get-Shell); $i++) { Start-Sleep -Milliseconds 500 }",
            "exit [int](-not (Get-Shell))",
            "");

        /// <summary>The OEM key stored in the firmware with its edition, and the end of the installed key.</summary>
        public static ProductKeyInfo ReadProductKey()
        {
            var service = SystemScanner.Wmi(@"root\cimv2",
                "SELECT OA3xOriginalProductKey, OA3xOriginalProductKeyDescription FROM SoftwareLicensingService").FirstOrDefault();
            var product = SystemScanner.Wmi(@"root\cimv2",
                "SELECT PartialProductKey FROM SoftwareLicensingProduct WHERE ApplicationID = '" + HealthService.WindowsAppId + "' AND PartialProductKey IS NOT NULL").FirstOrDefault();
            return new ProductKeyInfo
            {
                BiosKey = SystemScanner.Str(service?["OA3xOriginalProductKey"]),
                BiosKeyEdition = KeyEdition(SystemScanner.Str(service?["OA3xOriginalProductKeyDescription"])),
                InstalledPartialKey = SystemScanner.Str(product?["PartialProductKey"]),
            };
        }

        /// <summary>
        /// The edition in the firmware key's description, as shown elsewhere: "[4.0] Professional
        /// OEM:DM" gives "Pro" and "[4.0] Core OEM:DM" gives "Home". Null for an empty description.
        /// </summary>
        internal static string KeyEdition(string description)
        {
            var m = Regex.Match(description ?? "", @"^\s*(?:\[[^\]]*\]\s*)?(\S+)");
            return m.Success ? WindowsCatalog.FriendlyEdition(m.Groups[1].Value) : null;
        }

        /// <summary>Exports every saved Wi-Fi profile, key in clear text, into folder.</summary>
        public static string WifiExportScript(string folder) => string.Join("\n",
            "New-Item -ItemType Directory -Force -Path " + UpgradeScript.Q(folder) + " | Out-Null",
            "netsh wlan export profile key=clear folder=" + UpgradeScript.Q(folder) + " | Out-Null",
            "exit 0",
            "");

        /// <summary>The networks exported into folder, by name; the folder is deleted afterwards.</summary>
        public static List<WifiNetwork> ReadWifi(string folder)
        {
            try
            {
                if (!Directory.Exists(folder)) return new List<WifiNetwork>();
                return Directory.GetFiles(folder, "*.xml").Select(f => ParseWlanProfile(File.ReadAllText(f)))
                    .OrderBy(w => w.Name, System.StringComparer.CurrentCultureIgnoreCase).ToList();
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch { }
            }
        }

        /// <summary>
        /// One exported WLAN profile: its name, authentication and key. A key that stayed
        /// protected (encrypted) is not a password and is left out.
        /// </summary>
        internal static WifiNetwork ParseWlanProfile(string xml)
        {
            var root = XDocument.Parse(xml).Root;
            var ns = root.Name.Namespace;
            string Value(string element) => (string)root.Descendants(ns + element).FirstOrDefault();
            var network = new WifiNetwork
            {
                Name = (string)root.Element(ns + "name"),
                Security = Value("authentication"),
                Password = Value("protected") == "false" ? Value("keyMaterial") : null,
            };
            network.PasswordText = network.IsOpen ? "(open network)" : network.Password;
            return network;
        }
    }

    public sealed class DriverInfo
    {
        public string Device { get; set; }
        public string DeviceClass { get; set; }   // Display, Net, Media...
        public string Provider { get; set; }
        public string Version { get; set; }       // driver version
        public System.DateTime? Date { get; set; }
    }
    public sealed class DriveSpace
    {
        public string Name { get; set; }
        public double FreeGb { get; set; }
        public double TotalGb { get; set; }
        /// <summary>
        /// Returns 0 instead of dividing when TotalGb is zero or less; 50 free of 200 gives 25.
        /// </summary>
        public double FreePercent => TotalGb <= 0 ? 0 : FreeGb / TotalGb * 100;
    }
}
