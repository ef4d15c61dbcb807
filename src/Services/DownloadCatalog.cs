/*
 * Supplies the download choices: a fixed list of Office Click-to-Run products, a builder for their
 * installer URLs, and a per-call list of vendor downloads whose links depend on the chosen
 * language and architecture. IsTrusted accepts a URL only over HTTPS and only for a host in
 * TrustedHosts or one of its subdomains, and every link built here falls under one of those hosts.
 * Every call to Apps creates fresh AppDownload objects.
 */
using System.Collections.Generic;
namespace VELNENEX.WinWizard.Services
{

/// <summary>Vendor download URLs and Office Click-to-Run products.</summary>
public static class DownloadCatalog
{
    /// <summary>
    /// Entries run from subscriptions to perpetual editions, newest first; the last argument is
    /// true only for the 2019 and 2016 entries, which all carry the support-ended note.
    /// </summary>
    public static readonly IReadOnlyList<OfficeProduct> Office = new[]
    {
        // Microsoft 365 subscriptions
        new OfficeProduct("Microsoft 365","Apps for enterprise","O365ProPlusRetail","E3 / E5 / Business Premium",false),
        new OfficeProduct("Microsoft 365","Apps for business","O365BusinessRetail","Business Standard",false),
        new OfficeProduct("Microsoft 365","Family / Personal","O365HomePremRetail","Home subscriptions",false),
        // Office 2024 perpetual
        new OfficeProduct("Office 2024","Professional Plus","ProPlus2024Retail",null,false),
        new OfficeProduct("Office 2024","Home & Business","HomeBusiness2024Retail",null,false),
        new OfficeProduct("Office 2024","Home","Home2024Retail",null,false),
        new OfficeProduct("Office 2024","Project Professional","ProjectPro2024Retail",null,false),
        new OfficeProduct("Office 2024","Visio Professional","VisioPro2024Retail",null,false),
        // Office 2021 perpetual
        new OfficeProduct("Office 2021","Professional Plus","ProPlus2021Retail",null,false),
        new OfficeProduct("Office 2021","Professional","Professional2021Retail",null,false),
        new OfficeProduct("Office 2021","Home & Business","HomeBusiness2021Retail",null,false),
        new OfficeProduct("Office 2021","Home & Student","HomeStudent2021Retail",null,false),
        new OfficeProduct("Office 2021","Project Professional","ProjectPro2021Retail",null,false),
        new OfficeProduct("Office 2021","Visio Professional","VisioPro2021Retail",null,false),
        // Office 2019/2016: support ended, flagged as unsupported
        new OfficeProduct("Office 2019","Professional Plus","ProPlus2019Retail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2019","Professional","Professional2019Retail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2019","Home & Business","HomeBusiness2019Retail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2019","Home & Student","HomeStudent2019Retail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2019","Project Professional","ProjectPro2019Retail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2019","Visio Professional","VisioPro2019Retail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2016","Professional Plus","ProPlusRetail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2016","Professional","ProfessionalRetail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2016","Home & Business","HomeBusinessRetail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2016","Home & Student","HomeStudentRetail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2016","Project Professional","ProjectProRetail","Support ended Oct 2025",true),
        new OfficeProduct("Office 2016","Visio Professional","VisioProRetail","Support ended Oct 2025",true),
    };

    /// <summary>
    /// Product ID and language are escaped, so a value containing &amp; or a space can't add or
    /// split query parameters; x64 selects platform=x64, otherwise x86. For example,
    /// ProPlus2024Retail with x64 true puts ProductreleaseID=ProPlus2024Retail&amp;platform=x64 in
    /// the query.
    /// </summary>
    public static string OfficeUrl(string productId, string language, bool x64) =>
        $"https://c2rsetup.officeapps.live.com/c2r/download.aspx?ProductreleaseID={System.Uri.EscapeDataString(productId)}&platform={(x64 ? "x64" : "x86")}&language={System.Uri.EscapeDataString(language)}&version=O16GA";
    /// <summary>
    /// Trusted download hosts (the host itself or any subdomain), checked by IsTrusted() over HTTPS only.
    /// </summary>
    public static readonly string[] TrustedHosts =
    {
        "officeapps.live.com", "microsoft.com", "aka.ms",                 // Office C2R + Microsoft endpoints
        "google.com", "mozilla.org",                                      // browsers
        "zoom.us", "anydesk.com", "teamviewer.com", "adobe.com",          // remote-support + Reader
        "7-zip.org", "win-rar.com", "videolan.org", "notepad-plus-plus.org" // utilities
    };
    public static bool IsTrusted(string url) => IsTrusted(url, TrustedHosts);
    /// <summary>
    /// The same HTTPS and host-or-subdomain test against another host list.
    /// </summary>
    internal static bool IsTrusted(string url, string[] hosts) {
        // Relative or unparseable strings are rejected before any host check.
        if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var u)) return false;
        // A plain HTTP link fails even when its host is listed.
        if (u.Scheme != System.Uri.UriSchemeHttps) return false;
        foreach (var h in hosts)
            if (u.Host.Equals(h, System.StringComparison.OrdinalIgnoreCase) || u.Host.EndsWith("." + h, System.StringComparison.OrdinalIgnoreCase))
                return true;
        // No listed host matched.
        return false;
    }
    /// <summary>
    /// hebrew changes only the language of the two browser links that take one; x64 picks the
    /// 64-bit variant for the four entries that have both builds.
    /// </summary>
    public static IReadOnlyList<AppDownload> Apps(bool hebrew, bool x64)
    {
        // Direct is true for the first eight entries and false for the last six. With hebrew true
        // and x64 false, the second link's query ends in os=win&lang=he.
        return new[]
        {
            new AppDownload("Google Chrome","Enterprise MSI · all users",
                x64 ? "https://dl.google.com/dl/chrome/install/googlechromestandaloneenterprise64.msi" : "https://dl.google.com/dl/chrome/install/googlechromestandaloneenterprise.msi",true,"\uE774"),
            new AppDownload("Mozilla Firefox",hebrew ? "Latest · Hebrew" : "Latest · English",
                $"https://download.mozilla.org/?product=firefox-latest-ssl&os=win{(x64?"64":"")}&lang=" + (hebrew?"he":"en-US"),true,"\uE774"),
            new AppDownload("Microsoft Edge","Stable · reinstall / repair",
                $"https://go.microsoft.com/fwlink/?linkid=2108834&Channel=Stable&language={(hebrew?"he":"en")}&brand=M100",true,"\uE774"),
            new AppDownload("Microsoft Teams","Work or school · MSIX",
                "https://go.microsoft.com/fwlink/?linkid=2196106",true,"\uE8F2"),
            new AppDownload("Zoom","Full MSI installer",
                $"https://zoom.us/client/latest/ZoomInstallerFull.msi?archType={(x64?"x64":"x86")}",true,"\uE714"),
            new AppDownload("AnyDesk","Remote support",
                @"https://download.anydesk.com/AnyDesk.exe",true,"\uE703"),
            new AppDownload("TeamViewer","Full client",
                x64 ? @"https://download.teamviewer.com/download/TeamViewer_Setup_x64.exe"
                    : @"https://download.teamviewer.com/download/TeamViewer_Setup.exe",true,"\uE703"),
            new AppDownload("TeamViewer QuickSupport","Run without install",
                x64 ? @"https://download.teamviewer.com/download/TeamViewerQS_x64.exe"
                    : @"https://download.teamviewer.com/download/TeamViewerQS.exe",true,"\uE703"),
            new AppDownload("Adobe Acrobat Reader","PDF reader",
                "https://get.adobe.com/reader/",false,"\uEA90"),
            new AppDownload("7-Zip","Archive manager",
                "https://www.7-zip.org/download.html",false,"\uF012"),
            new AppDownload("WinRAR","Archive manager",
                "https://www.win-rar.com/download.html",false,"\uF012"),
            new AppDownload("VLC media player","Video / audio player",
                "https://www.videolan.org/vlc/download-windows.html",false,"\uE714"),
            new AppDownload("Notepad++","Text / code editor",
                "https://notepad-plus-plus.org/downloads/",false,"\uE70F"),
            new AppDownload("Office Deployment Tool","Volume / custom Office installs",
                "https://aka.ms/odt",false,"\uE90F"),
        };
    }
}
}
