/*
 * Turns a HardwareInfo snapshot into a score out of 100 by adding five capped parts: processor 30,
 * memory 25, system disk 25, free space 10 and platform features 10. Each part is added to Parts
 * with a readable detail string and its points, and may add an upgrade tip. The total is the sum
 * of those points, graded by Grade. Unknown inputs get middle points rather than zero, so missing
 * data neither sinks nor inflates the score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Hardware capability as a score out of 100.
    /// Component scores are weighted to compute, memory and disk; platform features
    /// (UEFI, TPM 2.0, Secure Boot) weigh 10 points.
    /// </summary>
    public sealed class HardwareScoreResult
    {
        public int Score { get; set; }
        /// <summary>Excellent (85+), Good (70+), Fair (50+), Weak (below 50).</summary>
        public string Grade { get; set; }
        public List<ScorePart> Parts { get; } = new List<ScorePart>();
        public List<string> Tips { get; } = new List<string>();
    }

    public static class HardwareScore
    {
        public static HardwareScoreResult Compute(HardwareInfo hw)
        {
            var r = new HardwareScoreResult();

            // CPU (30)
            int threads = hw.CpuThreads > 0 ? hw.CpuThreads : hw.CpuCores;
            // Thread count falls back to cores when threads are unreported; zero means unknown and
            // scores 12. Example: 8 threads at 1600 MHz gives 23, minus 4 for the low clock, so
            // 19.
            int cpu = threads >= 16 ? 30
                    : threads >= 12 ? 27
                    : threads >= 8  ? 23
                    : threads >= 6  ? 19
                    : threads >= 4  ? 13
                    : threads >= 2  ? 6
                    : threads == 0  ? 12
                    : 3;
            if (hw.CpuMaxMhz > 0 && hw.CpuMaxMhz < 1800)
                cpu = Math.Max(0, cpu - 4);                     // old low-clock part
            r.Parts.Add(new ScorePart("Processor",
                threads > 0 ? $"{hw.CpuCores} cores / {threads} threads" : "Unknown",
                cpu, 30));
            if (threads > 0 && threads < 4)
                r.Tips.Add("The processor is the bottleneck (fewer than 4 threads) - consider replacing the computer.");

            // Memory (25)
            double ram = hw.RamGb;
            // Bands start just under the nominal sizes, so 15.9 GB still scores as 16 GB (22) and
            // 7.8 GB as 8 GB (14). Zero means unknown and scores 10.
            int mem = ram >= 31 ? 25
                    : ram >= 15 ? 22
                    : ram >= 7.5 ? 14
                    : ram >= 3.5 ? 6
                    : ram > 0 ? 2
                    : 10;
            r.Parts.Add(new ScorePart("Memory",
                ram > 0 ? $"{ram:0.#} GB" : "Unknown", mem, 25));
            if (ram > 0 && ram < 7.5)
                r.Tips.Add("Upgrade memory to 16 GB - Windows 11 with a browser and Office needs more than 8 GB.");
            else if (ram > 0 && ram < 15)
                r.Tips.Add("16 GB of memory would noticeably improve multitasking.");

            // Storage type (25)
            string disk = hw.DiskType ?? "Unknown";
            // NVMe is tested before SSD, so a description containing both scores 25. A null disk
            // type becomes "Unknown" and scores 12.
            int diskScore = disk.IndexOf("NVMe", StringComparison.OrdinalIgnoreCase) >= 0 ? 25
                          : disk.IndexOf("SSD",  StringComparison.OrdinalIgnoreCase) >= 0 ? 21
                          : disk.IndexOf("HDD",  StringComparison.OrdinalIgnoreCase) >= 0 ? 5
                          : 12;
            r.Parts.Add(new ScorePart("System disk", disk, diskScore, 25));
            // Only an HDD match yields 5 points, so this tip fires only for spinning disks.
            if (diskScore == 5)
                r.Tips.Add("Replace the HDD with an SSD - the single biggest speed improvement for this PC.");

            // Free space (10)
            double total = hw.SystemDriveTotalGb, free = hw.SystemDriveFreeGb;
            int space;
            if (total <= 0)
            {
                // An unknown drive size scores half marks and adds no tip.
                space = 5;
            }
            else
            {
                double freePct = free / total;
                // Having 100 GB free earns full marks whatever the percentage. Example: 50 GB free
                // of 400 GB is 12.5%, which scores 4.
                space = free >= 100 || freePct >= 0.25 ? 10
                      : freePct >= 0.15 ? 7
                      : freePct >= 0.10 ? 4
                      : 1;
                // This tip depends only on absolute free space, not on the band scored above.
                if (free < 20)
                    r.Tips.Add($"Only {free:0.#} GB free on the system drive - feature updates need at least 20 GB.");
            }
            r.Parts.Add(new ScorePart("Free space",
                total > 0 ? $"{free:0.#} of {total:0} GB" : "Unknown", space, 10));

            // Platform features (10)
            int platform = 0;
            // Comparison is exact and case-sensitive.
            if (hw.Firmware == "UEFI") platform += 3;
            if (hw.SecureBootEnabled == true) platform += 3;
            // Any TPM version starting with "2" counts. A null version counts as empty, so it
            // never qualifies.
            bool tpm2 = hw.TpmPresent == true && (hw.TpmVersion ?? "").StartsWith("2", StringComparison.Ordinal);
            if (tpm2)
                platform += 4;
            var bits = new[] {
                hw.Firmware == "UEFI" ? "UEFI" : null,
                hw.SecureBootEnabled == true ? "Secure Boot" : null,
                tpm2 ? "TPM 2.0" : null
            };
            // Shows "Legacy" when no feature is present.
            r.Parts.Add(new ScorePart("Platform",
                string.Join(" · ", bits.Where(b => b != null).DefaultIfEmpty("Legacy")), platform, 10));
            // Any missing feature adds the tip.
            if (platform < 10)
                r.Tips.Add("Enable UEFI, Secure Boot and TPM 2.0 in the BIOS where supported.");

            r.Score = r.Parts.Sum(p => p.Points);
            r.Grade = Grade(r.Score);
            // The all-clear tip appears only when no other part added one.
            if (r.Tips.Count == 0)
                r.Tips.Add("Hardware is in great shape - no upgrade needed.");
            return r;
        }

        /// <summary>
        /// Bands match the summary on Grade. Example: 84 is Good.
        /// </summary>
        public static string Grade(int score)
            => score >= 85 ? "Excellent"
             : score >= 70 ? "Good"
             : score >= 50 ? "Fair"
             : "Weak";
    }
}
