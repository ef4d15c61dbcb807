using VELNENEX.WinWizard.Services;
using Xunit;

public class NetworkInfoServiceTests
{
    [Fact]
    public void SummaryLinesBecomeReportRows()
    {
        var r = Sample.Scan();
        var wifi = new NetworkAddress { Ip = "10.0.0.5", Adapter = "Wi-Fi", Mac = "AA-BB-CC-DD-EE-FF" };
        r.Network = new NetworkIdentity
        {
            ComputerName = "PC1", JoinLabel = "Workgroup", Domain = "WORKGROUP", User = @"PC1\dana",
            IsLocalAdmin = true, Addresses = { wifi, new NetworkAddress { Ip = "192.168.56.1", Adapter = "VirtualBox" } },
            Primary = wifi, ExternalChecked = true,
        };

        var lines = NetworkInfoService.Summary(r.Network).Split('\n');
        Assert.Equal("PC1", lines[0]);
        Assert.All(lines.Skip(1), l => Assert.Contains(": ", l));

        var text = ReportBuilder.Text(r);
        Assert.Matches(@"Internal IP:\s+10\.0\.0\.5 \(Wi-Fi\)", text);
        Assert.Matches(@"Other IP:\s+192\.168\.56\.1", text);
        Assert.Matches(@"External IP:\s+Offline", text);
        Assert.Matches(@"Local admin:\s+Yes · not elevated", text);
        Assert.Contains("<td>FQDN</td><td>—</td>", ReportBuilder.Html(r));
    }
}
