/*
 * Sets up the main window and runs the system scan. The constructor wires navigation, language,
 * tiles, window size, title, shortcuts, uptime and downloads, and the Loaded handler shows the
 * start page and then awaits RunScanAsync. The scan reads local data on a worker thread, stores it
 * in _result and renders it. It then folds six background lookups into that same ScanResult as each one
 * finishes, re-running Reevaluate so the verdict and recommendations keep up. A scan id stops an
 * older scan from writing over a newer one. A native message hook and DWM attributes keep the
 * maximized window inside the work area and match the frame to the theme, and snapshot mode saves
 * the client area as a PNG and exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;
using L = VELNENEX.WinWizard.UI.L;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow
    {
        /// <summary>
        /// RefreshThemeColors checks this to decide which page-specific redraws to run; "home" is
        /// the default value.
        /// </summary>
        private string _page = "home";            // page currently shown

        #region Shell, theme and navigation

        /// <summary>
        /// Filled once in InitShell; SetNavActive checks the item whose Tag matches the page and
        /// unchecks the rest.
        /// </summary>
        private readonly List<RadioButton> _navItems = new();

        public MainWindow()
        {
            InitializeComponent();
            InitShell();
            InitLanguage();
            InitTiles();
            FitToScreen();
            // The overrides are loaded here, before Loaded starts the scan that calls
            // IsoLinkService.Check.
            IsoLinkService.LoadOverrides();            VersionText.Content = "v" + ReportBuilder.Version + " · About";
            HeaderVersion.Text = " " + ReportBuilder.Version;
            Title = "Contoso Computer Help " + ReportBuilder.Version + " · Created by Jane Example · 555-0100 · computer-help.example";
            PreviewKeyDown += OnShortcut;
            InitUptime();
            InitDownloads();
            // The start page is shown before the scan is awaited, so the window has content while
            // the scan runs.
            Loaded += async (_, _) => { ShowPage(StartPage); await RunScanAsync(); };
        }

        private void InitShell()
        {
            _navItems.AddRange(new[] { NavHome, NavHealth, NavScore, NavDetails, NavRestart, NavStartup,
                NavOptimize, NavToolbox, NavNewPc, NavOffice, NavApps });
            // Keeps the maximize/restore glyph in step however the state changes: button,
            // title-bar double-click or the system.
            StateChanged += (_, _) => UpdateMaximizeGlyph();
            SourceInitialized += OnSourceInitialized;
            UpdateThemeButton();
        }

        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            var dark = !ThemeManager.IsDark;
            // persist true saves the choice; snapshot mode toggles with false, so the saved theme
            // is left unchanged.
            SetTheme(dark, persist: true);
            FooterText.Text = L.T(dark ? "Dark mode enabled" : "Light mode enabled");
        }

        private void SetTheme(bool dark, bool persist)
        {
            ThemeManager.Apply(dark);
            if (persist) { UiSettings.Theme = dark ? "dark" : "light"; UiSettings.Save(); }
            UpdateThemeButton();
            // Before the window has a handle, the handle is zero and UpdateDwmFrame returns early;
            // any other failure is ignored so the rest of the theme switch still runs.
            try { UpdateDwmFrame(new WindowInteropHelper(this).Handle); } catch { }
            RefreshThemeColors();
        }

        private void UpdateThemeButton()
        {
            if (ThemeButton == null) return;
            var dark = ThemeManager.IsDark;
            ThemeIcon.Text = dark ? "\uE706" : "\uE708";           // sun in dark mode, moon in light mode
            ThemeLabel.Text = L.T(dark ? "Light" : "Dark");
            ThemeButton.ToolTip = L.T(dark ? "Light mode" : "Dark mode");
        }

        /// <summary>Re-render everything painted from theme colors (statuses, support banner, score) after a theme switch.</summary>
        private void RefreshThemeColors()
        {
            // Scan-dependent parts only redraw once a local scan has filled _result; before that, only
            // the scan-independent parts below refresh.
            if (_result != null)
            {
                RenderLocal();
                RenderIdentity();
                // Reevaluate runs here only if it has already produced a verdict once, so a theme
                // switch never creates the first verdict early.
                if (_result.Verdict != null) Reevaluate();
                RenderScore(_result.Score);
                RenderHealth();
                RenderStability();
            }
            RenderUptime();
            UpdateScoreTile();
            UpdateStartupSummary();
            UpdateRemoveButton();
            if (_page == "score") _ = RenderMemoryAsync();
            // Re-measures only when no measurement is in flight; a null task counts as not
            // completed, so a page never measured is not started from here.
            if (_page == "clean" && (_tempTask?.IsCompleted ?? false)) _tempTask = MeasureTempAsync();
            // Queued at Loaded priority, so it runs after the re-render above has set the new
            // text.
            Dispatcher.BeginInvoke(
                new Action(() => Translator.ApplyAll(this)), DispatcherPriority.Loaded);
        }

        private void Nav_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.Tag is string page)
                ShowPage(page);
        }

        private void SetNavActive(string page)
        {
            // The Tag is compared ignoring case; every item whose Tag does not match is unchecked.
            foreach (var item in _navItems)
                item.IsChecked = string.Equals(item.Tag as string, page, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Fade the pane in and settle it into place (no-op in headless snapshot mode).</summary>
        private void AnimatePage(FrameworkElement pane)
        {
            // Skipped in snapshot mode so the saved image never catches a page mid-fade.
            if (pane == null || SnapshotPath != null) return;
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
            pane.Opacity = 0;
            // The pane starts 8 units low and fully transparent; the fade takes 200 ms and the
            // slide up to place takes 260 ms.
            pane.RenderTransform = new TranslateTransform(0, 8);
            pane.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)) { EasingFunction = ease });
            ((TranslateTransform)pane.RenderTransform).BeginAnimation(
                TranslateTransform.YProperty,
                new DoubleAnimation(8, 0, TimeSpan.FromMilliseconds(260)) { EasingFunction = ease });
        }
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximize instead of starting a drag.
            if (e.ClickCount == 2) { ToggleWindowState(); return; }
            // No drag while maximized; DragMove throws InvalidOperationException if the button is
            // no longer pressed, and that is ignored.
            if (e.ButtonState == MouseButtonState.Pressed && WindowState != WindowState.Maximized)
                try { DragMove(); } catch (InvalidOperationException) { }
        }
        private void Minimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void MaximizeRestore_Click(object sender, RoutedEventArgs e) => ToggleWindowState();
        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void ToggleWindowState() =>
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

        private void UpdateMaximizeGlyph()
        {
            var maximized = WindowState == WindowState.Maximized;
            if (MaxButtonIcon != null) MaxButtonIcon.Text = maximized ? "\uE923" : "\uE922";
            if (MaximizeRestoreButton != null) MaximizeRestoreButton.ToolTip = L.T(maximized ? "Restore" : "Maximize");
        }
        #endregion

        #region Window chrome: DWM surface, work-area maximize, screen fit

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            try
            {
                // SourceInitialized is the first point where the native handle exists, so the
                // message hook and DWM attributes are applied here.
                var hwnd = new WindowInteropHelper(this).Handle;
                HwndSource.FromHwnd(hwnd)?.AddHook(WindowProc);
                UpdateDwmFrame(hwnd);
                // Round the window corners; ignored where unsupported (Windows 10).
                int pref = 2;   // DWMWCP_ROUND
                // Any failure of this call is caught below, and window creation continues.
                DwmSetWindowAttribute(hwnd, DwmwaWindowCornerPreference, ref pref, sizeof(int));
            }
            catch { }
        }

        /// <summary>Match the Windows 11 non-client surface (and its caption text) to the active theme.</summary>
        private void UpdateDwmFrame(IntPtr hwnd)
        {
            // A zero handle means there is no native window yet.
            if (hwnd == IntPtr.Zero) return;
            int dark = ThemeManager.IsDark ? 1 : 0;
            // DWMWA_USE_IMMERSIVE_DARK_MODE – Windows 11 and Windows 10 builds that support it; ignored elsewhere.
            DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkMode, ref dark, sizeof(int));
        }

        /// <summary>WM_GETMINMAXINFO: a maximized window normally covers the whole monitor, including the taskbar –
        /// confine it to the monitor work area (the real usable space). Size/location are in coordinates relative
        /// to the monitor's top-left.</summary>
        private nint WindowProc(nint hwnd, int message, nint wParam, nint lParam, ref bool handled)
        {
            // All other messages pass through untouched, with handled left false.
            if (message != WmGetMinMaxInfo) return IntPtr.Zero;
            try
            {
                var minMax = Marshal.PtrToStructure<MinMaxInfo>(lParam);
                // Uses the monitor nearest to the window, so a window spanning two screens
                // maximizes on one of them.
                var monitor = MonitorFromWindow(hwnd, MonitorDefaultToNearest);
                if (monitor != IntPtr.Zero)
                {
                    var info = new MonitorInfo { Size = Marshal.SizeOf(typeof(MonitorInfo)) };
                    if (GetMonitorInfo(monitor, ref info))
                    {
                        var work = info.Work;
                        var area = info.Monitor;
                        // Example: the monitor spans (1920,0)–(3840,1080) and a 40 px taskbar sits
                        // at the bottom, so the work area is (1920,0)–(3840,1040). That gives a
                        // position of (0,0) and a size of 1920×1040.
                        minMax.MaxPosition.X = work.Left - area.Left;
                        minMax.MaxPosition.Y = work.Top - area.Top;
                        minMax.MaxSize.X = work.Right - work.Left;
                        minMax.MaxSize.Y = work.Bottom - work.Top;
                        // Writes the changed values back into the native structure that Windows
                        // reads after the hook returns.
                        Marshal.StructureToPtr(minMax, lParam, true);
                    }
                }
            }
            catch { }
            // handled is set even when the monitor lookup failed, so default processing of this
            // message is skipped in every case.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>Make sure the window fits the screen it opens on, so a low-resolution
        /// display never clips the layout.</summary>
        private void FitToScreen()
        {
            // SystemParameters.WorkArea is the primary display's work area.
            var wa = SystemParameters.WorkArea;                 // usable area, excludes the taskbar
            // Example: with a 728-high work area and an 800 design height, both Height and
            // MinHeight become 728, so the floor never exceeds the size.
            MinHeight = Math.Min(MinHeight, wa.Height);         // small screens may force a smaller floor
            MinWidth = Math.Min(MinWidth, wa.Width);
            Height = Math.Min(Height, wa.Height);
            Width = Math.Min(Width, wa.Width);
            WindowStartupLocation = WindowStartupLocation.Manual; // so a centered-but-too-big window
            // Centers by hand; for example, width 1200 in a 1366-wide work area at Left 0 gives
            // Left 83.
            Left = wa.Left + (wa.Width - Width) / 2;             // can't spill off the top/left edge
            Top = wa.Top + (wa.Height - Height) / 2;
        }
        #endregion

        #region Scan

        private async Task RunScanAsync()
        {
            // Every later await point compares this id with _scanId, so only the latest scan
            // writes results.
            var id = ++_scanId;
            RefreshButton.IsEnabled = false;
            ScanProgress.Visibility = Visibility.Visible;
            SetStatus("Scanning…", "Reading local system information…", Palette.Gray, "\uE72C");
            FooterText.Text = "Scanning…";

            // Read once on the UI thread and passed to every scanner and evaluator.
            bool admin = SystemScanner.IsAdministrator();
            var local = new ScanResult { ScannedAt = DateTime.Now, IsAdmin = admin };

            try
            {
                // The order matters: Compatibility and Score are built from Hardware, which is
                // read just before them.
                await Task.Run(() =>
                {
                    local.Os = SystemScanner.ScanOs();
                    if (SimulateBuild != null)
                        ApplySimulation(local.Os, SimulateBuild);
                    local.Network = NetworkInfoService.Local();
                    local.Language = SystemScanner.ScanLanguage(admin);
                    local.Hardware = SystemScanner.ScanHardware(admin);
                    local.Compatibility = Advisor.BuildCompatibility(local.Hardware, admin);
                    local.Score = HardwareScore.Compute(local.Hardware);
                    local.Uptime = UptimeService.Uptime;
                });
            }
            catch (Exception ex)
            {
                // On failure _result keeps the previous result and none of the background lookups
                // start.
                SetStatus("SCAN FAILED", "Local scan failed: " + ex.Message, Palette.Bad, "\uE783");
                RefreshButton.IsEnabled = true;
                ScanProgress.Visibility = Visibility.Collapsed;
                return;
            }
            if (id != _scanId) return;   // a newer scan has taken over

            _result = local;
            // These flags mark the parts still loading; each one is cleared when its task's result
            // is stored.
            _releasePending = _linksPending = _updatesPending = true;
            RenderLocal();
            RenderIdentity();
            RenderScore(local.Score);
            ApplyDefaultDownloadLanguage(local.Language.Detected);
            Reevaluate();
            RefreshOptimizeSummariesAsync();

            // Network/vendor lookups run in the background; the window stays responsive.
            var releaseTask = Task.Run(ReleaseInfoService.Get);
            // Both ISO links are checked in one task and come back as one named tuple.
            var linksTask = Task.Run(() =>
                (EN: IsoLinkService.Check(IsoLinkService.EnglishUrl, DateTime.Now),
                 HE: IsoLinkService.Check(IsoLinkService.HebrewUrl, DateTime.Now)));
            var updatesTask = Task.Run(() => UpdateSearchService.Search(TimeSpan.FromMinutes(3)));
            var healthTask = Task.Run(() => HealthService.Scan(admin));
            var stabilityTask = Task.Run(() => StabilityService.Scan());
            // The public IP lookup runs on its own task, so it fills in whenever it answers
            // and never holds up the other checks.
            var externalIpTask = Task.Run(() => NetworkInfoService.External(TimeSpan.FromSeconds(6)));

            SetHealthPending();
            SetStabilityPending();

            var pending = new List<Task> { releaseTask, linksTask, updatesTask, healthTask, stabilityTask, externalIpTask };
            while (pending.Count > 0)
            {
                // WhenAny hands back tasks in the order they finish; each one is handled once and
                // then removed.
                var done = await Task.WhenAny(pending);
                pending.Remove(done);
                // If a newer scan has started, this loop stops, and the rest of this scan's
                // results are not stored or rendered.
                if (id != _scanId) return;
                if (done == releaseTask)
                {
                    local.Release = releaseTask.Result;
                    _releasePending = false;
                }
                else if (done == linksTask)
                {
                    var (en, he) = linksTask.Result;
                    local.EnglishLink = en;
                    local.HebrewLink = he;
                    _linksPending = false;
                }
                else if (done == healthTask)
                {
                    local.Health = healthTask.Result;
                    local.HealthChecks = HealthService.Evaluate(local.Health, admin);
                    RenderHealth();
                }
                else if (done == externalIpTask)
                {
                    local.Network.ExternalIp = externalIpTask.Result;
                    local.Network.ExternalChecked = true;
                    RenderIdentity();
                    // continue skips the Reevaluate below; only the identity panel is redrawn for
                    // the public IP.
                    continue;
                }
                else if (done == stabilityTask)
                {
                    local.Stability = stabilityTask.Result;
                    local.StabilityChecks = StabilityService.Evaluate(local.Stability, DateTime.Today);
                    RenderStability();
                }
                else
                {
                    // The update search is the only task left for this branch.
                    local.Updates = updatesTask.Result;
                    _updatesPending = false;
                }
                Reevaluate();
            }
            // Reached only after all six tasks finish and no newer scan has taken over.
            ScanProgress.Visibility = Visibility.Collapsed;
            RefreshButton.IsEnabled = true;
            FooterText.Text = string.Format("Scan completed {0:HH:mm}", DateTime.Now);

            // Snapshot mode saves the image only after every background result has been rendered.
            if (SnapshotPath != null)
                SaveSnapshotAndExit(SnapshotPath);
        }

        /// <summary>
        /// Example: "19045.3803" gives build 19045 and UBR 3803; "22631" gives UBR 1; "abc" leaves
        /// the real values unchanged.
        /// </summary>
        private static void ApplySimulation(OsInfo os, string spec)
        {
            var parts = spec.Split('.');
            if (!int.TryParse(parts[0], out int build)) return;   // bad value: keep the real read
            os.Build = build;
            os.Ubr = parts.Length > 1 && int.TryParse(parts[1], out int ubr) ? ubr : 1;
            // Registry still says "Windows 10" on Windows 11, so family detection must go by the build number.
            os.RegistryProductName = "Windows 10 Pro";
            var (family, note) = WindowsCatalog.DescribeFamily(build);
            os.Family = family;
            os.FamilyNote = (note == null ? "" : note + " ") + "Registry ProductName reports \"Windows 10 Pro\" - a known Microsoft quirk; identified by build number.";
            // Builds 20000–21999 get the preview label; all others keep the version read from the
            // system.
            os.DisplayVersion = build >= 20000 && build < 22000 ? "Insider / Dev preview" : os.DisplayVersion;
            // Tags the computer name so a simulated run is visible on screen and in snapshots.
            os.ComputerName = os.ComputerName + " [SIMULATED " + spec + "]";
        }

        private async void SaveSnapshotAndExit(string path)
        {
            await EnsurePageLoadedAsync(_page);
            if (ScrollToBottomBeforeSnapshot && HomePage.Visibility == Visibility.Visible)
            {
                HomePage.ScrollToEnd();
                await Dispatcher.Yield(DispatcherPriority.Loaded);
            }
            // Toggles the theme without saving it, so the user's stored theme is left unchanged.
            if (ToggleThemeBeforeSnapshot)
                SetTheme(!ThemeManager.IsDark, false);
            // Snapshot the WINDOW CLIENT only – Content, not the Window, so the taskbar ghost
            // and grip are not included. RenderTargetBitmap is DPI-agnostic (1 unit = 1 px).
            var root = (FrameworkElement)Content;
            // Dispatch at ApplicationIdle priority so the render runs AFTER all layout/binding
            // work the freshly-completed scan triggered has settled.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                root.UpdateLayout();
                // Rounded to whole pixels, and at least one pixel each way.
                int rw = Math.Max(1, (int)Math.Round(root.ActualWidth));
                int rh = Math.Max(1, (int)Math.Round(root.ActualHeight));
                var bmp = new RenderTargetBitmap(rw, rh, 96, 96, PixelFormats.Pbgra32);
                bmp.Render(root);
                BitmapSource final = bmp;
                if (FlowDirection == FlowDirection.RightToLeft)
                    final = FlipHorizontally(bmp, rw, rh);   // RenderTargetBitmap ignores RTL flow
                PngBitmapEncoder enc = new() { Frames = { BitmapFrame.Create(final) } };
                using (FileStream fs = File.Create(Path.GetFullPath(path)))
                    enc.Save(fs);
                // The app shuts down only after the PNG is written.
                Application.Current.Shutdown();
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>Mirror a rendered BGRA bitmap horizontally – for RTL snapshots, since RenderTargetBitmap
        /// never applies FlowDirection.</summary>
        private static BitmapSource FlipHorizontally(BitmapSource source, int width, int height)
        {
            // Converted to Bgra32 so each pixel is exactly four bytes and stride = width × 4
            // holds.
            var converted = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int stride = width * 4;
            byte[] src = new byte[height * stride];
            converted.CopyPixels(src, stride, 0);
            byte[] dst = new byte[src.Length];
            for (int y = 0; y < height; y++)
            {
                int row = y * stride;
                for (int x = 0; x < width; x++)
                {
                    // Mirrors within the same row: with width 100, column 0 goes to column 99, and
                    // the four bytes of each pixel are copied in order.
                    int s = row + x * 4, d = row + (width - 1 - x) * 4;
                    dst[d] = src[s]; dst[d + 1] = src[s + 1]; dst[d + 2] = src[s + 2]; dst[d + 3] = src[s + 3];
                }
            }
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, dst, stride);
        }
        #endregion

        #region Verdict, status and identity rendering
        private void Reevaluate()
        {
            var r = _result;
            // A fresh verdict is built on every call, so the appended recommendations never pile
            // up across calls.
            r.Verdict = Advisor.Evaluate(r.Os, r.Release, r.Updates, DateTime.Today);
            r.Verdict.Recommendations.AddRange(Advisor.Recommendations(r));
            RenderStatus();
            RenderPc();
            RenderIsoLinks();
            // The recommendations are numbered from 1 in list order.
            RecommendationList.ItemsSource = r.Verdict.Recommendations
                .Select((t, i) => new NumberedItem(i + 1, t)).ToList();
        }

        /// <summary>Set the big status line in Title Case (ALL CAPS reads as shouting; source text stays).</summary>
        private void SetStatus(string headline, string summary, Brush brush, string icon)
        {
            StatusHeadline.Text = Friendly(headline);
            StatusHeadline.Foreground = brush;
            StatusIcon.Text = icon;
            StatusCircle.Background = brush;
            StatusSummary.Text = summary;
        }

        /// <summary>Lower-case "SUPPORTED" → "Supported"; mixed-case statuses pass through untouched.</summary>
        private static string Friendly(string headline)
        {
            // Example: "Scanning…" has lower-case letters and is returned as is; "SCAN FAILED"
            // becomes "Scan failed".
            if (string.IsNullOrEmpty(headline) || headline.Any(char.IsLower)) return headline;
            string lower = headline.ToLowerInvariant();
            return char.ToUpperInvariant(lower[0]) + lower.Substring(1);
        }

        private void RenderLocal()
        {
            var r = _result;
            HeaderComputer.Text = r.Os.ComputerName;
            AdminText.Text = r.IsAdmin ? "Admin" : "Run as admin";
            AdminIcon.Foreground = r.IsAdmin ? Palette.Ok : Palette.Warn;
            AdminButton.ToolTip = r.IsAdmin
                ? "Running elevated – all checks available"
                : "TPM readiness, DISM language check and machine-wide startup apps need administrator rights";
            // Hit testing is off when already elevated, so the button cannot be clicked.
            AdminButton.IsHitTestVisible = !r.IsAdmin;

            string lang = r.Language.Detected;
            LangText.Text = lang ?? "Unknown";
            LangText.Foreground = lang == null ? Palette.Warn : Palette.Text;

            CompatList.ItemsSource = r.Compatibility;
            PortableFixButton.Visibility = Advisor.CanOfferPortableFix(r.Hardware)
                ? Visibility.Visible : Visibility.Collapsed;
            // The first failure is preferred over the first warning; the count below includes both
            // kinds.
            var issue = r.Compatibility.FirstOrDefault(c => c.State == CheckState.Fail)
                     ?? r.Compatibility.FirstOrDefault(c => c.State == CheckState.Warning);
            int count = r.Compatibility.Count(c => c.State == CheckState.Fail || c.State == CheckState.Warning);
            AttentionPanel.Visibility = issue != null ? Visibility.Visible : Visibility.Collapsed;
            // Example: one failure plus two warnings gives "<name of the failure> needs attention
            // (+2 more)".
            AttentionText.Text = issue == null ? ""
                : issue.Name + " needs attention" + (count > 1 ? string.Format(" (+{0} more)", count - 1) : "");
        }
        #endregion
    }
}
