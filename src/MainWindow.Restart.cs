/*
 * The Restart page: the uptime shown there, in the top bar and on the Restart tile, the restart
 * remembered from an earlier schedule, and the buttons that restart now, schedule a restart at a
 * typed time or cancel it. A one-minute timer keeps the texts current, since the uptime is shown
 * without seconds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VELNENEX.WinWizard.Services;
using VELNENEX.WinWizard.UI;

namespace VELNENEX.WinWizard
{
    public partial class MainWindow
    {
        private void InitUptime()
        {
            _scheduledRestart = UptimeService.LoadSchedule(DateTime.Now);
            _uptimeTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            _uptimeTimer.Tick += (_, _) => RenderUptime();
            _uptimeTimer.Start();
            RenderUptime();
        }

        /// <summary>
        /// Redraws every uptime text from the live uptime. A scheduled time that has passed is
        /// forgotten; a week or more of uptime turns the advice and the tile to a warning.
        /// </summary>
        private void RenderUptime()
        {
            var now = DateTime.Now;
            var up = UptimeService.Uptime;
            if (_scheduledRestart <= now) _scheduledRestart = null;
            bool needs = UptimeService.NeedsRestart(up);

            UptimeText.Text = UptimeValue.Text = UptimeService.Format(up);
            UptimeSince.Text = "Since " + UptimeService.BootTime(now).ToString("dd/MM HH:mm");
            UptimeAdvice.Text = needs
                ? $"Running for {(int)up.TotalDays} days – a restart is recommended (pending updates, memory, drivers)."
                : "With Fast Startup, 'Shut down' does not reset uptime – only 'Restart' does.";
            UptimeAdvice.Foreground = needs ? Palette.Warn : Palette.Muted;

            if (_scheduledRestart is DateTime at)
                ScheduledText.Text = $"Restart scheduled {(at.Date == now.Date ? "today" : "tomorrow")} at {at:HH:mm} (in {UptimeService.Format(at - now)})";
            ScheduledText.Visibility = Vis(_scheduledRestart != null);

            TileRestartSub.Text = _scheduledRestart is DateTime s ? $"Scheduled {s:HH:mm}" : "Up " + UptimeService.Format(up);
            TileRestartSub.Foreground = needs ? Palette.Warn : Palette.Muted;
        }

        private async void RestartNow_Click(object sender, RoutedEventArgs e)
        {
            if (!Ask("Restart this computer now?\n\nAny unsaved work will be lost.", MessageBoxImage.Warning, defaultNo: true)) return;
            var (ok, error) = await Task.Run(UptimeService.RestartNow);
            if (!ok) Info(error, true);
        }

        /// <summary>
        /// The typed time is today if still ahead, otherwise tomorrow. A time that does not parse
        /// turns the hint under the box into the error and schedules nothing.
        /// </summary>
        private async void ScheduleAt_Click(object sender, RoutedEventArgs e)
        {
            var time = UptimeService.ParseTime(RestartTimeBox.Text);
            RestartTimeHint.Text = time == null ? "Not a valid time – use 24-hour format, e.g. 20:30" : "Type the time: 20:30, 2030 or 8";
            RestartTimeHint.Foreground = time == null ? Palette.Bad : Palette.Muted;
            if (time == null) return;

            var now = DateTime.Now;
            var at = UptimeService.NextOccurrence(now, time.Value.Hour, time.Value.Minute);
            ScheduleButton.IsEnabled = false;
            var (ok, error) = await Task.Run(() => UptimeService.ScheduleRestart(at, now));
            ScheduleButton.IsEnabled = true;
            if (!ok) { Info(error, true); return; }
            _scheduledRestart = at;
            RenderUptime();
            FooterText.Text = ScheduledText.Text;
        }

        private async void CancelRestart_Click(object sender, RoutedEventArgs e)
        {
            var (ok, message) = await Task.Run(UptimeService.CancelScheduled);
            if (!ok) { Info(message, true); return; }
            _scheduledRestart = null;
            RenderUptime();
            FooterText.Text = message;
        }
    }
}
