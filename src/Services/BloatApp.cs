/*
 * Selectable list entry for a preinstalled app package, holding its display, category and package
 * names. Selected raises PropertyChanged only when its value actually changes, so a bound checkbox
 * stays in sync without repeated notifications.
 */
using System.ComponentModel;

namespace VELNENEX.WinWizard.Services
{
    public sealed class BloatApp : INotifyPropertyChanged
    {
        bool _selected;
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string PackageName { get; set; }
        public string PackageFullName { get; set; }
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected != value) { _selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
