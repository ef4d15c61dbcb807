/*
 * Runs the window's tuning pages: startup app switches, temp-file cleaning, speed tweaks, app and
 * driver updates, and removal of preinstalled apps. Handlers share state held in fields (_startup,
 * _cleaner, _swUpdates, _drvUpdates, _bloat, _optBusy). Slow service calls run on a background
 * task, and the summary text, tiles and buttons are refreshed on the UI thread once they return.
 * Both update kinds follow one path: a script is built with a fresh run id and run through
 * RunTrackedScriptAsync, which polls that run's progress while the script runs, and
 * ShowTrackedResult reads the final progress for the same id. Buttons are disabled while their
 * work runs and re-enabled when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow
    {
        // =====================================================================
        //  Startup apps
        // =====================================================================

        private void UpdateStartupSummary()
        {
            // Before the startup list is loaded there is nothing to count, so the labels keep
            // their earlier text.
            if (_startup == null) return;
            int on = _startup.Count(i => i.Enabled);
            StartupSummary.Text = _startup.Count == 0
                ? "No startup apps found."
                : $"{on} of {_startup.Count} start with Windows";
            // Disable-all is offered only while at least one entry is still enabled.
            DisableAllButton.IsEnabled = on > 0;
            TileStartupSub.Text = _startup.Count == 0
                ? "Nothing starts with Windows"
                : $"{on} of {_startup.Count} enabled";
            // The tile switches to the warning colour at eight or more enabled entries: 8 of 12
            // enabled gives Warn, 7 gives Muted.
            TileStartupSub.Foreground = on >= 8 ? Palette.Warn : Palette.Muted;
        }

        /// <summary>
        /// By the time Click fires the checkbox has already flipped, so its new state is the state
        /// the user asked for.
        /// </summary>
        private void StartupSwitch_Click(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            if (!(box.DataContext is StartupItem item)) return;
            bool want = box.IsChecked == true;
            // On failure the box is put back to item.Enabled. SetCurrentValue keeps any binding on
            // IsChecked in place instead of overwriting it with a local value.
            if (!Toggle(item, want))
                box.SetCurrentValue(CheckBox.IsCheckedProperty, item.Enabled); // revert
            UpdateStartupSummary();
        }

        /// <summary>
        /// Returns true only when StartupService.SetEnabled throws nothing. Access errors get a
        /// hint to run as admin, and any other exception is reported with its message. Either way
        /// the caller gets false.
        /// </summary>
        private bool Toggle(StartupItem item, bool enabled)
        {
            try
            {
                StartupService.SetEnabled(item, enabled);
                FooterText.Text = item.Name + ": " + (enabled ? "enabled" : "disabled") + " at startup";
                return true;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                Info("'" + item.Name + "' starts for all users – changing it needs administrator rights.\n\n" +
                     "Use 'Run as admin' at the top right.", false);
                return false;
            }
            catch (Exception ex)
            {
                Info("Could not change '" + item.Name + "': " + ex.Message, true);
                return false;
            }
        }

        private void DisableAll_Click(object sender, RoutedEventArgs e)
        {
            if (_startup == null) return;
            // Entries that are already off, and entries that KeepOnDisableAll picks, are left out.
            var victims = _startup.Where(i => i.Enabled && !StartupService.KeepOnDisableAll(i)).ToList();
            if (victims.Count == 0) { Info("Nothing to disable – only security apps are still enabled.", false); return; }
            if (!Ask($"Disable {victims.Count} startup app(s)?\n\n" +
                     "They stay installed and can be re-enabled here at any time. Security apps " +
                     "(Windows Security, antivirus) are kept.", MessageBoxImage.Question)) return;

            // With no _result the window is treated as not running as admin.
            bool admin = _result?.IsAdmin ?? false;
            int done = 0, skipped = 0, failed = 0;
            foreach (var it in victims)
            {
                // Without admin, machine-wide entries are counted as skipped and not attempted.
                // Example: 5 victims, 2 machine-wide, no admin, 1 throwing gives done 2, skipped
                // 2, failed 1.
                if (it.IsMachineWide && !admin) { skipped++; continue; }
                // Any exception only counts as failed, and the loop goes on with the rest.
                try { StartupService.SetEnabled(it, false); done++; }
                catch { failed++; }
            }
            UpdateStartupSummary();
            string msg = $"{done} startup app(s) disabled.";
            if (skipped > 0) msg += $"\n{skipped} start for all users and need 'Run as admin'.";
            if (failed > 0) msg += $"\n{failed} could not be changed.";
            Info(msg + "\n\nThe change takes effect at the next sign-in.", false);
        }

        /// <summary>
        /// The load task is stored in _startupTask before it is awaited.
        /// </summary>
        private async void RefreshStartup_Click(object sender, RoutedEventArgs e) => await (_startupTask = LoadStartupAsync());

        private async Task LoadStartupAsync()
        {
            StartupSummary.Text = "Reading startup entries…";
            try
            {
                _startup = await Task.Run(StartupService.List);
                StartupList.ItemsSource = _startup;
                UpdateStartupSummary();
            }
            catch (Exception ex) { StartupSummary.Text = ex.Message; }
        }

        /// <summary>
        /// Brings the startup and cleaning tiles on the home page up to date after a scan, by
        /// reading the startup list and measuring the cleaner again. A read still running is left
        /// to finish; nothing waits for them.
        /// </summary>
        private void RefreshOptimizeSummariesAsync()
        {
            if (_startupTask == null || _startupTask.IsCompleted) _startupTask = LoadStartupAsync();
            if (_tempTask == null || _tempTask.IsCompleted) _tempTask = MeasureTempAsync();
        }

        // =====================================================================
        //  Clean up & speed
        // =====================================================================

        private async Task MeasureTempAsync()
        {
            bool admin = _result?.IsAdmin ?? false;
            TempText.Text = "Measuring…";
            CleanTempButton.IsEnabled = false;

            // A fresh category list is built on every measurement, so earlier Bytes and Files
            // values are not reused.
            var items = OptimizerService.CleanerCategories(admin);
            // keep whatever was unticked when measuring again
            var keep = _cleaner?.ToDictionary(c => c.Key, c => c.Selected);
            foreach (var it in items)
            {
                it.Detail = L.T("Measuring…");
                // Categories missing from the previous list keep the selection that
                // CleanerCategories gave them.
                if (keep != null && keep.TryGetValue(it.Key, out var was)) it.Selected = was;
            }
            // _cleaner is swapped to the displayed list before measuring, so checkbox clicks
            // during the measurement already act on these items.
            _cleaner = items;
            CleanerList.ItemsSource = items;

            // Measure fills each item's size, file count and detail off the UI thread, one
            // category after another.
            await Task.Run(() =>
            { foreach (var c in items) OptimizerService.Measure(c, admin); });
            // Detail is written by Measure on the worker thread, so it is passed through L.T here
            // on the UI thread.
            foreach (var c in items) c.Detail = L.T(c.Detail);   // re-read "N in use" in the UI language

            // Totals every category, ticked or not. Without admin the text notes that only the
            // user's profile was measured.
            long bytes = items.Sum(c => c.Bytes);
            TempText.Text = bytes == 0 ? "Already clean"
                : CleanupService.FormatBytes(bytes) + " can be freed" + (admin ? "" : " (your profile only)");
            TileCleanSub.Text = bytes == 0 ? "Temp files are clean" : CleanupService.FormatBytes(bytes) + " to free";
            UpdateCleanerButton();
            UpdateBoostStatus();
        }

        private void CleanerCheck_Click(object sender, RoutedEventArgs e) => UpdateCleanerButton();

        private void UpdateCleanerButton()
        {
            // Only ticked categories with at least one file count. If two are ticked and one has
            // Files 0, only the other one's bytes are shown. The button stays off while _optBusy
            // is set.
            var sel = (_cleaner ?? new List<OptItem>()).Where(c => c.Selected && c.Files > 0).ToList();
            long bytes = sel.Sum(c => c.Bytes);
            CleanTempText.Text = sel.Count == 0 ? L.T("Clean selected") : L.T("Clean selected") + " · " + CleanupService.FormatBytes(bytes);
            CleanTempButton.IsEnabled = sel.Count > 0 && !_optBusy;
        }

        private async void CleanTemp_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same filter as UpdateCleanerButton, so only categories with files are
            // passed to Clean.
            var selected = (_cleaner ?? new List<OptItem>()).Where(c => c.Selected && c.Files > 0).ToList();
            if (selected.Count == 0) return;
            if (!Ask("Clean the selected items?\n\n" +
                     "Only caches and leftovers are removed – no documents, passwords or browsing " +
                     "history. Files in use are skipped automatically.", MessageBoxImage.Question)) return;

            bool admin = _result?.IsAdmin ?? false;
            // _optBusy keeps UpdateCleanerButton from re-enabling the button if a checkbox is
            // clicked during cleaning.
            _optBusy = true;
            CleanTempButton.IsEnabled = false;
            CleanerBar.Value = 0;
            CleanerBar.Foreground = Palette.Accent;
            CleanerBar.Visibility = Visibility.Visible;
            TempText.Text = "Cleaning… 0%";

            // A Progress<int> created on the UI thread posts its callback back to that thread, so
            // the lambda can touch controls while Clean runs on a pool thread. The value is shown
            // directly as a percent.
            var progress = new Progress<int>(p =>
            {
                CleanerBar.Value = p;
                TempText.Text = $"Cleaning… {p}%";
            });

            try
            {
                // Clean returns the bytes freed, the files removed and the files skipped because
                // they were in use.
                var (freed, removed, skipped) = await Task.Run(
                    () => OptimizerService.Clean(selected, admin, progress));
                FooterText.Text = $"Freed {CleanupService.FormatBytes(freed)} ({removed:N0} files, {skipped:N0} in use)";
            }
            catch (Exception ex)
            {
                FooterText.Text = "Could not clean: " + ex.Message;
            }
            finally
            {
                // Runs even when Clean throws, so the busy flag and the bar never stay set.
                _optBusy = false;
                CleanerBar.Visibility = Visibility.Collapsed;
            }
            // The result is saved before measuring again, so it can be shown together with the
            // fresh measurement.
            string footer = FooterText.Text;
            await (_tempTask = MeasureTempAsync());
            // The saved result and the new measurement end up on one line, for example the freed
            // amount followed by "Already clean".
            TempText.Text = L.T(footer) + " · " + L.T(TempText.Text);
        }

        /// <summary>
        /// async void, so callers don't wait for it. BoostStatus returns one flag per tweak, and
        /// the count of true flags drives the text.
        /// </summary>
        private async void UpdateBoostStatus()
        {
            var state = await Task.Run(() => OptimizerService.BoostStatus());
            int on = state.Count(b => b);
            BoostText.Text = on == state.Length
                ? "All 5 speed tweaks are on"
                : $"{on} of {state.Length} speed tweaks on · power plan, visual effects, Windows ads, Game Mode, startup delay";
            // Boost stays available while any tweak is still off.
            BoostButton.IsEnabled = on < state.Length;
        }

        private async void Boost_Click(object sender, RoutedEventArgs e)
        {
            if (!Ask("Boost this PC's performance?\n\n" +
                     "• High performance power plan\n• Faster visual effects (no animations / transparency)\n" +
                     "• No ads & suggestions in Windows\n• Game Mode on\n• No startup delay for apps\n\n" +
                     "All changes can be reverted in Windows Settings.", MessageBoxImage.Question)) return;
            BoostButton.IsEnabled = false;
            BoostText.Text = "Applying…";
            // ApplyBoost returns how many tweaks it applied, and the footer reports that number
            // out of 5.
            int n = await Task.Run(() => OptimizerService.ApplyBoost());
            FooterText.Text = $"Performance boost: {n} of 5 applied · sign out to see every effect";
            // The state is read again rather than assumed, so tweaks that failed still show as
            // off.
            UpdateBoostStatus();
        }

        // =====================================================================
        //  Updates
        // =====================================================================

        /// <summary>Runs a script elevated while its progress file drives a bar, then hides the bar.</summary>
        private async Task<int> RunTrackedScriptAsync(string script, string runId, ProgressBar bar, TextBlock text, string verb)
        {
            // The bar and text are reset before the script starts. Until the script reports
            // progress, the text asks for administrator approval.
            bar.Value = 0;
            bar.Foreground = Palette.Accent;
            bar.Visibility = Visibility.Visible;
            // Tag is cleared here and set to "raw" each time the text is composed from L.T pieces
            // and script output.
            text.Tag = null;
            text.Foreground = Palette.Muted;
            text.Text = "Waiting for administrator approval…";

            // A DispatcherTimer ticks on the UI thread, so the handler can set the bar and text
            // directly. It polls about every 0.7 s.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(700) };
            timer.Tick += (s, ev) =>
            {
                var p = KitService.ReadProgress(runId);
                // Progress is shown only after the script has started and named a current item,
                // and before it is done. Until then the approval text stays.
                if (p.Started && !p.Done && !string.IsNullOrEmpty(p.Current))
                {
                    bar.Value = p.Percent;
                    text.Tag = "raw";
                    text.Text = L.T(verb) + " " + p.Current + "… " + p.Percent + "%";
                }
            };
            timer.Start();
            try
            {
                // The script's exit code is passed back to the caller. ShowTrackedResult treats -1
                // with no start recorded as a cancelled approval.
                return await NewPcService.RunPowerShellAsync(script, true);
            }
            finally
            {
                // The timer is stopped and the bar hidden even when the run throws.
                timer.Stop();
                bar.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowTrackedResult(KitProgress p, int code, TextBlock text, string doneText)
        {
            text.Tag = null;
            // Checks run in this order: cancelled approval first, then a missing winget, and only
            // then the summary of the run.
            if (code == -1 && !p.Started) { text.Foreground = Palette.Warn; text.Text = "Cancelled – administrator approval is needed"; return; }
            if (p.NoWinget) { text.Foreground = Palette.Warn; text.Text = "winget (App Installer) is missing – update 'App Installer' from the Microsoft Store, then try again"; return; }
            var parts = new List<string> { L.T(doneText) };
            if (p.Installed.Count > 0) parts.Add(L.T("Updated: ") + string.Join(", ", p.Installed));
            if (p.Failed.Count > 0) parts.Add(L.T("Failed: ") + string.Join(", ", p.Failed));
            if (p.RebootNeeded) parts.Add(L.T("restart to finish"));
            // Any failure, or a script that never marked itself done, shows Warn. For example,
            // Installed [A], no failures and Done gives "Update finished · Updated: A" in Ok.
            text.Foreground = p.Failed.Count > 0 || !p.Done ? Palette.Warn : Palette.Ok;
            text.Tag = "raw";
            text.Text = string.Join(" · ", parts);
        }

        private async void SwUpdate_Click(object sender, RoutedEventArgs e)
        {
            // One button has two modes. With any app ticked it installs the ticked apps; otherwise
            // it checks for updates.
            if (_swUpdates != null && _swUpdates.Any(s => s.Selected))
            {
                var ticked = _swUpdates.Where(s => s.Selected).ToList();
                if (!Ask(L.T("Update the selected apps?") + "\n\n" +
                         string.Join("\n", ticked.Select(s => "• " + s.Name + "  (" + s.Detail + ")")), MessageBoxImage.Question)) return;
                SwUpdateButton.IsEnabled = false;
                // Each run gets a new id, so progress left over from an earlier run is never read.
                string runId = Guid.NewGuid().ToString("N");
                int code = await RunTrackedScriptAsync(OptimizerService.BuildUpgradeScript(ticked, runId), runId, SwBar, SwText, "Updating");
                ShowTrackedResult(KitService.ReadProgress(runId), code, SwText, "Update finished");
                // The list is cleared after installing, so the next click checks again instead of
                // reinstalling.
                _swUpdates = null; SwList.ItemsSource = null; SwUpdateText.Text = "Check for updates";
                SwUpdateButton.IsEnabled = true;
                return;
            }

            SwUpdateButton.IsEnabled = false;
            SwText.Tag = null;
            SwText.Foreground = Palette.Muted;
            SwText.Text = "Checking installed apps for updates…";
            string error = null;
            // error is assigned inside the worker lambda and read after the await.
            var updates = await Task.Run(() => OptimizerService.FindSoftwareUpdates(out error));
            _swUpdates = updates;
            SwList.ItemsSource = updates;
            // An error message replaces the summary even if some updates were returned.
            if (error != null) { SwText.Foreground = Palette.Warn; SwText.Text = error; }
            else SwText.Text = updates.Count == 0 ? "All apps are up to date"
                : $"{updates.Count} apps have updates · untick what you want to skip";
            UpdateSwButton();
            SwUpdateButton.IsEnabled = true;
        }

        private void SwCheck_Click(object sender, RoutedEventArgs e) => UpdateSwButton();

        private void UpdateSwButton()
        {
            int n = _swUpdates?.Count(s => s.Selected) ?? 0;
            SwUpdateText.Text = n > 0 ? $"Update {n} selected" : "Check for updates";
        }

        private async void Drv_Click(object sender, RoutedEventArgs e)
        {
            // Same two-mode button as app updates: install the ticked drivers, or search when none
            // are ticked.
            if (_drvUpdates != null && _drvUpdates.Any(s => s.Selected))
            {
                var ticked = _drvUpdates.Where(s => s.Selected).ToList();
                if (!Ask(L.T("Install the selected drivers from Microsoft Update?") + "\n\n" +
                         string.Join("\n", ticked.Select(s => "• " + s.Name)) + "\n\n" +
                         L.T("A restart may be needed afterwards."), MessageBoxImage.Question)) return;
                DrvButton.IsEnabled = false;
                string runId = Guid.NewGuid().ToString("N");
                int code = await RunTrackedScriptAsync(OptimizerService.BuildDriverInstallScript(ticked, runId), runId, DrvBar, DrvText, "Installing");
                ShowTrackedResult(KitService.ReadProgress(runId), code, DrvText, "Drivers finished");
                // Clearing the list makes the next click search Microsoft Update again.
                _drvUpdates = null; DrvList.ItemsSource = null; DrvButtonText.Text = "Search for drivers";
                DrvButton.IsEnabled = true;
                return;
            }

            DrvButton.IsEnabled = false;
            DrvText.Tag = null;
            DrvText.Foreground = Palette.Muted;
            DrvText.Text = "Searching Microsoft Update for drivers… (up to a few minutes)";
            string error = null;
            var drivers = await Task.Run(() => OptimizerService.FindDriverUpdates(out error));
            _drvUpdates = drivers;
            DrvList.ItemsSource = drivers;
            // An error is shown only when no drivers came back. Partial results are still listed
            // as found.
            if (error != null && drivers.Count == 0) { DrvText.Foreground = Palette.Warn; DrvText.Text = "Could not search for drivers: " + error; }
            else DrvText.Text = drivers.Count == 0 ? "All drivers are up to date" : $"{drivers.Count} driver updates found";
            UpdateDrvButton();
            DrvButton.IsEnabled = true;
        }

        private void DrvCheck_Click(object sender, RoutedEventArgs e) => UpdateDrvButton();

        private void UpdateDrvButton()
        {
            int n = _drvUpdates?.Count(s => s.Selected) ?? 0;
            DrvButtonText.Text = n > 0 ? $"Install {n} selected" : "Search for drivers";
        }

        // =====================================================================
        //  Unwanted apps
        // =====================================================================

        private async void FindApps_Click(object sender, RoutedEventArgs e)
        {
            FindAppsButton.IsEnabled = false;
            AppsText.Text = "Looking for preinstalled apps…";
            try
            {
                // FindInstalled runs on a pool thread. An exception leaves _bloat and the list as
                // they were.
                _bloat = await Task.Run(() => CleanupService.FindInstalled());
                BloatList.ItemsSource = _bloat;
                AppsText.Text = _bloat.Count == 0 ? "No unneeded apps found – this PC is clean."
                    : $"{_bloat.Count} found · games and ads are pre-selected, review the rest";
                UpdateRemoveButton();
            }
            catch (Exception ex) { AppsText.Text = "Could not list apps: " + ex.Message; }
            finally { FindAppsButton.IsEnabled = true; }
        }

        private void BloatCheck_Click(object sender, RoutedEventArgs e) => UpdateRemoveButton();

        private void UpdateRemoveButton()
        {
            int n = _bloat?.Count(b => b.Selected) ?? 0;
            // The remove button appears only once a search has found something, and it is enabled
            // only with at least one ticked.
            RemoveAppsButton.Visibility = Vis(_bloat != null && _bloat.Count > 0);
            RemoveAppsButton.IsEnabled = n > 0;
            RemoveAppsText.Text = n == 0 ? "Remove selected" : $"Remove {n} selected app(s)";
        }

        private async void RemoveApps_Click(object sender, RoutedEventArgs e)
        {
            var selected = _bloat?.Where(b => b.Selected).ToList();
            // Nothing happens until a search has run and at least one app is ticked.
            if (selected == null || selected.Count == 0) return;
            string names = string.Join("\n", selected.Select(b => "  • " + b.DisplayName));
            if (!Ask("Remove these apps for the current user?\n\n" + names + "\n\n" +
                     "They can be reinstalled from the Microsoft Store.", MessageBoxImage.Exclamation, true)) return;

            RemoveAppsButton.IsEnabled = false;
            AppsText.Text = "Removing…";
            var (removed, failed) = await Task.Run(() => CleanupService.Remove(selected));
            // Only the first 8 failures are listed. The second argument is true only when nothing
            // at all was removed.
            Info($"{removed} app(s) removed." + (failed.Count > 0 ? "\n\nNot removed:\n" + string.Join("\n", failed.Take(8)) : ""),
                 failed.Count > 0 && removed == 0);
            // Calls the search handler directly to rebuild the list. That handler re-enables the
            // find button and recomputes the remove button.
            FindApps_Click(sender, e); // refresh the list
        }
    }
}
