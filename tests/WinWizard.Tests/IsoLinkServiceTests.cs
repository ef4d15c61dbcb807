using System.Net;
using System.Net.Sockets;
using VELNENEX.WinWizard.Services;
using Xunit;

public class IsoLinkServiceTests
{
    /// <summary>A loopback server: /live.iso answers 200 with a size, anything else 403.</summary>
    private static HttpListener Serve(out string root)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        root = $"http://127.0.0.1:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(root);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/live.iso" ? 200 : 403;
                ctx.Response.ContentLength64 = ctx.Response.StatusCode == 200 ? 7_000_000_000 : 0;
                ctx.Response.Close();
            }
        });
        return listener;
    }

    [Fact]
    public void CheckTellsALiveLinkFromAnExpiredOne()
    {
        using var server = Serve(out var root);
        var now = DateTime.Now;

        var live = IsoLinkService.Check(root + "live.iso", now);
        Assert.True(live.Valid);
        Assert.Equal(7_000_000_000, live.SizeBytes);
        Assert.False(live.IsOfficialHost);

        var refused = IsoLinkService.Check(root + "old.iso", now);
        Assert.False(refused.Valid);
        Assert.Contains("403", refused.Message);

        // The expiry in the query is judged against the caller's clock, before any request.
        long expiry = new DateTimeOffset(now.AddHours(1)).ToUnixTimeSeconds();
        var expired = IsoLinkService.Check(root + "live.iso?t=x&P1=" + expiry, now.AddHours(2));
        Assert.False(expired.Valid);
        Assert.NotNull(expired.Expires);

        var offline = IsoLinkService.Check("http://127.0.0.1:1/live.iso", now, TimeSpan.FromSeconds(2));
        Assert.Null(offline.Valid);
    }

    [Fact]
    public void OnlyHttpsMicrosoftDownloadHostsAreOfficial()
    {
        Assert.True(IsoLinkService.IsOfficialHost(IsoLinkService.EnglishUrl));
        Assert.True(IsoLinkService.IsOfficialHost("https://software.download.prss.microsoft.com/dbazure/Win11.iso?t=1"));
        Assert.False(IsoLinkService.IsOfficialHost("http://software.download.prss.microsoft.com/dbazure/Win11.iso"));
        Assert.False(IsoLinkService.IsOfficialHost("https://download.microsoft.com.evil.example/Win11.iso"));
        Assert.False(IsoLinkService.IsOfficialHost("https://www.microsoft.com/software-download/windows11"));
        Assert.False(IsoLinkService.IsOfficialHost(null));
    }
}
