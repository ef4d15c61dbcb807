/*
 * Data types for the stability findings. Each event records when it happened, its kind and a
 * detail string, with display text for both. StabilityInfo groups the events with problem devices
 * and drivers over a look-back window.
 */
using System;
using System.Collections.Generic;

namespace VELNENEX.WinWizard.Services
{
    public sealed class StabilityEvent
    {
        public DateTime Time { get; set; }
        public StabilityEventKind Kind { get; set; }
        public string Detail { get; set; }

        /// <summary>
        /// AppCrash, and any other value, reads App crash.
        /// </summary>
        public string KindText => Kind switch
        {
            StabilityEventKind.BlueScreen => "Blue screen",
            StabilityEventKind.UnexpectedShutdown => "Unexpected shutdown",
            _ => "App crash",
        };
        /// <summary>
        /// Shows day/month and time without the year, using the invariant culture so the format
        /// does not follow the machine's locale.
        /// </summary>
        public string TimeText => Time.ToString("dd/MM HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class StabilityInfo
    {
        /// <summary>
        /// Defaults to the service's look-back window.
        /// </summary>
        public int Days { get; set; } = StabilityService.Days;
        public List<StabilityEvent> Events { get; set; }
        public List<ProblemDevice> ProblemDevices { get; set; }
        public List<DriverInfo> Drivers { get; set; }
    }
}
