/*
 * Lists what starts with Windows from the places Task Manager's Startup tab reads: the Run keys of
 * this user and of the machine (64- and 32-bit) and the two Startup folders. Whether an entry is
 * on is kept where Task Manager keeps it, in the StartupApproved keys: a 12-byte value whose first
 * byte is even while the entry is enabled. SetEnabled writes that value, so a change shows up in
 * Task Manager too, and the entry itself is never removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace VELNENEX.WinWizard.Services
{
    public static class StartupService
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ApprovedRoot = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

        /// <summary>
        /// Words in the name or command of Windows Security and the common antivirus apps. ESET is
        /// matched apart, as a whole word, because "eset" is also inside "reset" and "preset".
        /// </summary>
        private static readonly string[] SecurityWords =
        {
            "securityhealth", "windows defender", "windows security", "msascui", "avastui", "avgui", "kaspersky", "avpui",
            "egui.exe", "norton", "mcafee", "bitdefender", "bdagent", "sophos", "malwarebytes", "mbam",
            "trend micro", "f-secure", "webroot", "avira", "symantec",
        };

        /// <summary>Every startup entry, by name. Reading the machine-wide places needs no admin.</summary>
        public static List<StartupItem> List()
        {
            var items = new List<StartupItem>();
            using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                ReadRunKey(items, hkcu, RegistryHive.CurrentUser, RunKey, "Run", "Registry · this user");
                ReadRunKey(items, hklm, RegistryHive.LocalMachine, RunKey, "Run", "Registry · all users");
                ReadRunKey(items, hklm, RegistryHive.LocalMachine, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", "Run32", "Registry · all users (32-bit)");
                ReadFolder(items, hkcu, RegistryHive.CurrentUser, Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Startup folder · this user");
                ReadFolder(items, hklm, RegistryHive.LocalMachine, Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "Startup folder · all users");
            }
            return items.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        private static void ReadRunKey(List<StartupItem> items, RegistryKey root, RegistryHive hive, string path, string approved, string location)
        {
            using (var key = root.OpenSubKey(path))
            {
                if (key == null) return;
                foreach (var name in key.GetValueNames().Where(n => n.Length > 0))
                {
                    var command = key.GetValue(name) as string;
                    items.Add(Item(root, hive, approved, name, name, command, Describe(ExePath(command)), location));
                }
            }
        }

        private static void ReadFolder(List<StartupItem> items, RegistryKey root, RegistryHive hive, string folder, string location)
        {
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder).Where(f => !Path.GetFileName(f).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)))
            {
                string target = file;
                if (file.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                    try
                    {
                        dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
                        target = (string)shell.CreateShortcut(file).TargetPath;
                    }
                    catch { }
                items.Add(Item(root, hive, "StartupFolder", Path.GetFileName(file), Path.GetFileNameWithoutExtension(file), file, Describe(target), location));
            }
        }

        private static StartupItem Item(RegistryKey root, RegistryHive hive, string approved, string value, string name, string command, string description, string location)
        {
            byte[] state;
            using (var k = root.OpenSubKey(ApprovedRoot + approved))
                state = k?.GetValue(value) as byte[];
            return new StartupItem
            {
                Name = name, Command = command, Description = description, Location = location,
                IsMachineWide = hive == RegistryHive.LocalMachine, Enabled = IsApproved(state),
                ApprovedHive = hive, ApprovedKey = ApprovedRoot + approved, ApprovedValue = value,
            };
        }

        /// <summary>The program's own description (or maker), read from its file.</summary>
        private static string Describe(string exe)
        {
            try
            {
                if (exe == null || !File.Exists(exe)) return null;
                var info = FileVersionInfo.GetVersionInfo(exe);
                return string.IsNullOrWhiteSpace(info.FileDescription) ? info.CompanyName : info.FileDescription;
            }
            catch { return null; }
        }

        /// <summary>The program out of a command line: a quoted path, or the text up to ".exe".</summary>
        private static string ExePath(string command)
        {
            var c = Environment.ExpandEnvironmentVariables(command ?? "").Trim();
            if (c.StartsWith("\"")) { int end = c.IndexOf('"', 1); return end > 1 ? c.Substring(1, end - 1) : null; }
            int exe = c.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe > 0 ? c.Substring(0, exe + 4) : c.Split(' ')[0];
        }

        /// <summary>
        /// Writes the StartupApproved value. Without admin a machine-wide entry throws
        /// UnauthorizedAccessException or SecurityException, and Enabled keeps its old value.
        /// </summary>
        public static void SetEnabled(StartupItem item, bool enabled)
        {
            using (var root = RegistryKey.OpenBaseKey(item.ApprovedHive,
                       item.ApprovedHive == RegistryHive.LocalMachine ? RegistryView.Registry64 : RegistryView.Default))
            using (var key = root.CreateSubKey(item.ApprovedKey))
                key.SetValue(item.ApprovedValue, ApprovedValue(enabled, DateTime.UtcNow), RegistryValueKind.Binary);
            item.Enabled = enabled;
        }

        /// <summary>Security apps stay on when everything else is turned off.</summary>
        public static bool KeepOnDisableAll(StartupItem item)
        {
            var text = (item.Name + " " + item.Command + " " + item.Description).ToLowerInvariant();
            return SecurityWords.Any(text.Contains) || Regex.IsMatch(text, @"\beset\b");
        }

        /// <summary>No value means enabled; otherwise an even first byte (02, 06) is on and an odd one (03, 07) off.</summary>
        internal static bool IsApproved(byte[] value) => value == null || value.Length == 0 || (value[0] & 1) == 0;

        /// <summary>What Task Manager writes: 02 and zeros when on, 03 and the time it was turned off otherwise.</summary>
        internal static byte[] ApprovedValue(bool enabled, DateTime utc)
        {
            var value = new byte[12];
            value[0] = (byte)(enabled ? 2 : 3);
            if (!enabled) BitConverter.GetBytes(utc.ToFileTimeUtc()).CopyTo(value, 4);
            return value;
        }
    }
}
