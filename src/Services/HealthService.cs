/*
 * Gathers a read-only snapshot of Windows health into a HealthInfo and grades it into a checklist.
 * Scan runs each probe in turn against WMI, the registry and DriveInfo, and every probe writes
 * only its own fields on the shared HealthInfo. Evaluate then reads that object without touching
 * the machine and emits one CheckItem per area in a fixed order. Summary and Recommendations only
 * read that checklist, so the order is always Scan, Evaluate, then either of them. A probe that
 * throws leaves its fields as they were, and Evaluate reports those areas as Not checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Windows health checks: activation, security products, encryption, disk wear, free space,
    /// battery wear and a pending restart. The things a support call is almost always about.
    /// Read only.
    /// </summary>
    public static class HealthService
    {
        /// <summary>
        /// These names become CheckItem.Name, so they are the labels shown in the checklist and the
        /// prefix of each recommendation line.
        /// </summary>
        public const string Activation  = "Windows activation";
        public const string Antivirus   = "Antivirus";
        public const string Firewall    = "Firewall";
        public const string BitLocker   = "BitLocker";
        public const string DiskHealth  = "Disk health";
        public const string FreeSpace   = "Free space";
        public const string Battery     = "Battery";
        public const string PendingRestart = "Pending restart";

        // Application ID of the Windows OS licence family - the product that carries LicenseStatus.
        internal const string WindowsAppId = "55c92734-d682-4d71-983e-d6ec3f16059f";

        // --------------------------------------------------------------- scan

        /// <summary>Collect everything. WMI queries are individually guarded - a missing provider must
        /// never break the dashboard. Elevation only changes which fields get a value.</summary>
        public static HealthInfo Scan(bool isAdmin)
        {
            // One HealthInfo is filled in place by every probe, and it is returned even if every
            // probe failed.
            var h = new HealthInfo();
            // Each probe is wrapped separately, so a failure in one still lets the later ones run.
            Try(() => ScanActivation(h));
            Try(() => ScanAntivirus(h));
            Try(() => ScanFirewall(h));
            // Without elevation BitLockerOn is never set, and Evaluate then explains that
            // administrator rights are needed.
            if (isAdmin) Try(() => ScanBitLocker(h));
            Try(() => ScanDisks(h));
            Try(() => ScanDrives(h));
            Try(() => ScanBattery(h));
            Try(() => ScanReboot(h));
            return h;
        }

        static void ScanActivation(HealthInfo h)
        {
            // SoftwareLicensingProduct is WMI's own provider, queryable without elevation.
            var o = Wmi("root\\cimv2",
                      "SELECT Name, LicenseStatus FROM SoftwareLicensingProduct " +
                      "WHERE ApplicationID = '" + WindowsAppId + "' AND PartialProductKey IS NOT NULL")
                  .OrderBy(x => ToInt(x["LicenseStatus"]) == 1 ? 0 : 1) // the activated copy first
                  .FirstOrDefault();
            // No matching product leaves both licence fields untouched, which Evaluate reports as
            // Not checked.
            if (o != null)
            {
                // OrderBy is stable, so with no activated copy the first row in query order is
                // used, and its raw status picks a grace or notification text.
                h.LicenseStatus = ToInt(o["LicenseStatus"]);
                h.LicenseName   = Str(o["Name"]);
            }
        }

        /// <summary>
        /// An empty list means Security Center answered with no products, which Evaluate reports as
        /// None registered. A null list means Not checked.
        /// </summary>
        static void ScanAntivirus(HealthInfo h)
        {
            // Enumerate every registered product - there can be two at once (Defender plus Kaspersky...)
            h.Antivirus = Wmi("root\\SecurityCenter2",
                            "SELECT displayName, productState FROM AntiVirusProduct")
                .Select(o => DecodeProductState(Str(o["displayName"]), ToInt(o["productState"])))
                .ToList();
        }

        /// <summary>Unpack the undocumented productState bitmask from SecurityCenter2. Public so the
        /// bit handling can be tested without a live WMI provider.</summary>
        public static AntivirusProduct DecodeProductState(string name, int state) => new AntivirusProduct
        {
            Name     = name ?? "Unknown antivirus",
            Enabled  = (state & 0x1000) != 0, // real-time protection on
            UpToDate = (state & 0x10) == 0    // 0x10 set = definitions out of date
        };

        /// <summary>
        /// Each profile is tri-state: true or false from an integer EnableFirewall value, or null
        /// when the key is missing or the value is not a DWORD.
        /// </summary>
        static void ScanFirewall(HealthInfo h)
        {
            // Read the firewall policy straight from the registry.
            bool? Read(string profile)
            {
                // OpenSubKey returns null for a missing key, and the null-conditional turns that
                // into a null result rather than an exception.
                using (var k = Registry.LocalMachine.OpenSubKey(
                           @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\" + profile))
                    return k?.GetValue("EnableFirewall") is int v ? v != 0 : null;
            }
            // DomainProfile, StandardProfile and PublicProfile are shown to the user as Domain,
            // Private and Public.
            h.FirewallDomain  = Read("DomainProfile");
            h.FirewallPrivate = Read("StandardProfile");
            h.FirewallPublic  = Read("PublicProfile");
        }

        /// <summary>
        /// Example: SystemDirectory C:\Windows\system32 gives the root C:\, which is trimmed to C:
        /// so it matches the DriveLetter format in the WHERE clause.
        /// </summary>
        static void ScanBitLocker(HealthInfo h)
        {
            // Win32_EncryptableVolume is the root\cimv2\Security\MicrosoftVolumeEncryption provider and
            // needs elevation - only the system drive is asked about.
            var sys = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');
            // A status of 2 also ends up false here, so only a confirmed 1 counts as encrypted.
            var o = Wmi(@"root\cimv2\Security\MicrosoftVolumeEncryption",
                      "SELECT ProtectionStatus FROM Win32_EncryptableVolume WHERE DriveLetter = '" + sys + "'")
                .FirstOrDefault();
            // 1 = on, 0 = off, 2 = unknown (e.g. suspended during an update)
            if (o != null) h.BitLockerOn = ToInt(o["ProtectionStatus"]) == 1;
        }

        /// <summary>
        /// If the Storage namespace is missing the query throws, Disks is never assigned, and the
        /// area is reported as Not checked.
        /// </summary>
        static void ScanDisks(HealthInfo h)
        {
            // New-generation storage provider. On Win10/11 it also answers for an encrypted
            // (Device Encryption) drive.
            h.Disks = Wmi(@"root\Microsoft\Windows\Storage",
                        "SELECT FriendlyName, HealthStatus, BusType FROM MSFT_PhysicalDisk")
                .Where(d => ToInt(d["BusType"]) != 7) // BusType 7 = USB: a pendrive is not a disk fault
                .Select(d => new PhysicalDiskHealth
                {
                    Name = Str(d["FriendlyName"]) ?? "Disk",
                    // HealthStatus is a CIM enum that WMI returns as a number:
                    //   0 Healthy / 1 Warning / 2 Unhealthy / 5 Unknown
                    Health = ToInt(d["HealthStatus"]) switch
                    {
                        0 => "Healthy",
                        1 => "Warning",
                        2 => "Unhealthy",
                        _ => "Unknown"
                    }
                })
                .ToList();
        }

        /// <summary>
        /// Only fixed volumes count, so removable and network drives never appear in the free-space
        /// check.
        /// </summary>
        static void ScanDrives(HealthInfo h)
        {
            // The try sits inside the loop, so one volume that throws skips only that volume.
            foreach (var d in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed))
            {
                // Sizes are divided by 1024³ to give gigabytes. For example, 53,687,091,200 free
                // bytes gives FreeGb 50.
                try { if (d.IsReady) h.Drives.Add(new DriveSpace
                {
                    Name    = d.Name.TrimEnd('\\'),
                    FreeGb  = d.AvailableFreeSpace / 1073741824.0,
                    TotalGb = d.TotalSize          / 1073741824.0
                }); }
                catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Detecting a battery also decides whether the unencrypted-drive result is a warning or
        /// just a note.
        /// </summary>
        static void ScanBattery(HealthInfo h)
        {
            // A machine with no Win32_Battery instance is treated as having no battery, and the
            // battery check is left out of the checklist.
            h.HasBattery = Wmi("root\\cimv2", "SELECT Name FROM Win32_Battery").Length > 0;
            // The capacities are left unread on such a machine.
            if (!h.HasBattery) return;
            // The Win32 battery class has no design/full capacity - those come from the ACPI battery
            // provider, in mWh. Guarded separately: older machines expose one but not the other.
            Try(() => h.BatteryDesignMwh = Wmi(@"root\WMI", "SELECT DesignedCapacity FROM BatteryStaticData")
                .Select(o => ToInt(o["DesignedCapacity"])).FirstOrDefault(c => c > 0));
            // Each capacity has its own Try, so if the design query fails the full-charge query
            // still runs.
            Try(() => h.BatteryFullMwh = Wmi(@"root\WMI", "SELECT FullChargedCapacity FROM BatteryFullChargedCapacity")
                .Select(o => ToInt(o["FullChargedCapacity"])).FirstOrDefault(c => c > 0));
            // FirstOrDefault yields 0 when no positive capacity was found, and that 0 is mapped to
            // null so it is never used as a real capacity.
            if (h.BatteryDesignMwh == 0) h.BatteryDesignMwh = null;
            if (h.BatteryFullMwh   == 0) h.BatteryFullMwh   = null;
        }

        /// <summary>
        /// Each reason is added independently, so up to three reasons can be listed together.
        /// </summary>
        static void ScanReboot(HealthInfo h)
        {
            // Only whether the two keys exist matters; their contents are not read.
            var m = Registry.LocalMachine;
            using (var k = m.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending"))
                if (k != null)
                    h.RebootReasons.Add("Windows component servicing");
            // The rename list only counts if it has at least one entry that is not blank.
            using (var k = m.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
                if (k != null)
                    h.RebootReasons.Add("Windows Update");
            // The most common reason on a driver/BIOS box that has not been restarted.
            using (var s = m.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
                if (s?.GetValue("PendingFileRenameOperations") is string[] r && r.Any(x => !string.IsNullOrWhiteSpace(x)))
                    h.RebootReasons.Add(FileRenames);
        }

        /// <summary>"X files waiting to be replaced" - the one pending-restart reason that is usually
        /// just normal update housekeeping rather than a problem, judged separately as a result.</summary>
        public const string FileRenames = "files waiting to be replaced";

        // ------------------------------------------------------------ evaluate

        /// <summary>Turn the raw scan into a coloured checklist. Pure - tested without WMI or a registry.</summary>
        public static List<CheckItem> Evaluate(HealthInfo h, bool isAdmin)
        {
            // The checklist order is fixed: activation, antivirus, firewall, BitLocker, disk
            // health, free space, battery (only with a battery), then restart.
            var c = new List<CheckItem>();
            // A null scan gives an empty list, which Summary shows as Not checked.
            if (h == null) return c;

            // ---------- activation -------------------------------------
            if (h.LicenseStatus == null)
                c.Add(new CheckItem(Activation, "Not checked", CheckState.Unknown, "The licensing service did not answer."));
            else if (h.LicenseStatus == 1)
                c.Add(new CheckItem(Activation, "Activated", CheckState.Ok, h.LicenseName));
            else if (h.LicenseStatus == 0)
                c.Add(new CheckItem(Activation, "Not activated", CheckState.Fail,
                    "Activate Windows with a valid product key or digital license."));
            else
                c.Add(new CheckItem(Activation, LicenseText(h.LicenseStatus.Value), CheckState.Warning,
                    "Windows is in a grace or notification period - activate it soon."));

            // ---------- antivirus --------------------------------------
            if (h.Antivirus == null)
                c.Add(new CheckItem(Antivirus, "Not checked", CheckState.Unknown,
                    "Windows Security Center is not available (e.g. Windows Server)."));
            else
            {
                // Only products with real-time protection on count; their names are listed once each.
                var active = h.Antivirus.Where(a => a.Enabled).ToList();
                // Duplicate names are dropped ignoring case, so two entries for the same product
                // are shown once.
                var named  = string.Join(", ", active.Select(a => a.Name).Distinct(StringComparer.OrdinalIgnoreCase));

                // Definitions only raise a warning when no enabled product is up to date. One
                // current product is enough for Ok.
                if (active.Count == 0)
                    c.Add(new CheckItem(Antivirus, h.Antivirus.Count == 0 ? "None registered" : "Turned off",
                        CheckState.Fail,
                        "No active real-time protection. Turn on Microsoft Defender or the installed antivirus."));
                else if (!active.Any(a => a.UpToDate))
                    c.Add(new CheckItem(Antivirus, named, CheckState.Warning,
                        "Virus definitions are out of date - run an update."));
                else
                    c.Add(new CheckItem(Antivirus, named, CheckState.Ok,
                        "Real-time protection on, definitions up to date."));
            }

            // ---------- firewall ---------------------------------------
            var profiles = new[] { ("Domain", h.FirewallDomain), ("Private", h.FirewallPrivate), ("Public", h.FirewallPublic) };
            // Comparing to false skips null profiles. Example: Domain null, Private true, Public
            // false gives off = [Public], a Warning that reads "Off: Public".
            var off = profiles.Where(p => p.Item2 == false).Select(p => p.Item1).ToList();
            // The firewall is only Not checked when all three profiles are unknown. A single
            // readable profile is enough to grade it.
            if (profiles.All(p => p.Item2 == null)) c.Add(new CheckItem(Firewall, "Not checked", CheckState.Unknown, null));
            else if (off.Count == 0)                c.Add(new CheckItem(Firewall, "On for all networks", CheckState.Ok, null));
            else c.Add(new CheckItem(Firewall, "Off: " + string.Join(", ", off),
                off.Count == 3 ? CheckState.Fail : CheckState.Warning,
                "A third-party firewall may handle this. Otherwise turn Windows Firewall back on."));

            // ---------- BitLocker --------------------------------------
            if (h.BitLockerOn == true) c.Add(new CheckItem(BitLocker, "System drive encrypted", CheckState.Ok,
                "Suspend BitLocker before a BIOS update or Windows upgrade."));
            else if (h.BitLockerOn == false) c.Add(new CheckItem(BitLocker, "System drive not encrypted",
                // On a laptop an unencrypted drive is genuinely exposed; on a desktop it is informational.
                h.HasBattery ? CheckState.Warning : CheckState.Info,
                h.HasBattery ? "A laptop can be lost or stolen - consider turning on device encryption / BitLocker." : "Optional on a desktop that stays in the office."));
            else c.Add(new CheckItem(BitLocker, "Not checked", CheckState.Unknown,
                isAdmin ? "BitLocker is not available on this edition." : "Needs administrator rights."));

            // ---------- disk health ------------------------------------
            if (h.Disks == null || h.Disks.Count == 0) c.Add(new CheckItem(DiskHealth, "Not checked", CheckState.Unknown, null));
            else
            {
                // Unhealthy disks take precedence. Warning disks are only listed when no disk is
                // failing.
                var unhealthy = h.Disks.Where(d => d.Health == "Unhealthy").ToList();
                var warning   = h.Disks.Where(d => d.Health == "Warning").ToList();
                // Only the disks in the winning group are named in the value text.
                if (unhealthy.Count > 0) c.Add(new CheckItem(DiskHealth,
                    string.Join(", ", unhealthy.Select(d => d.Name)) + " - failing", CheckState.Fail,
                    "Back up the data NOW and replace the disk."));
                else if (warning.Count > 0) c.Add(new CheckItem(DiskHealth,
                    string.Join(", ", warning.Select(d => d.Name)) + " - warning", CheckState.Warning,
                    "The disk reports problems. Back up the data and plan a replacement."));
                else c.Add(new CheckItem(DiskHealth,
                    h.Disks.Count == 1 ? "Healthy" : $"{h.Disks.Count} disks healthy", CheckState.Ok,
                    string.Join(", ", h.Disks.Select(d => d.Name))));
            }

            // ---------- free space -------------------------------------
            // Show every volume, not just the system one. The overall state is the WORST volume, so a
            // nearly full data disk is not hidden behind a comfortable C:.
            if (h.Drives.Count == 0) c.Add(new CheckItem(FreeSpace, "Not checked", CheckState.Unknown, null));
            else
            {
                // Rank turns states into numbers and OrderByDescending is stable, so among equally
                // bad volumes the first one listed is named. Example: C: at 40 GB is Ok and D: at
                // 3 GB is Fail, so D: is reported.
                var worst   = h.Drives.Select(d => (d, s: SpaceState(d))).OrderByDescending(x => Rank(x.s)).First();
                // Left-to-right marks keep "27 GB · 9%" reading left to right.
                var summary = "\u200E" + string.Join(" · ", h.Drives.Select(d =>
                    $"{d.Name} {d.FreeGb:0.#} GB free · {d.FreePercent:0}%")) + "\u200E";
                // The Optimize hint is added only when the worst volume is not Ok.
                c.Add(new CheckItem(FreeSpace, summary, worst.s,
                    worst.s == CheckState.Ok ? null : $"{worst.d.Name} is almost full - use Optimize to free space."));
            }

            // ---------- battery ----------------------------------------
            if (h.HasBattery)
            {
                // BatteryHealthPercent is computed by HealthInfo. Null means the wear could not be
                // reported.
                var pct = h.BatteryHealthPercent;
                // Below 60 is Fail, 60 to 79 is Warning and 80 or more is Ok. For example, 72
                // gives a Warning with the shorter-battery-life note.
                if (pct == null) c.Add(new CheckItem(Battery, "Present", CheckState.Unknown,
                    "Wear level not reported by this device."));
                else c.Add(new CheckItem(Battery, $"{pct}% of original capacity", pct < 60 ? CheckState.Fail
                    : pct < 80 ? CheckState.Warning : CheckState.Ok,
                    pct < 60 ? "The battery is worn out - recommend a replacement."
                   : pct < 80 ? "Noticeable wear - shorter battery life." : null));
            }

            // ---------- reboot -----------------------------------------
            bool onlyRenames = h.RebootReasons.All(x => x == FileRenames);
            // All() is true for an empty list, so the Count test must decide first. Example:
            // Windows Update plus file renames gives Restart required as a Warning, while renames
            // alone give Recommended as Info.
            if (h.RebootReasons.Count > 0) c.Add(new CheckItem(PendingRestart,
                onlyRenames ? "Recommended" : "Restart required",
                onlyRenames ? CheckState.Info : CheckState.Warning,
                "Waiting for: " + string.Join(", ", h.RebootReasons) + "."));
            else c.Add(new CheckItem(PendingRestart, "None", CheckState.Ok, null));

            // The caller owns the returned list and passes it to Summary and Recommendations.
            return c;
        }

        /// <summary>
        /// Under 5 GB free always fails. Under 15 GB, or FreePercent under 5, gives a warning.
        /// Example: 4.9 GB is Fail, 10 GB is Warning, 40 GB at 20% is Ok.
        /// </summary>
        public static CheckState SpaceState(DriveSpace d) =>
            d.FreeGb < 5 ? CheckState.Fail : (d.FreeGb < 15 || d.FreePercent < 5 ? CheckState.Warning : CheckState.Ok);

        /// <summary>
        /// Info, Unknown and Ok all rank 0, so only Fail and Warning can change which volume is
        /// worst.
        /// </summary>
        static int Rank(CheckState s) => s == CheckState.Fail ? 2 : (s == CheckState.Warning ? 1 : 0);

        /// <summary>
        /// Evaluate only uses this for statuses other than 0, 1 or null. Any code outside 0 to 6
        /// reads Unknown.
        /// </summary>
        public static string LicenseText(int status) => status switch
        {
            0 => "Not activated",
            1 => "Activated",
            2 => "Grace period (OOB)",
            3 => "Grace period (OOT)",
            4 => "Non-genuine grace",
            5 => "Notification mode",
            6 => "Extended grace",
            _ => "Unknown"
        };

        /// <summary>One line for the dashboard header, so the headline shows health without opening Plus.</summary>
        public static string Summary(List<CheckItem> checks)
        {
            // A null or empty checklist gives a fixed text instead of counts.
            if (checks == null || checks.Count == 0) return "Not checked";
            // Unknown items are not counted in any of these totals.
            int fail = checks.Count(c => c.State == CheckState.Fail);
            int warn = checks.Count(c => c.State == CheckState.Warning);
            int info = checks.Count(c => c.State == CheckState.Info);
            // Notes are only mentioned when nothing failed or warned. Example: eight Ok items with
            // no notes give "All 8 checks OK".
            if (fail + warn == 0) return info > 0 ? $"No problems · {info} note(s)" : $"All {checks.Count(c => c.State == CheckState.Ok)} checks OK";
            // Zero counts are dropped before joining. Example: 1 Fail and 2 Warnings give "1 need
            // action · 2 warning(s)".
            return string.Join(" · ", new[]
            {
                fail > 0 ? $"{fail} need action"    : null,
                warn > 0 ? $"{warn} warning(s)"     : null
            }.Where(s => s != null));
        }

        /// <summary>Concrete next steps for a failed result. Empty when nothing has failed.</summary>
        public static IEnumerable<string> Recommendations(List<CheckItem> checks)
        {
            // This is a lazy iterator, so the checklist is read only when the caller enumerates
            // it. A null list gives an empty sequence.
            if (checks == null) yield break;
            // Example line: "Windows activation: Not activated. Activate Windows with a valid
            // product key or digital license."
            foreach (var c in checks.Where(c => c.State == CheckState.Fail))
                yield return c.Name + ": " + c.Value + "." + (c.Note != null ? " " + c.Note : "");
        }

        // ----------------------------------------------------------- helpers

        /// <summary>WMI must never take the dashboard down.</summary>
        static void Try(Action probe) { try { probe(); } catch { /* optional on this box */ } }

        /// <summary>
        /// Query errors are not caught here; they reach the caller's Try, which drops only that
        /// probe.
        /// </summary>
        static ManagementBaseObject[] Wmi(string scope, string query)
        {
            // ToArray runs inside the using blocks, so every result is read before the searcher and
            // the result collection are disposed.
            using (var s = new ManagementObjectSearcher(scope, query))
            {
                // The 20-second timeout applies to each query separately, so a slow provider
                // delays only its own probe.
                s.Options.Timeout = TimeSpan.FromSeconds(20);
                using (var results = s.Get()) return results.Cast<ManagementBaseObject>().ToArray();
            }
        }

        /// <summary>
        /// Turns null, empty and whitespace-only values into null, so the ?? fallbacks such as
        /// "Disk" or "Unknown antivirus" apply.
        /// </summary>
        static string Str(object o)
        {
            // Example: "  Samsung SSD  " becomes "Samsung SSD".
            var s = o?.ToString()?.Trim();
            return string.IsNullOrEmpty(s) ? null : s;
        }

        /// <summary>
        /// Never throws: a null or unconvertible value becomes 0.
        /// </summary>
        static int ToInt(object o)
        {
            // Callers rely on 0 for a missing value: a missing LicenseStatus reads as not
            // activated and a missing HealthStatus reads as Healthy.
            if (o == null) return 0;
            // If Convert fails, for example on a uint above int.MaxValue, TryParse on the text
            // also fails and the result is 0.
            try { return Convert.ToInt32(o); } catch { return int.TryParse(o.ToString(), out var v) ? v : 0; }
        }
    }
}
