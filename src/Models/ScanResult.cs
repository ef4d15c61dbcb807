/*
 * Plain mutable data holders that the scan fills and the UI reads. ScanResult gathers one section
 * per area: OS, language, hardware, release data, pending updates, download link status and the
 * final verdict, plus lists of CheckItem rows. The computed properties on OsInfo and ReleaseRow
 * build their display strings from fields set elsewhere, so those fields must be set before the
 * strings are read. Collection properties without setters start empty and can only be appended to,
 * while settable lists can be replaced. The two enums at the end sit in the Services namespace
 * rather than Models.
 */
using System;
using System.Collections.Generic;
using VELNENEX.WinWizard.Services;

namespace VELNENEX.WinWizard.Models
{
    /// <summary>Everything the UI renders, produced by the scan.</summary>
    public sealed class ScanResult
    {
        public DateTime ScannedAt { get; set; }
        public bool IsAdmin { get; set; }
        public OsInfo Os { get; set; }
        public LanguageInfo Language { get; set; }
        public HardwareInfo Hardware { get; set; }
        public ReleaseData Release { get; set; }
        public UpdateScan Updates { get; set; }
        public LinkStatus EnglishLink { get; set; }
        public LinkStatus HebrewLink { get; set; }
        public Verdict Verdict { get; set; }

        public HardwareScoreResult Score { get; set; }

        /// <summary>Time since the last boot.</summary>
        public TimeSpan? Uptime { get; set; }

        /// <summary>
        /// HealthChecks and StabilityChecks have no initialiser and stay null until assigned,
        /// unlike Compatibility, which starts as an empty list.
        /// </summary>
        public HealthInfo Health { get; set; }

        /// <summary>The health snapshot rendered as check rows.</summary>
        public List<CheckItem> HealthChecks { get; set; }

        public NetworkIdentity Network { get; set; }

        public StabilityInfo Stability { get; set; }

        /// <summary>Stability snapshot rendered as check rows.</summary>
        public List<CheckItem> StabilityChecks { get; set; }

        /// <summary>Compatibility checks rendered as check rows.</summary>
        public List<CheckItem> Compatibility { get; set; } = new List<CheckItem>();
    }

    /// <summary>
    /// The nullable members, such as DiskIsUsb, BiosDate and the TPM and Secure Boot flags, have a
    /// third state, so null stays distinct from false or zero. Errors starts empty and is only
    /// appended to.
    /// </summary>
    public sealed class HardwareInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Cpu { get; set; }
        public int CpuCores { get; set; }
        public int CpuThreads { get; set; }
        public int CpuMaxMhz { get; set; }
        public double RamGb { get; set; }
        public bool Is64BitOs { get; set; }
        public string DiskModel { get; set; }
        public string DiskType { get; set; }
        public string DiskBus { get; set; }
        public bool? DiskIsUsb { get; set; }
        public string PartitionStyle { get; set; }
        public double SystemDriveTotalGb { get; set; }
        public double SystemDriveFreeGb { get; set; }
        public string Firmware { get; set; }
        public DateTime? BiosDate { get; set; }
        public bool? SecureBootEnabled { get; set; }
        public bool? TpmPresent { get; set; }
        public bool? TpmReady { get; set; }
        public string TpmVersion { get; set; }
        public string TpmNote { get; set; }
        public int? PortableOperatingSystem { get; set; }
        public List<string> Errors { get; } = new List<string>();
    }

    public sealed class OsInfo
    {
        public string ComputerName { get; set; }
        public string RegistryProductName { get; set; }
        public string EditionId { get; set; }
        public string Edition { get; set; }
        public string DisplayVersion { get; set; }
        public string BuildLabEx { get; set; }
        public string Architecture { get; set; }
        public int Build { get; set; }
        public int Ubr { get; set; }
        public DateTime? InstallDate { get; set; }
        public DateTime? OriginalInstallDate { get; set; }
        public string Family { get; set; }
        public string FamilyNote { get; set; }
        public bool IsInsiderEnrolled { get; set; }
        public string InsiderChannel { get; set; }
        public bool IsServer { get; set; }
        public bool IsLtsc { get; set; }
        public bool IsEnterpriseClass { get; set; }
        /// <summary>
        /// Joins the two numbers with a dot, so Build 19045 and Ubr 3803 give "19045.3803". Both
        /// default to 0, which gives "0.0" before they are set.
        /// </summary>
        public string FullBuild => Build + "." + Ubr;
        /// <summary>
        /// This is an ordinal prefix test, so the "Windows 11 (pre-release)" family from
        /// DescribeFamily also counts as Windows 11, and a null Family gives false.
        /// </summary>
        public bool IsWindows11 => Family != null && Family.StartsWith("Windows 11", StringComparison.Ordinal);
        /// <summary>
        /// Family "Windows 11" and Edition "Pro" give "Windows 11 Pro". Null parts join as empty
        /// strings rather than throwing.
        /// </summary>
        public string DisplayName => Family + " " + Edition;
    }

    public sealed class LanguageInfo
    {
        public string ApiLanguage { get; set; }
        /// <summary>HKLM InstallLanguage registry value.</summary>
        public string RegistryInstallLanguage { get; set; }
        public string DismLanguage { get; set; }
        public string DismNote { get; set; }
        /// <summary>Current user's UI language.</summary>
        public string CurrentUserUiLanguage { get; set; }
        /// <summary>Best single answer for what this install is actually set to.</summary>
        public string Detected { get; set; }
        /// <summary>Provenance of <see cref="Detected"/>.</summary>
        public string Source { get; set; }
        public string Warning { get; set; }
    }

    public sealed class UpdateScan
    {
        /// <summary>
        /// Completed, Pending and Security default to false and 0, so a scan that never ran shows
        /// zero pending unless Completed or Error is checked.
        /// </summary>
        public bool Completed { get; set; }
        public int Pending { get; set; }
        public int Security { get; set; }
        /// <summary>Present when the scan could not run.</summary>
        public string Error { get; set; }
        public List<string> Titles { get; } = new List<string>();
    }

    public sealed class ReleaseData
    {
        public DateTime VerifiedUtc { get; set; }
        public bool IsLive { get; set; }
        public string Source { get; set; }
        public string FetchError { get; set; }
        /// <summary>
        /// Rows starts as an empty list, which MaxKnownBuild and IsKnownStable handle by falling
        /// back to their local tables.
        /// </summary>
        public List<ReleaseRow> Rows { get; set; } = new List<ReleaseRow>();
    }

    public sealed class ReleaseRow
    {
        public string Version { get; set; }
        public DateTime Availability { get; set; }
        public string EndConsumer { get; set; }
        public string EndEnterprise { get; set; }
        public string LatestUpdate { get; set; }
        public DateTime? LatestRevisionDate { get; set; }
        public int Build { get; set; }
        /// <summary>
        /// Uses the same Build.Ubr format as OsInfo.FullBuild, so equal builds give equal strings.
        /// It reads Ubr at call time, so declaring it before Ubr has no effect.
        /// </summary>
        public string FullBuild => Build + "." + Ubr;
        public int Ubr { get; set; }
    }

    public sealed class LinkStatus
    {
        public string Url { get; set; }
        public bool IsOfficialHost { get; set; }
        /// <summary>
        /// Valid, Expires and SizeBytes are nullable, so each can stay null alongside its set
        /// values.
        /// </summary>
        public bool? Valid { get; set; }
        public DateTime? Expires { get; set; }
        public long? SizeBytes { get; set; }
        public string Message { get; set; }
    }

    public sealed class Verdict
    {
        public VerdictLevel Level { get; set; }
        public string Headline { get; set; }
        public string Summary { get; set; }
        public ReleaseRow CurrentRow { get; set; }
        public ReleaseRow LatestFeature { get; set; }
        public bool IsPreRelease { get; set; }
        /// <summary>
        /// Details and Recommendations start empty and can be added to but never replaced.
        /// </summary>
        public List<string> Details { get; } = new List<string>();
        public List<string> Recommendations { get; } = new List<string>();
    }

    public enum IsoChoice { None, English, Hebrew, Other }

    /// <summary>
    /// UpgradeRequired is the zero value, so a new Verdict's Level starts there until it is
    /// assigned.
    /// </summary>
    public enum VerdictLevel { UpgradeRequired, UpdatesAvailable, UpToDate, Unknown }
}

namespace VELNENEX.WinWizard.Services
{
    public enum SetupKit { Gaming, Office }

    public enum StabilityEventKind { BlueScreen, UnexpectedShutdown, AppCrash }
}
