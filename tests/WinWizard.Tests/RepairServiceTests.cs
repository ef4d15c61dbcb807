using VELNENEX.WinWizard.Services;
using Xunit;

public class RepairServiceTests
{
    private const string Ns = "http://www.microsoft.com/networking/WLAN/profile/v1";

    private static string Profile(string name, string auth, string sharedKey) =>
        $"<?xml version=\"1.0\"?>\r\n<WLANProfile xmlns=\"{Ns}\"><name>{name}</name><SSIDConfig><SSID><name>{name}</name></SSID></SSIDConfig>" +
        $"<MSM><security><authEncryption><authentication>{auth}</authentication><useOneX>false</useOneX></authEncryption>{sharedKey}</security></MSM></WLANProfile>";

    [Fact]
    public void ExportedWifiProfilesBecomeNetworksWithTheirKeys()
    {
        var folder = Directory.CreateTempSubdirectory("ww-wifi-").FullName;
        File.WriteAllText(Path.Combine(folder, "Wi-Fi-Home.xml"), Profile("Home-5G", "WPA2PSK",
            "<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>s3cret &amp; pass</keyMaterial></sharedKey>"));
        File.WriteAllText(Path.Combine(folder, "Wi-Fi-Cafe.xml"), Profile("Cafe Free", "open", ""));
        File.WriteAllText(Path.Combine(folder, "Wi-Fi-Office.xml"), Profile("Office", "WPA2PSK",
            "<sharedKey><keyType>passPhrase</keyType><protected>true</protected><keyMaterial>01000000D08C9DDF0115D1118C7A00C04FC297EB</keyMaterial></sharedKey>"));
        File.WriteAllText(Path.Combine(folder, "Wi-Fi-Work.xml"), Profile("Work", "WPA2", ""));   // 802.1X: no shared key

        var networks = RepairService.ReadWifi(folder);

        Assert.Equal(new[] { "Cafe Free", "Home-5G", "Office", "Work" }, networks.Select(n => n.Name));
        Assert.Equal(("s3cret & pass", "WPA2PSK"), (networks[1].Password, networks[1].Security));
        Assert.Equal("s3cret & pass", networks[1].PasswordText);
        Assert.True(networks[0].IsOpen);
        Assert.Equal("(open network)", networks[0].PasswordText);
        Assert.Null(networks[2].Password);                      // a key still encrypted is no password
        Assert.All(networks.Skip(2), n => Assert.Null(n.PasswordText));   // secured, so not "(open network)"
        Assert.False(Directory.Exists(folder));                // nothing stays on disk
        Assert.Empty(RepairService.ReadWifi(folder));          // netsh wrote nothing (declined or no Wi-Fi)
    }

    [Fact]
    public void FirmwareKeyDescriptionGivesTheEdition()
    {
        Assert.Equal("Pro", RepairService.KeyEdition("[4.0] Professional OEM:DM"));
        Assert.Equal("Home", RepairService.KeyEdition("[4.0] Core OEM:DM"));
        Assert.Equal("Home Single Language", RepairService.KeyEdition("CoreSingleLanguage OEM:DM"));
        Assert.Null(RepairService.KeyEdition(null));
    }
}
