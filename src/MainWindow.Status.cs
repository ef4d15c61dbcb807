/*
 * Turns the scan result held in _result into the main window's status panel, PC rows and ISO-link
 * labels, and handles the buttons that act on that result. RenderStatus works out an icon, a
 * headline, a verification line and one recommended action from the verdict, the CPU architecture
 * and the detected language. It stores that action, plus an optional PowerShell-script factory, in
 * fields that the click handlers invoke later. The _releasePending, _linksPending and
 * _updatesPending flags make the views show placeholder text, so each render method has to run
 * again after its flag clears before real values appear. Downloads go through architecture,
 * language and link checks before any browser opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow : Window
    {
        // ---------------------------------------------------------- status

        private void RenderStatus()
        {
            var r = _result;
            var v = r.Verdict;

            // An UpgradeRequired verdict is shown at once even while the release lookup is
            // pending; every other level waits behind the neutral "Checking" state and an empty
            // details list.
            if (_releasePending && v.Level != VerdictLevel.UpgradeRequired)
            {
                SetStatus("Checking Microsoft…",
                    "Comparing build " + r.Os.FullBuild +
                    " with the latest release published by Microsoft…",
                    Palette.Gray, "\uE72C");
                StatusDetails.ItemsSource = null;
            }
            else
            {
                // Icon precedence follows the verdict level. Any level that is not
                // UpgradeRequired, UpdatesAvailable or UpToDate, including Unknown, falls through
                // to the last glyph.
                string icon = v.Level == VerdictLevel.UpgradeRequired ? "\uE74A" :
                              v.Level == VerdictLevel.UpdatesAvailable ? "\uE896" :
                              v.Level == VerdictLevel.UpToDate ? "\uE73E" : "\uE9CE";
                // An "UPGRADE RECOMMENDED" headline borrows the UpgradeRequired icon whatever its
                // level. The same headline check recurs below for the latest-build cell and for
                // needsUpgrade.
                if (v.Headline == "UPGRADE RECOMMENDED") icon = "\uE74A";
                SetStatus(v.Headline,
                    Advisor.ShortSummary(v, r.Os, r.Updates),
                    Palette.ForVerdict(v.Level), icon);

                StatusSummary.ToolTip = v.Summary;
                // The summary is the first item in the list, followed by each detail line with a
                // U+200E character prepended.
                StatusDetails.ItemsSource = new[] { v.Summary }
                    .Concat(v.Details.Select(d => "\u200E" + d)).ToList();
            }

            // Verification source line.
            if (_releasePending)
            {
                SourceIcon.Text = "\uE895";
                SourceIcon.Foreground = Palette.Muted;
                SourceText.Text = "Contacting Microsoft Windows Release Health…";
                SourceText.Foreground = Palette.Muted;
            }
            else if (r.Release != null && r.Release.IsLive)
            {
                SourceIcon.Text = "\uE73E";
                SourceIcon.Foreground = Palette.Ok;
                SourceText.Text = "Verified with Microsoft · " +
                    r.Release.VerifiedUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
                SourceText.Foreground = Palette.Ok;
            }
            else
            {
                SourceIcon.Text = "\uE7BA";
                SourceIcon.Foreground = Palette.Warn;
                // ReleaseSourceText already begins with the same wording as this label, so that
                // prefix is stripped to avoid repeating it after the "·".
                SourceText.Text = "Unable to verify latest Windows release · " +
                    ReportBuilder.ReleaseSourceText(r.Release).Replace(
                    "Unable to verify latest Windows release - ", "");
                SourceText.Foreground = Palette.Warn;
            }

            // Top-bar stats.
            InstalledBuild.Text = r.Os.FullBuild;
            InstalledStat.ToolTip = r.Os.DisplayName + " · " + r.Os.DisplayVersion;
            // An Unknown verdict keeps the normal text colour rather than a verdict colour.
            InstalledBuild.Foreground = v.Level == VerdictLevel.Unknown
                ? Palette.Text : Palette.ForVerdict(v.Level);

            // The current-version row is shown unless an upgrade is recommended. For example, when
            // an older feature version has a CurrentRow but the headline says UPGRADE RECOMMENDED,
            // the cell shows LatestFeature's build instead.
            var latest = (v.CurrentRow != null && v.Headline != "UPGRADE RECOMMENDED")
                ? v.CurrentRow : v.LatestFeature;
            LatestBuild.Text = _releasePending ? "…" : (latest?.FullBuild ?? "Unknown");
            // No tooltip while pending or when no row is known. Otherwise it reads "Windows 11
            // <Version>", with " · yyyy-MM-dd" appended only when a revision date exists.
            LatestStat.ToolTip = _releasePending || latest == null ? null :
                "Windows 11 " + latest.Version +
                (latest.LatestRevisionDate.HasValue
                    ? string.Format(" · {0:yyyy-MM-dd}", latest.LatestRevisionDate) : "");

            // Both the hard UpgradeRequired level and the softer recommended headline count as
            // needing an upgrade for the action choice and for the PowerShell offer.
            bool needsUpgrade = v.Level == VerdictLevel.UpgradeRequired ||
                                v.Headline == "UPGRADE RECOMMENDED";

            // Language recommendation: match the original language automatically.
            var choice = LanguageCatalog.Recommend(r.Language.Detected);

            // Primary action + hero icon mirror the recommendation.
            PrimaryAction.Visibility = Visibility.Visible;
            PrimaryActionIcon.Text = "\uE896"; // download
            // Branch order matters. ARM64 is tested first, so an ARM64 device never gets the x64
            // ISO download even when its language would match.
            if (needsUpgrade && r.Os.Architecture == "ARM64")
            {
                SetPrimary("Open Microsoft download page (ARM64)",
                    "This is an ARM64 device – the x64 ISO links do not apply.", OpenOfficial);
            }
            else if (needsUpgrade && choice == IsoChoice.English)
            {
                SetPrimary("Download Windows 11 – English",
                    "Matches original language en-US · " + LinkHint(r.EnglishLink),
                    () => DownloadIsoAsync(IsoChoice.English));
            }
            else if (needsUpgrade && choice == IsoChoice.Hebrew)
            {
                SetPrimary("Download Windows 11 – Hebrew",
                    "Matches original language he-IL · " + LinkHint(r.HebrewLink),
                    () => DownloadIsoAsync(IsoChoice.Hebrew));
            }
            else if (needsUpgrade && choice == IsoChoice.Other)
            {
                // A detected language with no direct link: the hint shows its ISO name, or the raw
                // code when the catalog has no name for it.
                SetPrimary("Open Microsoft download page",
                    "Select language: " + (LanguageCatalog.IsoName(r.Language.Detected) ?? r.Language.Detected),
                    OpenOfficial);
                PrimaryActionIcon.Text = "\uE774";
            }
            else if (needsUpgrade)
            {
                SetPrimary("Open Microsoft download page",
                    "Original language unknown – confirm with 'DISM /Online /Get-Intl' first.",
                    OpenOfficial);
                PrimaryActionIcon.Text = "\uE774";
            }
            else if (v.Level == VerdictLevel.UpdatesAvailable ||
                     (v.Level == VerdictLevel.Unknown && !_releasePending))
            {
                // No ISO upgrade needed: offer Windows Update (monthly cumulative updates).
                SetPrimary("Open Windows Update",
                    v.Level == VerdictLevel.UpdatesAvailable
                        ? "Install the latest cumulative update, then restart."
                        : "Check for updates directly on this device.",
                    OpenWindowsUpdate);
                PrimaryActionIcon.Text = "\uE895";
            }
            else
            {
                // Clearing _primaryAction here also makes the orb click and hover inert. The hint
                // is left empty for any level other than UpToDate.
                PrimaryAction.Visibility = Visibility.Collapsed;
                _primaryAction = null;
                PrimaryActionHint.Text = v.Level == VerdictLevel.UpToDate
                    ? "Nothing to do." : "";
            }

            // The hero circle itself is clickable for the recommended action.
            StatusOrb.Cursor = _primaryAction != null ? Cursors.Hand : null;
            StatusOrb.ToolTip = _primaryAction != null ? L.T(PrimaryActionText.Text) : null;

            // PowerShell upgrade (live %, language kept) – only for x64 devices.
            _psUpgrade = null;
            if (needsUpgrade && r.Os.Architecture != "ARM64")
            {
                string installed = r.Os.FullBuild;
                // Falls back to the literal "latest" when no release row is known.
                string targetBuild = latest?.FullBuild ?? "latest";
                bool english = choice == IsoChoice.English;
                var link = english ? r.EnglishLink : r.HebrewLink;
                string url = english ? IsoLinkService.EnglishUrl : IsoLinkService.HebrewUrl;

                // The direct-ISO script needs all three: an English or Hebrew choice, a link not
                // known to be expired (null or unverified links still pass), and an official host
                // for the URL.
                if ((english || choice == IsoChoice.Hebrew) &&
                    !(link != null && link.Valid == false) &&
                    IsoLinkService.IsOfficialHost(url))
                {
                    string lang = english ? "en-US" : "he-IL";
                    // The lambda captures the URL, language and build strings as they are at this
                    // render. askYes is supplied by the caller when the script is built.
                    _psUpgrade = askYes => UpgradeScript.Build(url, lang, installed, targetBuild, askYes);
                    PowerShellAction.ToolTip =
                        "Opens an administrator PowerShell window: downloads the ISO, " +
                        "mounts it and runs setup.exe /auto upgrade, with a live % progress bar.";
                }
                else
                {
                    // Other languages or an unusable link: same UAC/PowerShell flow,
                    // but use Microsoft's Installation Assistant.
                    _psUpgrade = askYes =>
                        UpgradeScript.BuildAssistant(installed, targetBuild, askYes);
                    PowerShellAction.ToolTip =
                        "Opens an administrator PowerShell window: downloads Microsoft's " +
                        "Windows 11 Installation Assistant, checks its signature and upgrades " +
                        "in place (language kept), with a live % progress bar.";
                }
            }
            // The PowerShell button and the copy-script link share one condition, so they always
            // appear together.
            PowerShellAction.Visibility = Vis(_psUpgrade != null);
            CopyScriptLink.Visibility = Vis(_psUpgrade != null);
        }

        /// <summary>
        /// The copied text is built with askYes true, while the button path below passes false
        /// after its own confirmation dialog. Returns null when no upgrade script is on offer.
        /// </summary>
        private string UpgradeScriptText() => _psUpgrade?.Invoke(true);

        private void PowerShellUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (_psUpgrade == null) return;
            // The confirmation defaults to No, so pressing Enter does not start the upgrade.
            if (!Ask("Upgrade Windows 11 now?\n\n" +
                     "An administrator PowerShell window shows the progress in %. " +
                     "Files, apps and settings are kept.\n" +
                     "It takes about 1-2 hours and the PC restarts several times at " +
                     "the end – keep it plugged in and save open work.", MessageBoxImage.Question,
                     defaultNo: true))
                return;

            // OpenAdminWindow's boolean result chooses the footer message. The false branch is
            // reported as a UAC cancellation.
            FooterText.Text = UpgradeScript.OpenAdminWindow(_psUpgrade(false))
                ? "Upgrade started – follow the % progress in the PowerShell window"
                : "PowerShell upgrade cancelled (UAC)";
        }

        private void RepairWindows_Click(object sender, RoutedEventArgs e)
        {
            FooterText.Text = UpgradeScript.OpenAdminWindow(UpgradeScript.RepairScript())
                ? "Repair running in the PowerShell window (DISM /RestoreHealth)"
                : "Repair cancelled (UAC)";
        }

        private void PsWindowsUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Only this script loads a module (PSWindowsUpdate), so only it runs with
            // -ExecutionPolicy Bypass. It asks for YES itself, and the footer says so.
            FooterText.Text = UpgradeScript.OpenAdminWindow(UpgradeScript.WindowsUpdateScript(), bypassPolicy: true)
                ? "Windows Update window opened – type YES there to start (restarts automatically)"
                : "Windows Update cancelled (UAC)";
        }

        private void CopyUpgradeScript_Click(object sender, RoutedEventArgs e)
        {
            string s = UpgradeScriptText();
            if (s == null) return;
            // A single attempt, unlike the retry loop in Copy_Click. A busy clipboard just shows a
            // message.
            try { Clipboard.SetText(s); FooterText.Text = "Upgrade script copied – paste it into an admin PowerShell / RMM"; }
            catch (System.Runtime.InteropServices.COMException) { FooterText.Text = "Clipboard is busy – try again"; }
        }

        /// <summary>
        /// Sets the label, the hint and the delegate together; the button click and the orb click
        /// both invoke that delegate.
        /// </summary>
        private void SetPrimary(string text, string hint, Action action)
        {
            PrimaryActionText.Text = text;
            PrimaryActionHint.Text = hint;
            _primaryAction = action;
        }

        /// <summary>
        /// Valid is tri-state. True means verified, false means expired, and null means it could
        /// not be checked.
        /// </summary>
        private string LinkHint(LinkStatus link)
        {
            if (_linksPending || link == null) return "checking link…";
            if (link.Valid == true) return "direct Microsoft link verified";
            if (link.Valid == false) return "direct link expired – will open Microsoft's page";
            return "link not verified (offline)";
        }

        // ---------------------------------------------------------- rows

        private void RenderPc()
        {
            var r = _result;
            var h = r.Hardware;
            var lang = r.Language;

            // Both the text and the colour fall back to "Checking…"/muted while the updates lookup
            // is pending.
            string upd = _updatesPending ? "Checking…" :
                         ReportBuilder.UpdatesText(r.Updates);
            // Colour precedence: no result or an incomplete run is a warning, then any security
            // update is bad, then any other pending update is a warning. For example, Security=1
            // with Pending=3 is bad, because security is tested first.
            Brush updBrush = _updatesPending ? Palette.Muted :
                r.Updates == null || !r.Updates.Completed ? Palette.Warn :
                r.Updates.Security > 0 ? Palette.Bad :
                r.Updates.Pending > 0 ? Palette.Warn : Palette.Ok;

            int fail = r.Compatibility.Count(c => c.State == CheckState.Fail);
            int warn = r.Compatibility.Count(c => c.State == CheckState.Warning);
            // Empty parts are filtered out before joining. For example, fail=2, warn=1 gives "2
            // need action · 1 warning(s)", while fail=0, warn=3 gives just "3 warning(s)".
            string compat = fail == 0 && warn == 0
                ? "All checks passed"
                : string.Join(" · ", new[] {
                    fail > 0 ? fail + " need action" : null,
                    warn > 0 ? warn + " warning(s)" : null}.Where(s => s != null));

            // May be null when the catalog has no name; the Language row then repeats the code
            // itself.
            string iso = LanguageCatalog.IsoName(lang.Detected);

            // The list is rebuilt whole on each render instead of updating rows in place.
            PcRows.ItemsSource = new List<InfoRow>
            {
                new InfoRow("Windows", r.Os.DisplayName + " · " + r.Os.DisplayVersion, null, bold: true),
                new InfoRow("Language",
                    lang.Detected == null ? "Unknown – verify with DISM" :
                    lang.Detected + " · ISO: " + (iso ?? lang.Detected),
                    lang.Detected == null ? Palette.Warn : null),
                new InfoRow("Hardware",
                    string.Format("{0} · {1:0.#} GB · {2}", h.Cpu, h.RamGb, h.DiskType)),
                new InfoRow("Score",
                    r.Score == null ? "—" :
                    string.Format("{0} / 100 · {1}", r.Score.Score, r.Score.Grade),
                    r.Score == null ? null : ScoreBrush(r.Score.Score), bold: true),
                new InfoRow("Win 11 checks", compat,
                    fail > 0 ? Palette.Bad : (warn > 0 ? Palette.Warn : Palette.Ok)),
                new InfoRow("Windows Update", upd, updBrush),
            };
        }

        private void RenderIsoLinks()
        {
            var r = _result;
            // The button labels get an empty suffix while links are pending or unknown, so the
            // bare language name shows.
            EnglishIsoLink.Content = "English" + LinkSuffix(r.EnglishLink);
            HebrewIsoLink.Content = "Hebrew" + LinkSuffix(r.HebrewLink);

            LinksNote.Text = "Direct Microsoft links expire. Source: " +
                             IsoLinkService.LinksSource +
                             ". Put fresh links in 'VELNENEX.WinWizard.links.ini' next to the EXE.";
        }

        private string LinkSuffix(LinkStatus link)
        {
            if (_linksPending || link == null) return "";
            // With an expiry the suffix is " (valid until dd/MM HH:mm)"; without one it is "
            // (verified)". An unverified link gets no suffix at all.
            if (link.Valid == true)
                return link.Expires.HasValue
                    ? string.Format(" (valid until {0:dd/MM HH:mm})", link.Expires)
                    : " (verified)";
            if (link.Valid == false) return " (expired)";
            return "";
        }

        // ---------------------------------------------------------- actions

        private void PrimaryAction_Click(object sender, RoutedEventArgs e)
        {
            _primaryAction?.Invoke();
        }

        private void StatusOrb_Click(object sender, MouseButtonEventArgs e)
        {
            _primaryAction?.Invoke();
        }

        private void StatusOrb_Hover(object sender, MouseEventArgs e)
        {
            // Reads IsMouseOver instead of the event type, so whichever mouse event calls this
            // gets the right state. The orb grows by 6% about its centre only while an action
            // exists.
            bool on = _primaryAction != null && StatusOrb.IsMouseOver;
            StatusOrb.RenderTransformOrigin = new Point(0.5, 0.5);
            StatusOrb.RenderTransform = on
                ? new System.Windows.Media.ScaleTransform(1.06, 1.06) : null;
        }

        private void WindowsUpdate_Click(object sender, RoutedEventArgs e) => OpenWindowsUpdate();
        private void EnglishIso_Click(object sender, RoutedEventArgs e) => DownloadIsoAsync(IsoChoice.English);
        private void HebrewIso_Click(object sender, RoutedEventArgs e) => DownloadIsoAsync(IsoChoice.Hebrew);
        private void OfficialDownload_Click(object sender, RoutedEventArgs e) => OpenOfficial();

        /// <summary>
        /// async void so the button event can await the scan.
        /// </summary>
        private async void Refresh_Click(object sender, RoutedEventArgs e) => await RunScanAsync();

        private async Task DownloadIsoAsync(IsoChoice choice)
        {
            var r = _result;
            // Guards against clicks that arrive before any scan result exists.
            if (r == null) return;
            bool english = choice == IsoChoice.English;
            string url = english ? IsoLinkService.EnglishUrl : IsoLinkService.HebrewUrl;
            string isoLang = english ? "en-US" : "he-IL";
            string isoName = LanguageCatalog.IsoName(isoLang);

            if (r.Os.Architecture == "ARM64")
            {
                // Returns after the dialog whatever the answer, because the x64 link is never
                // opened on ARM64.
                if (Ask("This device is ARM64. The direct links are x64 ISOs and cannot upgrade this device.\n\nOpen the official Microsoft download page instead?",
                        MessageBoxImage.Warning))
                    OpenOfficial();
                return;
            }

            // Language guard — the whole point of this tool.
            var detected = r.Language?.Detected;
            if (detected == null)
            {
                if (!Ask("The original Windows language could not be determined.\n\n" +
                         "If the ISO language does not match the original installation language, " +
                         "Windows Setup will NOT offer 'Keep personal files and apps'.\n\n" +
                         "Download the " + isoName + " ISO anyway?",
                         MessageBoxImage.Warning, defaultNo: true))
                    return;
            }
            else if (!detected.Equals(isoLang, StringComparison.OrdinalIgnoreCase))
            {
                if (!Ask("LANGUAGE MISMATCH\n\n" +
                         "Original Windows language:  " + detected + " (" +
                         (LanguageCatalog.IsoName(detected) ?? "unknown") + ")\n" +
                         "Selected ISO language:  " + isoLang + " (" + isoName + ")\n\n" +
                         "With a mismatched ISO, Windows Setup will NOT offer " +
                         "'Keep personal files and apps' – only a clean install.\n\n" +
                         "Download anyway?",
                         MessageBoxImage.Warning, defaultNo: true))
                    return;
            }

            // Validate link if not already verified.
            var link = english ? r.EnglishLink : r.HebrewLink;
            // Only unchecked links are verified here. A link already marked valid or expired keeps
            // that result.
            if (link == null || link.Valid == null)
            {
                FooterText.Text = "Verifying download link…";
                // The check runs on a worker thread so the window stays responsive.
                link = await Task.Run(() => IsoLinkService.Check(url, DateTime.Now, null));
                // The result is stored back into the scan result so later renders reuse it.
                // Clearing _linksPending lets both link labels show their suffixes.
                if (english) r.EnglishLink = link; else r.HebrewLink = link;
                _linksPending = false;
                RenderIsoLinks();
            }

            if (link.Valid == false)
            {
                if (Ask(link.Message + "\n\nOpen the official Microsoft Windows 11 download page instead?",
                        MessageBoxImage.Information))
                    OpenOfficial();
                return;
            }

            // Still unverifiable after the check, for example when offline: the user decides
            // whether to open the link anyway.
            if (link.Valid == null &&
                !Ask(link.Message + "\n\nOpen the download link anyway?", MessageBoxImage.Question))
                return;

            // The configured URL constant is opened, not a value taken from the link status.
            OpenUrl(url);
            FooterText.Text = "Download of the Windows 11 " + isoName + " ISO opened in the browser";
        }

        private void OpenOfficial()
        {
            OpenUrl("https://www.microsoft.com/software-download/windows11");
        }

        private void OpenWindowsUpdate()
        {
            OpenUrl("ms-settings:windowsupdate-action");
        }

        private void OpenUrl(string url)
        {
            // Shell execution hands URLs, ms-settings URIs and saved report files to their
            // registered handlers. Any failure is shown in a dialog and not rethrown.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Could not open:\n" + url + "\n\n" + ex.Message,
                    AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns true only for Yes. defaultNo makes No the button that Enter selects.
        /// </summary>
        private bool Ask(string text, MessageBoxImage icon = MessageBoxImage.Question, bool defaultNo = false) =>
            MessageBox.Show(this, L.T(text), AppTitle, MessageBoxButton.YesNo, icon,
                defaultNo ? MessageBoxResult.No : MessageBoxResult.Yes, BoxOptions) == MessageBoxResult.Yes;

        private void Info(string text, bool error = false) =>
            MessageBox.Show(this, L.T(text), AppTitle, MessageBoxButton.OK,
                error ? MessageBoxImage.Error : MessageBoxImage.Information,
                MessageBoxResult.OK, BoxOptions);

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // A result without a verdict counts as no finished scan, so there is nothing to
            // export.
            if (_result == null || _result.Verdict == null) return;

            var dlg = new SaveFileDialog
            {
                Title = "Export VELNENEX Cloud & IT Services diagnostic report",
                Filter = "HTML report (*.html)|*.html|Text report (*.txt)|*.txt",
                FileName = string.Format("VELNENEX-Report-{0}-{1:yyyyMMdd-HHmm}",
                    _result.Os.ComputerName, _result.ScannedAt),
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            };
            if (dlg.ShowDialog(this) != true) return;

            try
            {
                // FilterIndex is 1-based, so 1 is the HTML filter. A name ending in .html also
                // picks HTML even when the text filter was chosen.
                bool html = dlg.FilterIndex == 1 || dlg.FileName.EndsWith(".html",
                            StringComparison.OrdinalIgnoreCase);
                // The UTF-8 encoding writes a byte-order mark. Only the HTML report is then opened
                // through the shell.
                File.WriteAllText(dlg.FileName,
                    html ? ReportBuilder.Html(_result) : ReportBuilder.Text(_result),
                    new UTF8Encoding(true));
                FooterText.Text = "Report saved: " + dlg.FileName;
                if (html) OpenUrl(dlg.FileName);
            }
            catch (Exception ex)
            {
                Info("Could not save the report:\n" + ex.Message, error: true);
            }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            if (_result == null || _result.Verdict == null) return;
            var text = ReportBuilder.Text(_result);
            // Clipboard is shared with every other process and may be held for a
            // moment, so retry a few times before giving up.
            for (int i = 0; i < 5; i++)
            {
                try { Clipboard.SetText(text); FooterText.Text = "Report copied to clipboard"; return; }
                catch (System.Runtime.InteropServices.COMException) { System.Threading.Thread.Sleep(100); }
            }
            FooterText.Text = "Clipboard is busy – try again";
        }

        private void RestartAsAdmin_Click(object sender, RoutedEventArgs e)
        {
            // Already elevated: nothing to do.
            if (_result != null && _result.IsAdmin) return;
            try
            {
                // Relaunches this executable with the current page as an argument. The runas verb
                // raises the UAC prompt.
                var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                                "--page " + _page)
                {
                    UseShellExecute = true,
                    Verb = "runas"
                };
                Process.Start(start);
                // Shutdown only runs after Start returns. A refusal throws before it, so the
                // current window stays open.
                Application.Current.Shutdown();
            }
            catch (System.ComponentModel.Win32Exception) { /* UAC refused */ }
        }

        private async void PortableFix_Click(object sender, RoutedEventArgs e)
        {
            var r = _result;
            // The fix is offered only when the Advisor allows it for this hardware and a scan
            // result exists.
            if (r == null || !Advisor.CanOfferPortableFix(r.Hardware)) return;
            if (!r.IsAdmin)
            {
                Info("This fix requires administrator rights. Use 'Run as admin' at the top right first.");
                return;
            }

            var h = r.Hardware;
            string msg = "ADVANCED FIX – PortableOperatingSystem\n\n" +
                "Current value: 1 (Windows believes it runs from a USB drive)\n" +
                "System disk: " + h.DiskModel + " · " + h.DiskType + " · bus " + h.DiskBus + " – NOT USB\n\n" +
                "This will:\n" +
                "  1. Export HKLM\\SYSTEM\\CurrentControlSet\\Control to\n      " +
                     PortableFixService.BackupFolder + "\n" +
                "  2. Set PortableOperatingSystem = 0\n" +
                "  3. Require a restart before running Windows Setup\n\n" +
                "Confirm that a backup of this computer exists.\n\nProceed?";
            // Confirmation defaults to No because the fix changes the registry.
            if (!Ask(msg, MessageBoxImage.Warning, defaultNo: true)) return;

            // The button is disabled while the fix runs on a worker thread and re-enabled in
            // finally, even after an exception.
            PortableFixButton.IsEnabled = false;
            try
            {
                var (ok, message, backup) = await Task.Run(() => PortableFixService.Apply());
                // The backup path is appended only when Apply returned one. A false ok shows the
                // message as an error.
                Info(message + (backup != null ? "\n\nBackup: " + backup : ""), error: !ok);
            }
            catch (Exception ex) { Info("Fix failed – " + ex.Message, error: true); }
            finally { PortableFixButton.IsEnabled = true; }

            // Always rescans after an attempt, since the catch above swallows failures, so the
            // view reflects the new registry state.
            await RunScanAsync();
        }
    }
}
