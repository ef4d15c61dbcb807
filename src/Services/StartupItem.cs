/*
 * Models one startup entry for the WPF view. Only Enabled raises PropertyChanged, and only when
 * its value actually changes. The internal Approved properties record where that enabled state is
 * stored in the registry.
 */
using System.ComponentModel;
using Microsoft.Win32;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Something that starts with Windows, from one of the places Task Manager's Startup tab reads.
    /// </summary>
    public sealed class StartupItem : INotifyPropertyChanged
    {
        private bool _enabled;

        public string Name { get; set; }
        public string Description { get; set; }
        public string Command { get; set; }

        /// <summary>Where it lives, shown so the person knows what it is.</summary>
        public string Location { get; set; }

        /// <summary>True for a machine-wide entry — it starts for every account, not just this one.</summary>
        public bool IsMachineWide { get; set; }

        /// <summary>Display form of the scope.</summary>
        public string Scope => IsMachineWide ? "All users" : "This user";

        public bool Enabled
        {
            get => _enabled;
            set
            {
                // The equality check stops redundant notifications, so setting the same value
                // again, for example from a two-way binding echo, raises no event.
                if (_enabled != value) { _enabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled))); }
            }
        }

        // how the disabled state is kept — mirrors Task Manager, so what is done here shows up there
        internal RegistryHive ApprovedHive { get; set; }
        internal string ApprovedKey { get; set; }
        internal string ApprovedValue { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
