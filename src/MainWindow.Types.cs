/*
 * Holds the title and subtitle for each tab page, keyed by a short page id, and the immutable row
 * types that the health and identity lists bind to. HealthRow copies a CheckItem's fields once,
 * when it is built, and pairs them with an optional action. IdentityItem turns empty values into a
 * dash. The private structs match native layouts for window size limits and monitor areas.
 */
using System.Collections.Generic;
using System.Windows;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard
{
    /// <summary>
    /// WinWizard main window: pill tabs over individual pages (New PC, health,
    /// restart, hardware, startup apps, optimize, toolbox, Office, apps and
    /// details), each with its own title and subtitle.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The table is static and shared by every window instance, and each entry maps a page id
        /// to a (Title, Subtitle) tuple.
        /// </summary>
        private static readonly Dictionary<string, (string Title, string Subtitle)> Pages = new()
        {
            ["newpc"]   = ("New PC", "First setup on a fresh Windows · every change asks first"),
            ["health"]  = ("Health & security", "Security, disks, battery, crashes and drivers · read-only"),
            ["restart"] = ("Restart", "Uptime and restart scheduling"),
            ["score"]   = ("Hardware & memory", "Clean RAM and see how well this PC runs Windows 11"),
            ["startup"] = ("Startup apps", "Turn off apps that slow down boot and use memory"),
            ["clean"]   = ("Optimize", "Clean, update and speed up this PC"),
            ["toolbox"] = ("Toolbox", "One-click fixes for common problems · keys and passwords stored on this PC"),
            ["office"]  = ("Office", "Official Microsoft installer · pick language and bitness"),
            ["apps"]    = ("Apps", "Latest official installers · opens in your browser"),
            ["details"] = ("Details", "Everything behind the verdict"),
        };

        /// <summary>One health card row: state, name, value, note and an
        /// optional action.</summary>
        public sealed class HealthRow
        {
            public string Name { get; }
            public string Value { get; }
            public string Note { get; }
            public CheckState State { get; }
            public string ActionText { get; }
            public System.Action Action { get; }
            /// <summary>
            /// HasAction depends only on Action, so a row built with a null action reports false
            /// whatever ActionText holds.
            /// </summary>
            public bool HasAction => Action != null;
            public HealthRow(CheckItem c, string actionText, System.Action action)
            {
                // The values are copied from the CheckItem when the row is built, so later
                // reassignments on that item do not reach this row. A null CheckItem throws here.
                Name = c.Name; Value = c.Value; Note = c.Note; State = c.State;
                ActionText = actionText; Action = action;
            }
        }

        /// <summary>One New PC identity tile: label and value, with an optional tooltip.</summary>
        public sealed class IdentityItem
        {
            public string Label { get; }
            public string Value { get; }
            public string Tip { get; }
            public IdentityItem(string label, string value, string tip = null)
            {
                Label = label;
                // A null or empty value becomes an em dash, so ("Serial", "") shows "—".
                Value = string.IsNullOrEmpty(value) ? "—" : value;
                // Tip falls back to the Value after the dash has been filled in, so an empty value
                // with no tip gets "—" as its tooltip.
                Tip = tip ?? Value;
            }
        }

        // Native structures for WM_GETMINMAXINFO and monitor information.
        private struct MinMaxInfo
        {
            /// <summary>
            /// The fields follow the native MINMAXINFO order in sequence, so reordering them breaks
            /// the memory layout.
            /// </summary>
            public NativePoint Reserved, MaxSize, MaxPosition, MinTrackSize, MaxTrackSize;
        }
        private struct NativePoint { public int X, Y; }
        private struct NativeRect { public int Left, Top, Right, Bottom; }
        private struct MonitorInfo
        {
            /// <summary>
            /// As with the Win32 MONITORINFO structure, Size must be set to the struct's byte size
            /// before a native call fills the rest.
            /// </summary>
            public int Size;
            public NativeRect Monitor;
            public NativeRect Work;
            public int Flags;
        }
    }
}
