using System.Collections.Generic;
using System.Linq;
using Messages.DataContracts;

namespace AI.Common.BaseScanAgent
{
    /// <summary>
    /// Contents of the --project-settings-file: the project's name plus its flat scan settings.
    /// </summary>
    public class ProjectSettingsFile : ScanSettings
    {
        public string ProjectName { get; set; }

        /// <summary>
        /// Settings of a project that the server does not have yet.
        /// </summary>
        public void SetDefaults()
        {
            ConsiderPreviousScan = true;
            PmPatterns           = new List<string>();
        }

        /// <summary>
        /// Scans use the pattern keys the server offers.
        /// </summary>
        public void SetAvailablePatterns(IEnumerable<string> keys)
        {
            PmPatterns = keys.ToList();
        }
    }
}
