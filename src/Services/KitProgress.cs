/*
 * What a tracked script has reported so far: whether it started and finished, the item it is
 * working on with a percentage, and the items that succeeded or failed. A fresh instance means no
 * report has arrived yet.
 */
using System.Collections.Generic;

namespace VELNENEX.WinWizard.Services
{
    public sealed class KitProgress
    {
        /// <summary>The script is running with administrator rights and has written its first report.</summary>
        public bool Started { get; set; }
        /// <summary>The script reached its end; false after a crash or a closed window.</summary>
        public bool Done { get; set; }
        /// <summary>Display name of the item being installed, empty between items.</summary>
        public string Current { get; set; }
        public int Percent { get; set; }
        /// <summary>winget could not be found, so nothing was installed.</summary>
        public bool NoWinget { get; set; }
        public List<string> Installed { get; set; } = new List<string>();
        public List<string> Failed { get; set; } = new List<string>();
        public bool RebootNeeded { get; set; }
    }
}
