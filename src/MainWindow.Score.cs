/*
 * The Hardware & memory page: the hardware score with its parts and tips, the PC's age, the memory
 * in use with the programs using the most of it, and the Clean memory button. The score tile on
 * the home page joins the score to the live memory load. Score colours follow HardwareScore's grade
 * bands.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow
    {
        private void RenderScore(HardwareScoreResult score)
        {
            ScoreValue.Text = score == null ? "—" : score.Score.ToString(CultureInfo.InvariantCulture);
            ScoreValue.Foreground = score == null ? Palette.Muted : ScoreBrush(score.Score);
            ScoreGrade.Text = score?.Grade ?? "not scanned";
            ScoreParts.ItemsSource = score?.Parts;
            ScoreTips.ItemsSource = score?.Tips;

            // The age counts from the BIOS date or the first install, whichever is older.
            var os = _result?.Os;
            var since = PcAge.Since(_result?.Hardware?.BiosDate, os?.OriginalInstallDate, DateTime.Now);
            PcAgeText.Text = since == null ? "Unknown" : "~" + PcAge.Format(since.Value, DateTime.Now);
            FormatDateText.Text = os?.OriginalInstallDate?.ToString("yyyy-MM-dd") ?? "Unknown";
            LastUpgradeText.Text = PcAge.WasUpgraded(os?.OriginalInstallDate, os?.InstallDate)
                ? os.InstallDate.Value.ToString("yyyy-MM-dd") : "—";
            UpdateScoreTile();
        }

        /// <summary>Excellent is Ok, Good is Info, Fair is Warn and Weak is Bad.</summary>
        private static Brush ScoreBrush(int score) =>
            score >= 85 ? Palette.Ok : score >= 70 ? Palette.Info : score >= 50 ? Palette.Warn : Palette.Bad;

        private void UpdateScoreTile()
        {
            int load = MemoryService.Status().Load;
            var score = _result?.Score;
            TileScoreSub.Text = score == null ? $"RAM {load}% used" : $"Score {score.Score} · RAM {load}% used";
        }

        /// <summary>Reads the memory off the UI thread, then fills the memory card and the score tile.</summary>
        private async Task RenderMemoryAsync()
        {
            var (status, top) = await Task.Run(() => (MemoryService.Status(), MemoryService.TopUsers(8)));
            const double Gb = 1024d * 1024 * 1024;
            MemoryPercentText.Text = $"RAM {status.Load}% used";
            MemoryBar.Value = status.Load;
            MemoryDetailText.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.0} of {1:0.0} GB · {2:0.0} GB free",
                (status.Total - status.Free) / Gb, status.Total / Gb, status.Free / Gb);
            MemoryList.ItemsSource = top.Select(t => new InfoRow(t.Name, CleanupService.FormatBytes(t.Bytes))).ToList();
            UpdateScoreTile();
        }

        /// <summary>
        /// Frees memory and reports the change in free memory and load. The standby cache needs
        /// admin; without it the result says so.
        /// </summary>
        private async void CleanMemory_Click(object sender, RoutedEventArgs e)
        {
            bool admin = _result?.IsAdmin ?? false;
            CleanMemoryButton.IsEnabled = false;
            MemoryCleanText.Text = "Cleaning memory…";
            var progress = new Progress<int>(p => MemoryCleanText.Text = $"Cleaning memory… {p}%");
            try
            {
                var before = MemoryService.Status();
                var (apps, standby) = await Task.Run(() => MemoryService.Clean(admin, progress));
                var after = MemoryService.Status();
                double freed = Math.Max(0, ((double)after.Free - before.Free) / (1024d * 1024 * 1024));
                MemoryCleanText.Text = string.Format(CultureInfo.InvariantCulture, "Freed {0:0.0} GB · {1}% → {2}% in use · {3} apps optimized",
                        freed, before.Load, after.Load, apps)
                    + (standby ? " · standby cache cleared" : admin ? "" : " · run as admin to also clear the standby cache");
            }
            catch (Exception ex) { MemoryCleanText.Text = ex.Message; }
            finally { CleanMemoryButton.IsEnabled = true; }
            await RenderMemoryAsync();
        }
    }
}
