namespace AI.Common
{
    /// <summary>
    /// Scan options of the current run, filled once from the command line by
    /// ScanConsoleRunner.Prepare.
    /// </summary>
    public static class CommandParameters
    {
        /// <summary>
        /// Settable after Prepare: a notification service that can't be reached switches the run
        /// to no-wait mode.
        /// </summary>
        public static bool NoWait { get; set; }

        public static bool Incremental { get; set; }

        public static ReportType ReportType { get; set; }

        public static bool ReportTypeHasBeenSetByUser { get; set; }

        public static string ProjectSettingsFilePath { get; set; }

        /// <summary>
        /// Local folder whose sources are sent to the server.
        /// </summary>
        public static string ScanTarget { get; set; }

        public static string PoliciesPath { get; set; }

        /// <summary>
        /// Report formats separated by '|', e.g. "HTML|JSON".
        /// </summary>
        public static string Reports { get; set; }

        public static string ReportsFolder { get; set; }

        /// <summary>
        /// The local scan target has to be sent to the server.
        /// </summary>
        public static bool NeedRestoreSources => !string.IsNullOrWhiteSpace(ScanTarget);
    }
}
