/*
 * Reads how much memory (RAM) is in use and which programs hold the most of it, for the Hardware &
 * memory page and its home tile. Processes are grouped by name, so a browser's many processes
 * count as one program.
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

        /// <summary>Installed and free bytes, and the percent in use as Windows counts it.</summary>
        public static (ulong Total, ulong Free, int Load) Status()
        {
            var s = new MemoryStatusEx { Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
            if (!GlobalMemoryStatusEx(ref s)) throw new Win32Exception();
            return (s.TotalPhys, s.AvailPhys, (int)s.Load);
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
