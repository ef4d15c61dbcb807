/*
 * Holds preferences in static properties and persists them as key=value lines in one file under
 * the user's local application data folder. Load fills the properties from that file, Save
 * rewrites the file whole, and CountUse bumps a count and saves at once. Both file operations
 * swallow every exception, so a missing or unreadable file leaves the current values in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VELNENEX.WinWizard.UI;

/// <summary>
/// User preferences, kept apart from the diagnostic report in one small file of their own.
/// </summary>
public static class UiSettings
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "VELNENEX", "WinWizard", "settings.ini");

    /// <summary>The interface is English by default; Hebrew is only on when explicitly chosen.</summary>
    public static bool Hebrew { get; set; }

    /// <summary>"light" (the default) or "dark".</summary>
    public static string Theme { get; set; } = "light";

    /// <summary>Ids of home tiles the user has turned off.</summary>
    public static HashSet<string> HiddenTiles { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Launch counts per area id, kept across runs.</summary>
    public static Dictionary<string, int> Usage { get; } = new(StringComparer.OrdinalIgnoreCase);

    public static void Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return;
            foreach (var raw in File.ReadAllLines(FilePath))
            {
                // Lines with no equals sign, or starting with one, are skipped. A value may
                // contain further equals signs, since only the first one splits.
                var eq = raw.IndexOf('=');
                if (eq <= 0) continue;
                var key = raw.Substring(0, eq).Trim();
                var val = raw.Substring(eq + 1).Trim();
                switch (key)
                {
                    // Any language value other than he falls back to English, and any theme other
                    // than dark falls back to light.
                    case "language": Hebrew = val == "he"; break;
                    case "theme": Theme = val == "dark" ? "dark" : "light"; break;
                    case "hidden":
                        // Load adds to HiddenTiles and Usage without clearing them first, and the
                        // case-insensitive set merges ids that differ only in case.
                        foreach (var id in val.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                            HiddenTiles.Add(id.Trim());
                        break;
                    default:
                        // For example, usage.home=3 passes both tests, and Substring(6) drops the
                        // six-character prefix, giving Usage[home] = 3. A non-numeric value is
                        // ignored.
                        if (key.StartsWith("usage.", StringComparison.Ordinal)
                            && int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                            Usage[key.Substring(6)] = n;
                        break;
                }
            }
        }
        catch
        {
            /* unreadable prefs are not worth failing over */
        }
    }

    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            var lines = new List<string>
            {
                "language=" + (Hebrew ? "he" : "en"),
                "theme=" + Theme,
                "hidden=" + string.Join(",", HiddenTiles.OrderBy(t => t)),
            };
            lines.AddRange(Usage.OrderBy(u => u.Key).Select(u => "usage." + u.Key + "=" + u.Value.ToString(CultureInfo.InvariantCulture)));
            File.WriteAllLines(FilePath, lines);
        }
        catch
        {
            /* best-effort */
        }
    }

    /// <summary>One launch of this program, attributed to the page a home tile opened.</summary>
    public static void CountUse(string page)
    {
        // A page not yet counted leaves n at 0, so its first use stores 1. Every call rewrites the
        // whole file.
        Usage.TryGetValue(page, out var n);
        Usage[page] = n + 1;
        Save();
    }
}
