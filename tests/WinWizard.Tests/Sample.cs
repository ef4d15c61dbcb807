using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

/// <summary>Hand-built inputs shared by the tests.</summary>
internal static class Sample
{
    /// <summary>The smallest ScanResult the reports accept: the parts they read directly are set.</summary>
    public static ScanResult Scan() => new ScanResult
    {
        ScannedAt = new DateTime(2026, 12, 1, 14, 0, 0),
        Os = new OsInfo { ComputerName = "PC1", Family = "Windows 11", Edition = "Pro", DisplayVersion = "25H2", Build = 26200, Ubr = 100 },
        Language = new LanguageInfo { Detected = "he-IL", Source = "DISM" },
        Hardware = new HardwareInfo { Manufacturer = "Lenovo", Model = "T14", RamGb = 16 },
        Verdict = new Verdict { Headline = "UPDATES AVAILABLE", Summary = "Install updates." },
    };

    /// <summary>Release Health rows as Microsoft published them on 2026-10-28.</summary>
    public static ReleaseData Release(bool live) => new ReleaseData
    {
        IsLive = live,
        Source = live ? "Microsoft Windows Release Health (live)" : "Built-in snapshot",
        VerifiedUtc = new DateTime(2026, 10, 28, 0, 0, 0, DateTimeKind.Utc),
        Rows =
        {
            Row("26H2", "2026-09-29", "2028-10-10", "2029-10-09", 26300, 9725),
            Row("25H2", "2025-09-30", "2027-10-12", "2028-10-10", 26200, 9725),
            Row("24H2", "2024-10-01", "End of updates", "2027-10-12", 26100, 9725),
            Row("23H2", "2023-10-31", "End of updates", "2026-11-10", 22631, 7654),
        },
    };

    private static ReleaseRow Row(string version, string available, string endConsumer, string endEnterprise, int build, int ubr) => new ReleaseRow
    {
        Version = version, Availability = DateTime.Parse(available), EndConsumer = endConsumer, EndEnterprise = endEnterprise,
        LatestUpdate = "2026-10 OOB", LatestRevisionDate = new DateTime(2026, 10, 26), Build = build, Ubr = ubr,
    };

    public static OsInfo Windows11(int build, int ubr, string edition = "Professional") => new OsInfo
    {
        ComputerName = "PC1", Family = "Windows 11", Build = build, Ubr = ubr, DisplayVersion = "25H2", Architecture = "x64",
        EditionId = edition, Edition = WindowsCatalog.FriendlyEdition(edition),
        IsEnterpriseClass = WindowsCatalog.IsEnterpriseClass(edition), IsLtsc = WindowsCatalog.IsLtsc(edition),
    };

    /// <summary>A PC that meets every Windows 11 requirement.</summary>
    public static HardwareInfo GoodHardware() => new HardwareInfo
    {
        Firmware = "UEFI", SecureBootEnabled = true, TpmPresent = true, TpmReady = true, TpmVersion = "2.0",
        CpuCores = 8, CpuThreads = 16, CpuMaxMhz = 3200, RamGb = 32, Is64BitOs = true,
        SystemDriveTotalGb = 500, SystemDriveFreeGb = 200, DiskModel = "Samsung 990", DiskType = "NVMe SSD", DiskBus = "NVMe",
        DiskIsUsb = false, PartitionStyle = "GPT",
    };

    public static readonly DateTime Today = new DateTime(2026, 12, 1);
}

/// <summary>Tests that change process-wide state (environment variables) run alone.</summary>
[CollectionDefinition("Environment", DisableParallelization = true)]
public class EnvironmentCollection { }
