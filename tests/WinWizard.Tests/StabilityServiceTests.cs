using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using Xunit;

public class StabilityServiceTests
{
    private static StabilityEvent E(StabilityEventKind kind, string day, string detail) =>
        new StabilityEvent { Kind = kind, Time = DateTime.Parse(day), Detail = detail };

    [Fact]
    public void CrashesDevicesAndOldDriversAreRated()
    {
        string bsod = StabilityService.StopCodeName(StabilityService.ParseStopCode("0x0000009f (0x00000003, 0x0)"));
        var events = new List<StabilityEvent>
        {
            E(StabilityEventKind.BlueScreen, "2026-11-30 10:00", bsod),
            E(StabilityEventKind.BlueScreen, "2026-11-20 10:00", bsod),
        };
        for (int i = 0; i < 3; i++) events.Add(E(StabilityEventKind.UnexpectedShutdown, "2026-11-1" + i, "Power loss"));
        for (int i = 0; i < 5; i++) events.Add(E(StabilityEventKind.AppCrash, "2026-11-0" + (i + 1), i % 2 == 0 ? "OUTLOOK.EXE" : "outlook.exe"));
        events.Add(E(StabilityEventKind.AppCrash, "2026-11-09", "Teams.exe"));
        var s = new StabilityInfo
        {
            Events = events,
            ProblemDevices = new List<ProblemDevice> { new ProblemDevice { Name = "PCI Device", ErrorCode = 28 } },
            Drivers = new List<DriverInfo> { new DriverInfo { Device = "Realtek Audio", Provider = "Realtek", Date = new DateTime(2018, 5, 1) } },
        };

        var c = StabilityService.Evaluate(s, Sample.Today).ToDictionary(i => i.Name);
        Assert.Equal("2 · last 30/11 · DRIVER_POWER_STATE_FAILURE (0x9F)", c["Blue screens"].Value);
        Assert.Equal(CheckState.Fail, c["Blue screens"].State);
        Assert.StartsWith("A driver failed during sleep / wake.", c["Blue screens"].Note);
        Assert.Equal(CheckState.Warning, c["Unexpected shutdowns"].State);
        Assert.Equal("OUTLOOK.EXE ×5 · Teams.exe ×1", c["App crashes"].Value);
        Assert.Equal("OUTLOOK.EXE crashes repeatedly - run Office Quick Repair and check add-ins.", c["App crashes"].Note);
        Assert.StartsWith("A driver is missing (code 28).", c["Device problems"].Note);
        Assert.Equal(("Realtek Audio (2018)", CheckState.Warning), (c["Old drivers"].Value, c["Old drivers"].State));
    }

    [Fact]
    public void QuietOrUnreadableAreasAreOkOrNotChecked()
    {
        var quiet = StabilityService.Evaluate(new StabilityInfo
        {
            Events = new List<StabilityEvent> { E(StabilityEventKind.UnexpectedShutdown, "2026-11-30", "x"), E(StabilityEventKind.AppCrash, "2026-11-30", StabilityService.AppName("svchost.exe_FrameServer")) },
            ProblemDevices = new List<ProblemDevice>(),
            Drivers = new List<DriverInfo> { new DriverInfo { Device = "NIC", Provider = "Intel", Date = new DateTime(2019, 1, 1) } },
        }, Sample.Today).ToDictionary(i => i.Name);
        Assert.Equal(CheckState.Ok, quiet["Blue screens"].State);
        Assert.Equal(CheckState.Info, quiet["Unexpected shutdowns"].State);
        Assert.Equal("FrameServer service ×1", quiet["App crashes"].Value);
        Assert.Equal(CheckState.Info, quiet["App crashes"].State);
        Assert.Equal("All devices working", quiet["Device problems"].Value);
        Assert.Equal(CheckState.Info, quiet["Old drivers"].State);    // old, but nothing crashes

        var unread = StabilityService.Evaluate(new StabilityInfo(), Sample.Today);
        Assert.Equal(5, unread.Count);
        Assert.All(unread, i => Assert.Equal(CheckState.Unknown, i.State));
    }

    [Fact]
    public void StopCodesAreReadAndNamed()
    {
        Assert.Equal(0x9F, StabilityService.ParseStopCode("0x0000009f (0x00000003, 0xffff)"));
        Assert.Null(StabilityService.ParseStopCode("no code here"));
        Assert.Equal("Stop code 0x1234", StabilityService.StopCodeName(0x1234));
        Assert.Equal("Unknown stop code", StabilityService.StopCodeName(null));
        Assert.StartsWith("Open Reliability Monitor", StabilityService.StopCodeHint("Stop code 0x1234"));
    }

    [Fact]
    public void OnlyOldVendorDriversCountOncePerDeviceOldestFirst()
    {
        DriverInfo D(string device, string provider, int? year) =>
            new DriverInfo { Device = device, Provider = provider, Date = year == null ? null : new DateTime(year.Value, 6, 1) };
        var outdated = StabilityService.OutdatedDrivers(new[]
        {
            D("Wi-Fi", "Intel", 2021), D("Wi-Fi", "Intel", 2020), D("GPU", "NVIDIA", 2019),
            D("Inbox", "Microsoft", 2015), D("Std", "(Standard system devices)", 2015), D("Undated", "Acme", null),
            D("Ancient", "Acme", 1999), D("New", "Acme", 2025),
        }, Sample.Today);
        Assert.Equal(new[] { "GPU", "Wi-Fi" }, outdated.Select(d => d.Device));
        Assert.Equal(2021, outdated[1].Date.Value.Year);
        Assert.Empty(StabilityService.OutdatedDrivers(null, Sample.Today));
    }
}
