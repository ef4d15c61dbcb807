/*
 * Reads how much memory (RAM) is in use and which programs hold the most of it, for the Hardware &
 * memory page and its home tile, and frees memory on request. Processes are grouped by name, so a
 * browser's many processes count as one program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace VELNENEX.WinWizard.Services
{
    public static class MemoryService
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint Length;
            public uint Load;
            public ulong TotalPhys;
            public ulong AvailPhys;
            public ulong TotalPageFile;
            public ulong AvailPageFile;
            public ulong TotalVirtual;
            public ulong AvailVirtual;
            public ulong AvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool EmptyWorkingSet(IntPtr process);

        /// <summary>TOKEN_PRIVILEGES with a single LUID_AND_ATTRIBUTES entry.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivilege { public int Count; public long Luid; public int Attributes; }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivilege state, int length, IntPtr previous, IntPtr previousLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("ntdll.dll")]
        private static extern int NtSetSystemInformation(int infoClass, ref int info, int length);

        private const int TokenAdjustPrivileges = 0x20, TokenQuery = 0x8, PrivilegeEnabled = 2;
        private const int SystemMemoryListInformation = 80, MemoryPurgeStandbyList = 4;

        /// <summary>Installed and free bytes, and the percent in use as Windows counts it.</summary>
        public static (ulong Total, ulong Free, int Load) Status()
        {
            var s = new MemoryStatusEx { Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
            if (!GlobalMemoryStatusEx(ref s)) throw new Win32Exception();
            return (s.TotalPhys, s.AvailPhys, (int)s.Load);
        }

        /// <summary>
        /// Trims the working set of every process this user may open: nothing is closed, and
        /// Windows brings pages back as the apps need them. With admin rights the standby list is
        /// purged too. Reports the share of processes done as a percent; returns how many were
        /// trimmed and whether the standby list was cleared.
        /// </summary>
        public static (int Apps, bool StandbyCleared) Clean(bool admin, IProgress<int> progress)
        {
            var processes = Process.GetProcesses();
            int trimmed = 0;
            for (int i = 0; i < processes.Length; i++)
            {
                using (var p = processes[i])
                    try { if (p.Id != 0 && EmptyWorkingSet(p.Handle)) trimmed++; }
                    catch { /* protected, another user's or exited */ }
                progress?.Report((i + 1) * 100 / processes.Length);
            }
            return (trimmed, admin && PurgeStandbyList());
        }

        /// <summary>Enables the profiling privilege an admin token holds, then asks the kernel to empty the standby list.</summary>
        private static bool PurgeStandbyList()
        {
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TokenAdjustPrivileges | TokenQuery, out var token)) return false;
            try
            {
                if (!LookupPrivilegeValue(null, "SeProfileSingleProcessPrivilege", out long luid)) return false;
                var state = new TokenPrivilege { Count = 1, Luid = luid, Attributes = PrivilegeEnabled };
                if (!AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero) || Marshal.GetLastWin32Error() != 0) return false;
                int command = MemoryPurgeStandbyList;
                return NtSetSystemInformation(SystemMemoryListInformation, ref command, sizeof(int)) == 0;
            }
            finally { CloseHandle(token); }
        }

        /// <summary>The programs with the largest working sets, summed per process name, largest first.</summary>
        public static List<(string Name, long Bytes)> TopUsers(int count)
        {
            var byName = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in Process.GetProcesses())
                using (p)
                    try { byName[p.ProcessName] = byName.GetValueOrDefault(p.ProcessName) + p.WorkingSet64; }
                    catch { /* exited meanwhile */ }
            return byName.OrderByDescending(e => e.Value).Take(count).Select(e => (e.Key, e.Value)).ToList();
        }
    }
}
