/*
 * One-way converter for bindings: a CheckState gets its Palette brush, anything else including
 * null gets Gray, and converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.UI;

public sealed class StateBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is CheckState s ? Palette.ForState(s) : Palette.Gray;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
