/*
 * Checks that HealthService.Evaluate turns a HealthInfo snapshot into named CheckItems, each with
 * a value, a state and sometimes a note. Summary and Recommendations then condense that list. The
 * first test fills every field with mixed results. The second leaves fields unset to show how
 * missing answers, a null snapshot and combined restart reasons are reported.
 */
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

public class HealthServiceTests
{
    [Fact]
    public void HealthSnapshotBecomesAChecklistAndSummary()
    {
        // The antivirus state built from 0x1000 | 0x10 is expected to yield a warning.
        var h = new HealthInfo
        {
            LicenseStatus = 1, LicenseName = "Windows Pro",
            Antivirus = new List<AntivirusProduct> { HealthService.DecodeProductState("Defender", 0x1000 | 0x10) },
            FirewallPrivate = true, FirewallPublic = false,
            BitLockerOn = false, HasBattery = true, BatteryDesignMwh = 50000, BatteryFullMwh = 35000,
            Disks = new List<PhysicalDiskHealth> { new PhysicalDiskHealth { Name = "NVMe", Health = "Healthy" } },
            Drives = { new DriveSpace { Name = "C:", FreeGb = 50, TotalGb = 200 }, new DriveSpace { Name = "D:", FreeGb = 3, TotalGb = 100 } },
            RebootReasons = { HealthService.FileRenames },
        };
        // Run as admin, so that BitLocker is judged instead of being marked as needing rights.
        var c = HealthService.Evaluate(h, isAdmin: true).ToDictionary(i => i.Name);

        Assert.Equal(CheckState.Ok, c["Windows activation"].State);
        Assert.Equal(("Defender", CheckState.Warning), (c["Antivirus"].Value, c["Antivirus"].State));
        Assert.Equal(("Off: Public", CheckState.Warning), (c["Firewall"].Value, c["Firewall"].State));
        Assert.Equal(CheckState.Warning, c["BitLocker"].State);           // a laptop
        Assert.Equal(CheckState.Ok, c["Disk health"].State);
        Assert.Equal(CheckState.Fail, c["Free space"].State);             // the worst volume counts
        Assert.Equal("D: is almost full - use Optimize to free space.", c["Free space"].Note);
        // 35000 of 50000 mWh design capacity is 70%, low enough for a warning.
        Assert.Equal(("70% of original capacity", CheckState.Warning), (c["Battery"].Value, c["Battery"].State));
        // FileRenames alone makes a restart Recommended, at Info level.
        Assert.Equal(("Recommended", CheckState.Info), (c["Pending restart"].Value, c["Pending restart"].State));

        var list = HealthService.Evaluate(h, true);
        // One Fail (free space) and four warnings: antivirus, firewall, BitLocker and battery.
        Assert.Equal("1 need action · 4 warning(s)", HealthService.Summary(list));
        // This list yields exactly one recommendation.
        Assert.Single(HealthService.Recommendations(list));
    }

    [Fact]
    public void MissingAnswersReadNotCheckedAndSummariesCountStates()
    {
        // An empty but non-null antivirus list reads None registered and fails, while the other
        // unset fields read Not checked or Unknown.
        var empty = HealthService.Evaluate(new HealthInfo { Antivirus = new List<AntivirusProduct>() }, isAdmin: false).ToDictionary(i => i.Name);
        Assert.Equal("Not checked", empty["Windows activation"].Value);
        Assert.Equal(("None registered", CheckState.Fail), (empty["Antivirus"].Value, empty["Antivirus"].State));
        Assert.Equal(CheckState.Unknown, empty["Firewall"].State);
        Assert.Equal("Needs administrator rights.", empty["BitLocker"].Note);
        // Without battery data the Battery check is left out entirely.
        Assert.False(empty.ContainsKey("Battery"));
        Assert.Equal("None", empty["Pending restart"].Value);
        // A null snapshot gives an empty list.
        Assert.Empty(HealthService.Evaluate(null, true));

        // A Windows Update reason next to FileRenames raises the result to Restart required as a
        // warning, and all three firewall profiles off is a Fail.
        var restart = HealthService.Evaluate(new HealthInfo { RebootReasons = { "Windows Update", HealthService.FileRenames }, FirewallPublic = false, FirewallDomain = false, FirewallPrivate = false }, true)
            .ToDictionary(i => i.Name);
        Assert.Equal(("Restart required", CheckState.Warning), (restart["Pending restart"].Value, restart["Pending restart"].State));
        Assert.Equal(CheckState.Fail, restart["Firewall"].State);

        Assert.Equal("Not checked", HealthService.Summary(null));
        // With only Ok items the summary gives the count; an Info item is reported as a note.
        Assert.Equal("All 2 checks OK", HealthService.Summary(new List<CheckItem> { new("a", "", CheckState.Ok), new("b", "", CheckState.Ok) }));
        Assert.Equal("No problems · 1 note(s)", HealthService.Summary(new List<CheckItem> { new("a", "", CheckState.Ok), new("b", "", CheckState.Info) }));
    }
}
