/*
 * Builds a read-only display row for the Details panel, tidying the value text and filling in a
 * default brush and font weight when it is built.
 */
using System.Windows;
using System.Windows.Media;

namespace VELNENEX.WinWizard.UI
{
    /// <summary>Row in the Details panel.</summary>
    public sealed class InfoRow
    {
        public string Label { get; }
        public string Value { get; }
        public Brush Brush { get; }
        public FontWeight Weight { get; }

        /// <summary>Values are wrapped in left-to-right marks so an embedded LTR
        /// string keeps its own direction in an RTL window.</summary>
        public InfoRow(string label, string value, Brush brush = null, bool bold = false)
        {
            Label = label;
            // An empty value gives a bare dash with no marks, while "C:\" becomes U+200E, C:\,
            // U+200E.
            Value = string.IsNullOrEmpty(value) ? "—" : "\u200E" + value + "\u200E";
            // A null brush falls back to the palette's text brush.
            Brush = brush ?? Palette.Text;
            Weight = bold ? FontWeights.SemiBold : FontWeights.Normal;
        }
    }
}
