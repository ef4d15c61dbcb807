/*
 * One line of the Optimize page: a cleaner category, an app update or a driver update. Key names
 * it for the service (a category key, a winget id or an update id), Name and Detail are shown, and
 * Files and Bytes hold what was measured. The shown values raise PropertyChanged when they change,
 * because the lists show an item before it is measured.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VELNENEX.WinWizard.Services
{
    public sealed class OptItem : INotifyPropertyChanged
    {
        private string _detail;
        private int _files;
        private long _bytes;
        private bool _selected;

        public string Key { get; set; }
        public string Name { get; set; }
        public string Detail { get => _detail; set => Set(ref _detail, value); }
        public int Files { get => _files; set => Set(ref _files, value); }
        public long Bytes { get => _bytes; set => Set(ref _bytes, value); }
        public bool Selected { get => _selected; set => Set(ref _selected, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged only when the value actually changes.</summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
