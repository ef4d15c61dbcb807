/*
 * Shows the health and stability check lists, each with a button that jumps to its fix, and the
 * machine's network identity with copy-to-clipboard. It also drives the New PC page, where each
 * row has a Render method that sets text, colour and button state, and a click handler that runs a
 * PowerShell script and then re-reads the real state. All checks come from the scan result held in
 * _result. A rescan runs the health and stability scans on worker threads and writes them back onto
 * that same object. It redraws only if _result was not replaced while the scan ran, and awaits resume
 * on the UI thread, so the controls are touched there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow : Window
    {
        private void RenderHealth()
        {
            // A null list means the health scan has not finished yet, so the pending state is
            // shown instead of an empty list.
            var checks = _result?.HealthChecks;
            if (checks == null) { SetHealthPending(); return; }
            string s = HealthService.Summary(checks);
            // The worst state decides the colour: any Fail makes it red; otherwise any Warning
            // makes it yellow; otherwise green.
            System.Windows.Media.Brush b = checks.Any(c => c.State == CheckState.Fail) ? Palette.Bad
                : checks.Any(c => c.State == CheckState.Warning) ? Palette.Warn : Palette.Ok;
            HealthSummary.Text = s;
            HealthSummary.Foreground = b;
            // Each row is built with its fix action at render time, so the buttons always reflect
            // the current states.
            HealthList.ItemsSource = Rows(checks);
            // The tile combines health and stability, so both render methods refresh it after
            // their own list.
            UpdateHealthTile();
        }

        /// <summary>
        /// Pairs each check with the label and action from ActionFor, keeping its order. Checks
        /// without a fix carry a null label and a null action.
        /// </summary>
        private List<HealthRow> Rows(IEnumerable<CheckItem> checks)
            => checks.Select(c => { var a = ActionFor(c); return new HealthRow(c, a.label, a.run); }).ToList();

        // Worst state wins: red first, yellow next, green only when everything passes.
        private static System.Windows.Media.Brush SummaryBrush(List<CheckItem> checks)
            => checks.Any(c => c.State == CheckState.Fail) ? Palette.Bad
                : checks.Any(c => c.State == CheckState.Warning) ? Palette.Warn : Palette.Ok;

        /// <summary>
        /// The tile summary covers health plus stability checks. Until health results exist it is
        /// left untouched. If stability is still missing, only the health checks count.
        /// </summary>
        private void UpdateHealthTile()
        {
            var security = _result?.HealthChecks ?? new List<CheckItem>();
            var combined = security.Concat(_result?.StabilityChecks ?? Enumerable.Empty<CheckItem>()).ToList();
            if (_result?.HealthChecks == null) return;

            // Example: health has one Warning and stability has one Fail, so the combined list
            // gives the red brush.
            var br = SummaryBrush(combined);
            TileHealthSub.Text = HealthService.Summary(combined);
            // An all-pass result shows in the muted colour rather than green, so only problems
            // stand out on the tile.
            TileHealthSub.Foreground = br == Palette.Ok ? Palette.Muted : br;
        }

        /// <summary>
        /// Clears the list and hides the events panel so results from the previous scan do not
        /// linger while a rescan runs.
        /// </summary>
        private void SetStabilityPending()
        {
            StabilitySummary.Text = "Reading event logs and drivers…";
            StabilitySummary.Foreground = Palette.Muted;
            StabilityList.ItemsSource = null;
            StabilityEventsPanel.Visibility = Visibility.Collapsed;
        }

        private void RenderStability()
        {
            var checks = _result?.StabilityChecks;
            if (checks == null) { SetStabilityPending(); return; }

            StabilitySummary.Text = HealthService.Summary(checks);
            StabilitySummary.Foreground = SummaryBrush(checks);
            StabilityList.ItemsSource = Rows(checks);

            // Drops app-crash events and keeps at most the first 8 others in stored order. The
            // result is null if Stability or its Events is null.
            var events = _result.Stability?.Events?.Where(e => e.Kind != StabilityEventKind.AppCrash).Take(8).ToList();
            StabilityEvents.ItemsSource = events;
            // The panel shows only when at least one event is left after filtering.
            StabilityEventsPanel.Visibility = Vis(events != null && events.Count > 0);
            UpdateHealthTile();
        }

        private void ReliabilityMonitor_Click(object sender, RoutedEventArgs e) => RunTool("perfmon.exe", "/rel");

        private void RunTool(string exe, string args)
        {
            try
            {
                // Shell execution lets a .msc console or an exe on the path start by name.
                // Failures become a message instead of an exception, so callers need no try/catch.
                Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Info("Could not open " + exe + ": " + ex.Message, true);
            }
        }

        // Actionable checks get a button that leads straight to the fix.
        private (string label, Action run) ActionFor(CheckItem c)
        {
            // Only Fail and Warning count as fixable. Info and Unknown get a button only in the
            // cases that list them.
            bool fixable = c.State == CheckState.Fail || c.State == CheckState.Warning;
            bool isAdmin = _result?.IsAdmin ?? false;
            // Matches on the exact check name, so a check whose name changes falls to the default
            // case and loses its button.
            switch (c.Name)
            {
                case "Windows activation":
                    return fixable ? ("Activation settings", () => OpenUrl("ms-settings:activation")) : (null, null);
                case "Antivirus":
                    return fixable ? ("Windows Security", () => OpenUrl("windowsdefender://threat/")) : (null, null);
                case "Firewall":
                    return fixable ? ("Firewall settings", () => OpenUrl("windowsdefender://network/")) : (null, null);
                case "BitLocker":
                    // An Unknown BitLocker state while not elevated offers a restart as admin
                    // instead of the settings page.
                    if (c.State == CheckState.Unknown && !isAdmin)
                        return ("Run as admin", () => RestartAsAdmin_Click(this, null));
                    return fixable || c.State == CheckState.Info
                        ? ("Encryption settings", () => OpenUrl("ms-settings:deviceencryption")) : (null, null);
                case "Free space":
                    return fixable ? ("Optimize", () => ShowPage("clean")) : (null, null);
                case "Pending restart":
                    // Also offered for Info, so a restart can be scheduled even when it is not
                    // flagged as a problem.
                    return (fixable || c.State == CheckState.Info) ? ("Restart…", () => ShowPage("restart")) : (null, null);
                case "Blue screens":
                case "Unexpected shutdowns":
                // All three crash-related checks lead to the same Reliability Monitor view.
                case "App crashes":
                    return fixable ? ("Reliability Monitor", () => RunTool("perfmon.exe", "/rel")) : (null, null);
                case "Device problems":
                    return fixable ? ("Device Manager", () => RunTool("devmgmt.msc", "")) : (null, null);
                case "Old drivers":
                    return (fixable || c.State == CheckState.Info) ? ("Optional updates", () => OpenUrl("ms-settings:windowsupdate-optionalupdates")) : (null, null);
                default:
                    return (null, null);
            }
        }

        private void HealthAction_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is its row. Rows without a fix have a null Action, so the
            // click does nothing.
            if (((FrameworkElement)sender).DataContext is HealthRow row) row.Action?.Invoke();
        }

        private async void HealthRescan_Click(object sender, RoutedEventArgs e)
        {
            if (_result == null) return;
            // Captures the result object the scan belongs to. If a full scan swaps _result meanwhile,
            // the fresh checks land on the old object and are not drawn.
            var r = _result;
            // Read on the UI thread before the scan, then passed into the worker lambda and into
            // Evaluate.
            bool admin = r.IsAdmin;
            // Disabled so rescans cannot overlap. The finally block re-enables it on both success
            // and failure.
            HealthRescanButton.IsEnabled = false;
            SetHealthPending();
            SetStabilityPending();
            try
            {
                // Both scans start before either is awaited, so they run at the same time. Health
                // is awaited first while stability keeps working.
                var health = Task.Run(() => HealthService.Scan(admin));
                var stability = Task.Run(() => StabilityService.Scan());
                r.Health = await health;
                r.HealthChecks = HealthService.Evaluate(r.Health, admin);
                r.Stability = await stability;
                // Stability checks are judged against today's date at the time the results arrive.
                r.StabilityChecks = StabilityService.Evaluate(r.Stability, DateTime.Today);
                if (ReferenceEquals(r, _result))
                {
                    RenderHealth();
                    RenderStability();
                    Reevaluate();
                    // The footer counts health and stability checks together, like the tile.
                    FooterText.Text = "Health checks: " + HealthService.Summary(r.HealthChecks.Concat(r.StabilityChecks).ToList());
                }
            }
            catch (Exception ex)
            {
                Info("Health check failed: " + ex.Message, true);
            }
            finally
            {
                HealthRescanButton.IsEnabled = true;
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            Info(L.Hebrew ?
                "VELNENEX Cloud & IT Services " + ReportBuilder.Version + "\nWindows diagnostics, like magic\n\nנוצר ע״י דנה לוין · 055-5550100 · לפרטים היכנסו לאתר שלנו velnenex.example\n\nכלי טכנאים ל-Windows: מצב שדרוג מאומת מול Microsoft, ISO בשפה המקורית, בריאות ואבטחה, מסכים כחולים ודרייברים, ציון חומרה, תוכנות הפעלה, ניקוי, והתקנת Office ואפליקציות.\n\nהסריקה לקריאה בלבד. כל שינוי מבקש אישור.\n\nמצב תצוגה: בהיר (Aurora Day) או כהה (Aurora Night) — כפתור Dark / Light בפינה העליונה.\n\nקיצורים:  F5 סריקה מחדש  ·  Esc חזרה  ·  Ctrl+S שמירת דוח"
                : "VELNENEX Cloud & IT Services " + ReportBuilder.Version + "\nWindows diagnostics, like magic\n\nCreated by Dana Levin · 055-5550100 · velnenex.example\n\nTechnician tool for Windows: upgrade status verified with Microsoft, original-language ISO, health & security, crashes & drivers, hardware score, startup apps, cleanup, Office and app installers.\n\nThe scan is read-only. Every change asks first.\n\nTheme: Aurora Day (light) or Aurora Night (dark) — the Dark / Light button in the title bar.\n\nShortcuts:  F5 rescan  ·  Esc back  ·  Ctrl+S export report", false);
        }

        private async void OnShortcut(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F5 acts only while the refresh button is enabled, so a scan already running is not
            // started again. Setting Handled stops the key from reaching other handlers.
            if (e.Key == System.Windows.Input.Key.F5 && RefreshButton.IsEnabled)
            {
                e.Handled = true;
                await RunScanAsync();
            }
            else if (e.Key == System.Windows.Input.Key.Escape && _page != "home")
            {
                e.Handled = true;
                ShowPage("home");
            }
            else if (e.Key == System.Windows.Input.Key.S &&
                     System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                e.Handled = true;
                Export_Click(this, null);
            }
        }

        private void RenderIdentity()
        {
            var n = _result?.Network;
            // Nothing is drawn until network details exist, so the list keeps whatever it showed
            // before.
            if (n == null) return;

            var primary = n.Primary;
            // Every address other than the primary, formatted as "ip (adapter)". They appear only
            // in the extra detail of the Internal IP row.
            var secondary = n.Addresses
                .Where(a => a != primary)
                .Select(a => a.Ip + " (" + a.Adapter + ")")
                .ToList();
            // Example: with a primary Wi-Fi adapter and one Ethernet address, the detail is the
            // Wi-Fi adapter name followed by a line with the Ethernet ip and adapter name. With no
            // primary, the detail is null.
            string hoverIp = primary == null
                ? null
                : primary.Adapter + (secondary.Count > 0 ? "\n" + string.Join("\n", secondary) : "");

            IdentityList.ItemsSource = new[]
            {
                new IdentityItem("Computer name", n.ComputerName, null),
                new IdentityItem("FQDN", n.Fqdn, null),
                new IdentityItem("Internal IP", primary?.Ip ?? L.T("No network"), hoverIp),
                new IdentityItem("MAC address", primary?.Mac, primary?.Adapter),
                new IdentityItem("External IP", n.ExternalIp ?? L.T(n.ExternalChecked ? "Offline" : "Checking…"), null),
                new IdentityItem(n.JoinLabel, n.Domain, null),
                new IdentityItem("User", n.User, null),
                new IdentityItem("Local admin", L.T(NetworkInfoService.AdminText(n)),
                    L.T(n.IsLocalAdmin == true && !n.IsElevated
                        ? "Member of Administrators – use 'Run as admin' for full checks"
                        : NetworkInfoService.AdminText(n)))
            };
        }

        private void CopyIdentityValue_Click(object sender, RoutedEventArgs e)
        {
            // An item whose value is the dash is not copied, so a placeholder never reaches the
            // clipboard.
            if (((FrameworkElement)sender).DataContext is IdentityItem item && item.Value != "—")
                CopyText(item.Value, "Copied: " + item.Value);
        }

        private void CopyIdentity_Click(object sender, RoutedEventArgs e)
        {
            if (_result?.Network == null) return;
            CopyText(NetworkInfoService.Summary(_result.Network), "Computer details copied");
        }

        private void CopyText(string text, string footer)
        {
            // Clipboard is a shared Windows resource and SetText can transiently
            // throw when another app (or clipboard manager) is holding it.
            const int maxRetries = 5;
            // Up to 5 attempts with a 100 ms sleep after each COMException, which blocks the UI
            // thread for about half a second at worst. Other exception types are not caught here.
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    System.Windows.Clipboard.SetText(text);
                    FooterText.Text = footer;
                    return;     // success — don't warn about earlier failures
                }
                catch (COMException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            // Reached only when all 5 attempts failed.
            FooterText.Text = "Clipboard is busy – try again";
        }

        // ---------------- New PC ----------------

        private void OpenNewPc_Click(object sender, RoutedEventArgs e) => ShowPage("newpc");

        private async Task LoadNewPcAsync()
        {
            // The quick reads run on the UI thread. Power, Microsoft Update and vendor detection
            // are moved to worker threads.
            RenderKeyboard(NewPcService.HasHebrewKeyboard());
            RenderLanguage(NewPcService.DisplayLanguage());
            // The timeouts and the battery flag are read together and passed to RenderPower as one
            // tuple.
            var power = await Task.Run(() => (NewPcService.PluggedInTimeouts(), NewPcService.HasBattery()));
            RenderPower(power);
            RenderSmartApp(NewPcService.SmartApp());
            var msUpdate = await Task.Run(() => NewPcService.MicrosoftUpdateEnabled());
            RenderMicrosoftUpdate(msUpdate);
            RenderLatestUpdates(NewPcService.LatestUpdatesEnabled());
            // Vendor detection starts before the clock check is awaited, so the two run at the
            // same time. The vendor row is drawn last.
            var vendorTask = Task.Run(() => NewPcService.DetectVendor(_result?.Hardware?.Manufacturer, _result?.Hardware?.Model));
            await RenderTimeAsync();
            RenderVendor(await vendorTask);
        }

        private void RenderKeyboard(bool installed)
        {
            NpKeyboardText.Text = installed
                ? "Installed · switch with Alt+Shift or Win+Space"
                : "Not installed · adds Hebrew next to the current keyboard (display language stays the same)";
            NpKeyboardText.Foreground = installed ? Palette.Ok : Palette.Muted;
            NpKeyboardButton.IsEnabled = !installed;
        }

        private void RenderLanguage(string lang)
        {
            // A "he" prefix matches any Hebrew tag, such as he-IL.
            bool he = lang.StartsWith("he", StringComparison.OrdinalIgnoreCase);
            string name;
            // GetCultureInfo throws for a name it does not recognise, so the raw tag is shown
            // instead.
            try { name = System.Globalization.CultureInfo.GetCultureInfo(lang).EnglishName; }
            catch { name = lang; }
            NpLangText.Text = he
                ? "Windows is already in Hebrew"
                : "Now: " + name + " · installs the Hebrew pack, then sign out";
            NpLangText.Foreground = he ? Palette.Ok : Palette.Muted;
            NpLangButton.IsEnabled = !he;
        }

        private async Task RenderTimeAsync()
        {
            var zone = TimeZoneInfo.Local;
            // Compared by Windows time zone ID, not by display name.
            bool israel = zone.Id == "Israel Standard Time";
            NpTimeText.Text = $"{zone.Id} · {DateTime.Now:HH:mm} · checking the clock…";
            var offset = await Task.Run(() => NewPcService.ClockOffset());
            // Example: an offset of -90 seconds is not null and is past the 5-second limit.
            // Duration() makes it positive for formatting, and the negative sign gives "behind".
            string clock = !offset.HasValue ? "could not reach internet time"
                : Math.Abs(offset.Value.TotalSeconds) < 5 ? "clock is accurate"
                : "clock is " + UptimeService.Format(offset.Value.Duration()) + " " + (offset.Value > TimeSpan.Zero ? "ahead" : "behind");
            // Green only for the Israel zone with a clock within 5 seconds. Israel with an unknown
            // or drifting clock stays muted, and any other zone warns.
            bool ok = israel && offset.HasValue && Math.Abs(offset.Value.TotalSeconds) < 5;
            NpTimeText.Text = $"{(israel ? "Jerusalem (Israel Standard Time)" : zone.DisplayName)} · {DateTime.Now:HH:mm} · {clock}";
            NpTimeText.Foreground = ok ? Palette.Ok : israel ? Palette.Muted : Palette.Warn;
        }

        private void RenderPower(((uint, uint, uint)? ac, bool battery) p)
        {
            // As the text shows, Item1 is the sleep timeout and Item3 the screen-off timeout. Only
            // plugged-in values are described, and the battery is only noted.
            bool never = NewPcService.NeverSleeps(p.ac);
            string batteryNote = p.battery ? " · battery unchanged" : "";
            NpPowerText.Text = p.ac == null ? "Could not read the power plan"
                : never ? "Plugged in: never sleeps, screen stays on" + batteryNote
                : "Plugged in: sleep " + NewPcService.DescribeTimeout(p.ac.Value.Item1) + " · screen off " + NewPcService.DescribeTimeout(p.ac.Value.Item3) + batteryNote;
            NpPowerText.Foreground = never ? Palette.Ok : Palette.Muted;
            // The button stays enabled unless the PC never sleeps, including when the plan could
            // not be read.
            NpPowerButton.IsEnabled = !never;
        }

        private void RenderSmartApp(NewPcService.SmartAppState s)
        {
            NpSacText.Text = NewPcService.Describe(s);
            NpSacText.Foreground = s == NewPcService.SmartAppState.NotAvailable ? Palette.Muted
                : s == NewPcService.SmartAppState.Off ? Palette.Ok : Palette.Warn;
            // Turning it off is offered only while the state is On or Evaluation. Off and
            // NotAvailable leave the button disabled.
            NpSacButton.IsEnabled = s == NewPcService.SmartAppState.On || s == NewPcService.SmartAppState.Evaluation;
        }

        private void RenderMicrosoftUpdate(bool? on)
        {
            // false reads Off, null reads as unreadable, and true reads On. The button is enabled
            // for both false and null.
            NpMuText.Text = !on.GetValueOrDefault() && on == false ? "Off · Windows Update skips Office and other Microsoft apps"
                : !on.GetValueOrDefault() ? "Could not read the Windows Update setting"
                : "On · Windows Update also updates Office and other Microsoft apps";
            NpMuText.Foreground = on.GetValueOrDefault() ? Palette.Ok : Palette.Muted;
            NpMuButton.IsEnabled = !on.GetValueOrDefault();
        }

        private void RenderLatestUpdates(bool? on)
        {
            // Same three-way mapping as the Microsoft Update row: false, null and true each have
            // their own text, and only true disables the button.
            NpLatestText.Text = !on.GetValueOrDefault() && on == false ? "Off · new features arrive later, in the regular rollout"
                : !on.GetValueOrDefault() ? "Could not read the Windows Update setting"
                : "On · new features and fixes arrive as soon as they're released";
            NpLatestText.Foreground = on.GetValueOrDefault() ? Palette.Ok : Palette.Muted;
            NpLatestButton.IsEnabled = !on.GetValueOrDefault();
        }

        private void RenderVendor(VendorInfo v)
        {
            // Kept in _vendor for use after this render.
            _vendor = v;
            // Falls back from the detected brand to the scanned manufacturer, then to a generic
            // label.
            var maker = v.Brand ?? _result?.Hardware?.Manufacturer ?? "This computer";
            // Trim removes the trailing space when Family is empty or null.
            NpVendorTitle.Text = (maker + " " + v.Family).Trim();
            NpVendorText.Text = v.Brand == null
                ? "No official app listed for this manufacturer · search the Microsoft Store for it"
                : $"Official {v.Brand} app for drivers, BIOS and warranty" + (v.Serial != null ? $" · serial {v.Serial}" : "");
            NpVendorAppText.Text = v.Primary != null ? "Get " + v.Primary.Name : "Search Microsoft Store";
            // Tag carries the app entry for the click. A null Primary leaves the button searching
            // the Store instead.
            NpVendorApp.Tag = v.Primary;
            NpVendorApp.Visibility = Visibility.Visible;
            NpVendorApp2Text.Text = v.Secondary != null ? v.Secondary.Name : "";
            NpVendorApp2.Tag = v.Secondary;
            NpVendorApp2.Visibility = Vis(v.Secondary != null);
            NpSupportButton.Visibility = Vis(v.SupportUrl != null);
        }

        private async void NpKeyboard_Click(object sender, RoutedEventArgs e)
        {
            if (!Ask("Add the Hebrew keyboard for this user?\n\n" +
                     "The display language does not change. Switch keyboards with Alt+Shift or Win+Space.",
                     MessageBoxImage.Question, false))
                return;
            NpKeyboardButton.IsEnabled = false;
            NpKeyboardText.Text = "Adding…";
            // The script adds he-IL only when no "he*" tag is already in the user's language list,
            // so running it twice adds nothing.
            int code = await NewPcService.RunPowerShellAsync(
                "$l = Get-WinUserLanguageList\n" +
                "if (-not ($l | Where-Object { $_.LanguageTag -like 'he*' })) { $l.Add('he-IL'); Set-WinUserLanguageList $l -Force }\n", false);
            // Success is judged by re-reading the installed keyboards, not by the exit code. The
            // code is shown only when the keyboard is missing.
            bool ok = NewPcService.HasHebrewKeyboard();
            RenderKeyboard(ok);
            FooterText.Text = ok ? "Hebrew keyboard added" : $"Could not add the Hebrew keyboard (code {code})";
        }

        private async void NpLang_Click(object sender, RoutedEventArgs e)
        {
            NpLangButton.IsEnabled = false;
            NpLangText.Text = "Installing Hebrew from Windows Update… this takes a few minutes, keep working";
            NpLangText.Foreground = Palette.Muted;
            int code = await NewPcService.RunPowerShellAsync(NewPcService.HebrewDisplayScript(), true);
            // Exit code 0 means installed and set. Code -1 is reported as a declined administrator
            // approval.
            if (code == 0)
            {
                NpLangText.Text = "Hebrew installed and set · sign out or restart to see it";
                NpLangText.Foreground = Palette.Ok;
                FooterText.Text = "Hebrew display language set – sign out to apply";
                if (Ask("Hebrew is installed and set as the display language.\n\nSign out now to apply it? Save open work first.",
                        MessageBoxImage.Question, true))
                    Process.Start(new ProcessStartInfo("shutdown.exe", "/l") { UseShellExecute = false, CreateNoWindow = true });
            }
            else
            {
                // On failure the row is redrawn from the actual display language, which also
                // re-enables the button.
                RenderLanguage(NewPcService.DisplayLanguage());
                FooterText.Text = code == -1 ? "Cancelled – administrator approval is needed"
                    : $"Hebrew language was not installed (code {code}) – check the internet connection";
            }
        }

        private async void NpTime_Click(object sender, RoutedEventArgs e)
        {
            if (!Ask("Set the time zone to Jerusalem (Israel Standard Time) and sync the clock with internet time?\n\n" +
                     "Needs administrator approval. Domain PCs keep syncing from their domain.",
                     MessageBoxImage.Question, false))
                return;
            NpTimeButton.IsEnabled = false;
            NpTimeText.Text = "Setting time zone and syncing…";
            int code = await NewPcService.RunPowerShellAsync(NewPcService.TimeScript(), true);
            // Reflect the outcome, then hand back a button that works —
            // a decline must not leave the page locked.
            TimeZoneInfo.ClearCachedData();
            await RenderTimeAsync();
            NpTimeButton.IsEnabled = true;
            FooterText.Text = code == -1 ? "Cancelled – administrator approval is needed"
                : code == 0 ? "Time zone set to Jerusalem and clock synced"
                : $"Time sync finished with code {code}";
        }
    }
}
