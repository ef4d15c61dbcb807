/*
 * Gathers read-only facts about the running Windows install, its UI language and its hardware into
 * OsInfo, LanguageInfo and HardwareInfo objects. ScanOs and ScanLanguage read registry values
 * through the 64-bit view and a few native calls, then pass the raw values to WindowsCatalog,
 * PcAge and LanguageCatalog for interpretation. ScanHardware runs every probe through Try, so an
 * exception in one area becomes a line in hw.Errors and the later probes still run.
 * IsAdministrator should be called first, because its result decides whether DISM runs and which
 * TPM path is taken. The Str and ToInt helpers turn missing or odd values into null or 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Probes the machine: Windows build, language and hardware facts. Read-only. Everything
    /// degrades to "unknown" rather than throwing, so a failed probe never stops the wizard.
    /// </summary>
    public static class SystemScanner
    {
        /// <summary>Marshal layout of the OSVERSIONINFOEXW struct taken by RtlGetVersion.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the struct's marshalled size before RtlGetVersion reads the struct;
            /// KernelBuild sets it with Marshal.SizeOf.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// Inline buffer of 128 UTF-16 characters, so the fields after it sit at the offsets
            /// the native struct uses.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Returns an NTSTATUS code; KernelBuild treats only 0 as success.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = false)]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX info);

        /// <summary>
        /// nativeMachine receives the machine type of the host, whatever the bitness of this
        /// process.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine);

        /// <summary>
        /// The out value is mapped in ScanHardware: 2 is reported as UEFI, 1 as Legacy BIOS,
        /// anything else as Unknown.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetFirmwareType(out int firmwareType);

        [DllImport("kernel32.dll")]
        private static extern ushort GetSystemDefaultUILanguage();

        [DllImport("kernel32.dll")]
        internal static extern ushort GetUserDefaultUILanguage();

        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// True only when the current token is in the built-in Administrators role; under UAC a
        /// non-elevated admin token reports false, so this answers whether the process is elevated.
        /// </summary>
        public static bool IsAdministrator()
        {
            using (var id = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Returns InstallDate values from each SYSTEM\Setup subkey whose name starts with "Source
        /// OS"; if anything throws midway, the dates already collected are still returned.
        /// </summary>
        private static List<DateTime> PreviousInstallDates(RegistryKey hklm)
        {
            var dates = new List<DateTime>();
            try
            {
                using (var setup = hklm.OpenSubKey(@"SYSTEM\Setup"))
                {
                    // A missing Setup key gives an empty sequence, so the loop is skipped rather
                    // than dereferencing null.
                    var sources = setup?.GetSubKeyNames().Where(n => n.StartsWith("Source OS", StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<string>();
                    foreach (var n in sources)
                    {
                        using (var sub = setup.OpenSubKey(n))
                        {
                            // Only REG_DWORD values arrive as int, so a value stored as another
                            // type is skipped; zero or negative seconds are skipped too.
                            if (sub?.GetValue("InstallDate") is int ts && ts > 0)
                                dates.Add(DateTimeOffset.FromUnixTimeSeconds(ts).LocalDateTime);
                        }
                    }
                }
            }
            catch { /* previous-install values are optional history */ }
            return dates;
        }

        /// <summary>
        /// Fills OsInfo from the registry and native calls; a missing CurrentVersion key leaves cv
        /// null, so every value read from it stays null or 0 instead of throwing.
        /// </summary>
        public static OsInfo ScanOs()
        {
            var os = new OsInfo { ComputerName = Environment.MachineName };

            // The explicit 64-bit view keeps a 32-bit process from being redirected to the WOW64
            // copy of these keys.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var cv = hklm.OpenSubKey(CurrentVersionKey))
            {
                os.RegistryProductName = cv?.GetValue("ProductName") as string;
                os.EditionId = cv?.GetValue("EditionID") as string;
                // DisplayVersion is the modern value; ReleaseId is the legacy fallback.
                os.DisplayVersion = (cv?.GetValue("DisplayVersion") ?? cv?.GetValue("ReleaseId")) as string;
                os.BuildLabEx = cv?.GetValue("BuildLabEx") as string;
                // A missing UBR value becomes 0 through ToInt.
                os.Ubr = ToInt(cv?.GetValue("UBR"));
                // CurrentBuild is read only when CurrentBuildNumber is absent; with neither
                // present regBuild is 0.
                int regBuild = ToInt(cv?.GetValue("CurrentBuildNumber") ?? cv?.GetValue("CurrentBuild"));
                // The kernel build wins; the registry value is used only when RtlGetVersion fails
                // and KernelBuild returns null.
                os.Build = KernelBuild() ?? regBuild;
                // InstallDate holds Unix seconds; when it is absent os.InstallDate keeps its
                // default value, which is still passed to PcAge below.
                if (cv?.GetValue("InstallDate") != null)
                    os.InstallDate = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(cv.GetValue("InstallDate"))).LocalDateTime;
                os.OriginalInstallDate = PcAge.OriginalInstall(os.InstallDate, PreviousInstallDates(hklm));

                // Insider channel: UI\Selection\UIBranch is preferred over Applicability\BranchName.
                using (var applicability = hklm.OpenSubKey(@"SOFTWARE\Microsoft\WindowsSelfHost\Applicability"))
                using (var selection = hklm.OpenSubKey(@"SOFTWARE\Microsoft\WindowsSelfHost\UI\Selection"))
                {
                    // Two sources for the channel: the UI selection is tried first and the
                    // applicability branch name fills in when it is empty.
                    var branchName = applicability?.GetValue("BranchName") as string;
                    var uiBranch   = selection?.GetValue("UIBranch") as string;
                    int enabled    = ToInt(applicability?.GetValue("EnablePreviewBuilds"));
                    // Example: UIBranch "Beta" with BranchName "Dev" gives "Beta"; an empty
                    // UIBranch falls back to "Dev".
                    os.InsiderChannel     = !string.IsNullOrEmpty(uiBranch) ? uiBranch : branchName;
                    // Enrolled needs both a positive EnablePreviewBuilds and a non-empty channel;
                    // a leftover channel name with the flag at 0 reads as not enrolled.
                    os.IsInsiderEnrolled  = enabled > 0 && !string.IsNullOrEmpty(os.InsiderChannel);
                }

                string installType = cv?.GetValue("InstallationType") as string;
                // Only the exact values "Server" or "Server Core" count, compared
                // case-insensitively; "Client" or a missing value gives false.
                os.IsServer = string.Equals(installType, "Server", StringComparison.OrdinalIgnoreCase)
                           || string.Equals(installType, "Server Core", StringComparison.OrdinalIgnoreCase);
            }

            var (family, note) = WindowsCatalog.DescribeFamily(os.Build);
            os.Family = family;
            // Example: build 22631 whose ProductName contains "Windows 10" gets the quirk text
            // appended after any catalog note, separated by a space.
            if (os.Build >= 21996 && os.RegistryProductName != null && os.RegistryProductName.Contains("Windows 10"))
                note = (note == null ? "" : note + " ") + "Registry ProductName reports \"" + os.RegistryProductName + "\" - a known Microsoft quirk; identified by build number.";
            os.FamilyNote = note;
            os.Edition = WindowsCatalog.FriendlyEdition(os.EditionId);
            os.IsEnterpriseClass = WindowsCatalog.IsEnterpriseClass(os.EditionId);
            os.IsLtsc = WindowsCatalog.IsLtsc(os.EditionId);
            os.Architecture = NativeArchitecture();
            // Builds from 20000 to 21999 that WindowsCatalog does not list as stable replace
            // whatever DisplayVersion the registry gave; 22000 and above are never relabelled
            // here.
            if (!WindowsCatalog.IsKnownStable(os.Build) && os.Build < 22000 && os.Build >= 20000) os.DisplayVersion = "Insider / Dev preview";
            // Runs after the preview relabel so that an empty value ends as "n/a" and never as a
            // blank field.
            if (string.IsNullOrEmpty(os.DisplayVersion)) os.DisplayVersion = "n/a";
            return os;
        }

        /// <summary>
        /// The genuine kernel build from ntdll, unaffected by the compatibility shims that can alter
        /// GetVersionEx results.
        /// </summary>
        private static int? KernelBuild()
        {
            try
            {
                // The size field is filled in the initializer so it is set before the native call
                // reads the struct.
                var v = new OSVERSIONINFOEX { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)) };
                // A non-zero status gives null, and the catch does the same if ntdll cannot be
                // bound; ScanOs then falls back to the registry build.
                return RtlGetVersion(ref v) == 0 ? v.dwBuildNumber : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Reports the host CPU architecture even from a 32-bit or emulated process, falling back
        /// to environment variables when IsWow64Process2 fails or returns an unlisted machine type.
        /// </summary>
        private static string NativeArchitecture()
        {
            try
            {
                if (IsWow64Process2(System.Diagnostics.Process.GetCurrentProcess().Handle, out _, out ushort native))
                {
                    switch (native)
                    {
                        case 0x8664: return "x64";
                        case 0xAA64: return "ARM64";
                        case 0x14C:  return "x86";
                    }
                }
            }
            catch (EntryPointNotFoundException) { /* API absent on older Windows */ }
            // PROCESSOR_ARCHITEW6432 is set only inside WOW64 processes and names the native
            // architecture, so it is checked before PROCESSOR_ARCHITECTURE.
            var pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // Only "AMD64" is renamed; any other value is returned as it stands and an absent
            // variable gives "Unknown".
            return pa == "AMD64" ? "x64" : (pa ?? "Unknown");
        }

        // ------------------------------------------------------------------ language

        public static LanguageInfo ScanLanguage(bool isAdmin)
        {
            // Each source sits in its own try so one failing call leaves the other language fields
            // filled.
            var lang = new LanguageInfo();
            try { lang.ApiLanguage = LanguageCatalog.FromLangId(GetSystemDefaultUILanguage()); } catch { }
            try { lang.CurrentUserUiLanguage = LanguageCatalog.FromLangId(GetUserDefaultUILanguage()); } catch { }
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var nls = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\Language"))
                {
                    string hex = nls?.GetValue("InstallLanguage") as string;
                    // InstallLanguage is a hex LANGID string, parsed base 16; for example "0409"
                    // becomes 1033 before LanguageCatalog looks it up.
                    if (!string.IsNullOrEmpty(hex)) lang.RegistryInstallLanguage = LanguageCatalog.FromLangId(Convert.ToInt32(hex, 16));
                }
            }
            catch { }

            // Without admin rights DISM is not started, DismLanguage stays null and the note
            // explains why.
            if (isAdmin) RunDism(lang); else lang.DismNote = "Skipped - DISM requires administrator rights.";

            // Called last, once the API, registry and DISM values are all in place.
            LanguageCatalog.Resolve(lang);
            return lang;
        }

        /// <summary>
        /// Runs dism.exe from the system directory with /English so the label matched by
        /// ParseDismLanguage is in English whatever the UI language; every failure ends up as text
        /// in DismNote.
        /// </summary>
        private static void RunDism(LanguageInfo lang)
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo(
                    Path.Combine(Environment.SystemDirectory, "dism.exe"), "/Online /Get-Intl /English")
                { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using (var p = System.Diagnostics.Process.Start(psi))
                {
                    // Both streams are drained in the background while waiting, so the child cannot
                    // block on a full pipe and the timeout below still applies.
                    var output = p.StandardOutput.ReadToEndAsync();
                    p.StandardError.ReadToEndAsync();
                    // After 60 seconds the process is killed, with any kill error ignored, and
                    // DismLanguage stays null.
                    if (!p.WaitForExit(60000)) { try { p.Kill(); } catch { } lang.DismNote = "DISM timed out."; return; }
                    lang.DismLanguage = ParseDismLanguage(output.Result);
                    // "OK" only when a tag was parsed; otherwise the note carries the exit code.
                    lang.DismNote = lang.DismLanguage != null ? "OK" : $"DISM exit code {p.ExitCode}; language line not found.";
                }
            }
            catch (Exception e) { lang.DismNote = "DISM failed: " + e.Message; }
        }

        /// <summary>
        /// Reads the language tag from DISM's plain-text output, e.g.:
        ///     Default system UI language : en-US
        /// The label is matched case-insensitively.
        /// </summary>
        public static string ParseDismLanguage(string dismOutput)
        {
            // The tag needs a 2-3 letter language part plus at least one subtag of 2-8 letters or
            // digits, so "en-US" matches but a bare "en" does not; null input is treated as empty
            // and gives null.
            var m = Regex.Match(dismOutput ?? "", @"Default system UI language\s*:\s*([A-Za-z]{2,3}(?:-[A-Za-z0-9]{2,8})+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        // ------------------------------------------------------------------ hardware

        /// <summary>
        /// Probes the machine for the details the wizard reports on. Read-only; a probe that fails
        /// records an error rather than stopping the scan.
        /// </summary>
        public static HardwareInfo ScanHardware(bool isAdmin)
        {
            // Set before the probes and not wrapped by Try.
            var hw = new HardwareInfo { Is64BitOs = Environment.Is64BitOperatingSystem };

            // Probe order matters: Firmware must run before Secure Boot, which reads hw.Firmware.
            Try(hw, "Computer system", () =>
            {
                var obj = Wmi(@"root\cimv2", "SELECT Manufacturer, Model, TotalPhysicalMemory FROM Win32_ComputerSystem").FirstOrDefault();
                hw.Manufacturer = Str(obj?["Manufacturer"]);
                hw.Model = Str(obj?["Model"]);
                // Bytes to GiB rounded to one decimal: 17179869184 bytes gives 16.0; a missing
                // object or value gives 0.
                hw.RamGb = Math.Round(Convert.ToDouble(obj?["TotalPhysicalMemory"] ?? 0) / (1024d * 1024 * 1024), 1);
            });

            Try(hw, "Processor", () =>
            {
                var obj = Wmi(@"root\cimv2", "SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed FROM Win32_Processor").FirstOrDefault();
                // Runs of spaces inside the WMI name collapse to single spaces, and a missing name
                // becomes "Unknown".
                hw.Cpu = Regex.Replace(Str(obj?["Name"]) ?? "Unknown", @"\s+", " ").Trim();
                hw.CpuCores = ToInt(obj?["NumberOfCores"]);
                hw.CpuThreads = ToInt(obj?["NumberOfLogicalProcessors"]);
                hw.CpuMaxMhz = ToInt(obj?["MaxClockSpeed"]);
            });

            Try(hw, "System drive", () =>
            {
                // The root of the system directory, such as "C:\", picks the drive that Windows
                // runs from.
                var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
                hw.SystemDriveTotalGb = Math.Round(drive.TotalSize / (1024d * 1024 * 1024), 1);
                // AvailableFreeSpace is the space available to the current user, which can be less
                // than the drive's total free space under quotas.
                hw.SystemDriveFreeGb = Math.Round(drive.AvailableFreeSpace / (1024d * 1024 * 1024), 1);
            });

            Try(hw, "System disk", () => ScanSystemDisk(hw));

            Try(hw, "BIOS date", () =>
            {
                string rd = Str(Wmi(@"root\cimv2", "SELECT ReleaseDate FROM Win32_BIOS").FirstOrDefault()?["ReleaseDate"]);
                // ReleaseDate arrives in the WMI DATETIME string format; when it is missing
                // BiosDate is left unset.
                if (rd != null) hw.BiosDate = ManagementDateTimeConverter.ToDateTime(rd);
            });

            Try(hw, "Firmware", () =>
            {
                // A false return from GetFirmwareType and any value other than 1 or 2 both give
                // "Unknown".
                hw.Firmware = GetFirmwareType(out int type) ? (type == 2 ? "UEFI" : type == 1 ? "Legacy BIOS" : "Unknown") : "Unknown";
            });

            Try(hw, "Secure Boot", () =>
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State"))
                {
                    object v = key?.GetValue("UEFISecureBootEnabled");
                    // 1 means on, any other stored number means off, and a missing value stays
                    // null for the UEFI check below.
                    hw.SecureBootEnabled = v != null ? ToInt(v) == 1 : null;
                }
                // On UEFI firmware a missing value means Secure Boot is off.
                if (hw.SecureBootEnabled == null && hw.Firmware == "UEFI") hw.SecureBootEnabled = false;
            });

            Try(hw, "TPM", () => ScanTpm(hw, isAdmin));

            Try(hw, "PortableOperatingSystem", () =>
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control"))
                {
                    object v = key?.GetValue("PortableOperatingSystem");
                    // Kept as the raw number, or null when the value is absent.
                    hw.PortableOperatingSystem = v != null ? ToInt(v) : null;
                }
            });

            return hw;
        }

        /// <summary>
        /// Follows the system drive letter to MSFT_Partition for its disk number, then queries
        /// MSFT_Disk by Number and MSFT_PhysicalDisk by DeviceId; any exception on that path
        /// switches to the legacy Win32 classes.
        /// </summary>
        private static void ScanSystemDisk(HardwareInfo hw)
        {
            // The system drive letter maps partition to disk through the storage management provider.
            string letter = Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 1);
            try
            {
                // A missing partition throws here, which sends control to the fallback instead of
                // querying a disk number that came from nothing.
                int diskNumber = ToInt((Wmi(@"root\Microsoft\Windows\Storage",
                    $"SELECT DiskNumber FROM MSFT_Partition WHERE DriveLetter = '{letter}'").FirstOrDefault()
                    ?? throw new InvalidOperationException("partition not found"))["DiskNumber"]);
                var disk = Wmi(@"root\Microsoft\Windows\Storage",
                    $"SELECT FriendlyName, PartitionStyle, BusType FROM MSFT_Disk WHERE Number = {diskNumber}").FirstOrDefault();
                var phys = Wmi(@"root\Microsoft\Windows\Storage",
                    $"SELECT FriendlyName, MediaType, BusType FROM MSFT_PhysicalDisk WHERE DeviceId = '{diskNumber}'").FirstOrDefault();

                // The physical disk's name is preferred; the logical disk's name is used when it
                // is absent.
                hw.DiskModel = Str(phys?["FriendlyName"]) ?? Str(disk?["FriendlyName"]);
                // 2 maps to GPT and 1 to MBR; anything else, including 0 from a missing object, is
                // Unknown.
                hw.PartitionStyle = ToInt(disk?["PartitionStyle"]) == 2 ? "GPT" : ToInt(disk?["PartitionStyle"]) == 1 ? "MBR" : "Unknown";

                int bus = ToInt(phys?["BusType"] ?? disk?["BusType"]);
                int media = ToInt(phys?["MediaType"]);
                hw.DiskBus = BusName(bus);
                hw.DiskIsUsb = bus == 7;
                // Order decides overlaps: a USB-attached SSD reads "USB drive" and NVMe is named
                // by bus before media type is checked; for example bus 11 with media 4 gives
                // "SSD".
                hw.DiskType = bus == 7 ? "USB drive"
                            : bus == 17 ? "NVMe SSD"
                            : media == 3 ? "HDD"
                            : media == 4 ? "SSD"
                            : bus == 8 || bus == 15 ? "Virtual / RAID"
                            : "Unknown";
            }
            catch
            {
                // Fall back to the legacy WMI classes when the storage providers are unreachable.
                var part = Wmi(@"root\cimv2", "SELECT Model, InterfaceType, Index FROM Win32_DiskDrive").OrderBy(d => ToInt(d["Index"])).FirstOrDefault();
                // Fallback takes the disk with the lowest Index; its type cannot be told here, so
                // DiskType is always "Unknown".
                hw.DiskModel = Str(part?["Model"]);
                hw.DiskBus = Str(part?["InterfaceType"]);
                hw.DiskIsUsb = hw.DiskBus != null ? hw.DiskBus.Equals("USB", StringComparison.OrdinalIgnoreCase) : null;
                hw.DiskType = "Unknown";
                // GPT when any partition listed by Win32_DiskPartition has a Type starting with
                // "GPT", otherwise MBR.
                bool gpt = Wmi(@"root\cimv2", "SELECT Type FROM Win32_DiskPartition").Any(p => (Str(p["Type"]) ?? "").StartsWith("GPT"));
                hw.PartitionStyle = gpt ? "GPT" : "MBR";
            }
        }

        /// <summary>
        /// Numbers not listed, including 0 from a missing value, give "Unknown".
        /// </summary>
        private static string BusName(int bus)
        {
            switch (bus)
            {
                case 1: return "SCSI";
                case 2: return "ATAPI";
                case 3: return "ATA";
                case 6: return "Fibre Channel";
                case 7: return "USB";
                case 8: return "RAID";
                case 9: return "iSCSI";
                case 10: return "SAS";
                case 11: return "SATA";
                case 12: return "SD";
                case 13: return "MMC";
                case 15: return "File-backed virtual";
                case 16: return "Storage Spaces";
                case 17: return "NVMe";
                case 18: return "SCM";
                case 19: return "UFS";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// With admin rights reads Win32_Tpm for presence, version and readiness; without them, or
        /// when that namespace throws ManagementException, it searches Plug and Play security
        /// devices, which can show presence and version but never readiness.
        /// </summary>
        private static void ScanTpm(HardwareInfo hw, bool isAdmin)
        {
            // The MicrosoftTpm namespace needs administrator rights; standard users fall back to the
            // Plug and Play device list.
            if (isAdmin)
            {
                try
                {
                    using (var scope = new ManagementClass(@"root\cimv2\Security\MicrosoftTpm", "Win32_Tpm", null))
                    using (var instances = scope.GetInstances())
                    {
                        var tpm = instances.Cast<ManagementObject>().FirstOrDefault();
                        // No Win32_Tpm instance is a definite answer: no TPM, not ready, and the
                        // PnP search is skipped.
                        if (tpm == null) { hw.TpmPresent = false; hw.TpmReady = false; return; }
                        hw.TpmPresent = true;
                        // SpecVersion reads like "2.0, 0, 1.59" - the first comma-separated token is the version family.
                        hw.TpmVersion = (Str(tpm["SpecVersion"]) ?? "").Split(',')[0].Trim();
                        bool enabled   = tpm["IsEnabled_InitialValue"]   as bool? ?? false;
                        bool activated = tpm["IsActivated_InitialValue"] as bool? ?? false;
                        // Readiness from the IsReady method when it returns a boolean; otherwise,
                        // or if the call throws, enabled and activated must both be true.
                        try { hw.TpmReady = tpm.InvokeMethod("IsReady", null, null)?["IsReady"] as bool? ?? (enabled && activated); }
                        catch { hw.TpmReady = enabled && activated; }
                        // The note is set only for the disabled case; an enabled but not activated
                        // TPM gets no note.
                        if (!enabled) hw.TpmNote = "TPM is present but disabled in firmware.";
                    }
                    return;
                }
                catch (ManagementException) { /* TPM namespace not present - fall through to the PnP device check */ }
            }

            // The device list is readable without elevation and shows whether a TPM is present.
            var t = Wmi(@"root\cimv2", "SELECT Name, Status FROM Win32_PnPEntity WHERE PNPClass = 'SecurityDevices'")
                .FirstOrDefault(d => (Str(d["Name"]) ?? "").IndexOf("Trusted Platform Module", StringComparison.OrdinalIgnoreCase) >= 0);
            if (t == null)
            {
                // An admin reaches this point only after Win32_Tpm failed, so "no device" is taken
                // as absent; for a standard user it stays unknown with a hint to elevate.
                hw.TpmPresent = isAdmin ? false : null;
                hw.TpmNote = isAdmin ? null : "No TPM device visible. Run as administrator for a definitive TPM check.";
                return;
            }
            hw.TpmPresent = true;
            // The first digit-dot-digit in the device name is taken as the version, so "Trusted
            // Platform Module 2.0" gives "2.0".
            var m = Regex.Match(Str(t["Name"]), @"(\d\.\d)");
            hw.TpmVersion = m.Success ? m.Groups[1].Value : null;
            hw.TpmReady = null;                         // readiness needs more than the device present state
            hw.TpmNote = "TPM readiness requires administrator rights.";
        }

        /// <summary>
        /// Runs one probe and turns any exception into an entry such as "TPM: &lt;message&gt;", so
        /// ScanHardware always continues to the next area.
        /// </summary>
        private static void Try(HardwareInfo hw, string area, Action probe)
        {
            try { probe(); }
            catch (Exception e) { hw.Errors.Add(area + ": " + e.Message); }
        }

        /// <summary>WMI query helper; errors propagate to the caller.</summary>
        internal static ManagementBaseObject[] Wmi(string scope, string query)
        {
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                // Each query gives up after 20 seconds instead of holding the scan.
                searcher.Options.Timeout = TimeSpan.FromSeconds(20);
                // Results are copied into an array before the searcher and the result collection
                // are disposed.
                using (var results = searcher.Get()) return results.Cast<ManagementBaseObject>().ToArray();
            }
        }

        internal static string Str(object o)
        {
            // Whitespace-only or empty text becomes null, so callers can chain with ?? for
            // fallbacks.
            string s = o != null ? o.ToString()?.Trim() : null;
            return string.IsNullOrEmpty(s) ? null : s;
        }

        private static int ToInt(object o)
        {
            if (o == null) return 0;
            // Numbers and numeric strings convert; "abc", null and values outside int range such
            // as a large UInt64 all end as 0.
            try { return Convert.ToInt32(o); } catch { return int.TryParse(o.ToString(), out int v) ? v : 0; }
        }
    }
}
