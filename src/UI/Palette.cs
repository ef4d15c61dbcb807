/*
 * Supplies status brushes by looking each key up in the running application's resources on every
 * read. If no resource is found or no application exists, it falls back to a fixed frozen colour.
 * ForState and ForVerdict map status values onto these brushes.
 */
using System.Windows.Media;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.UI;

/// <summary>Semantic colors, always read from the user's current theme.</summary>
public static class Palette
{
    /// <summary>Theme-aware main text — use for text drawn directly onto a background
    /// (the banner is self-contained dark blue and keeps its own colors).</summary>
    public static Brush Text => FromTheme("TextMain", "#EEF2FA");
    public static Brush Muted => FromTheme("TextMuted", "#9AA6BF");
    public static Brush Ok => FromTheme("Ok", "#62D8A5");
    public static Brush Warn => FromTheme("Warn", "#F1C266");
    public static Brush Bad => FromTheme("Bad", "#FF7B7B");
    public static Brush Info => FromTheme("Info", "#86ACFF");
    public static Brush Accent => FromTheme("Accent", "#3DBDEE");
    public static Brush Gray => FromTheme("TextDim", "#7C879F");

    /// <summary>Resolved live from whichever theme ResourceDictionary is active, so every
    /// call site (no markup context necessary) follows light/dark automatically.</summary>
    private static Brush FromTheme(string key, string fallback) =>
        System.Windows.Application.Current?.TryFindResource(key) as Brush
        ?? Freeze(fallback);

    /// <summary>
    /// Each of the four listed states has its own brush; any other CheckState value gets Gray.
    /// </summary>
    public static Brush ForState(CheckState s) => s switch
    {
        CheckState.Ok => Ok,
        CheckState.Warning => Warn,
        CheckState.Fail => Bad,
        CheckState.Info => Info,
        _ => Gray
    };

    /// <summary>
    /// Only UpgradeRequired and UpToDate have their own brush; every other verdict shows as Warn.
    /// </summary>
    public static Brush ForVerdict(VerdictLevel l) => l switch
    {
        VerdictLevel.UpgradeRequired => Bad,
        VerdictLevel.UpToDate => Ok,
        _ => Warn
    };

    /// <summary>
    /// ConvertFromString throws on text that is not a colour. Once frozen, the brush cannot change
    /// and can be shared across threads.
    /// </summary>
    public static Brush Freeze(string hex)
    {
        var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        b.Freeze();
        return b;
    }
}
