/*
 * Checks CleanupService's parsing of an app package listing, its refusal to remove packages with
 * bad names, its byte formatting, and its temp-folder measure and delete pair. The temp test
 * points the cleaner at a folder the test creates itself. TempCleanupTests sits in the Environment
 * collection because it changes TMPDIR for the whole process, and xUnit does not run tests in one
 * collection in parallel.
 */
using VELNENEX.WinWizard.Services;
using Xunit;

public class CleanupServiceTests
{
    [Fact]
    public void OnlyRemovableCatalogAppsWithSafeNamesAreOffered()
    {
        // Each line is Name|PackageFullName|flag. The test expects these lines to be dropped:
        // those with True in the third field, those with too few fields, the store app, and the
        // full name containing a quote and a semicolon. Lines that repeat a name keep only the
        // first full name.
        var output = string.Join("\r\n",
            "Microsoft.BingWeather|Microsoft.BingWeather_4.53_x64__8wekyb3d8bbwe|False",
            "king.com.CandyCrushSaga|king.com.CandyCrushSaga_1.0_x64__kgqvnymyfvs32|False",
            "king.com.CandyCrushSaga|king.com.CandyCrushSaga_2.0_x64__kgqvnymyfvs32|False",
            "Microsoft.WindowsStore|Microsoft.WindowsStore_1_x64__8wekyb3d8bbwe|False",
            "Microsoft.GetHelp|Microsoft.GetHelp_1';Remove-Item C:\\|False",
            "Microsoft.People|Microsoft.People_1_x64__8wekyb3d8bbwe|True",
            "just one field");

        var apps = CleanupService.ParsePackages(output);

        // Preselected games and ads first, then the rest by name.
        Assert.Equal(new[] { "Candy Crush & King games", "Weather" }, apps.Select(a => a.DisplayName));
        Assert.Equal("king.com.CandyCrushSaga_1.0_x64__kgqvnymyfvs32", apps[0].PackageFullName);
        // The games entry is preselected and Weather is not.
        Assert.Equal((true, false), (apps[0].Selected, apps[1].Selected));
        // Null output gives an empty list.
        Assert.Empty(CleanupService.ParsePackages(null));
    }

    [Fact]
    public void RemoveRefusesAnUnsafeNameWithoutRunningAnything()
    {
        // A name with a quote and a missing name are both rejected before anything runs, giving
        // one error per app and a removed count of zero.
        var (removed, errors) = CleanupService.Remove(new[] { new BloatApp { DisplayName = "Bad", PackageFullName = "x';y" }, new BloatApp { DisplayName = "None" } });
        Assert.Equal(0, removed);
        Assert.Equal(new[] { "Bad: invalid package name", "None: invalid package name" }, errors);
    }

    [Fact]
    public void BytesAreShownInBinaryUnits()
    {
        // Units are 1024-based: 5 242 880 is 5 × 1024², 1 610 612 736 is 1.5 × 1024³, and zero
        // reads 0 KB.
        Assert.Equal("0 KB", CleanupService.FormatBytes(0));
        Assert.Equal("5 MB", CleanupService.FormatBytes(5_242_880));
        Assert.Equal("1.5 GB", CleanupService.FormatBytes(1_610_612_736));
    }
}

[Collection("Environment")]
public class TempCleanupTests
{
    [Fact]
    public void FilesOlderThanADayAreMeasuredAndCleaned()
    {
        // On Linux the user's temp folder is TMPDIR, so the cleaner can be pointed at a folder of our own.
        var dir = Directory.CreateTempSubdirectory("ww-temp-").FullName;
        // TMPDIR is saved so that the finally block restores it whatever the assertions do.
        var saved = Environment.GetEnvironmentVariable("TMPDIR");
        try
        {
            Directory.CreateDirectory(Path.Combine(dir, "old", "empty"));
            var old = Path.Combine(dir, "old", "a.tmp");
            File.WriteAllBytes(old, new byte[3000]);
            // The file is backdated two days, past the one-day cutoff; the 500-byte file keeps its
            // current time and must survive.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-2));
            var fresh = Path.Combine(dir, "b.tmp");
            File.WriteAllBytes(fresh, new byte[500]);
            Environment.SetEnvironmentVariable("TMPDIR", dir);

            // Only the 3000-byte old file counts, giving one file; the delete call returns a third
            // value, which is 0 here.
            Assert.Equal((3000L, 1), CleanupService.MeasureTemp(admin: false));
            Assert.Equal((3000L, 1, 0), CleanupService.CleanTemp(admin: false));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(fresh));
            Assert.False(Directory.Exists(Path.Combine(dir, "old")));   // emptied folders go too
            Assert.Equal((0L, 0), CleanupService.MeasureTemp(admin: false));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", saved);
            Directory.Delete(dir, true);
        }
    }
}
