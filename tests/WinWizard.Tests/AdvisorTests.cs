/*
 * Exercises Advisor with hand-built OsInfo, release data from Sample.Release and update scans, all
 * judged against the shared Sample.Today date. Most tests call Evaluate first and then check the
 * returned Verdict's Level, Headline, Summary and Details. Many also check the one-line text that
 * ShortSummary builds from that verdict, the OsInfo and the scan. The later tests cover
 * Recommendations, which reads a whole scan result including a verdict already stored on it. The
 * last tests cover the hardware checks BuildCompatibility, PortableCheck and CanOfferPortableFix.
 */
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

public class AdvisorTests
{
    /// <summary>
    /// Builds a scan marked Completed with the given counts; tests that want no update data at all
    /// pass null instead.
    /// </summary>
    private static UpdateScan Updates(int pending, int security) => new UpdateScan { Completed = true, Pending = pending, Security = security };

    [Fact]
    public void Windows10PastEndOfSupportMustUpgrade()
    {
        // Windows 10 22H2, build 19045, Pro edition: the family alone decides that an upgrade is
        // required, and the detail names the newest release found in the sample release data.
        var os = new OsInfo { Family = "Windows 10", DisplayVersion = "22H2", Build = 19045, Ubr = 3803, EditionId = "Professional", Edition = "Pro" };
        // live: false is release data that was not confirmed online, so an extra detail is
        // expected alongside the upgrade advice.
        var v = Advisor.Evaluate(os, Sample.Release(live: false), Updates(0, 0), Sample.Today);

        Assert.Equal(VerdictLevel.UpgradeRequired, v.Level);
        Assert.Contains("end of support on 2025-10-14", v.Summary);
        Assert.Contains("Upgrade to Windows 11 26H2 (build 26300.9725) - check hardware compatibility first.", v.Details);
        // Offline release data adds its own note.
        Assert.Contains(v.Details, d => d.StartsWith("Latest release could not be verified online"));
        // Null is passed for the scan, so the short line is built from the verdict and the OsInfo
        // alone.
        Assert.Equal("Windows 10 is out of support → upgrade to Windows 11 26H2", Advisor.ShortSummary(v, os, null));
    }

    [Fact]
    public void LatestBuildWithLiveDataIsUpToDate()
    {
        // Build 26300.9725 matches the newest cumulative update in the sample data, so with live
        // data and nothing pending the verdict is UpToDate and Details stays empty.
        var os = Sample.Windows11(26300, 9725);
        var v = Advisor.Evaluate(os, Sample.Release(live: true), Updates(0, 0), Sample.Today);

        Assert.Equal(VerdictLevel.UpToDate, v.Level);
        Assert.Empty(v.Details);
        Assert.Equal("Windows 11 26H2 · fully updated", Advisor.ShortSummary(v, os, null));
    }

    [Fact]
    public void MissingCumulativeAndPendingSecurityUpdatesAreUpdatesAvailable()
    {
        // UBR 9000 is below 9725, the latest cumulative update that the summary names, so this
        // build counts as behind.
        var os = Sample.Windows11(26300, 9000);
        // Three updates are pending and two of them are security updates; the summary and the
        // short line report 2, not the total of 3.
        var updates = Updates(3, 2);
        var v = Advisor.Evaluate(os, Sample.Release(live: true), updates, Sample.Today);

        Assert.Equal(VerdictLevel.UpdatesAvailable, v.Level);
        Assert.Equal("UPDATES AVAILABLE", v.Headline);
        Assert.Contains("Latest cumulative update for 26H2 is 26300.9725", v.Summary);
        Assert.Contains("Windows Update reports 2 pending", v.Summary);
        // Both causes appear in the short line, joined by " · ", with the missing cumulative
        // update first.
        Assert.Equal("latest cumulative update missing · 2 security update(s) pending", Advisor.ShortSummary(v, os, updates));

        // The same build with nothing pending: the device has not been offered the update yet.
        var notOffered = Advisor.Evaluate(os, Sample.Release(live: true), Updates(0, 0), Sample.Today);
        // Here the UBR is still 9000 but nothing is pending, so the detail names the target build
        // 26300.9725 instead of reporting pending updates.
        Assert.Contains(notOffered.Details, d => d.StartsWith("Windows Update does not offer 26300.9725"));
    }

    [Fact]
    public void ServicingEndFollowsTheEditionsDate()
    {
        var release = Sample.Release(live: true);
        // 24H2 Home/Pro servicing has ended; Enterprise runs until 2027 and is only told that 26H2 exists.
        var pro = Advisor.Evaluate(Sample.Windows11(26100, 9725), release, null, Sample.Today);
        // Sample.Windows11 without an edition argument is judged as a Pro edition, and because
        // that servicing has ended the level is UpgradeRequired.
        Assert.Equal(VerdictLevel.UpgradeRequired, pro.Level);
        Assert.Contains("no longer receives security updates for Pro editions", pro.Summary);
        // The same build with the Enterprise edition is only checked for its headline, which
        // recommends rather than requires an upgrade.
        var enterprise = Advisor.Evaluate(Sample.Windows11(26100, 9725, "Enterprise"), release, null, Sample.Today);
        Assert.Equal("UPGRADE RECOMMENDED", enterprise.Headline);
        // For this case ShortSummary gives "current → newest available", built from the version
        // names 24H2 and 26H2.
        Assert.Equal("24H2 → 26H2 available", Advisor.ShortSummary(enterprise, Sample.Windows11(26100, 9725, "Enterprise"), null));

        // 23H2 Enterprise ends 2026-11-10: warned about ahead of time, an upgrade after.
        var before = Advisor.Evaluate(Sample.Windows11(22631, 7654, "Enterprise"), release, null, new DateTime(2026, 9, 1));
        // Evaluated on a date before the Enterprise servicing end, build 22631 gets a detail that
        // warns of the coming end.
        Assert.Contains(before.Details, d => d.StartsWith("Servicing for 23H2 (Enterprise) ends on 2026-11-10"));
        var after = Advisor.Evaluate(Sample.Windows11(22631, 7654, "Enterprise"), release, null, Sample.Today);
        // The same install evaluated on Sample.Today becomes UpgradeRequired, so this assertion
        // only holds while Sample.Today lies after that end.
        Assert.Equal(VerdictLevel.UpgradeRequired, after.Level);
    }

    [Fact]
    public void UnusualInstallsGetTheirOwnVerdicts()
    {
        var release = Sample.Release(live: true);
        // A server install reads Unknown even though build 26100 is a build that desktop editions
        // get a verdict for.
        var server = Sample.Windows11(26100, 1);
        server.IsServer = true;
        Assert.Equal(VerdictLevel.Unknown, Advisor.Evaluate(server, release, null, Sample.Today).Level);

        // Build 21996 is flagged IsPreRelease and is still told to upgrade.
        var preview = Advisor.Evaluate(Sample.Windows11(21996, 1), release, null, Sample.Today);
        Assert.True(preview.IsPreRelease);
        Assert.Equal(VerdictLevel.UpgradeRequired, preview.Level);

        // A Windows 11 build the table no longer lists is out of service.
        var unlisted = Advisor.Evaluate(Sample.Windows11(22000, 1), release, null, Sample.Today);
        // Build 22000 is missing from the release table, and the summary says so instead of giving
        // a servicing date.
        Assert.Contains("no longer listed by Microsoft", unlisted.Summary);

        // An LTSC edition, marked by IsLtsc with EditionId EnterpriseS, is not judged and reads
        // Unknown.
        var ltsc = new OsInfo { Family = "Windows 10", Build = 19044, EditionId = "EnterpriseS", IsLtsc = true };
        Assert.Equal(VerdictLevel.Unknown, Advisor.Evaluate(ltsc, release, null, Sample.Today).Level);

        // Without live data an apparently current build cannot be confirmed.
        var offline = Advisor.Evaluate(Sample.Windows11(26300, 9725), Sample.Release(live: false), null, Sample.Today);
        // The same 26300.9725 that is UpToDate with live data is only Unknown when the data is
        // offline.
        Assert.Equal(VerdictLevel.Unknown, offline.Level);
        // Null release data also gives Unknown.
        Assert.Equal(VerdictLevel.Unknown, Advisor.Evaluate(Sample.Windows11(26300, 9725), null, null, Sample.Today).Level);
        // A build newer than every row of offline data is not known to be out of service.
        var newer = Advisor.Evaluate(Sample.Windows11(28000, 1000), Sample.Release(live: false), null, Sample.Today);
        // Build 28000 is beyond every offline row and, without live data, stays Unknown rather
        // than being reported as unlisted.
        Assert.Equal(VerdictLevel.Unknown, newer.Level);
    }

    [Fact]
    public void RecommendationsFollowTheVerdictLanguageAndHardware()
    {
        // The Hebrew ISO advice below relies on the language that Sample.Scan sets, he-IL.
        var r = Sample.Scan();
        r.Os = new OsInfo { Family = "Windows 10", Build = 19045, Ubr = 1, EditionId = "Professional", Edition = "Pro", Architecture = "x64" };
        // The verdict is stored on the scan first because Recommendations reads it from there.
        r.Verdict = Advisor.Evaluate(r.Os, Sample.Release(live: true), null, Sample.Today);
        r.Hardware = Sample.GoodHardware();
        // Each hardware change targets one piece of advice: the portable flag, Secure Boot turned
        // off, and 25 GB free on the system drive.
        r.Hardware.PortableOperatingSystem = 1;
        r.Hardware.SecureBootEnabled = false;
        r.Hardware.SystemDriveFreeGb = 25;
        // A failing health check becomes "Name: Value. Note" and is expected at the end of the
        // list.
        r.HealthChecks = new List<CheckItem> { new CheckItem("Windows activation", "Not activated", CheckState.Fail, "Activate it.") };

        var list = Advisor.Recommendations(r);
        Assert.Contains("Download the Windows 11 ISO in Hebrew - it must match the original language (he-IL) or 'Keep personal files and apps' will not be offered.", list);
        Assert.Contains(list, l => l.StartsWith("PortableOperatingSystem = 1 on an internal disk blocks Setup"));
        Assert.Contains("Enable Secure Boot in UEFI settings.", list);
        Assert.Contains(list, l => l.Contains("currently 25 GB free"));
        Assert.Equal("Windows activation: Not activated. Activate it.", list.Last());

        // With no detected language, the advice switches to confirming the language with DISM
        // instead of naming an ISO language.
        r.Language.Detected = null;
        r.Os.Architecture = "ARM64";
        // EnterpriseS is not in the consumer ISO, so the advice points to other media in the same
        // language.
        r.Os.EditionId = "EnterpriseS";
        list = Advisor.Recommendations(r);
        Assert.Contains(list, l => l.StartsWith("Confirm the original language with 'DISM /Online /Get-Intl'"));
        Assert.Contains(list, l => l.StartsWith("This is an ARM64 device"));
        Assert.Contains(list, l => l.EndsWith("is not included in the consumer ISO. Use Volume Licensing / Visual Studio media of the same language."));

        // Up to date: no upgrade advice at all.
        r.Verdict = new Verdict { Level = VerdictLevel.UpToDate, Headline = "WINDOWS IS UP TO DATE" };
        // Good hardware, no health checks and x64 remove all other advice, so an UpToDate verdict
        // leaves one line.
        r.Hardware = Sample.GoodHardware();
        r.HealthChecks = null;
        r.Os.Architecture = "x64";
        Assert.Equal(new[] { "No upgrade needed. Keep Windows Update enabled." }, Advisor.Recommendations(r));
    }

    [Fact]
    public void CompatibilityChecksEachWindows11Requirement()
    {
        // With admin rights and good hardware ten checks come back; the test does not require
        // System disk to be Ok.
        var good = Advisor.BuildCompatibility(Sample.GoodHardware(), isAdmin: true);
        Assert.Equal(10, good.Count);
        Assert.All(good.Where(c => c.Name != "System disk"), c => Assert.Equal(CheckState.Ok, c.State));

        var old = new HardwareInfo
        {
            Firmware = "Legacy BIOS", TpmPresent = true, TpmVersion = "1.2", CpuCores = 2, CpuThreads = 2, CpuMaxMhz = 800,
            RamGb = 3.7, Is64BitOs = true, DiskIsUsb = true, PartitionStyle = "MBR",
        };
        // Legacy BIOS, TPM 1.2, two 800 MHz cores, 3.7 GB RAM and an MBR USB disk each trip one
        // check; the results are keyed by name so that each state can be read.
        var checks = Advisor.BuildCompatibility(old, isAdmin: false).ToDictionary(c => c.Name);
        Assert.Equal(CheckState.Warning, checks["Boot mode"].State);
        Assert.Equal("Unavailable in Legacy BIOS mode", checks["Secure Boot"].Value);
        Assert.Equal(CheckState.Fail, checks["TPM"].State);
        Assert.Equal(CheckState.Fail, checks["Processor"].State);
        Assert.Equal(CheckState.Fail, checks["Memory"].State);
        // System drive is Unknown because this HardwareInfo sets no drive sizes.
        Assert.Equal(CheckState.Unknown, checks["System drive"].State);
        Assert.Equal(CheckState.Warning, checks["System disk"].State);
        Assert.Equal(CheckState.Warning, checks["Partition style"].State);

        // An empty HardwareInfo checked without admin leaves the TPM unread, and its note asks the
        // user to run as administrator.
        var unknownTpm = Advisor.BuildCompatibility(new HardwareInfo(), isAdmin: false).Single(c => c.Name == "TPM");
        Assert.Equal("Run as administrator.", unknownTpm.Note);
    }

    [Fact]
    public void PortableFlagIsOfferedForRepairOnlyOnAKnownInternalDisk()
    {
        var hw = Sample.GoodHardware();
        // The portable flag on the good sample's disk gives a warning, and the repair is offered.
        hw.PortableOperatingSystem = 1;
        Assert.Equal(CheckState.Warning, Advisor.PortableCheck(hw).State);
        Assert.True(Advisor.CanOfferPortableFix(hw));

        // With DiskIsUsb null the disk is not known to be internal, so no repair is offered.
        hw.DiskIsUsb = null;
        Assert.False(Advisor.CanOfferPortableFix(hw));
        // On a disk that really is USB the flag is expected, so the note accepts it and no repair
        // is offered.
        hw.DiskIsUsb = true;
        Assert.Equal("System really runs from USB - value is legitimate.", Advisor.PortableCheck(hw).Note);
        Assert.False(Advisor.CanOfferPortableFix(hw));

        // With the flag unset the check is Ok.
        hw.PortableOperatingSystem = null;
        Assert.Equal(CheckState.Ok, Advisor.PortableCheck(hw).State);
    }
}
