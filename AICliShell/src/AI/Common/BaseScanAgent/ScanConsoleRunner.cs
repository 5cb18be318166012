using System;
using System.Threading.Tasks;
using AI.Common.Exceptions;
using Utilities.Common.Extensions;

namespace AI.Common.BaseScanAgent
{
    /// <summary>
    /// Console entry of a scan: reads the scan options, then runs the scan and turns its outcome
    /// into an exit code.
    /// </summary>
    public static class ScanConsoleRunner
    {
        /// <summary>
        /// Reads the scan options case-insensitively, each value from the argument after its
        /// flag; other arguments, such as the connection flags, are skipped.
        /// </summary>
        public static void Prepare(string[] args)
        {
            if (args.IsNullOrEmpty())
            {
                return;
            }

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "--project-settings-file":
                        CommandParameters.ProjectSettingsFilePath = GetItem(++i, args);
                        break;
                    case "--scan-target":
                        CommandParameters.ScanTarget = GetItem(++i, args);
                        break;
                    case "--policies-path":
                        CommandParameters.PoliciesPath = GetItem(++i, args);
                        break;
                    case "--reports":
                        CommandParameters.Reports = GetItem(++i, args);
                        break;
                    case "--reports-folder":
                        CommandParameters.ReportsFolder = GetItem(++i, args);
                        break;
                    case "--report-type":
                        // An unknown report type throws, which the caller reports as an error.
                        CommandParameters.ReportType = (ReportType)Enum.Parse(typeof(ReportType), GetItem(++i, args), true);
                        CommandParameters.ReportTypeHasBeenSetByUser = true;
                        break;
                    case "--no-wait":
                        CommandParameters.NoWait = true;
                        break;
                    case "--incremental":
                        CommandParameters.Incremental = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the scan; an error is logged through the callback and the processor, and becomes its
        /// exit code.
        /// </summary>
        public static async Task<int> RunAsync(BaseScanProcessor processor, bool needRestoreSources, Action<Exception, string> logError)
        {
            try
            {
                return await processor.RunScanAsync(
                    CommandParameters.ProjectSettingsFilePath,
                    needRestoreSources ? CommandParameters.ScanTarget : null,
                    CommandParameters.PoliciesPath,
                    CommandParameters.ReportsFolder,
                    CommandParameters.Reports);
            }
            catch (Exception ex)
            {
                logError(ex, ex.Message);
                processor.LogError(ex);
                return ex.GetErrorExitCode();
            }
        }

        private static string GetItem(int index, string[] array)
        {
            return array.Length > index ? array[index] : string.Empty;
        }
    }
}
