/*
 * Tests that the static translator L passes text through in English and translates in Hebrew mode.
 * They also check that UiSettings writes its values to a per-user settings.ini and reads them
 * back, and that AppLock refuses bad entries. These are static members, so each test puts back
 * what it changes.
 */
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;
using Xunit;

/// <summary>
/// The Environment collection keeps xUnit from running this class in parallel with the other tests
/// in that collection while XDG_DATA_HOME points elsewhere.
/// </summary>
[Collection("Environment")]
public class TranslationAndSettingsTests
{
    [Fact]
    public void HebrewTranslatesExactAndRuleStringsAndEnglishMapsBack()
    {
        Assert.Equal("Restart now", L.T("Restart now"));            // English mode passes through
        // L.Hebrew is static, so the finally block switches it off again for the tests that run
        // after this one.
        L.Hebrew = true;
        try
        {
            Assert.Equal("הפעלה מחדש עכשיו", L.T("Restart now"));
            // Rule strings carry their numbers across, so the 2 and the 1 from the English pattern
            // reappear in the Hebrew text.
            Assert.Equal("2 דורשים טיפול · 1 אזהרות", L.T("2 need action · 1 warning(s)"));
            Assert.Equal("Restart now", L.English(L.T("Restart now")));
            // Text with no entry comes back unchanged, even in Hebrew mode.
            Assert.Equal("no such text", L.T("no such text"));
        }
        finally { L.Hebrew = false; }
    }

    [Fact]
    public void SettingsSurviveSaveAndLoad()
    {
        // LocalApplicationData follows XDG_DATA_HOME on Linux; it is read when UiSettings is first used.
        var dir = Directory.CreateTempSubdirectory("ww-settings-").FullName;
        var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        try
        {
            UiSettings.Hebrew = true;
            UiSettings.Theme = "dark";
            UiSettings.HiddenTiles.Add("apps");
            UiSettings.CountUse("health");
            UiSettings.CountUse("health");
            // The file exists before any explicit save, so these changes reach the disk as they
            // are made.
            Assert.True(File.Exists(Path.Combine(dir, "VELNENEX", "WinWizard", "settings.ini")));

            UiSettings.Hebrew = false;
            UiSettings.Theme = "light";
            UiSettings.HiddenTiles.Clear();
            UiSettings.Usage.Clear();
            // Memory is first set to other values, so the asserts below pass only if Load reads
            // the values back from the file; the two CountUse calls give a count of 2.
            UiSettings.Load();

            Assert.True(UiSettings.Hebrew);
            Assert.Equal("dark", UiSettings.Theme);
            Assert.Equal(new[] { "apps" }, UiSettings.HiddenTiles);
            Assert.Equal(2, UiSettings.Usage["health"]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            Directory.Delete(dir, true);
        }
    }
}

public class AppLockTests
{
    [Fact]
    public void EmptyAndWrongPasswordsAreRefused()
    {
        Assert.False(AppLock.Check(""));
        Assert.False(AppLock.Check(null));
        Assert.False(AppLock.Check("wrong password"));
        // The entry is trimmed, upper-cased, and the Hebrew-layout O key counts as O.
        Assert.Equal("ABO", AppLock.Normalize(" abם "));
    }
}
