/*
 * Checks the link building in DownloadCatalog. Office links are built from product id, language
 * and bitness, with the product id URL-escaped. The app list gives different links for Hebrew or
 * English and for 32 or 64 bit. IsTrusted is the host check that every generated link is expected
 * to pass.
 */
using VELNENEX.WinWizard.Services;
using Xunit;

public class DownloadCatalogTests
{
    [Fact]
    public void LanguageAndBitnessPickTheLinks()
    {
        Assert.Equal("https://c2rsetup.officeapps.live.com/c2r/download.aspx?ProductreleaseID=ProPlus2024Retail&platform=x86&language=he-il&version=O16GA",
            DownloadCatalog.OfficeUrl("ProPlus2024Retail", "he-il", x64: false));
        // "a&b c" is escaped to a%26b%20c, so it cannot add query parameters of its own.
        Assert.Contains("ProductreleaseID=a%26b%20c&platform=x64", DownloadCatalog.OfficeUrl("a&b c", "en-us", true));

        var he32 = DownloadCatalog.Apps(hebrew: true, x64: false).ToDictionary(a => a.Name);
        var en64 = DownloadCatalog.Apps(hebrew: false, x64: true).ToDictionary(a => a.Name);
        Assert.EndsWith("os=win&lang=he", he32["Mozilla Firefox"].Url);
        Assert.EndsWith("os=win64&lang=en-US", en64["Mozilla Firefox"].Url);
        Assert.EndsWith("googlechromestandaloneenterprise64.msi", en64["Google Chrome"].Url);
        Assert.EndsWith("TeamViewer_Setup.exe", he32["TeamViewer"].Url);
        // Eight of the 64-bit English entries have Direct set.
        Assert.Equal(8, en64.Values.Count(a => a.Direct));
        Assert.All(he32.Values.Concat(en64.Values), a => Assert.True(DownloadCatalog.IsTrusted(a.Url), a.Url));
        Assert.All(DownloadCatalog.Office, p => Assert.True(DownloadCatalog.IsTrusted(DownloadCatalog.OfficeUrl(p.ProductId, "en-us", true))));
        // Only the 2016 and 2019 families may be marked Retired.
        Assert.All(DownloadCatalog.Office.Where(p => p.Retired), p => Assert.Matches("Office 201[69]", p.Family));
    }

    [Fact]
    public void OnlyHttpsLinksToListedHostsAreTrusted()
    {
        // A link is accepted only over https to a listed host; plain http, a host that merely
        // contains or ends with a listed name, and relative links all fail.
        Assert.True(DownloadCatalog.IsTrusted("https://dl.google.com/x.msi"));
        Assert.False(DownloadCatalog.IsTrusted("http://dl.google.com/x.msi"));
        Assert.False(DownloadCatalog.IsTrusted("https://google.com.evil.example/x.msi"));
        Assert.False(DownloadCatalog.IsTrusted("https://notgoogle.com/x.msi"));
        Assert.False(DownloadCatalog.IsTrusted("/relative/x.msi"));
    }
}
