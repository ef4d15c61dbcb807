/*
 * Turns collected hardware, OS and release data into readiness rows, an update verdict and a list
 * of advice strings. BuildCompatibility runs a fixed sequence of per-area checks, and each check
 * maps nullable or zero readings to Ok, Warning, Fail, Info or Unknown. Evaluate walks its cases
 * in a set order: Server, pre-release, Windows 10, LTSC, no data, unlisted build, ended servicing,
 * then newer updates. The first case that matches sets the level through Set and returns through
 * Finish, which appends a note when the release data is not live. ShortSummary and Recommendations
 * read the finished Verdict and branch on its Level and exact Headline strings, so those strings
 * must stay in step with Evaluate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    public static class Advisor
    {
        // ---------------------------------------------------------------------
        // Compatibility
        // ---------------------------------------------------------------------
        public static List<CheckItem> BuildCompatibility(HardwareInfo hw, bool isAdmin)
        {
            // Rows are added in display order, and every check contributes at least one row even
            // when its data is missing.
            var list = new List<CheckItem>();

            list.Add(CheckBootMode(hw));
            list.Add(CheckSecureBoot(hw));
            list.Add(CheckTpm(hw, isAdmin));
            list.Add(CheckCpu(hw));
            list.Add(CheckMemory(hw));
            // CheckDisk returns one row when the drive size is unreadable and two otherwise, so
            // AddRange keeps the list length variable here.
            list.AddRange(CheckDisk(hw));
            // Joins model, type and bus, skipping empty values, the literal "Unknown" and repeats;
            // for example "M", "SSD", "SSD" becomes "M · SSD", and three empty values give an
            // empty string.
            string disk = string.Join(" · ", new[] { hw.DiskModel, hw.DiskType, hw.DiskBus }
                .Where(s => !string.IsNullOrEmpty(s) && s != "Unknown").Distinct());
            // A USB system disk is always a Warning, even when the description is empty; otherwise
            // an empty description is Unknown and any text is Info only.
            list.Add(new CheckItem("System disk",
                string.IsNullOrEmpty(disk) ? "Could not be determined" : disk,
                hw.DiskIsUsb == true ? CheckState.Warning : string.IsNullOrEmpty(disk) ? CheckState.Unknown : CheckState.Info,
                hw.DiskIsUsb == true ? "Windows is running from a USB drive - in-place upgrade is not supported." : null));
            list.Add(CheckPartition(hw));
            // PortableCheck is public and also usable on its own, and it is appended last so the
            // registry flag sits after the disk rows.
            list.Add(PortableCheck(hw));
            return list;
        }

        static CheckItem CheckBootMode(HardwareInfo hw)
        {
            // Exact, case-sensitive match on the firmware string; null or any other text falls to
            // Unknown.
            switch (hw.Firmware)
            {
                case "UEFI": return new CheckItem("Boot mode", "UEFI", CheckState.Ok);
                case "Legacy BIOS":
                    return new CheckItem("Boot mode", "Legacy BIOS (CSM)", CheckState.Warning,
                        "Windows 11 requires UEFI. If the firmware supports UEFI, convert the disk with MBR2GPT and switch boot mode.");
                default:
                    return new CheckItem("Boot mode", "Could not be determined", CheckState.Unknown);
            }
        }

        static CheckItem CheckSecureBoot(HardwareInfo hw)
        {
            // SecureBootEnabled is tri-state, and comparing with true keeps null out of the Ok
            // branch.
            if (hw.SecureBootEnabled == true)
                return new CheckItem("Secure Boot", "Enabled", CheckState.Ok);

            // Disabled on UEFI is only a Warning; a false reading with unknown firmware skips this
            // row and ends as Unknown below.
            if (hw.SecureBootEnabled == false && hw.Firmware == "UEFI")
                return new CheckItem("Secure Boot", "Supported - currently disabled", CheckState.Warning,
                    "Secure Boot capable but turned off. Enable it in UEFI settings; this alone does not make the PC incompatible.");

            // Legacy firmware gives this Warning whenever Secure Boot was not read as enabled,
            // including a null reading.
            if (hw.Firmware == "Legacy BIOS")
                return new CheckItem("Secure Boot", "Unavailable in Legacy BIOS mode", CheckState.Warning, "Becomes available after switching to UEFI.");

            return new CheckItem("Secure Boot", "Could not be determined", CheckState.Unknown);
        }

        static CheckItem CheckTpm(HardwareInfo hw, bool isAdmin)
        {
            // TpmPresent is tri-state: true is handled here, false becomes Fail, and null becomes
            // Unknown at the end.
            if (hw.TpmPresent == true)
            {
                string ver = hw.TpmVersion ?? "unknown version";
                // Counts as 2.0 only when Version.TryParse accepts the text and the major part is
                // at least 2: "2.0" gives true and "1.2" gives false.
                bool v2 = hw.TpmVersion != null && Version.TryParse(hw.TpmVersion, out var v) && v.Major >= 2;
                // Any non-null version that is not v2 fails here, including text that TryParse
                // cannot read; a null version goes on to the readiness checks.
                if (hw.TpmVersion != null && !v2)
                    return new CheckItem("TPM", "Present - version " + ver, CheckState.Fail,
                        "Windows 11 requires TPM 2.0.");
                // Reached only with a null version or a 2.x version, so not-ready is a Warning
                // rather than a Fail.
                if (hw.TpmReady == false)
                    return new CheckItem("TPM", "Present - version " + ver + ", not ready", CheckState.Warning,
                        hw.TpmNote ?? "TPM exists but is disabled or not initialised. Enable it in UEFI settings (PTT / fTPM).");
                if (hw.TpmReady == true)
                    return new CheckItem("TPM", "Present & ready - version " + ver, CheckState.Ok);
                // TpmReady is null here: a known 2.x version is Ok, and a null version stays
                // Unknown.
                return new CheckItem("TPM", "Present - version " + ver, v2 ? CheckState.Ok : CheckState.Unknown, hw.TpmNote);
            }
            if (hw.TpmPresent == false)
                return new CheckItem("TPM", "Not detected", CheckState.Fail,
                    "No TPM found. Check UEFI settings for Intel PTT / AMD fTPM before concluding it is unsupported.");
            // Presence unknown: TpmNote takes priority, and the administrator hint appears only
            // when not elevated.
            return new CheckItem("TPM", "Could not be checked", CheckState.Unknown,
                hw.TpmNote ?? (isAdmin ? null : "Run as administrator."));
        }

        static CheckItem CheckCpu(HardwareInfo hw)
        {
            // A core count of zero or less means the reading failed.
            if (hw.CpuCores <= 0)
                return new CheckItem("Processor", "Could not be determined", CheckState.Unknown);
            // A max clock of 0 counts as unread and does not fail the check: 4 cores, 0 MHz and a
            // 64-bit OS give Ok and show "0.0 GHz". The 64-bit test uses the OS flag.
            bool ok = hw.CpuCores >= 2 && (hw.CpuMaxMhz == 0 || hw.CpuMaxMhz >= 1000) && hw.Is64BitOs;
            return new CheckItem("Processor",
                string.Format("{0} cores / {1} threads, {2:0.0} GHz", hw.CpuCores, hw.CpuThreads, hw.CpuMaxMhz / 1000.0),
                ok ? CheckState.Ok : CheckState.Fail,
                ok ? "Meets core / clock / 64-bit minimum. Microsoft's supported-CPU list is checked by Setup." : "Below Windows 11 minimum (2 cores, 1 GHz, 64-bit).");
        }

        static CheckItem CheckMemory(HardwareInfo hw)
        {
            // Zero or less means the reading failed.
            if (hw.RamGb <= 0)
                return new CheckItem("Memory", "Could not be determined", CheckState.Unknown);
            // The 3.8 GB threshold lets usable memory reported slightly under 4 GB pass: 3.9 is Ok
            // and 3.7 is Fail. "0.#" shows 15.9 GB or 8 GB.
            return new CheckItem("Memory", string.Format("{0:0.#} GB", hw.RamGb),
                hw.RamGb >= 3.8 ? CheckState.Ok : CheckState.Fail,
                hw.RamGb >= 3.8 ? null : "Windows 11 requires 4 GB RAM.");
        }

        static List<CheckItem> CheckDisk(HardwareInfo hw)
        {
            // An unreadable total replaces both the size row and the free-space row with a single
            // Unknown row.
            if (hw.SystemDriveTotalGb <= 0)
                return new List<CheckItem> { new CheckItem("System drive", "Could not be determined", CheckState.Unknown) };
            var size = new CheckItem("System drive size", string.Format("{0:0} GB", hw.SystemDriveTotalGb),
                hw.SystemDriveTotalGb >= 64 ? CheckState.Ok : CheckState.Fail,
                hw.SystemDriveTotalGb >= 64 ? null : "Windows 11 requires 64 GB.");
            double free = hw.SystemDriveFreeGb;
            // 30 GB or more is Ok, 20 to under 30 is Warning, below 20 is Fail: 35 gives Ok, 25
            // gives Warning, 12 gives Fail.
            CheckState freeState = free >= 30 ? CheckState.Ok : free >= 20 ? CheckState.Warning : CheckState.Fail;
            var freeItem = new CheckItem("Free space (system)", string.Format("{0:0.#} GB", free), freeState,
                freeState == CheckState.Ok ? null : "An in-place upgrade needs ~20-30 GB free, plus ~7-9 GB if the ISO is stored on the same drive.");
            // Both are shown, system drive size first.
            return new List<CheckItem> { size, freeItem };
        }

        static CheckItem CheckPartition(HardwareInfo hw)
        {
            // Exact strings "GPT" and "MBR"; any other value is shown as-is, and null is shown as
            // "Unknown".
            if (hw.PartitionStyle == "GPT")
                return new CheckItem("Partition style", "GPT", CheckState.Ok);
            if (hw.PartitionStyle == "MBR")
                return new CheckItem("Partition style", "MBR", CheckState.Warning,
                    "MBR disks boot in Legacy mode. Convert with MBR2GPT for UEFI / Secure Boot.");
            return new CheckItem("Partition style", hw.PartitionStyle ?? "Unknown", CheckState.Unknown);
        }

        // Setup refuses to run when HKLM\SYSTEM\CurrentControlSet\Control\PortableOperatingSystem = 1,
        // unless the system really does run from removable media (Windows To Go).
        public static CheckItem PortableCheck(HardwareInfo hw)
        {
            // The registry value is a nullable int, and null means the value does not exist.
            switch (hw.PortableOperatingSystem)
            {
                case null:
                    return new CheckItem("PortableOperatingSystem", "Not set", CheckState.Ok,
                        "Value not defined - normal for internal installations.");
                case 0:
                    return new CheckItem("PortableOperatingSystem", "0", CheckState.Ok);
                // Value 1 is always a Warning; only the note depends on the disk, and a null
                // DiskIsUsb gets the "Windows thinks" text. This method only reports and changes
                // nothing.
                case 1:
                    return new CheckItem("PortableOperatingSystem", "1 - Windows flagged as portable",
                        CheckState.Warning,
                        hw.DiskIsUsb == true
                            ? "System really runs from USB - value is legitimate."
                            : "Windows thinks it runs from USB (Windows To Go). Setup will refuse to upgrade. Nothing was changed.");
                default:
                    return new CheckItem("PortableOperatingSystem", hw.PortableOperatingSystem.ToString(), CheckState.Warning, "Unexpected value.");
            }
        }

        /// <summary>
        /// Offered only when the disk is known not to be USB; a null DiskIsUsb does not qualify.
        /// </summary>
        public static bool CanOfferPortableFix(HardwareInfo hw)
            => hw.PortableOperatingSystem == 1 && hw.DiskIsUsb == false;

        // ---------------------------------------------------------------------
        // Update status / verdict
        // ---------------------------------------------------------------------
        public static bool IsPreRelease(OsInfo os, ReleaseData release)
        {
            // Builds 20000 to 21999 always count as pre-release, so 21996 returns true before any
            // data lookup.
            if (os.Build >= 20000 && os.Build < 22000) return true;
            // A "prerelease" build tag counts only when the build is not in the known stable list.
            if (os.BuildLabEx != null && os.BuildLabEx.IndexOf("prerelease", StringComparison.OrdinalIgnoreCase) >= 0
                && !WindowsCatalog.IsKnownStable(os.Build, release)) return true;
            // From here on, an unlisted Windows 11 build is pre-release in two cases: it lies
            // below the highest known build, or it lies above it while the data is live. With
            // offline data, a newer build is not flagged.
            if (os.Build >= 22000 && !WindowsCatalog.IsKnownStable(os.Build, release))
            {
                // Below the newest public build but not listed = interim / Beta channel between releases.
                if (os.Build < WindowsCatalog.MaxKnownBuild(release)) return true;
                // Newer than every build in live release data = Insider build.
                if (release != null && release.IsLive) return true;
            }
            return false;
        }

        public static Verdict Evaluate(OsInfo os, ReleaseData release, UpdateScan updates, DateTime today)
        {
            var v = new Verdict();
            // Null release data becomes an empty list, so LatestFeature is null and the Windows 11
            // path reaches the no-data case.
            var rows = release?.Rows ?? new List<ReleaseRow>();
            // The newest row is chosen by Availability date, not by build number.
            v.LatestFeature = rows.OrderByDescending(r => r.Availability).FirstOrDefault();
            v.IsPreRelease = IsPreRelease(os, release);
            string latest = v.LatestFeature != null
                ? "Windows 11 " + v.LatestFeature.Version + " (build " + v.LatestFeature.FullBuild + ")"
                : "the current Windows 11 release";

            // This detail is added before any branch, so it appears in every verdict, including
            // the Server one.
            if (os.IsInsiderEnrolled)
                v.Details.Add("Device is enrolled in the Windows Insider Program (channel: " + (os.InsiderChannel ?? "unknown")
                              + "). Unenroll production machines in Settings > Windows Update > Windows Insider Program.");

            // Returns without Finish, so Server never gets the offline-data note.
            if (os.IsServer)
                return Set(v, VerdictLevel.Unknown, "UPDATE STATUS UNKNOWN", "Windows Server is outside the scope of this tool.");

            // --- Insider / pre-release builds: behind the stable servicing table by design.
            if (v.IsPreRelease)
            {
                // Pre-release is decided before the Windows 10 test, because its build range would
                // otherwise also read as Windows 10.
                Set(v, VerdictLevel.UpgradeRequired, "UPGRADE REQUIRED",
                    "Build " + os.FullBuild + " is a Windows Insider / pre-release build, not part of the stable release channel. " +
                    "Pre-release builds expire and commonly cause app, .NET runtime and shell (Explorer, Win+X) failures.");
                v.Details.Add("Upgrade in place to " + latest + " keeping files and apps.");
                return Finish(v, os, release);
            }

            // --- Windows 10
            if (os.Build < 21996)
            {
                // Builds below 21996 are Windows 10, since 20000 to 21999 already returned above;
                // 19045 arrives here. LTSC is checked first so it never gets the end-of-support
                // verdict.
                if (os.IsLtsc)
                    return Finish(Set(v, VerdictLevel.Unknown, "UPDATE STATUS UNKNOWN",
                        "Windows 10 LTSC follows its own lifecycle - verify the LTSC support date manually."), os, release);
                // The date comes from WindowsCatalog.Windows10EndOfSupport and is formatted
                // yyyy-MM-dd.
                Set(v, VerdictLevel.UpgradeRequired, "UPGRADE REQUIRED",
                    string.Format("{0} {1} (build {2}). Windows 10 reached end of support on {3:yyyy-MM-dd} and no longer receives regular security updates.",
                        os.Family, os.DisplayVersion, os.FullBuild, WindowsCatalog.Windows10EndOfSupport));
                v.Details.Add("Upgrade to " + latest + " - check hardware compatibility first.");
                return Finish(v, os, release);
            }

            // LTSC on Windows 11 stops here, before any lookup in the regular release table.
            if (os.IsLtsc)
                return Finish(Set(v, VerdictLevel.Unknown, "UPDATE STATUS UNKNOWN",
                    "LTSC editions use a separate servicing table. Verify with Windows Update / VLSC."), os, release);

            // Past this check the rows are non-empty, so release is non-null; the later
            // release.IsLive access depends on this.
            if (rows.Count == 0)
                return Finish(Set(v, VerdictLevel.Unknown, "UPDATE STATUS UNKNOWN",
                    "Unable to verify latest Windows release. No release data available."), os, release);

            // Matches on the build only, ignoring UBR; CurrentRow stays null when no row matches,
            // which ShortSummary handles.
            var current = v.CurrentRow = rows.FirstOrDefault(r => r.Build == os.Build);
            if (current == null)
            {
                // A build newer than every row of offline data cannot be judged from that data.
                if (!release.IsLive && os.Build > rows.Max(r => r.Build))
                    return Finish(Set(v, VerdictLevel.Unknown, "UPDATE STATUS UNKNOWN",
                        string.Format("Unable to verify latest Windows release. Build {0} is newer than the data last verified on {1:yyyy-MM-dd}.",
                            os.FullBuild, release.VerifiedUtc.ToLocalTime())), os, release);
                // Any other Windows 11 build missing from the table is treated as out of service.
                Set(v, VerdictLevel.UpgradeRequired, "UPGRADE REQUIRED",
                    string.Format("Windows 11 build {0} ({1}) is no longer listed by Microsoft as a serviced version.", os.Build, os.DisplayVersion));
                v.Details.Add("Upgrade in place to " + latest + ".");
                return Finish(v, os, release);
            }

            // --- Servicing
            string endDate = os.IsEnterpriseClass ? current.EndEnterprise : current.EndConsumer;
            // Enterprise-class editions use the enterprise end date and all others the consumer
            // one. A text containing "End of", or a parsed date before today's date, means
            // servicing has ended.
            DateTime? end = ReleaseInfoService.ParseDate(endDate);
            if ((endDate ?? "").IndexOf("End of", StringComparison.OrdinalIgnoreCase) >= 0
                || (end.HasValue && end.Value.Date < today.Date))
            {
                Set(v, VerdictLevel.UpgradeRequired, "UPGRADE REQUIRED",
                    "Windows 11 " + current.Version + " no longer receives security updates for " + os.Edition + " editions.");
                v.Details.Add("Upgrade in place to " + latest + ".");
                return Finish(v, os, release);
            }
            // Servicing ending within 120 days adds a note but keeps going: ending in 90 days
            // notes and continues, and ending in 200 days adds nothing.
            if (end.HasValue && (end.Value - today).TotalDays <= 120)
                v.Details.Add(string.Format("Servicing for {0} ({1}) ends on {2:yyyy-MM-dd}. Plan the feature update.",
                    current.Version, os.Edition, end));

            // --- A newer version / update exists?
            bool newerFeature = v.LatestFeature != null && v.LatestFeature.Build > current.Build
                                && v.LatestFeature.Availability > current.Availability;
            // Same build, newer revision: a row UBR of 4000 against an installed 3880 means the
            // cumulative update is missing.
            bool missingCumulative = current.Ubr > os.Ubr;          // same release, newer cumulative available
            // The scanner's security count is trusted only after the scan has completed.
            bool winUpdateSaysMore = updates != null && updates.Completed && updates.Security > 0;

            // Any one of the three signals is enough, and each adds its own sentence to the
            // summary.
            if (newerFeature || missingCumulative || winUpdateSaysMore)
            {
                var parts = new List<string>();
                if (newerFeature)
                    parts.Add("A newer feature version is available: " + latest + ". Installed: " + current.Version + ".");
                if (missingCumulative)
                    parts.Add(string.Format("Latest cumulative update for {0} is {1} ({2}, {3:yyyy-MM-dd}); installed {4}.",
                        current.Version, current.FullBuild, current.LatestUpdate, current.LatestRevisionDate, os.FullBuild));
                if (winUpdateSaysMore)
                    parts.Add(string.Format("Windows Update reports {0} pending security / cumulative update(s).", updates.Security));

                // The headline is "UPGRADE RECOMMENDED" only with a newer feature version;
                // ShortSummary and Recommendations compare against these exact strings.
                Set(v, VerdictLevel.UpdatesAvailable, newerFeature ? "UPGRADE RECOMMENDED" : "UPDATES AVAILABLE", string.Join(" ", parts));

                // The table shows a newer revision while a completed scan found nothing pending,
                // so the device has not been offered it yet.
                if (missingCumulative && updates != null && updates.Completed && updates.Pending == 0)
                    v.Details.Add("Windows Update does not offer " + current.FullBuild + " to this device yet. " +
                                  "Out-of-band and optional updates are not always pushed automatically - " +
                                  "use 'Check for updates' and look under 'Optional updates', or install it from the Microsoft Update Catalog.");
                if (newerFeature)
                    v.Details.Add("Microsoft rolls out feature updates gradually - Windows Update may not offer it to this device yet. The ISO is available immediately.");
                return Finish(v, os, release);
            }

            // --- Nothing newer found
            if (!release.IsLive)
                return Finish(Set(v, VerdictLevel.Unknown, "UPDATE STATUS UNKNOWN",
                    string.Format("Unable to verify latest Windows release. Build {0} matches data last verified on {1:yyyy-MM-dd}.",
                        os.FullBuild, release.VerifiedUtc.ToLocalTime())), os, release);

            // Reached only with live data and nothing newer; offline data has already returned as
            // Unknown.
            Set(v, VerdictLevel.UpToDate, "WINDOWS IS UP TO DATE",
                "Windows 11 " + current.Version + " build " + os.FullBuild + " matches the latest release published by Microsoft (" + current.LatestUpdate + ").");
            // A missing or unfinished scan adds a detail but does not lower the UpToDate level.
            if (updates == null || !updates.Completed)
                v.Details.Add("Device-specific Windows Update check " + (updates != null && updates.Error != null ? "unavailable: " + updates.Error : "still running / not performed") + ".");
            return Finish(v, os, release);
        }

        public static string ShortSummary(Verdict v, OsInfo os, UpdateScan updates)
        {
            // Falls back to the word "latest" when there is no feature row or its Version is null.
            string latest = ((v.LatestFeature != null ? v.LatestFeature.Version : null) ?? "latest");
            var current = v.CurrentRow;
            // Counts pending security updates only from a completed scan, and 0 otherwise.
            int security = updates != null && updates.Completed ? updates.Security : 0;
            var parts = new List<string>();
            // Unknown and any other level add nothing here, so the full Summary is returned
            // instead.
            switch (v.Level)
            {
                case VerdictLevel.UpgradeRequired:
                    // Checks pre-release first and then the Windows 10 build range, in the same
                    // order as Evaluate.
                    if (v.IsPreRelease) parts.Add(string.Format("Insider build {0} → upgrade to Windows 11 {1}", os.Build, latest));
                    else if (os.Build < 21996) parts.Add("Windows 10 is out of support → upgrade to Windows 11 " + latest);
                    else parts.Add((current != null ? current.Version : os.DisplayVersion) + " is out of support → upgrade to " + latest);
                    break;
                case VerdictLevel.UpdatesAvailable:
                    if (v.Headline == "UPGRADE RECOMMENDED" && current != null)
                        parts.Add(current.Version + " → " + latest + " available");
                    // Repeats the UBR comparison from Evaluate; a null CurrentRow skips it.
                    if (current != null && current.Ubr > os.Ubr) parts.Add("latest cumulative update missing");
                    if (security > 0) parts.Add(string.Format("{0} security update(s) pending", security));
                    break;
                case VerdictLevel.UpToDate:
                    parts.Add("Windows 11 " + (current != null ? current.Version : null) + " · fully updated");
                    break;
            }
            // With no short parts, the full Summary from Evaluate is used.
            return parts.Count > 0 ? string.Join(" · ", parts) : v.Summary;
        }

        static Verdict Set(Verdict v, VerdictLevel level, string headline, string summary)
        {
            // Set returns the same instance so callers can pass it straight to Finish.
            v.Level = level; v.Headline = headline; v.Summary = summary;
            return v;
        }

        static Verdict Finish(Verdict v, OsInfo os, ReleaseData release)
        {
            // Null release data adds nothing; only loaded data that is not live adds the
            // verification date and source.
            if (release != null && !release.IsLive)
                v.Details.Add(string.Format("Latest release could not be verified online - using data from {0:yyyy-MM-dd} ({1}).",
                    release.VerifiedUtc.ToLocalTime(), release.Source));
            return v;
        }

        // ---------------------------------------------------------------------
        // Recommendations
        // ---------------------------------------------------------------------
        public static List<string> Recommendations(ScanResult r)
        {
            var list = new List<string>();
            var v = r.Verdict;
            var lg = r.Language;
            // IsoName may give null, and the detected code is then used in the ISO text.
            string isoName = LanguageCatalog.IsoName(lg.Detected);

            // UpdatesAvailable with "UPGRADE RECOMMENDED" gets no cumulative-update line here; the
            // upgrade block below covers it. Unknown gets neither line.
            if (v.Level == VerdictLevel.UpToDate)
                list.Add("No upgrade needed. Keep Windows Update enabled.");
            else if (v.Level == VerdictLevel.UpdatesAvailable && v.Headline == "UPDATES AVAILABLE")
                list.Add("Install the latest cumulative update via Windows Update (Settings > Windows Update), then reboot.");

            // An upgrade is either required or recommended, and the recommended case is known only
            // by its headline text.
            bool upgrade = v.Level == VerdictLevel.UpgradeRequired || v.Headline == "UPGRADE RECOMMENDED";
            if (upgrade)
            {
                list.Add("Back up user data (and create an image if possible) before upgrading.");
                // Without a detected language, the advice is to confirm the language first instead
                // of naming an ISO.
                if (lg.Detected != null)
                    list.Add("Download the Windows 11 ISO in " + (isoName ?? lg.Detected) + " - it must match the original language (" + lg.Detected +
                             ") or 'Keep personal files and apps' will not be offered.");
                else
                    list.Add("Confirm the original language with 'DISM /Online /Get-Intl' before downloading the ISO.");
                list.Add("Mount the ISO, run setup.exe, choose 'Keep personal files and apps'. Disconnect unneeded USB drives and suspend BitLocker if enabled.");
            }
            // Added for ARM64 whatever the verdict level is.
            if (r.Os.Architecture == "ARM64")
                list.Add("This is an ARM64 device - the x64 ISO links cannot be used. Download the ARM64 ISO from the Microsoft site.");

            // The edition check runs only when an upgrade is advised.
            if (upgrade && !WindowsCatalog.IncludedInConsumerIso(r.Os.EditionId))
                list.Add(r.Os.Edition + " is not included in the consumer ISO. Use Volume Licensing / Visual Studio media of the same language.");

            var hw = r.Hardware;
            // A null DiskIsUsb also triggers this advice; only a disk known to be USB is excluded.
            if (hw.PortableOperatingSystem == 1 && hw.DiskIsUsb != true)
                list.Add("PortableOperatingSystem = 1 on an internal disk blocks Setup. Back up HKLM\\SYSTEM\\CurrentControlSet\\Control, set the value to 0 and reboot (available in Advanced).");
            if (hw.SecureBootEnabled == false && hw.Firmware == "UEFI")
                list.Add("Enable Secure Boot in UEFI settings.");
            if (hw.TpmPresent == true && hw.TpmReady == false)
                list.Add("Enable / initialise the TPM in UEFI settings (Intel PTT / AMD fTPM).");
            // A zero reading counts as unknown and is skipped: 25 GB free triggers the advice, and
            // 0 does not.
            if (hw.SystemDriveFreeGb > 0 && hw.SystemDriveFreeGb < 30)
                list.Add(string.Format("Free up disk space on the system drive (currently {0:0.#} GB free; 30 GB+ recommended).", hw.SystemDriveFreeGb));
            if (r.Os.IsInsiderEnrolled)
                list.Add("Unenroll the device from the Windows Insider Program.");

            // Health advice is appended after all OS and hardware advice, then the stability
            // advice follows.
            list.AddRange(HealthService.Recommendations(r.HealthChecks));
            list.AddRange(HealthService.Recommendations(r.StabilityChecks));
            return list;
        }
    }
}
