/*
 * Sets PortableOperatingSystem to 0 under the HKLM Control key, but only after reg.exe has
 * exported the whole key to a file. The value is read back after the write. The returned tuple
 * reports the outcome, a message and the backup path.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// The Lenovo/Phoenix reinstall block: PortableOperatingSystem = 1 makes Windows
    /// Setup refuse to install on the internal disk ("You cannot install Windows to
    /// this disk"). Setting it to 0 removes the block. Always backed up first and
    /// verified after writing.
    /// </summary>
    public static class PortableFixService
    {
        /// <summary>
        /// This is the Documents folder of the current user.
        /// </summary>
        public static string BackupFolder =>
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "VELNENEX Backups");

        /// <summary>Returns (success, message, backupPath).</summary>
        public static (bool ok, string message, string backup) Apply()
        {
            Directory.CreateDirectory(BackupFolder);
            // The file name uses the machine name and the local time to the second, so repeated
            // runs do not share a file.
            string backup = Path.Combine(BackupFolder,
                string.Format("Control-PortableOS-{0}-{1:yyyyMMdd-HHmmss}.reg",
                    System.Environment.MachineName, System.DateTime.Now));

            // /y lets the export overwrite an existing file without prompting.
            var psi = new ProcessStartInfo(
                Path.Combine(System.Environment.SystemDirectory, "reg.exe"),
                "export \"HKLM\\SYSTEM\\CurrentControlSet\\Control\" \"" + backup + "\" /y")
            { UseShellExecute = false, CreateNoWindow = true,
              RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                // Standard error is kept so that a failure message can include it.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit(60000);
                // A zero exit code is not enough on its own: the file must also exist and be
                // non-empty. Otherwise the method returns before any registry change, with a null
                // backup path.
                if (p.ExitCode != 0 || !File.Exists(backup) || new FileInfo(backup).Length == 0)
                    return (false, "Registry backup failed - nothing was changed. " + err.Trim(), null);
            }

            // The 64-bit view reaches the same Control key even from a 32-bit process. Exceptions
            // from opening or writing the key are not caught here.
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = root.OpenSubKey(@"SYSTEM\CurrentControlSet\Control", true))
            {
                if (key == null) return (false, "Could not open the Control key.", backup);
                key.SetValue("PortableOperatingSystem", 0, RegistryValueKind.DWord);
                var v = key.GetValue("PortableOperatingSystem");
                // The read-back confirms the write; every failure from here on still returns the
                // backup path.
                if (v == null || System.Convert.ToInt32(v) != 0)
                    return (false, "Value could not be verified after writing.", backup);
            }
            return (true, "PortableOperatingSystem set to 0. Restart the computer, then run Windows Setup again.", backup);
        }
    }
}
