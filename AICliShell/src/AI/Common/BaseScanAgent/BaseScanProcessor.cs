using System;
using System.IO;
using System.Threading.Tasks;
using AI.Localization;
using Newtonsoft.Json.Linq;

namespace AI.Common.BaseScanAgent
{
    /// <summary>
    /// Creates scan flows and runs one from a project settings file.
    /// </summary>
    public abstract class BaseScanProcessor
    {
        protected BaseScanProcessor(ILocalizationService localization)
        {
            Localization = localization;
        }

        protected ILocalizationService Localization { get; }

        public abstract Task<IFlowProcessor> CreateAsync();

        public abstract Task<IFlowProcessor> CreateAsync(string scanDirectory, string policiesPath, string reportsFolder = null, string reports = null, bool saveReportsOnServer = false);

        public abstract void LogError(Exception ex);

        /// <summary>
        /// Merges the settings file's JSON with what the server already has for the project.
        /// </summary>
        protected abstract Task<ProjectSettingsFile> GetSettingsWithStartupParametersAsync(string json, JObject jSettings);

        /// <summary>
        /// Reads the settings file, stores the merged settings on the server, then scans the
        /// project; returns the flow's exit code.
        /// </summary>
        public async Task<int> RunScanAsync(string settingsFilePath, string scanDirectory, string policiesPath, string reportsFolder, string reports)
        {
            var json = File.ReadAllText(settingsFilePath);
            var settings = await GetSettingsWithStartupParametersAsync(json, JObject.Parse(json));

            var flow = await CreateAsync(scanDirectory, policiesPath, reportsFolder, reports, !string.IsNullOrWhiteSpace(reports));
            flow.PrepareSettings(settings);
            await flow.ValidateAutocheckSettingsAsync(settings, true);
            await flow.UpdateProjectSettings(settings);

            return await flow.RunByProjectName(settings.ProjectName);
        }
    }
}
