/*
 * Holds data for a driver's device, class, provider, version and date, and for a drive's free and
 * total gigabytes.
 */
using System.Management;

namespace VELNENEX.WinWizard.Services
{
    public sealed class DriverInfo
    {
        public string Device { get; set; }
        public string DeviceClass { get; set; }   // Display, Net, Media...
        public string Provider { get; set; }
        public string Version { get; set; }       // driver version
        public System.DateTime? Date { get; set; }
    }
    public sealed class DriveSpace
    {
        public string Name { get; set; }
        public double FreeGb { get; set; }
        public double TotalGb { get; set; }
        /// <summary>
        /// Returns 0 instead of dividing when TotalGb is zero or less; 50 free of 200 gives 25.
        /// </summary>
        public double FreePercent => TotalGb <= 0 ? 0 : FreeGb / TotalGb * 100;
    }
}
