using System.Threading.Tasks;
using Messages.DataContracts;

namespace AI.Common.BaseScanAgent
{
    /// <summary>
    /// One scan flow, driven in order by BaseScanProcessor.RunScanAsync.
    /// </summary>
    public interface IFlowProcessor
    {
        void PrepareSettings(ProjectSettingsFile settings);

        Task ValidateAutocheckSettingsAsync(IScanSettings settings, bool isFromFile = false);

        Task UpdateProjectSettings(ProjectSettingsFile settings);

        /// <returns>The exit code of the flow.</returns>
        Task<int> RunByProjectName(string projectName);
    }
}
