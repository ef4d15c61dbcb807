using VELNENEX.WinWizard.Services;
using Xunit;

public class ReleaseInfoServiceTests
{
    private const string Page = @"<html><body>
<div id=""servicing-channels""><table class=""any"">
<tr><th>Version</th><th>Servicing option</th><th>Availability date</th><th>End (Home/Pro)</th><th>End (Enterprise)</th><th>Latest update</th><th>Latest revision date</th><th>Latest build</th></tr>
<tr><td>26H2</td><td>General Availability Channel</td><td>2026-09-29</td><td>2028-10-10</td>
    <td>2029-10-09</td><td>2026-10 <b>OOB</b><sup>1</sup></td><td>2026-10-26</td><td>26300.9725</td></tr>
<tr><td>24H2</td><td>GA</td><td>2024-10-01</td><td>End of updates</td><td>2027-10-12</td><td>2026-10 B &amp; C</td><td></td><td>26100.9725</td></tr>
<tr><td>Broken</td><td>GA</td><td>2024-10-01</td><td>x</td><td>x</td><td>x</td><td>x</td><td>26100</td></tr>
</table></div>
<table><tr><td>1</td><td>2</td><td>3</td><td>4</td><td>5</td><td>6</td><td>7</td><td>9.9</td></tr></table>
</body></html>";

    [Fact]
    public void ServicingTableRowsBecomeReleaseRows()
    {
        var rows = ReleaseInfoService.ParseServicingTable(Page);

        Assert.Equal(new[] { "26H2", "24H2" }, rows.Select(r => r.Version));
        var latest = rows[0];
        Assert.Equal(new DateTime(2026, 9, 29), latest.Availability);
        Assert.Equal("2029-10-09", latest.EndEnterprise);
        // Markup and footnote markers are stripped, entities decoded.
        Assert.Equal("2026-10 OOB", latest.LatestUpdate);
        Assert.Equal("2026-10 B & C", rows[1].LatestUpdate);
        Assert.Equal((26300, 9725), (latest.Build, latest.Ubr));
        Assert.Null(rows[1].LatestRevisionDate);

        Assert.Empty(ReleaseInfoService.ParseServicingTable("<table><tr><td>no anchor</td></tr></table>"));
        Assert.Empty(ReleaseInfoService.ParseServicingTable(null));
    }

    [Fact]
    public void OnlyIsoDatesParse()
    {
        Assert.Equal(new DateTime(2026, 10, 26), ReleaseInfoService.ParseDate(" 2026-10-26 "));
        Assert.Null(ReleaseInfoService.ParseDate("26/10/2026"));
        Assert.Null(ReleaseInfoService.ParseDate(null));
    }
}
