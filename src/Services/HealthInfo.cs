/*
 * Holds the security and wear findings gathered for review. Most values are nullable so an
 * unreadable source stays distinct from a negative result. Battery health is computed from the two
 * capacity readings.
 */
using System;
using System.Collections.Generic;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Security posture plus consumable condition: battery wear and disk wear.
    /// </summary>
    public sealed class HealthInfo
    {
        public int? LicenseStatus { get; set; }
        public string LicenseName { get; set; }
        public List<AntivirusProduct> Antivirus { get; set; }
        public bool? FirewallDomain { get; set; }
        public bool? FirewallPrivate { get; set; }
        public bool? FirewallPublic { get; set; }
        public bool? BitLockerOn { get; set; }
        /// <summary>
        /// These lists start empty. Antivirus and Disks stay null until assigned.
        /// </summary>
        public List<string> RebootReasons { get; set; } = new List<string>();
        public List<PhysicalDiskHealth> Disks { get; set; }

        public bool HasBattery { get; set; }
        public int? BatteryDesignMwh { get; set; }
        public int? BatteryFullMwh { get; set; }
        public int? BatteryHealthPercent
        {
            get
            {
                // Lifted comparisons are false for null, so a missing or zero reading gives null.
                // The result is capped at 100. Example: 45000 design and 38000 full gives 84.4,
                // which rounds to 84.
                if (BatteryDesignMwh > 0 && BatteryFullMwh > 0)
                    return (int)Math.Round(Math.Min(100.0, BatteryFullMwh.Value * 100.0 / BatteryDesignMwh.Value));
                return null;
            }
        }

        public List<DriveSpace> Drives { get; set; } = new List<DriveSpace>();
    }
}
