/*
 * Runs one scan of a named project on the server through the API facade. It loads the project and
 * its scan settings, stores policy rules if a path is given, then either pulls sources from source
 * control or uploads a local directory before starting the scan. Unless no-wait is set, it
 * subscribes to scan notifications keyed by the scan result id and polls a flag once a second
 * until a handler or StopAsync sets it. The id and the finished flag are shared between the wait
 * loop, the notification handlers and StopAsync. Subscribing and unsubscribing do nothing until
 * StartScanAsync has set the id. UpdateProjectSettings separately creates a project or updates its
 * server-side settings from a settings file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AI.Cli.Shell.Helpers;
using AI.Cli.Shell.Services;
using AI.Common;
using AI.Common.BaseScanAgent;
using AI.Common.Exceptions;
using AI.Common.Interfaces;
using AI.Enterprise.Contracts;
using AI.Enterprise.Contracts.ApiException;
using Messages.Common;
using Messages.DataContracts;
using Messages.DataContracts.Common;
using Messages.DataContracts.Queue;
using Messages.DataContracts.Enums;
using Newtonsoft.Json;
using ScanSettings = Messages.DataContracts.ScanSettings;

namespace AI.Cli.Shell
{
    internal class FlowProcessor : IFlowProcessor
    {
        /// <summary>
        /// Receives every progress line; ScanProcessor supplies a method that writes each line to
        /// the console and the logger.
        /// </summary>
        private readonly Action<string> _scanProgressLogAction;
        private readonly IDictionary<string, string> _additionalParameters;
        private readonly ApiClientFacade _apiFacade;
        private IScanSettings _projectSettings;
        /// <summary>
        /// Set by OnScanFinishedHandlerAsync or StopAsync; the wait loop in RunByProjectName polls
        /// it.
        /// </summary>
        private bool _scanFinished;
        /// <summary>
        /// Stays Guid.Empty until StartScanAsync succeeds; notification handlers compare incoming
        /// message ids against it.
        /// </summary>
        private Guid _scanResultId;
        private Project _project;
        /// <summary>
        /// When true, RunByProjectName returns as soon as the scan is queued, without subscribing
        /// to notifications.
        /// </summary>
        private readonly bool _noWait;
        private readonly bool _isIncremental;
        private readonly string _policiesPath;
        private readonly string _scanDirectory;
        /// <summary>
        /// Reports are downloaded at the end of the scan only when both this and _reportsFolder are
        /// non-blank.
        /// </summary>
        private readonly string _reports;
        private readonly string _reportsFolder;

        public FlowProcessor(ApiClientFacade apiFacade, Action<string> scanProgressLogAction, bool noWait, IDictionary<string, string> additionalParameters, bool isIncremental, string scanDirectory, string policiesPath, string reports, string reportsFolder)
        {
            _apiFacade = apiFacade;
            _scanProgressLogAction = scanProgressLogAction;
            _noWait = noWait;
            _additionalParameters = additionalParameters;
            _isIncremental = isIncremental;
            _scanDirectory = scanDirectory;
            _policiesPath = policiesPath;
            _reports = reports;
            _reportsFolder = reportsFolder;
        }

        /// <summary>
        /// Returns 0 after a finished wait or in no-wait mode, and 28 when the server reports no
        /// active scan agents; other failures propagate as exceptions.
        /// </summary>
        public async Task<int> RunByProjectName(string projectName)
        {
            await LoadProjectAsync(projectName);
            
            // RefreshSourcesAsync reads _project and _projectSettings, so it has to run after
            // LoadProjectAsync.
            await RefreshSourcesAsync(CancellationToken.None);

            try
            {
                // The incremental flag selects the scan type; the additional parameters built by
                // ScanProcessor go to the server unchanged.
                _scanResultId = await _apiFacade.ScanApiClient.StartScanAsync(_project.Id, _isIncremental ? ScanType.Incremental : ScanType.Full, _additionalParameters);
            }
            catch (EnterpriseApiException ex)
            {
                // Any other API error is rethrown, so the runner reports it instead of waiting for a
                // scan that never started.
                if (ex.ErrorModel.ErrorCode == ApiErrorType.NoActiveScanAgents)
                {
                    Console.WriteLine("Active scan agents not found");
                    return 28;
                }

                throw;
            }

            _scanProgressLogAction("Scan was sent to queue.");

            if (this._noWait)
            {
                return 0;
            }

            _scanProgressLogAction("Wait");

            // Must come after StartScanAsync, because SubscribeOnNotificationsAsync skips
            // everything while _scanResultId is empty.
            await SubscribeOnNotificationsAsync();

            // The loop itself has no time limit; it ends only when a terminal-stage notification,
            // a removal, or an external StopAsync call sets the flag.
            while (!_scanFinished)
            {
                await Task.Delay(1000);
            }

            await UnsubscribeOnNotificationsAsync();

            return 0;
        }

        public Task<int> RunByScanResult(Guid projectId, Guid scanResultId)
        {
            return Task.FromResult(0);
        }

        public Task<int> RunListScans(string projectName)
        {
            return Task.FromResult(0);
        }

        public Task<int> RunCompareScans(string projectName, Guid scanResultId, Guid otherScanResultId)
        {
            return Task.FromResult(0);
        }

        public Task<int> RunExportProjectSettings(string projectName, string fileName)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Available patterns are loaded first so the settings file can be checked against them
        /// before anything is sent to the server.
        /// </summary>
        public async Task UpdateProjectSettings(ProjectSettingsFile settings)
        {
            var availablePatterns = await _apiFacade.ProjectApiClient.GetPmPatternsAsync();
            settings.SetAvailablePatterns(availablePatterns.Select(x => x.Key));
            
            var project = await _apiFacade.ProjectApiClient.GetProjectByNameWithoutDetailsAsync(settings.ProjectName);
            // A missing project is created with fresh settings; in this branch the three report
            // flags sit at the top level of ScanSettings, while the update branch writes them into
            // its Common section.
            if (project == null)
            {
                var newSettings = new ScanSettings();
                newSettings.UpdateFrom(settings);
                newSettings.SendEmailWithReportsAfterScan = settings.SendEmailWithReportsAfterScan;
                newSettings.CompressReport = settings.CompressReport;
                newSettings.ConsiderPreviousScan = settings.ConsiderPreviousScan;
                project = await _apiFacade.ProjectApiClient.CreateProjectAsync(settings.ProjectName, newSettings);
            }
            else
            {
                // For an existing project, the current server settings are the base, the file's
                // values are laid over them, and the result is written back.
                var serverSettings = await _apiFacade.ProjectApiClient.GetScanSettingsAsync(project.Id, project.SettingsId);
                serverSettings.UpdateFrom(settings);
                serverSettings.Common.SendEmailWithReportsAfterScan = settings.SendEmailWithReportsAfterScan;
                serverSettings.Common.CompressReport = settings.CompressReport;
                serverSettings.Common.ConsiderPreviousScan = settings.ConsiderPreviousScan;
                await _apiFacade.ProjectApiClient.UpdateScanSettingsAsync(project.Id, serverSettings);
            }
        }

        public Task ValidateAutocheckSettingsAsync(IScanSettings settings, bool isFromFile = false)
        {
            return Task.CompletedTask;
        }

        public void PrepareSettings(ProjectSettingsFile settings)
        {
        }

        public string Localize(string str)
        {
            return str;
        }

        /// <summary>
        /// The flag is set before unsubscribing, so the wait loop exits and a later finish
        /// notification returns early in OnScanFinishedHandlerAsync.
        /// </summary>
        public Task StopAsync()
        {
            _scanFinished = true;

            return UnsubscribeOnNotificationsAsync();
        }



        /// <summary>
        /// Throws ProjectNotFoundException when the name is unknown. Policies are stored last
        /// because SavePoliciesAsync needs _project.Id.
        /// </summary>
        private async Task LoadProjectAsync(string projectName)
        {
            Console.WriteLine("Loading project " + projectName);
            var project = await _apiFacade.ProjectApiClient.GetProjectByNameWithoutDetailsAsync(projectName);
            if (project == null)
            {
                throw new ProjectNotFoundException("Project '" + projectName + "' not found.");
            }

            _project = project;
            _projectSettings = await _apiFacade.ProjectApiClient.GetScanSettingsAsync(_project.Id, _project.SettingsId);

            if (!string.IsNullOrWhiteSpace(_policiesPath))
            {
                await SavePoliciesAsync(_policiesPath);
            }
        }

        /// <summary>
        /// Source control settings take precedence; the local directory is uploaded only when there
        /// are none and the path is non-blank. With neither, nothing is sent.
        /// </summary>
        private async Task RefreshSourcesAsync(CancellationToken cancellationToken)
        {
            if (_projectSettings.Common.SourceControlSettings != null)
            {
                await _apiFacade.FileContentClient.UpdateRepositoryAsync(_project.Id, _projectSettings.Common.SourceControlSettings, progress =>
                {
                    // Stage and substage are joined with a hyphen, so stage A, substage B and
                    // value 40 log "Pull sources A-B:40%"; an empty substage leaves only the
                    // stage.
                    var stage = string.IsNullOrEmpty(progress.SubStage) ?
                        progress.Stage :
                        string.Join("-", new[] { progress.Stage, progress.SubStage });

                    _scanProgressLogAction($"Pull sources {stage}:{progress.Value}%");
                    return Task.CompletedTask;
                }, cancellationToken);
            }
            else if (!string.IsNullOrWhiteSpace(_scanDirectory))
            {
                await _apiFacade.StoreClient.UploadSources(_project.Id, _scanDirectory, (int progress) =>
                {
                    _scanProgressLogAction($"Upload sources {progress}%");
                }, cancellationToken);
            }
        }

        /// <summary>
        /// Four topics are subscribed, each filtered by a set holding only this scan's id, and each
        /// handler checks the id again before acting.
        /// </summary>
        private async Task SubscribeOnNotificationsAsync()
        {
            if (_scanResultId != Guid.Empty)
            {
                await _apiFacade.NotificationsClient.SubscribeOnMessageAsync<ScanStartedMessage>("ScanStarted", msg =>
                {
                    if (msg.Result.Id == _scanResultId)
                    {
                        _scanProgressLogAction?.Invoke("Scan started");
                    }
                }, new HashSet<Guid> { _scanResultId });

                await _apiFacade.NotificationsClient.SubscribeOnMessageAsync<ProgressMessage>("ScanProgress", async msg =>
                {
                    if (msg.ScanResultId != _scanResultId)
                    {
                        return;
                    }

                    // Completed, Aborted and Failed are terminal and end the wait; any other stage
                    // is logged as stage and substage followed by the formatted progress value.
                    if (msg.Progress.Stage == Stage.Completed ||
                        msg.Progress.Stage == Stage.Aborted ||
                        msg.Progress.Stage == Stage.Failed)
                    {
                        await OnScanFinishedHandlerAsync(msg.Progress.Stage);
                    }
                    else
                    {
                        _scanProgressLogAction?.Invoke($"{msg.Progress.Stage}{msg.Progress.SubStage} {ScanConsoleHelper.GetProgressStatus(msg.Progress.Value)}");
                    }
                }, new HashSet<Guid> { _scanResultId });

                // A terminal stage can arrive on this topic or on ScanProgress; once the flag is
                // set, the check at the top of OnScanFinishedHandlerAsync makes later calls return
                // early.
                await _apiFacade.NotificationsClient.SubscribeOnMessageAsync<ScanResultMessage>("ScanCompleted", async msg =>
                {
                    if (msg.Result.Id != _scanResultId)
                    {
                        return;
                    }

                    if (msg.Result.Progress.Stage == Stage.Aborted ||
                        msg.Result.Progress.Stage == Stage.Completed ||
                        msg.Result.Progress.Stage == Stage.Failed)
                    {
                        await OnScanFinishedHandlerAsync(msg.Result.Progress.Stage);
                    }
                }, new HashSet<Guid> { _scanResultId });

                await _apiFacade.NotificationsClient.SubscribeOnMessageAsync<ScanResultRemovedMessage>("ScanResultRemoved", msg =>
                {
                    return OnScanRemovedAsync(msg);
                }, new HashSet<Guid> { _scanResultId });
            }
        }

        /// <summary>
        /// Reports are downloaded before the flag is set, so the wait loop in RunByProjectName does
        /// not exit until the download has finished.
        /// </summary>
        private async Task OnScanFinishedHandlerAsync(Stage scanStage)
        {
            if (_scanFinished)
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(this._reports) && !string.IsNullOrEmpty(this._reportsFolder))
            {
                await this._apiFacade.StoreClient.DownloadReports(this._project.Id, this._scanResultId,
                    this._reportsFolder, (int progress) =>
                    {
                        Console.WriteLine("Download report data " + ScanConsoleHelper.GetProgressStatus(progress));
                    }, CancellationToken.None);
            }
            _scanFinished = true;
            _scanProgressLogAction($"Scan was completed with stage {scanStage}");
        }

        /// <summary>
        /// Stops the wait and unsubscribes first, then throws ScanRemovedException from inside the
        /// notification handler.
        /// </summary>
        private async Task OnScanRemovedAsync(ScanResultRemovedMessage msg)
        {
            if (msg.ScanResultId == _scanResultId)
            {
                _scanProgressLogAction("Scan was removed");
                await StopAsync();
                throw new ScanRemovedException();
            }
        }

        private async Task UnsubscribeOnNotificationsAsync()
        {
            if (_scanResultId != Guid.Empty)
            {
                await _apiFacade.NotificationsClient.UnsubscribeOnMessageAsync("ScanStarted", new HashSet<Guid> { _scanResultId });
                await _apiFacade.NotificationsClient.UnsubscribeOnMessageAsync("ScanProgress", new HashSet<Guid> { _scanResultId });
                await _apiFacade.NotificationsClient.UnsubscribeOnMessageAsync("ScanCompleted", new HashSet<Guid> { _scanResultId });
                await _apiFacade.NotificationsClient.UnsubscribeOnMessageAsync("ScanResultRemoved", new HashSet<Guid> { _scanResultId });
            }
        }

        /// <summary>
        /// Any failure while reading, parsing or saving is logged and rethrown as
        /// InvalidPoliciesException carrying the original message.
        /// </summary>
        private async Task SavePoliciesAsync(string path)
        {
            try
            {
                var text = File.ReadAllText(path);
                if (text != null)
                {
                    // Parsing only checks that the text is a valid SecurityPolicy array; the
                    // result is discarded and the raw text is what gets saved.
                    ParsePolicyRule(text);
                    Console.WriteLine("Store policies to DataBase");
                    await _apiFacade.ProjectApiClient.SavePoliciesRules(this._project.Id, text);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Can't parse policies rules. Reason " + e.Message);
                throw new InvalidPoliciesException(e.Message);
            }
        }

        /// <summary>
        /// Blank or whitespace-only input returns null instead of reaching the JSON deserializer.
        /// </summary>
        internal static SecurityPolicy[] ParsePolicyRule(string json)
        {
            return !string.IsNullOrWhiteSpace(json) ? 
                JsonConvert.DeserializeObject<SecurityPolicy[]>(json) : 
                null;
        }
    }
}
