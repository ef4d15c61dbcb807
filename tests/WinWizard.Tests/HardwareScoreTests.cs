/*
 * Checks HardwareScore's points, grade and tips on Sample.GoodHardware and on hand-built readings,
 * and checks PcAge's choice of start date and its age text.
 */
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

public class HardwareScoreTests
{
    [Fact]
    public void StrongAndWeakPcsScoreAtTheEnds()
    {
        var strong = HardwareScore.Compute(Sample.GoodHardware());
        Assert.Equal((100, "Excellent"), (strong.Score, strong.Grade));
        Assert.Equal(new[] { "Hardware is in great shape - no upgrade needed." }, strong.Tips);

        // A slow dual-core CPU, 4 GB RAM, an HDD with 10 of 500 GB free and Legacy BIOS give
        // 2+6+5+1+0 = 14 points, graded Weak with five tips.
        var weak = HardwareScore.Compute(new HardwareInfo
        {
            CpuCores = 2, CpuThreads = 2, CpuMaxMhz = 1500, RamGb = 4, DiskType = "HDD",
            SystemDriveTotalGb = 500, SystemDriveFreeGb = 10, Firmware = "Legacy BIOS",
        });
        Assert.Equal(new[] { 2, 6, 5, 1, 0 }, weak.Parts.Select(p => p.Points));
        Assert.Equal((14, "Weak"), (weak.Score, weak.Grade));
        Assert.Equal(5, weak.Tips.Count);
        Assert.Equal("Legacy", weak.Parts.Last().Value);

        // Unknown readings score in the middle rather than zero.
        Assert.Equal(new[] { 12, 10, 12, 5, 0 }, HardwareScore.Compute(new HardwareInfo()).Parts.Select(p => p.Points));
        // The empty-reading parts above sum to 39; Grade also maps a bare score such as 84
        // straight to its label.
        Assert.Equal("Good", HardwareScore.Grade(84));
    }

    [Fact]
    public void PcAgeCountsFromTheEarliestPlausibleDate()
    {
        var now = new DateTime(2026, 12, 1);
        // Since picks the earlier of two plausible dates.
        Assert.Equal(new DateTime(2019, 3, 10), PcAge.Since(new DateTime(2019, 3, 10), new DateTime(2020, 1, 1), now));
        // Dates before 2005 and in the future are ignored.
        Assert.Equal(new DateTime(2020, 1, 1), PcAge.Since(new DateTime(2030, 1, 1), new DateTime(2020, 1, 1), now));
        // When neither date is plausible the result is null.
        Assert.Null(PcAge.Since(new DateTime(2001, 1, 1), null, now));

        // Seven years and eight whole months separate these dates; the leftover days are dropped.
        Assert.Equal("7 yrs 8 mo", PcAge.Format(new DateTime(2019, 3, 10), now));
        Assert.Equal("1 yr", PcAge.Format(new DateTime(2025, 12, 1), now));
        // Less than a month reads <1 mo.
        Assert.Equal("<1 mo", PcAge.Format(new DateTime(2026, 11, 20), now));
        // OriginalInstall takes the earliest plausible date among the current install and the
        // listed ones, skipping the one before 2005.
        Assert.Equal(new DateTime(2018, 1, 1), PcAge.OriginalInstall(new DateTime(2024, 5, 5), new[] { new DateTime(2018, 1, 1), new DateTime(1990, 1, 1) }));
    }
}
