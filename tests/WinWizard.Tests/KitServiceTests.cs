using System.Text;
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

public class KitServiceTests
{
    [Fact]
    public void ProgressFileIsReadBackAndAnUnreadableOneGivesAFreshReport()
    {
        var runId = Guid.NewGuid().ToString("N");
        var file = KitService.ProgressFile(runId);
        try
        {
            Assert.False(KitService.ReadProgress(runId).Started);     // the script has not written yet

            // As PowerShell's Set-Content -Encoding UTF8 writes it: with a byte-order mark.
            File.WriteAllText(file, "{\"Started\":true,\"Done\":false,\"Current\":\"Steam\",\"Percent\":50,\"NoWinget\":false,\"Installed\":[\"Epic Games Launcher\"],\"Failed\":[],\"RebootNeeded\":true}", new UTF8Encoding(true));
            var p = KitService.ReadProgress(runId);
            Assert.True(p.Started && !p.Done && p.RebootNeeded);
            Assert.Equal(("Steam", 50), (p.Current, p.Percent));
            Assert.Equal(new[] { "Epic Games Launcher" }, p.Installed);
            Assert.Empty(p.Failed);

            File.WriteAllText(file, "{\"Started\":true,\"Done\":fa");
            var torn = KitService.ReadProgress(runId);
            Assert.False(torn.Started);
            Assert.NotNull(torn.Installed);
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void KitScriptsInstallTheirAppsAndReport()
    {
        var gaming = KitService.BuildScript(SetupKit.Gaming, "run1");
        Assert.Contains("$progress = '" + KitService.ProgressFile("run1") + "'", gaming);
        Assert.Contains("& $winget install --id $bare @exact --silent", gaming);
        Assert.Contains("Step 'Valve.Steam' 'Steam'", gaming);
        Assert.Contains("Step 'EpicGames.EpicGamesLauncher' 'Epic Games Launcher'", gaming);
        Assert.Contains("$p.NoWinget = $true", gaming);
        Assert.EndsWith("$p.Done = $true; Save-Progress" + Environment.NewLine, gaming);

        var office = KitService.BuildScript(SetupKit.Office, "run1");
        Assert.Contains("Step 'Google.Chrome' 'Google Chrome'", office);
        Assert.Contains("Step 'Zoom.Zoom' 'Zoom'", office);
    }
}
