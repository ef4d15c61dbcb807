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
