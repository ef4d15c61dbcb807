using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

public class LanguageCatalogTests
{
    [Fact]
    public void LangIdsBecomeTagsWithIsoNamesAndARecommendation()
    {
        Assert.Equal("he-IL", LanguageCatalog.FromLangId(0x040D));
        Assert.Equal("en-US", LanguageCatalog.FromLangId(Convert.ToInt32("0409", 16)));
        Assert.Equal("Hebrew", LanguageCatalog.IsoName("he-il"));
        Assert.Null(LanguageCatalog.IsoName("xx-XX"));
        Assert.Null(LanguageCatalog.IsoName(null));

        Assert.Equal(IsoChoice.English, LanguageCatalog.Recommend("en-us"));
        Assert.Equal(IsoChoice.Hebrew, LanguageCatalog.Recommend("he-IL"));
        Assert.Equal(IsoChoice.Other, LanguageCatalog.Recommend("en-GB"));
        Assert.Equal(IsoChoice.None, LanguageCatalog.Recommend(null));
    }

    [Fact]
    public void ResolvePrefersDismAndWarnsWhenASourceDisagrees()
    {
        var lang = new LanguageInfo { DismLanguage = "he-IL", RegistryInstallLanguage = "en-US", ApiLanguage = "he-IL" };
        LanguageCatalog.Resolve(lang);
        Assert.Equal("he-IL", lang.Detected);
        Assert.StartsWith("DISM", lang.Source);
        Assert.Contains("en-US", lang.Warning);

        var apiOnly = new LanguageInfo { ApiLanguage = "fr-FR", CurrentUserUiLanguage = "fr-FR" };
        LanguageCatalog.Resolve(apiOnly);
        Assert.Equal("fr-FR", apiOnly.Detected);
        Assert.Null(apiOnly.Warning);

        var none = new LanguageInfo { CurrentUserUiLanguage = "en-US" };
        LanguageCatalog.Resolve(none);
        Assert.Null(none.Detected);
    }
}

[Collection("Environment")]
public class DismLanguageTests
{
    [Fact]
    public async Task DismLanguageIsReadWhileDismFillsItsErrorStream()
    {
        // On Linux the system directory is empty, so dism.exe is found on PATH: a script of ours
        // that writes more to stderr than a pipe holds before it prints the language line.
        var dir = Directory.CreateTempSubdirectory("ww-dism-").FullName;
        var saved = Environment.GetEnvironmentVariable("PATH");
        try
        {
            var dism = Path.Combine(dir, "dism.exe");
            File.WriteAllText(dism, "#!/bin/sh\nhead -c 300000 /dev/zero | tr '\\0' x >&2\necho 'Default system UI language : he-IL'\n");
            File.SetUnixFileMode(dism, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Environment.SetEnvironmentVariable("PATH", dir + ":" + saved);

            // A hang ends in a TimeoutException after 30 seconds.
            var lang = await Task.Run(() => SystemScanner.ScanLanguage(isAdmin: true)).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal("he-IL", lang.DismLanguage);
            Assert.Equal("OK", lang.DismNote);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", saved);
            Directory.Delete(dir, true);
        }
    }
}
