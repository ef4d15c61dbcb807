/*
 * Searches Windows Update for pending software updates on a separate STA thread, waiting up to the
 * given timeout. The worker fills one shared UpdateScan with a pending count, a security count and
 * titles, and stores any exception for the caller. After the join, Search sets either Completed or
 * a readable Error.
 */
using System;
using System.Threading;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    public static class UpdateSearchService
    {
        public static UpdateScan Search(TimeSpan timeout)
        {
            var scan = new UpdateScan();
            Exception error = null;

            // The worker catches every exception into error so that a failed search is reported
            // through the scan instead of ending the process.
            var thread = new Thread(() =>
            {
                try { RunSearch(scan); }
                catch (Exception ex) { error = ex; }
            })
            { IsBackground = true };
            // The update COM objects are created on this thread, and the apartment state has to be
            // set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // On timeout the worker keeps running and may still write to the returned scan;
            // IsBackground keeps it from holding the process open.
            if (!thread.Join(timeout))
            {
                scan.Error = $"Windows Update search did not finish within {timeout.TotalSeconds:0} seconds.";
                return scan;
            }

            if (error != null)
            {
                scan.Error = Describe(error);
                return scan;
            }

            scan.Completed = true;
            return scan;
        }

        private static void RunSearch(UpdateScan scan)
        {
            var sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session")
                ?? throw new InvalidOperationException("Windows Update Agent is not available.");
            dynamic session = Activator.CreateInstance(sessionType);
            session.ClientApplicationID = "VELNENEX Cloud & IT Services";
            dynamic searcher = session.CreateUpdateSearcher();
            // Only updates that are not installed, not hidden and of software type are returned.
            var result = searcher.Search("IsInstalled=0 and IsHidden=0 and Type='Software'");
            dynamic updates = result.Updates;

            for (int i = 0; i < (int)updates.Count; i++)
            {
                var update = updates.Item(i);
                var title = (string)update.Title;
                // A non-empty MsrcSeverity marks a security update; otherwise the categories are
                // checked, and the loop stops at the first match.
                bool security = !string.IsNullOrEmpty((string)update.MsrcSeverity);

                if (!security)
                {
                    var categories = update.Categories;
                    for (int j = 0; j < (int)categories.Count && !security; j++)
                    {
                        var name = (string)categories.Item(j).Name;
                        security = name == "Security Updates" || name == "Critical Updates";
                    }
                }

                // For example, a non-security "Cumulative Update" title without "Preview" or
                // ".NET" is still counted as security.
                if (!security && title.IndexOf("Cumulative Update", StringComparison.OrdinalIgnoreCase) >= 0
                    && title.IndexOf("Preview", StringComparison.OrdinalIgnoreCase) < 0
                    && title.IndexOf(".NET", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    security = true;
                }

                scan.Pending++;
                if (security) scan.Security++;
                scan.Titles.Add((security ? "[Security] " : "") + title);
            }
        }

        internal static string Describe(Exception ex)
        {
            var code = ex.HResult;
            // Listed HResult values map to fixed messages; any other code falls back to eight
            // uppercase hex digits plus the exception message.
            return code switch
            {
                unchecked((int)0x8024402C) or unchecked((int)0x80072EE7) or unchecked((int)0x80072EFD) => "Windows Update service unreachable (no internet connection).",
                unchecked((int)0x80240438) => "Windows Update blocked by policy or network.",
                unchecked((int)0x8024001E) => "Windows Update service is shutting down or unavailable.",
                unchecked((int)0x80070005) => "Access denied - run as administrator.",
                _ => $"Windows Update query failed (0x{code:X8}): {ex.Message}"
            };
        }
    }
}
