/*
 * The program's start. The saved preferences are loaded and their language and theme applied
 * before any window opens, because the password window reads L.Hebrew and is drawn entirely from
 * the theme's brushes. Only a correct password leads on to MainWindow; closing the password window
 * ends the program. App.xaml sets ShutdownMode to OnExplicitShutdown, so that closing the password
 * window does not end the program before MainWindow exists; once MainWindow is shown, closing it
 * ends the program. The command line sets MainWindow's start page and snapshot harness:
 *   --page KEY           open on a page (Run as admin relaunches with this)
 *   --snapshot FILE.png  save the window as a PNG once the scan has finished, then exit
 *   --toggle-theme       with --snapshot: switch the theme (not saved) before the picture
 *   --scroll-bottom      with --snapshot: scroll the home page to its end first
 *   --simulate BUILD     treat this PC as running a build such as 19045.3803
 */
using System.Windows;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            UiSettings.Load();
            L.Hebrew = UiSettings.Hebrew;
            ThemeManager.Apply(UiSettings.Theme == "dark");

            if (new PasswordWindow().ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            var window = new MainWindow();
            for (int i = 0; i < e.Args.Length; i++)
            {
                // The value after a flag; a flag at the end has none.
                string Value() => i + 1 < e.Args.Length ? e.Args[++i] : null;
                switch (e.Args[i].ToLowerInvariant())
                {
                    case "--page": window.StartPage = Value(); break;
                    case "--snapshot": window.SnapshotPath = Value(); break;
                    case "--toggle-theme": window.ToggleThemeBeforeSnapshot = true; break;
                    case "--scroll-bottom": window.ScrollToBottomBeforeSnapshot = true; break;
                    case "--simulate": window.SimulateBuild = Value(); break;
                }
            }
            MainWindow = window;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }
    }
}
