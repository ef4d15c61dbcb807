/*
 * Gathers a 30-day stability picture of the machine and rates it as check items, without changing
 * anything. Scan runs three independent probes: event logs, problem devices and key drivers. Each
 * is guarded, so a failure leaves only its own part of StabilityInfo unset, and Evaluate later
 * reports that part as "Not checked". Event records pass through Read and the XPath builder, and
 * the stop-code, app-name and hint helpers shape their text. WMI probes go through Wmi, Str and
 * ToInt. Evaluate and OutdatedDrivers take today as a parameter, so their result depends only on
 * their inputs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// The "Problem reports" scan the support centre runs on a machine that is crashing: recent
    /// blue screens, unexpected shutdowns, repeat application crashes, devices that lost their
    /// driver, and key drivers that have not been updated in years.
    ///
    /// It is diagnostic. Nothing here changes the machine.
    /// </summary>
    public static class StabilityService
    {
        /// <summary>How far back the event log is searched.</summary>
        public const int Days = 30;

        // check names, shared with the view and the triage
        public const string BlueScreens = "Blue screens";
        public const string Shutdowns = "Unexpected shutdowns";
        public const string AppCrashes = "App crashes";
        public const string Devices = "Device problems";
        public const string OldDrivers = "Old drivers";

        /// <summary>
        /// Returns whatever the probes managed to fill in; it never throws for a failed probe,
        /// because Try swallows the exception.
        /// </summary>
        public static StabilityInfo Scan()
        {
            var info = new StabilityInfo();
            // The window in milliseconds for the XPath timediff filter: 30 days gives 30 ×
            // 86,400,000 = 2,592,000,000, which is why it is a long.
            long ms = (long)TimeSpan.FromDays(Days).TotalMilliseconds;

            // The three probes don't depend on each other, so an unreadable event log still lets
            // devices and drivers be reported.
            Try(() => CollectEvents(ms, info));
            Try(() => CollectDevices(info));
            Try(() => CollectDrivers(info));
            return info;
        }

        // ---------------- events ----------------

        private sealed class RawEvent { public DateTime Time; public string Prop0; }

        /// <summary>The events of a log, newest first, with one property pulled out of each.</summary>
        private static List<RawEvent> Read(string log, string xpath)
        {
            var list = new List<RawEvent>();
            // ReverseDirection makes the reader start at the newest record, so the 200-record cap
            // below keeps the most recent events and drops the oldest.
            var query = new EventLogQuery(log, PathType.LogName, xpath) { ReverseDirection = true };
            using (var reader = new EventLogReader(query))
            {
                // the newest is all the triage needs, and it keeps the report bounded on a machine
                // that has blue-screened every few minutes for the last month
                for (int i = 0; i < 200; i++)
                {
                    using (var rec = reader.ReadEvent())
                    {
                        // ReadEvent gives null once the query has no more matches, so a log with
                        // fewer than 200 matching events ends the loop early.
                        if (rec == null) break;
                        string p0 = null;
                        // Reading a property can throw on a malformed record; the record is still
                        // kept, just with no Prop0.
                        try { p0 = rec.Properties.Count > 0 ? Str(rec.Properties[0].Value) : null; } catch { }
                        // A record with no creation time sorts as DateTime.MinValue, so it lands
                        // last once the events are ordered newest first.
                        list.Add(new RawEvent { Time = rec.TimeCreated ?? DateTime.MinValue, Prop0 = p0 });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// “*[…and TimeCreated[timediff(@SystemTime)&lt;=…]]” is the XPath that makes the Event
        /// Viewer query fast on a big log; the filter stays tiny this way.
        /// </summary>
        private static void CollectEvents(long ms, StabilityInfo info)
        {
            // Collected into a local list and assigned only at the end, so if any of the three log
            // reads throws, info.Events stays unset rather than half-filled.
            var all = new List<StabilityEvent>();

            // Wraps a provider/ID condition in the time filter, e.g. Q("EventID=41") gives
            // "*[System[EventID=41 and TimeCreated[timediff(@SystemTime) <= 2592000000]]]".
            string Q(string providerAndId) =>
                "*[System[" + providerAndId + " and TimeCreated[timediff(@SystemTime) <= " + ms + "]]]";

            // the bug-check code is parsed off whatever text it sits in
            foreach (var e in Read("System",
                     Q("Provider[@Name='Microsoft-Windows-WER-SystemErrorReporting'] and EventID=1001")))
            {
                all.Add(new StabilityEvent
                {
                    Time = e.Time,
                    Kind = StabilityEventKind.BlueScreen,
                    Detail = StopCodeName(ParseStopCode(e.Prop0))
                });
            }

            // 41 is “rebooted without being cleanly shut down first”. The code field says why —
            // bug check, sleep transition, power loss — and is 0 only when nothing was recorded.
            foreach (var e in Read("System",
                     Q("Provider[@Name='Microsoft-Windows-Kernel-Power'] and EventID=41")))
            {
                // Keeps only shutdowns whose code is "0" or missing; any other code means a cause
                // was recorded, and the event is not counted here.
                if (e.Prop0 != null && e.Prop0 != "0") continue;
                all.Add(new StabilityEvent
                {
                    Time = e.Time,
                    Kind = StabilityEventKind.UnexpectedShutdown,
                    Detail = "Power loss, hard reset or freeze"
                });
            }

            foreach (var e in Read("Application",
                     Q("Provider[@Name='Application Error'] and EventID=1000")))
            {
                all.Add(new StabilityEvent
                {
                    Time = e.Time,
                    Kind = StabilityEventKind.AppCrash,
                    Detail = AppName(e.Prop0)
                });
            }

            // Evaluate takes element 0 of each kind as the most recent one, so this sort across
            // all three logs must come before the list is stored.
            info.Events = all.OrderByDescending(e => e.Time).ToList();
        }

        private static DateTime? CimDate(string s)
        {
            if (s == null) return null;
            // A malformed CIM date string gives null, not an exception, so one bad driver date
            // does not fail the whole driver probe.
            try { return ManagementDateTimeConverter.ToDateTime(s); } catch { return null; }
        }

        /// <summary>The bug-check code out of "0x0000009F (0x00000003, …)"; null when absent.</summary>
        public static int? ParseStopCode(string bugcheck)
        {
            if (string.IsNullOrEmpty(bugcheck)) return null;
            // Takes the first hex literal in the text, so in "0x0000009F (0x00000003, …)" only the
            // bug-check code is matched and the parameters after it are ignored.
            var m = Regex.Match(bugcheck, "0x([0-9a-fA-F]{1,8})");
            // "0000009F" parsed as hex gives 159; with no "0x" literal anywhere in the text the
            // result is null.
            return m.Success ? int.Parse(m.Groups[1].Value, NumberStyles.HexNumber) : null;
        }

        /// <summary>“DRIVER_POWER_STATE_FAILURE (0x9f)” when we know the code, else just the hex.</summary>
        public static string StopCodeName(int? code)
        {
            if (code == null) return "Unknown stop code";
            // 159 is in the table, giving "DRIVER_POWER_STATE_FAILURE (0x9F)"; a code not in the
            // table, say 0x1234, gives "Stop code 0x1234". "X" drops leading zeros and prints
            // upper case.
            return StopCodes.TryGetValue(code.Value, out var v)
                ? v.Name + " (0x" + code.Value.ToString("X") + ")"
                : "Stop code 0x" + code.Value.ToString("X");
        }

        /// <summary>What to do about it, from the stop code's name.</summary>
        public static string StopCodeHint(string detail)
        {
            // Matches the detail text made by StopCodeName by its leading name. "Unknown stop
            // code" and "Stop code 0x…" match no entry, so FirstOrDefault returns the default
            // tuple, whose Hint is null.
            var v = StopCodes.Values.FirstOrDefault(x => detail != null && detail.StartsWith(x.Name, StringComparison.Ordinal));
            // A null Hint from the default tuple selects the generic advice below.
            return v.Hint ?? "Open Reliability Monitor for the faulting driver, and check for driver and BIOS updates.";
        }

        /// <summary>
        /// An app name out of an Application Error event. A service hosted by svchost carries
        /// “svchost.exe_&lt;name&gt;” rather than a program file, and is reported as that service.
        /// </summary>
        public static string AppName(string raw)
        {
            // A null or empty first property is reported as "Unknown app", so CrashHint and the
            // grouping in Evaluate always get a non-null name.
            if (string.IsNullOrEmpty(raw)) return "Unknown app";
            const string prefix = "svchost.exe_";
            // "svchost.exe_FrameServer" becomes "FrameServer service". CrashHint relies on that "
            // service" suffix to pick the service advice.
            return raw.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                ? raw.Substring(prefix.Length) + " service"
                : raw;
        }

        /// <summary>A one-line note on a repeat crash.</summary>
        public static string CrashHint(string app)
        {
            // Only names that AppName built from a svchost entry end in " service", so this branch
            // is never chosen for an ordinary program.
            if (app.EndsWith(" service", StringComparison.Ordinal))
                return "A Windows service keeps crashing - usually a driver (e.g. camera for FrameServer). Install Windows and driver updates; run Repair Windows if it continues.";
            // Lower-cased before lookup because OfficeApps holds lower-case names and Contains
            // compares exactly, e.g. "WINWORD.EXE" becomes "winword.exe" and matches.
            if (OfficeApps.Contains(app.ToLowerInvariant()))
                return app + " crashes repeatedly - run Office Quick Repair and check add-ins.";
            return app + " crashes repeatedly - update or reinstall it.";
        }

        // the error codes the kernel leaves in 1001; not the whole MSDN list, just the ones that
        // have a driver behind them and are seen in real Event Viewer data
        private static readonly Dictionary<int, (string Name, string Hint)> StopCodes =
            new Dictionary<int, (string, string)>
        {
            { 0x0000000A, ("IRQL_NOT_LESS_OR_EQUAL", "Usually a faulty driver. Update network, graphics and chipset drivers.") },
            { 0x00000019, ("BAD_POOL_HEADER", "Usually a faulty driver or antivirus filter.") },
            { 0x0000001A, ("MEMORY_MANAGEMENT", "Often failing RAM. Run Windows Memory Diagnostic.") },
            { 0x0000003B, ("SYSTEM_SERVICE_EXCEPTION", "Usually a driver. Update graphics and antivirus.") },
            { 0x00000050, ("PAGE_FAULT_IN_NONPAGED_AREA", "RAM, disk or driver. Run Memory Diagnostic and check disk health.") },
            { 0x0000007A, ("KERNEL_DATA_INPAGE_ERROR", "The disk could not be read. Check disk health and cables.") },
            { 0x0000007E, ("SYSTEM_THREAD_EXCEPTION_NOT_HANDLED", "Usually a driver. Update chipset and graphics drivers.") },
            { 0x0000007F, ("UNEXPECTED_KERNEL_MODE_TRAP", "Hardware: RAM, overheating or overclocking.") },
            { 0x0000009F, ("DRIVER_POWER_STATE_FAILURE", "A driver failed during sleep / wake. Update chipset, graphics and Wi-Fi drivers, and the BIOS.") },
            { 0x000000C2, ("BAD_POOL_CALLER", "Usually a faulty driver.") },
            { 0x000000D1, ("DRIVER_IRQL_NOT_LESS_OR_EQUAL", "A faulty driver - most often network or Wi-Fi. Update it.") },
            { 0x000000EF, ("CRITICAL_PROCESS_DIED", "System files or disk. Run Repair Windows (DISM / SFC).") },
            { 0x00000101, ("CLOCK_WATCHDOG_TIMEOUT", "CPU hang. Update the BIOS; check overheating.") },
            { 0x00000116, ("VIDEO_TDR_FAILURE", "The graphics driver stopped responding. Update the graphics driver.") },
            { 0x00000119, ("VIDEO_SCHEDULER_INTERNAL_ERROR", "Graphics driver. Update or reinstall it.") },
            { 0x00000124, ("WHEA_UNCORRECTABLE_ERROR", "Hardware error: CPU, RAM, overheating or power. Update the BIOS.") },
            { 0x00000133, ("DPC_WATCHDOG_VIOLATION", "A driver or SSD firmware hung. Update storage drivers and SSD firmware.") },
            { 0x00000139, ("KERNEL_SECURITY_CHECK_FAILURE", "Driver or memory corruption. Update drivers; run Memory Diagnostic.") },
            { 0x00000154, ("UNEXPECTED_STORE_EXCEPTION", "Disk or SSD problem. Check disk health; update SSD firmware.") },
            { 0x0000001E, ("KMODE_EXCEPTION_NOT_HANDLED", "Usually a faulty driver.") },
            { 0x000000A0, ("INTERNAL_POWER_ERROR", "Power management. Update the BIOS and chipset drivers.") },
        };

        /// <summary>
        /// Executable names compared with CrashHint's lower-cased app name to give Office-specific
        /// advice.
        /// </summary>
        private static readonly string[] OfficeApps =
            { "outlook.exe", "winword.exe", "excel.exe", "powerpnt.exe", "onenote.exe",
              "msaccess.exe", "mspub.exe", "lync.exe" };

        // ---------------- devices ----------------

        private static void CollectDevices(StabilityInfo info)
        {
            // ConfigManagerErrorCode is the Device Manager triangle; 22 is “device disabled by the
            // user”, which is not a problem to resolve
            var devs = Wmi(@"root\cimv2",
                "SELECT Name, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0");

            // Code 22 is dropped after the query, so a machine whose only flagged devices are
            // disabled ones gets an empty list and the "All devices working" result.
            info.ProblemDevices = devs
                .Select(d => new ProblemDevice
                {
                    Name = Str(d["Name"]) ?? "Unknown device",
                    ErrorCode = ToInt(d["ConfigManagerErrorCode"])
                })
                .Where(d => d.ErrorCode != 22)
                .ToList();
        }

        // ---------------- drivers ----------------

        // the classes of device whose driver is worth talking about. GPU, network, storage, audio,
        // Bluetooth and the chipset; everything else is either fine or made by Windows itself.
        private static readonly string[] KeyClasses =
            { "DISPLAY", "NET", "SCSIADAPTER", "HDC", "BLUETOOTH", "MEDIA", "SYSTEM" };

        private static void CollectDrivers(StabilityInfo info)
        {
            // Builds one OR clause per key class, e.g. "… WHERE DeviceClass = 'DISPLAY' OR
            // DeviceClass = 'NET' OR …", so a single WMI query covers all seven classes.
            var q = "SELECT DeviceName, DeviceClass, DriverProviderName, DriverVersion, DriverDate " +
                    "FROM Win32_PnPSignedDriver WHERE " +
                    string.Join(" OR ", KeyClasses.Select(c => "DeviceClass = '" + c + "'"));

            // Entries without a device name are dropped, so OutdatedDrivers and the summary text
            // always have a name to show.
            info.Drivers = Wmi(@"root\cimv2", q)
                .Select(d => new DriverInfo
                {
                    Device = Str(d["DeviceName"]),
                    DeviceClass = Str(d["DeviceClass"]),
                    Provider = Str(d["DriverProviderName"]),
                    Version = Str(d["DriverVersion"]),
                    Date = CimDate(Str(d["DriverDate"]))
                })
                .Where(d => d.Device != null)
                .ToList();
        }

        /// <summary>
        /// The triage for the Stability & drivers task. It is pure.
        ///
        /// Two things are being measured here, and deliberately they are not the same result.
        /// “6 blue screens in a week” is a fail; three old drivers from a vendor are at most a
        /// warning, because most of the time it means Windows is somewhere near working. A server
        /// that has been up for three years without a single blue screen is not broken just
        /// because its network driver is old.
        /// </summary>
        public static List<CheckItem> Evaluate(StabilityInfo s, DateTime today)
        {
            var items = new List<CheckItem>();
            // A null StabilityInfo yields an empty list rather than "Not checked" rows.
            if (s == null) return items;
            string window = "last " + s.Days + " days";

            // ---- blue screens ----
            if (s.Events == null)
            {
                // One unset Events field stands for all three log-based checks, because
                // CollectEvents fills them together or not at all.
                items.Add(new CheckItem(BlueScreens, "Not checked", CheckState.Unknown, "The event log could not be read."));
                items.Add(new CheckItem(Shutdowns, "Not checked", CheckState.Unknown, null));
                items.Add(new CheckItem(AppCrashes, "Not checked", CheckState.Unknown, null));
            }
            else
            {
                var bs = s.Events.Where(e => e.Kind == StabilityEventKind.BlueScreen).ToList();
                if (bs.Count == 0)
                {
                    items.Add(new CheckItem(BlueScreens, "None in the " + window, CheckState.Ok, null));
                }
                else
                {
                    // the same cause over and over is one problem, not six
                    var worst = bs.GroupBy(e => e.Detail).OrderByDescending(g => g.Count()).First().Key;
                    // Uses bs[0] as the latest date because Events is sorted newest first. When
                    // two causes are equally frequent, the stable sort keeps the one met first,
                    // which is the one that happened more recently. One blue screen is a Warning,
                    // two or more a Fail.
                    items.Add(new CheckItem(BlueScreens,
                        bs.Count + " · last " + bs[0].Time.ToString("dd/MM") + " · " + worst,
                        bs.Count >= 2 ? CheckState.Fail : CheckState.Warning,
                        StopCodeHint(worst)));
                }

                // unexpected shutdowns are reported as warnings even in numbers, because a machine can
                // be rebooted three times in a day by its own maintenance without being unstable
                var shut = s.Events.Where(e => e.Kind == StabilityEventKind.UnexpectedShutdown).ToList();
                if (shut.Count == 0)
                {
                    items.Add(new CheckItem(Shutdowns, "None in the " + window, CheckState.Ok, null));
                }
                else
                {
                    // One or two unexpected shutdowns are Info and three or more a Warning, so the
                    // count alone never makes this check fail.
                    items.Add(new CheckItem(Shutdowns, shut.Count + " · last " + shut[0].Time.ToString("dd/MM HH:mm"),
                        shut.Count >= 3 ? CheckState.Warning : CheckState.Info,
                        "Power loss, holding the power button, or a freeze. If it repeats: check the power supply / battery, overheating and the BIOS."));
                }

                // app crashes, grouped by program, and only raised where it is worth doing something
                var ac = s.Events.Where(e => e.Kind == StabilityEventKind.AppCrash).ToList();
                if (ac.Count == 0)
                {
                    items.Add(new CheckItem(AppCrashes, "None in the " + window, CheckState.Ok, null));
                }
                else
                {
                    // Grouped case-insensitively, so "Outlook.exe" and "OUTLOOK.EXE" count as one
                    // program; the largest group comes first.
                    var byApp = ac.GroupBy(e => e.Detail, System.StringComparer.OrdinalIgnoreCase)
                                  .OrderByDescending(g => g.Count()).ToList();
                    string summary = string.Join(" · ", byApp.Take(3)
                        .Select(g => g.Key + " ×" + g.Count()));
                    // Only the most-crashed program decides the level. For example, six Outlook
                    // crashes and two Teams crashes give the summary "outlook.exe ×6 · Teams.exe
                    // ×2", a Warning, and Outlook's hint; four crashes spread over several
                    // programs stay Info.
                    bool worth = byApp[0].Count() >= 5;
                    items.Add(new CheckItem(AppCrashes, summary,
                        worth ? CheckState.Warning : CheckState.Info,
                        worth ? CrashHint(byApp[0].Key) : ac.Count + " crash(es) in the " + window + "."));
                }
            }

            // ---- device problems ----
            if (s.ProblemDevices == null)
            {
                items.Add(new CheckItem(Devices, "Not checked", CheckState.Unknown, null));
            }
            else if (s.ProblemDevices.Count == 0)
            {
                items.Add(new CheckItem(Devices, "All devices working", CheckState.Ok, null));
            }
            else
            {
                // missing driver vs device failure are fixed completely differently, so they are said something different
                bool missingDriver = s.ProblemDevices.Any(d => d.ErrorCode == 28);
                // Shows at most three device names, so five problem devices read "A, B, C +2
                // more". The code-28 advice is chosen if any one device has code 28.
                items.Add(new CheckItem(Devices,
                    string.Join(", ", s.ProblemDevices.Take(3).Select(d => d.Name))
                    + (s.ProblemDevices.Count > 3 ? " +" + (s.ProblemDevices.Count - 3) + " more" : ""),
                    CheckState.Warning,
                    missingDriver
                        ? "A driver is missing (code 28). Install it from the manufacturer's support page or Windows Update › Optional updates."
                        : "Open Device Manager for the error code and reinstall the driver."));
            }

            // ---- drivers ----
            if (s.Drivers == null)
            {
                items.Add(new CheckItem(OldDrivers, "Not checked", CheckState.Unknown, null));
            }
            else
            {
                var outdated = OutdatedDrivers(s.Drivers, today);
                // Blue screens raise the driver check from Info to Warning. With no event data,
                // crashing is false, so old drivers on their own stay Info.
                bool crashing = s.Events != null && s.Events.Any(e => e.Kind == StabilityEventKind.BlueScreen);

                if (outdated.Count == 0)
                {
                    items.Add(new CheckItem(OldDrivers, "Key drivers are recent", CheckState.Ok,
                        "Graphics, network, storage, audio, Bluetooth and chipset."));
                }
                else
                {
                    // Date.Value is safe here because OutdatedDrivers only keeps drivers that have
                    // a date.
                    items.Add(new CheckItem(OldDrivers,
                        string.Join(", ", outdated.Take(3).Select(d => d.Device + " (" + d.Date.Value.ToString("yyyy") + ")"))
                        + (outdated.Count > 3 ? " +" + (outdated.Count - 3) + " more" : ""),
                        crashing ? CheckState.Warning : CheckState.Info,
                        crashing
                            ? "There were blue screens - update these drivers from the manufacturer first."
                            : "Older than 3 years. Update them if there are problems."));
                }
            }

            return items;
        }

        /// <summary>
        /// The key drivers from a vendor other than Microsoft whose date is more than the given
        /// number of years old.
        ///
        /// A card that says “Microsoft · 2019-11-… · 2.0.6.17” is not a corrupt driver. It is the
        /// generic driver Windows delivers, and it has been in place since the machine was set up.
        /// </summary>
        public static List<DriverInfo> OutdatedDrivers(IEnumerable<DriverInfo> drivers, DateTime today, int years = 3)
        {
            // With today 2024-06-01 and the default 3 years, the cutoff is 2021-06-01, and only
            // drivers dated before it count.
            var cutoff = today.AddYears(-years);
            // A null collection is treated as empty. Drivers from Microsoft or standard system
            // devices, drivers with no date and dates before the year 2000 are ignored. One entry
            // is kept per device name (the first met), and the result is ordered oldest first.
            return (drivers ?? Enumerable.Empty<DriverInfo>())
                .Where(d => !IsInbox(d)
                    && d.Date.HasValue && d.Date.Value.Year >= 2000 && d.Date.Value < cutoff)
                .GroupBy(d => d.Device)                       // one card per model, not per port
                .Select(g => g.First())
                .OrderBy(d => d.Date)
                .ToList();
        }

        /// <summary>
        /// Windows Update's own driver for the class — not evidence the hardware is unsupported.
        /// </summary>
        public static bool IsInbox(DriverInfo d) =>
            d.Provider == null
            || d.Provider.StartsWith("Microsoft", StringComparison.OrdinalIgnoreCase)
            || d.Provider.Equals("(Standard system devices)", StringComparison.OrdinalIgnoreCase);

        // ---------------- helpers ----------------

        /// <summary>Runs one probe; a probe that fails leaves its part of the report unset.</summary>
        private static void Try(Action probe)
        {
            // A probe that throws leaves its StabilityInfo field as it was, which is how Evaluate
            // tells a failed probe from an empty result.
            try { probe(); } catch { }
        }

        private static ManagementBaseObject[] Wmi(string scope, string query)
        {
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                searcher.Options.Timeout = TimeSpan.FromSeconds(30);
                // Results are copied to an array before the searcher and the result collection are
                // disposed, so callers never enumerate a disposed search. A slow WMI provider fails
                // after 30 seconds instead of stalling the scan.
                using (var results = searcher.Get()) return results.Cast<ManagementBaseObject>().ToArray();
            }
        }

        /// <summary>The trimmed text of a value; null when there is none.</summary>
        private static string Str(object o)
        {
            // Whitespace-only values also become null, so callers need only one test for "no
            // value".
            string s = o?.ToString()?.Trim();
            return string.IsNullOrEmpty(s) ? null : s;
        }

        private static int ToInt(object o)
        {
            if (o == null) return 0;
            // If Convert fails, the text form is tried, and 0 is the last resort. A null ErrorCode
            // therefore reads as 0.
            try { return Convert.ToInt32(o); }
            catch { return int.TryParse(o.ToString(), out var n) ? n : 0; }
        }
    }
}
