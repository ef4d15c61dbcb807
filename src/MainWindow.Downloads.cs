/*
 * Fills the download page from DownloadCatalog and opens Office and app links in the browser only
 * after DownloadCatalog.IsTrusted accepts them. Option changes rebuild the app list for the chosen
 * language and bitness, but only after InitDownloads has run. Health labels can be reset to a
 * pending state.
 */
using System;
using System.Windows;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow
    {
        // ---- downloads --------------------------------------------------

        private void InitDownloads()
        {
            OfficeList.ItemsSource = DownloadCatalog.Office;
            // The flag is set before the first RefreshApps, and from then on
            // DownloadOption_Changed rebuilds the list.
            _downloadsReady = true;
            RefreshApps();
        }

        private void ApplyDefaultDownloadLanguage(string detected)
        {
            // Only language codes starting with "he" switch the choice to Hebrew. Null or any
            // other code leaves the current choice as it is.
            if (detected != null && detected.StartsWith("he", StringComparison.OrdinalIgnoreCase))
                LangHebrew.IsChecked = true;
        }

        private void DownloadOption_Changed(object sender, RoutedEventArgs e)
        {
            if (_downloadsReady) RefreshApps();
        }

        /// <summary>
        /// Reads the current Hebrew and X64 options each time it runs.
        /// </summary>
        private void RefreshApps() => AppsList.ItemsSource = DownloadCatalog.Apps(Hebrew, X64);

        private void OfficeTile_Click(object sender, RoutedEventArgs e)
        {
            if (!(((FrameworkElement)sender).DataContext is OfficeProduct product)) return;
            // A retired product opens only after an extra confirmation.
            if (product.Retired && !Ask(product.Family + " no longer receives security updates.\n\nDownload it anyway?",
                                        MessageBoxImage.Exclamation, true)) return;
            // Language and bitness go both into the catalog URL and into the footer label.
            string lang = Hebrew ? "he-il" : "en-us";
            OpenTrusted(DownloadCatalog.OfficeUrl(product.ProductId, lang, X64),
                product.Family + " " + product.Name + " (" + (Hebrew ? "Hebrew" : "English") + ", " + (X64 ? "64" : "32") + "-bit)");
        }

        private void AppTile_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is AppDownload app)
                OpenTrusted(app.Url, app.Name);
        }

        /// <summary>Opens only official vendor links in the browser.</summary>
        private void OpenTrusted(string url, string what)
        {
            // Every link is checked before it opens. A rejected URL is shown to the user and not
            // opened.
            if (!DownloadCatalog.IsTrusted(url))
            {
                Info("Blocked: not an official vendor link.\n" + url, true);
                return;
            }
            OpenUrl(url);
            FooterText.Text = what + " – opened in the browser";
        }

        // ---- health -----------------------------------------------------

        private void SetHealthPending()
        {
            HealthSummary.Text = "Checking…";
            HealthSummary.Foreground = Palette.Muted;
            TileHealthSub.Text = "Checking…";
            TileHealthSub.Foreground = Palette.Muted;
        }
    }
}
