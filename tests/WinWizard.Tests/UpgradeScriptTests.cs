/*
 * Pins the text that UpgradeScript produces. This covers the ISO upgrade script built from a link,
 * a language and two build numbers, the Update Assistant script, and the repair and Windows Update
 * scripts. The tests match fragments and the order of key steps, not whole scripts. Links that
 * fail the checks must throw ArgumentException instead of returning a script.
 */
using VELNENEX.WinWizard.Services;
using Xunit;

public class UpgradeScriptTests
{
    private const string Iso = "https://software.download.prss.microsoft.com/dbazure/Win11_Hebrew_x64.iso?t=abc&P1=1800000000";

    [Fact]
    public void IsoUpgradeScriptCarriesTheLinkLanguageAndBuilds()
    {
        var script = UpgradeScript.Build(Iso, "he-IL", "19045.3803", "26300.9725");
        Assert.Contains("$url = '" + Iso + "'", script);
        Assert.Contains("$lang = 'he-IL'", script);
        Assert.Contains("Installed: 19045.3803   ->   Target: 26300.9725   Language: he-IL", script);
        Assert.Contains("Read-Host '  Type YES to download the ISO and start the upgrade'", script);
        Assert.Contains("if ($free -lt 25)", script);
        // setup.exe is started from the root of the drive held in $drive, with the arguments taken
        // from SetupArguments, so this assert follows any change to that constant.
        Assert.Contains("Start-Process -FilePath \"${drive}:\\setup.exe\" -ArgumentList '" + UpgradeScript.SetupArguments + "'", script);
        Assert.True(script.IndexOf("Type YES") < script.IndexOf("Clean start"), "the confirmation comes before the clean start");

        // The button path asks in the window instead; values are quoted for PowerShell.
        var quiet = UpgradeScript.Build(Iso, "x'y", "1", "2", askYes: false);
        Assert.DoesNotContain("Read-Host", quiet);
        // A single quote inside a value is doubled, which is how PowerShell escapes it within a
        // single-quoted literal.
        Assert.Contains("$lang = 'x''y'", quiet);
    }

    [Fact]
    public void LinksThatFailTheChecksAreRefused()
    {
        // The three links are refused because of another host, plain http, and a path with a ...
        // segment.
        Assert.Throws<ArgumentException>(() => UpgradeScript.Build("https://evil.example/Win11.iso", "en-US", "1", "2"));
        Assert.Throws<ArgumentException>(() => UpgradeScript.Build("http://software.download.prss.microsoft.com/Win11.iso", "en-US", "1", "2"));
        Assert.Throws<ArgumentException>(() => UpgradeScript.Build("https://software.download.prss.microsoft.com/.../Win11.iso", "en-US", "1", "2"));
    }

    [Fact]
    public void AssistantAndRepairScripts()
    {
        var script = UpgradeScript.BuildAssistant("22631.7654", "26300.9725");
        Assert.Contains("$url = '" + UpgradeScript.AssistantUrl + "'", script);
        Assert.Contains("Installed: 22631.7654   ->   Target: 26300.9725", script);
        // The assistant script names the expected publisher and refers to TLS 1.2.
        Assert.Contains("O=Microsoft Corporation", script);
        Assert.Contains("Watch-Setup -FromAssistant", script);
        Assert.Contains("[Net.SecurityProtocolType]::Tls12", script);

        Assert.Contains("DISM /Online /Cleanup-Image /RestoreHealth", UpgradeScript.RepairScript());
        var wu = UpgradeScript.WindowsUpdateScript();
        Assert.Contains("Get-WindowsUpdate -AcceptAll -Install -AutoReboot", wu);
        // -cne compares case-sensitively, so only an uppercase YES gets past the prompt, and that
        // check comes before Install-Module.
        Assert.True(wu.IndexOf("-cne 'YES'") < wu.IndexOf("Install-Module"));
        // Encode's output for a fixed input is pinned exactly.
        Assert.Equal("dABlAHMAdAA=", UpgradeScript.Encode("test"));
    }
}
