using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;

/// <summary>The smallest ScanResult the reports accept: the parts they read directly are set.</summary>
internal static class Sample
{
    public static ScanResult Scan() => new ScanResult
    {
        ScannedAt = new DateTime(2026, 12, 1, 14, 0, 0),
        Os = new OsInfo { ComputerName = "PC1", Family = "Windows 11", Edition = "Pro", DisplayVersion = "25H2", Build = 26200, Ubr = 100 },
        Language = new LanguageInfo { Detected = "he-IL", Source = "DISM" },
        Hardware = new HardwareInfo { Manufacturer = "Lenovo", Model = "T14", RamGb = 16 },
        Verdict = new Verdict { Headline = "UPDATES AVAILABLE", Summary = "Install updates." },
    };
}
