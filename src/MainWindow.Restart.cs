/*
 * The uptime shown on the Restart page, in the top bar and on the Restart tile, and the restart
 * remembered from an earlier schedule. A one-minute timer keeps the texts current, since the
 * uptime is shown without seconds.
 */
using System;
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
    }
}
