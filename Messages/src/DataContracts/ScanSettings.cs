using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Messages.DataContracts
{
    /// <summary>
    /// Flat scan settings of a project; Common is the object itself and is kept out of JSON.
    /// </summary>
    public class ScanSettings : IScanSettings
    {
        #region Properties

        [JsonIgnore]
        public ScanSettings Common => this;

        public bool SendEmailWithReportsAfterScan { get; set; }

        public bool CompressReport { get; set; }

        public bool ConsiderPreviousScan { get; set; }

        /// <summary>
        /// Null when the sources are uploaded rather than pulled from a repository.
        /// </summary>
        public SourceControlSettings SourceControlSettings { get; set; }

        public List<string> PmPatterns { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the sources and patterns of <paramref name="settings"/>; the report and
        /// previous-scan flags are left for the caller to copy.
        /// </summary>
        public void UpdateFrom(ScanSettings settings)
        {
            SourceControlSettings = settings.SourceControlSettings;
            PmPatterns            = settings.PmPatterns?.ToList();
        }

        #endregion
    }
}
