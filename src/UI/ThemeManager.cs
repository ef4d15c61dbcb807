/*
 * Switches the look by replacing the application's theme dictionary with the light or dark one, so
 * dynamic resource references and Palette lookups resolve against it from then on.
 */
using System;
using System.Windows;

namespace VELNENEX.WinWizard.UI;

public static class ThemeManager
{
    private static readonly Uri LightUri = new("pack://application:,,,/VELNENEX.WinWizard;component/Themes/Light.xaml", UriKind.Absolute);
    private static readonly Uri DarkUri = new("pack://application:,,,/VELNENEX.WinWizard;component/Themes/Dark.xaml", UriKind.Absolute);

    public static bool IsDark { get; private set; }

    public static void Apply(bool dark)
    {
        var app = System.Windows.Application.Current;
        if (app == null) return;
        var next = new ResourceDictionary { Source = dark ? DarkUri : LightUri };
        var merged = app.Resources.MergedDictionaries;
        // The theme dictionary is recognised by its Canvas key. The first match is replaced; on
        // first use the new one is inserted at the front. IsDark changes only when an application
        // exists.
        int existing = -1;
        for (int i = 0; i < merged.Count; i++)
            if (merged[i].Contains("Canvas")) { existing = i; break; }
        if (existing >= 0) merged[existing] = next;
        else merged.Insert(0, next);
        IsDark = dark;
    }
}
