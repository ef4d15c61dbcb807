/*
 * The Toolbox page: four quick fixes that each ask first and run an elevated script from
 * RepairService, the Windows key stored in the firmware, and the saved Wi-Fi networks with their
 * passwords. The key and the networks are kept in _productKey and _wifi only while the window is
 * open, for the copy buttons; nothing is written anywhere.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VELNENEX.WinWizard.Services;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow
    {
        private async void FixInternet_Click(object sender, RoutedEventArgs e) => await RunFixAsync((Button)sender,
            "Reset the network settings of this PC?\n\nClears the DNS cache and resets Winsock and TCP/IP to Windows defaults. Wi-Fi passwords and fixed IP settings on adapters are kept.\n\nA restart is needed afterwards.",
            "Resetting the network…", RepairService.FixInternetScript(),
            "Network reset · restart the computer to finish", "Some network steps failed – try again after a restart");

        private async void ClearPrintQueue_Click(object sender, RoutedEventArgs e) => await RunFixAsync((Button)sender,
            "Delete all waiting print jobs and restart the print service?\n\nDocuments still in the queue will need to be printed again.",
            "Clearing the print queue…", RepairService.ClearPrintQueueScript(),
            "Print queue cleared · print service restarted", "Could not restart the print service – check Services › Print Spooler");

        private async void ResetWindowsUpdate_Click(object sender, RoutedEventArgs e) => await RunFixAsync((Button)sender,
            "Reset Windows Update?\n\nStops the update services, moves the download cache aside (SoftwareDistribution.old) and starts them again. Updates will download again and the update history list may look empty. Installed updates are not removed.",
            "Resetting Windows Update… this can take a minute", RepairService.ResetWindowsUpdateScript(),
            "Windows Update reset · open Windows Update and check again", "Windows Update is busy – restart the computer and try again");

        private async void RestartTaskbar_Click(object sender, RoutedEventArgs e) => await RunFixAsync((Button)sender,
            "Restart Windows Explorer (taskbar, Start and desktop)?\n\nOpen folder windows will close. Programs keep running.",
            "Restarting Explorer…", RepairService.RestartTaskbarScript(),
            "Explorer restarted", "Could not restart Explorer – sign out and back in");

        /// <summary>
        /// Asks, then runs the fix elevated with its button disabled. The footer shows the running
        /// text, then the success text for exit code 0, the declined prompt for -1 and the failure
        /// text for anything else.
        /// </summary>
        private async Task RunFixAsync(Button button, string question, string running, string script, string success, string failure)
        {
            if (!Ask(question, MessageBoxImage.Question)) return;
            button.IsEnabled = false;
            FooterText.Text = running;
            int code = await NewPcService.RunPowerShellAsync(script, elevate: true);
            FooterText.Text = code == 0 ? success : code == -1 ? "Cancelled – administrator approval is needed" : failure;
            button.IsEnabled = true;
        }

        private async void ShowKey_Click(object sender, RoutedEventArgs e)
        {
            ShowKeyButton.IsEnabled = false;
            ProductKeyText.Text = "Reading…";
            try
            {
                var key = await Task.Run(RepairService.ReadProductKey);
                _productKey = key.BiosKey;
                ProductKeyText.Text = key.BiosKey != null
                        ? "Original key in the BIOS" + (key.BiosKeyEdition != null ? " · Windows " + key.BiosKeyEdition : "")
                    : key.InstalledPartialKey != null
                        ? "No key in the BIOS · digital license or volume key · installed key ends with " + key.InstalledPartialKey
                        : "No key in the BIOS · Windows uses a digital license (linked to the hardware or Microsoft account)";
                ProductKeyBox.Text = key.BiosKey ?? "";
                ProductKeyBox.Visibility = Vis(key.BiosKey != null);
                CopyKeyButton.IsEnabled = key.BiosKey != null;
            }
            catch (Exception ex) { ProductKeyText.Text = ex.Message; }
            finally { ShowKeyButton.IsEnabled = true; }
        }

        private void CopyKey_Click(object sender, RoutedEventArgs e)
        {
            if (_productKey != null) CopyText(_productKey, "Windows key copied");
        }

        /// <summary>
        /// Exports the profiles with an elevated netsh into a fresh folder in the user's temp, then
        /// reads them here; RepairService deletes the folder once read.
        /// </summary>
        private async void ShowWifi_Click(object sender, RoutedEventArgs e)
        {
            ShowWifiButton.IsEnabled = false;
            WifiText.Text = "Reading…";
            var folder = Path.Combine(Path.GetTempPath(), "VELNENEX-wifi-" + Guid.NewGuid().ToString("N"));
            int code = await NewPcService.RunPowerShellAsync(RepairService.WifiExportScript(folder), elevate: true);
            _wifi = code == -1 ? null : await Task.Run(() => RepairService.ReadWifi(folder));
            WifiList.ItemsSource = _wifi;
            WifiText.Text = _wifi == null ? "Cancelled – administrator approval is needed"
                : _wifi.Count == 0 ? "No saved Wi-Fi networks on this PC"
                : $"{_wifi.Count} saved networks";
            CopyWifiButton.IsEnabled = _wifi?.Count > 0;
            ShowWifiButton.IsEnabled = true;
        }

        private void CopyWifi_Click(object sender, RoutedEventArgs e)
        {
            if (_wifi?.Count > 0)
                CopyText(string.Join("\n", _wifi.Select(w => w.Name + ": " + w.PasswordText)), "Wi-Fi networks and passwords copied");
        }
    }
}
