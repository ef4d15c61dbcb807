/*
 * Handles the window's language switch, home-screen tile customization, page navigation and the
 * entry points for the restart page and the setup kits. A language change is saved through
 * UiSettings and copied into L. The window is then re-translated, and every section that depends
 * on the cached scan result is drawn again. Tiles pairs fixed page keys with their buttons, and
 * the keys stored in UiSettings.HiddenTiles decide which tiles and which home sections are
 * visible. ShowPage is the single path between pages: it normalizes the key, counts the visit,
 * switches panels, animates, and hands the page to EnsurePageLoadedAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using VELNENEX.WinWizard.Models;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // ---------------------------------------------------------- native

        private bool _translatorAttached;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// DWM attribute ids for immersive dark mode and window corner preference, passed to
        /// DwmSetWindowAttribute.
        /// </summary>
        private const int DwmwaUseImmersiveDarkMode = 20;
        private const int DwmwaWindowCornerPreference = 33;
        /// <summary>
        /// WM_GETMINMAXINFO, used together with MonitorFromWindow and GetMonitorInfo with the
        /// nearest-monitor flag.
        /// </summary>
        private const int WmGetMinMaxInfo = 0x0024;
        private const int MonitorDefaultToNearest = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

        private const string AppTitle = "VELNENEX Cloud & IT Services";

        /// <summary>
        /// In Hebrew mode, message boxes are right-aligned and read right to left; otherwise no
        /// options are applied.
        /// </summary>
        private static MessageBoxOptions BoxOptions =>
            L.Hebrew ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : MessageBoxOptions.None;

        private DispatcherTimer _uptimeTimer;
        private DateTime? _scheduledRestart;

        private List<StartupItem> _startup;
        private Task _startupTask;
        private Task _tempTask;
        private List<BloatApp> _bloat;
        private bool _downloadsReady;
        private VendorInfo _vendor;

        private ScanResult _result;
        private int _scanId;
        private bool _releasePending;
        private bool _linksPending;
        private bool _updatesPending;
        private Action _primaryAction;
        private Func<bool, string> _psUpgrade;
        private string _productKey;
        private List<WifiNetwork> _wifi;
        private List<OptItem> _cleaner;
        private List<OptItem> _swUpdates;
        private List<OptItem> _drvUpdates;
        private bool _optBusy;

        /// <summary>
        /// A new list is built on every access. Page keys must match the keys of Pages and the
        /// panel checks in ShowPage. This order is also the tie-break order in the customize menu.
        /// </summary>
        private List<(string Page, Button Button, string Name)> Tiles =>
            new List<(string Page, Button Button, string Name)>
            {
                ("newpc",   TileNewPc,   "New PC"),
                ("health",  TileHealth,  "Health & security"),
                ("restart", TileRestart, "Restart"),
                ("score",   TileScore,   "Hardware & memory"),
                ("startup", TileStartup, "Startup apps"),
                ("clean",   TileClean,   "Optimize"),
                ("toolbox", TileToolbox, "Toolbox"),
                ("details", TileDetails, "Details"),
                ("office",  TileOffice,  "Office"),
                ("apps",    TileApps,    "Apps")
            };

        /// <summary>
        /// Reads the LangHebrew control's check state; an indeterminate (null) state counts as not
        /// Hebrew.
        /// </summary>
        private bool Hebrew => LangHebrew.IsChecked.GetValueOrDefault();
        /// <summary>
        /// Unchecked or indeterminate Arch32 both mean 64-bit.
        /// </summary>
        private bool X64    => !Arch32.IsChecked.GetValueOrDefault();

        // snapshot harness + localization
        public string SnapshotPath { get; set; }
        public bool ToggleThemeBeforeSnapshot { get; set; }
        public bool ScrollToBottomBeforeSnapshot { get; set; }
        public string SimulateBuild { get; set; }
        public string StartPage { get; set; }

        private void InitLanguage()
        {
            // The flag keeps Translator.Attach to a single call, although ApplyLanguage runs this
            // method on every switch.
            if (!_translatorAttached) { Translator.Attach(this); _translatorAttached = true; }
            FlowDirection = L.Hebrew ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            LangButtonText.Text = L.Hebrew ? "English" : "עברית";
        }

        private void Lang_Click(object sender, RoutedEventArgs e) => ApplyLanguage(!L.Hebrew);

        /// <summary>
        /// UiSettings and L are updated before InitLanguage and Translator.ApplyAll, because both
        /// read L.Hebrew for the new language.
        /// </summary>
        private void ApplyLanguage(bool hebrew)
        {
            UiSettings.Hebrew = hebrew;
            L.Hebrew          = hebrew;
            UiSettings.Save();
            InitLanguage();
            UpdateThemeButton();
            Translator.ApplyAll(this);

            VersionText.Content = "v" + ReportBuilder.Version + " · About";
            // Scan-based sections are redrawn only once a scan result exists, and Reevaluate only
            // when that result has a verdict.
            if (_result != null)
            {
                RenderLocal();
                RenderIdentity();
                if (_result.Verdict != null) Reevaluate();
                RenderScore(_result.Score);
                RenderHealth();
                RenderStability();
            }

            RenderUptime();
            UpdateScoreTile();
            UpdateStartupSummary();
            if (_bloat != null) UpdateRemoveButton();
            // A new temperature measurement starts only if the previous one has completed, so two
            // never run at the same time.
            if (_tempTask != null && _tempTask.IsCompleted) _tempTask = MeasureTempAsync();
            // Re-showing the current page refreshes its translated title and subtitle. Because the
            // page equals _page, it is not counted as another use.
            ShowPage(_page);
            UpdateCustomizeText();
        }

        // ------------------------------------------- home customization

        private void InitTiles()
        {
            // Each tile gets its own right-click menu with a single Hide item.
            foreach (var tile in Tiles)
            {
                var t       = tile;
                var menu    = new ContextMenu();
                var hide    = new MenuItem();
                hide.Click += (_, __) => SetTileHidden(t.Page, true);
                menu.Items.Add(hide);
                // Direction and header are set each time the menu opens, so they follow whatever
                // language is active at that moment.
                menu.Opened += (_, __) =>
                {
                    menu.FlowDirection = FlowDirection;
                    hide.Header        = L.T("Hide this button");
                };
                t.Button.ContextMenu = menu;
            }
            ApplyTileVisibility();
        }

        /// <summary>
        /// A home section collapses when none of its children are visible. For example, hiding
        /// every tile in NewPcTiles hides the whole NewPcSection.
        /// </summary>
        private void ApplyTileVisibility()
        {
            foreach (var tile in Tiles)
                tile.Button.Visibility = Vis(!UiSettings.HiddenTiles.Contains(tile.Page));

            NewPcSection.Visibility = Vis(NewPcTiles.Children.OfType<UIElement>()
                                                    .Any(c => c.Visibility == Visibility.Visible));
            MaintainSection.Visibility = Vis(MaintainTiles.Children.OfType<UIElement>()
                                                          .Any(c => c.Visibility == Visibility.Visible));
            UpdateCustomizeText();
        }

        private void UpdateCustomizeText()
        {
            // Only keys present in Tiles are counted, so unknown entries in HiddenTiles never
            // inflate the number. Hiding "clean" and "apps" shows " (2 hidden)".
            var hidden     = Tiles.Count(t => UiSettings.HiddenTiles.Contains(t.Page));
            CustomizeText.Text = L.T("Customize home screen") +
                (hidden > 0 ? (L.Hebrew ? $" ({hidden} מוסתרים)" : $" ({hidden} hidden)") : "");
        }

        /// <summary>
        /// The change is saved immediately, then visibility and the customize label are refreshed.
        /// </summary>
        private void SetTileHidden(string page, bool hidden)
        {
            if (hidden) UiSettings.HiddenTiles.Add(page);
            else        UiSettings.HiddenTiles.Remove(page);
            UiSettings.Save();
            ApplyTileVisibility();
        }

        private void Customize_Click(object sender, RoutedEventArgs e)
        {
            // A new menu is built on each click, so its check marks and usage counts reflect the
            // current settings.
            var menu = new ContextMenu
            {
                PlacementTarget = CustomizeButton,
                Placement       = PlacementMode.Bottom,
                FlowDirection   = FlowDirection               // so RTL puts Hebrew right;
                                                              // the whole menu still mirrors in Hebrew mode
            };
            // Most-used pages come first. OrderByDescending is stable, so with startup at 5 uses,
            // health at 2 and the rest at 0, the unused tiles keep their Tiles order after those
            // two.
            foreach (var tile in Tiles.OrderByDescending(t => Uses(t.Page)))
            {
                var t    = tile;
                var uses = Uses(t.Page);
                // A checked item means the tile is shown. StaysOpenOnClick lets several tiles be
                // toggled in one visit.
                var item = new MenuItem
                {
                    Header = L.T(t.Name) + "   ·   " +
                             (L.Hebrew
                                 ? (uses == 0 ? "לא בשימוש" : $"נפתח {uses} פעמים")
                                 : (uses == 0 ? "never used" : $"opened {uses}×")),
                    IsCheckable   = true,
                    IsChecked     = !UiSettings.HiddenTiles.Contains(t.Page),
                    StaysOpenOnClick = true
                };
                // WPF flips IsChecked on a checkable item before Click is raised, so unchecking
                // passes hidden = true.
                item.Click += (_, __) => SetTileHidden(t.Page, !item.IsChecked);
                menu.Items.Add(item);
            }
            // "Show all" at the BOTTOM, separated — so you never hit it by accident
            menu.Items.Add(new Separator());
            // Disabled when nothing is hidden, since clearing would have no effect.
            var showAll = new MenuItem
            {
                Header    = L.T("Show all buttons"),
                IsEnabled = UiSettings.HiddenTiles.Count > 0
            };
            showAll.Click += (_, __) =>
            {
                UiSettings.HiddenTiles.Clear();
                UiSettings.Save();
                ApplyTileVisibility();
            };
            menu.Items.Add(showAll);

            // The menu is opened in code because it is not attached to CustomizeButton's
            // ContextMenu property.
            menu.IsOpen = true;
        }

        /// <summary>
        /// A page with no recorded usage counts as 0 uses.
        /// </summary>
        private static int Uses(string page) =>
            UiSettings.Usage.TryGetValue(page, out var v) ? v : 0;

        private void ShowPage(string page)
        {
            // Null maps to home, keys are matched case-insensitively, and any key not in Pages
            // falls back to home.
            page = (page ?? "home").ToLowerInvariant();
            if (!Pages.ContainsKey(page)) page = "home";

            // remember which buttons you actually use
            if (page != _page && page != "home") UiSettings.CountUse(page);

            // _page is updated only after the usage check, which compares against the previous
            // page.
            _page = page;

            HomePage.Visibility        = page == "home"    ? Visibility.Visible   : Visibility.Collapsed;
            SubPage.Visibility         = page == "home"    ? Visibility.Collapsed : Visibility.Visible;

            NewPcPanel.Visibility      = Vis(page == "newpc");
            HealthPanel.Visibility     = Vis(page == "health");
            RestartPanel.Visibility    = Vis(page == "restart");
            ScorePanel.Visibility      = Vis(page == "score");
            StartupPanel.Visibility    = Vis(page == "startup");
            CleanPanel.Visibility      = Vis(page == "clean");
            ToolboxPanel.Visibility    = Vis(page == "toolbox");

            OfficePanel.Visibility     = Vis(page == "office");
            AppsPanel.Visibility       = Vis(page == "apps");
            DetailsPanel.Visibility    = Vis(page == "details");

            // The download options are shared by the Office and Apps pages.
            DownloadOptions.Visibility = Vis(page == "office" || page == "apps");

            if (page != "home")
            {
                // Each Pages entry holds the title in Item1 and the subtitle in Item2.
                PageTitle.Text    = Pages[page].Item1;
                PageSubtitle.Text = Pages[page].Item2;
            }

            SetNavActive(page);
            // The casts give both branches of the conditional a common type.
            AnimatePage(page == "home" ? HomePage : SubPage);
            EnsurePageLoadedAsync(page);
        }

        /// <summary>
        /// Loads what a page shows when it is shown. The New PC page re-reads its settings every
        /// time, the startup list and the cleaner are read once (their Refresh and Clean buttons
        /// read them again), memory is live and the uptime is redrawn. The returned task ends when
        /// the page's data is on screen.
        /// </summary>
        private Task EnsurePageLoadedAsync(string page)
        {
            switch (page)
            {
                case "newpc": return LoadNewPcAsync();
                case "startup": return _startupTask ??= LoadStartupAsync();
                case "clean": return _tempTask ??= MeasureTempAsync();
                case "score": return RenderMemoryAsync();
                case "restart": RenderUptime(); break;
            }
            return Task.CompletedTask;
        }

        private static Visibility Vis(bool v) => v ? Visibility.Visible : Visibility.Collapsed;

        private void Back_Click(object sender, RoutedEventArgs e) => ShowPage("home");

        // ---------------------------------------------------------- restart

        private void OpenHealth_Click(object sender, RoutedEventArgs e) => ShowPage("health");
        private void OpenRestart_Click(object sender, RoutedEventArgs e) => ShowPage("restart");

        private void ScheduleRestart_Click(object sender, RoutedEventArgs e)
        {
            ShowPage("restart");
            // focus + select the time box — no typing needed for the quick case
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                RestartTimeBox.Focus();
                RestartTimeBox.SelectAll();
            }));
        }

        private void OpenScore_Click(object sender, RoutedEventArgs e) => ShowPage("score");
        private void OpenStartup_Click(object sender, RoutedEventArgs e) => ShowPage("startup");
        private void OpenClean_Click(object sender, RoutedEventArgs e) => ShowPage("clean");
        private void OpenToolbox_Click(object sender, RoutedEventArgs e) => ShowPage("toolbox");

        /// <summary>
        /// An async void event handler: if the user declines in Ask, nothing is installed.
        /// Otherwise the gaming kit runs through RunKitAsync.
        /// </summary>
        private async void KitGaming_Click(object sender, RoutedEventArgs e)
        {
            if (!Ask("Install the gaming kit?\n\n• Steam\n• Epic Games Launcher\n• Neon gaming wallpaper\n• Dark mode for Windows and apps\n\n" +
                     "Apps install silently from the official sources (winget). This can take a few minutes."))
                return;
            await RunKitAsync(SetupKit.Gaming);
        }

        /// <summary>
        /// Same flow as the gaming kit, using SetupKit.Office.
        /// </summary>
        private async void KitOffice_Click(object sender, RoutedEventArgs e)
        {
            if (!Ask("Install the office kit?\n\n• Google Chrome\n• Zoom\n• Desktop shortcuts: Word, Excel, PowerPoint, Outlook, Chrome, Zoom\n\n" +
                     "Apps install silently from the official sources (winget). This can take a few minutes."))
                return;
            await RunKitAsync(SetupKit.Office);
        }

        /// <summary>
        /// Installs the kit's apps in a tracked elevated script, like the software updates, then
        /// adds the per-user parts without elevation: the gaming look, or the office shortcuts.
        /// A declined approval stops before the per-user parts.
        /// </summary>
        private async Task RunKitAsync(SetupKit kit)
        {
            KitGamingButton.IsEnabled = KitOfficeButton.IsEnabled = false;
            try
            {
                string runId = Guid.NewGuid().ToString("N");
                int code = await RunTrackedScriptAsync(KitService.BuildScript(kit, runId), runId, KitBar, KitText, "Installing");
                var progress = KitService.ReadProgress(runId);
                ShowTrackedResult(progress, code, KitText, "Kit done");
                if (!progress.Started || progress.NoWinget) return;

                string installed = KitText.Text;
                string personal;
                if (kit == SetupKit.Gaming)
                {
                    KitText.Tag = null;
                    KitText.Text = "Setting the wallpaper…";
                    personal = L.T(await Task.Run(KitService.SetGamingLook) ? "Wallpaper and dark mode set" : "Could not set the wallpaper");
                }
                else
                {
                    var (created, officeFound) = await Task.Run(KitService.CreateOfficeShortcuts);
                    personal = string.Join(" · ", new[]
                    {
                        created.Count > 0 ? L.T("Shortcuts: ") + string.Join(", ", created) : null,
                        officeFound ? null : L.T("Office is not installed – install it from the Office page"),
                    }.Where(t => t != null));
                }
                KitText.Tag = "raw";
                KitText.Text = installed + (personal.Length > 0 ? " · " + personal : "");
                FooterText.Text = "Install kit finished";
            }
            catch (Exception ex)
            {
                KitText.Tag = null;
                KitText.Foreground = Palette.Warn;
                KitText.Text = "The kit could not finish: " + ex.Message;
            }
            finally
            {
                KitGamingButton.IsEnabled = KitOfficeButton.IsEnabled = true;
            }
        }
    }
}
