namespace AI.Cli.Shell.Helpers
{
    internal static class ScanConsoleHelper
    {
        /// <summary>
        /// Progress value as shown on the console, e.g. "40%".
        /// </summary>
        internal static string GetProgressStatus(int value) => $"{value}%";
    }
}
