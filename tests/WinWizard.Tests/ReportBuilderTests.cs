using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

public class ReportBuilderTests
{
    [Fact]
    public void OneScanGivesATextAndAnEncodedHtmlReport()
    {
        var r = Sample.Scan();
        r.Os.ComputerName = "<b>PC1</b>";
        r.Hardware = Sample.GoodHardware();
        r.Compatibility = Advisor.BuildCompatibility(r.Hardware, true);
        r.Score = HardwareScore.Compute(r.Hardware);
        r.Uptime = TimeSpan.FromHours(3);
        r.Release = Sample.Release(live: false);
        r.Updates = new UpdateScan { Completed = true, Pending = 2, Security = 1, Titles = { "[Security] 2026-11 Cumulative Update" } };
        r.HealthChecks = new List<CheckItem> { new CheckItem("Firewall", "Off: Public", CheckState.Warning, "Turn it on.") };
        r.Stability = new StabilityInfo { Events = new List<StabilityEvent> { new StabilityEvent { Kind = StabilityEventKind.BlueScreen, Time = new DateTime(2026, 11, 30, 9, 5, 0), Detail = "VIDEO_TDR_FAILURE (0x116)" } } };
        r.StabilityChecks = StabilityService.Evaluate(r.Stability, Sample.Today);
        r.Verdict.Recommendations.Add("Install the latest cumulative update.");

        var text = ReportBuilder.Text(r);
        Assert.Contains("  Computer:                      <b>PC1</b>", text);
        Assert.Contains("  Uptime:                        3h 00m (since 2026-12-01 11:00)", text);
        Assert.Contains("  Hardware score:                100 / 100 (Excellent)", text);
        Assert.Contains("  Windows Update (device):       2 pending (1 security / cumulative)", text);
        Assert.Contains("      [Security] 2026-11 Cumulative Update", text);
        Assert.Contains("  Recommended ISO language:      Hebrew", text);
        Assert.Contains("  [WARNING      ] Firewall: Off: Public  (Turn it on.)", text);
        Assert.Contains("      2026-11-30 09:05  Blue screen          VIDEO_TDR_FAILURE (0x116)", text);
        Assert.Contains("  1. Install the latest cumulative update.", text);
        Assert.Contains("Unable to verify latest Windows release - Built-in snapshot", text);

        var html = ReportBuilder.Html(r);
        Assert.Contains("<td>Computer name</td><td>&lt;b&gt;PC1&lt;/b&gt;</td>", html);
        Assert.DoesNotContain("<b>PC1</b>", html);
        Assert.Contains("<li>Install the latest cumulative update.</li>", html);
        Assert.Contains("background:#E8710A\">WARNING</span> Off: Public", html);
    }
}
