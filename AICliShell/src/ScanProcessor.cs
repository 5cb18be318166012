/*
 * Creates FlowProcessor instances configured from the static CommandParameters, and sets up the
 * notifications connection when it is constructed. It keeps the most recently created processor so
 * that the notifications timeout handler can stop that processor's wait. If the connection was
 * neither connecting nor open at construction, a timeout switches on no-wait mode instead. It also
 * builds project settings by taking the named project's server settings as a base and laying the
 * caller's JSON over them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using AI.Cli.Shell.Services;
using AI.Common;
using AI.Common.BaseScanAgent;
using AI.Common.Interfaces;
using AI.Common.Options;
using AI.Enterprise.Security.Jwt;
using AI.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Messages.DataContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AI.Cli.Shell
{
    class ScanProcessor : BaseScanProcessor
    {
        readonly ILogger<ScanProcessor> _logger;
        readonly ApiClientFacade _apiFacade;
        /// <summary>
        /// Recorded once in the constructor and never updated, so it decides which branch the
        /// timeout handler takes for the life of this instance.
        /// </summary>
        readonly bool _notificationsIsConnected;
        /// <summary>
        /// The processor from the latest CreateAsync call; it is null until then, which the timeout
        /// handler allows for.
        /// </summary>
        private FlowProcessor _processor;

        public ScanProcessor(
            ILogger<ScanProcessor> logger,
            ILocalizationService localization,
            IOptions<ServerConnectSettings> options,
            ApiClientFacade apiFacade,
            ITokenReader tokenReader) : base(localization)
        {
            _logger = logger;
            _apiFacade = apiFacade;

            // The timeout handler is registered before the connection state is read.
            _apiFacade.InitNotifications(tokenReader, options.Value, TimeoutEventHandlerAsync);
            if (_apiFacade.NotificationsClient.ConnectionState == ConnectionState.Connecting ||
                _apiFacade.NotificationsClient.ConnectionState == ConnectionState.Open)
            {
                _notificationsIsConnected = true;
            }
        }

        public override Task<IFlowProcessor> CreateAsync()
        {
            return CreateAsync(null, null);
        }

        public override Task<IFlowProcessor> CreateAsync(string scanDirectory, string policiesPath, string reportsFolder = null, string reports = null, bool saveReportsOnServer = false)
        {
            _logger.LogInformation("start");
            var additionalParameters = new Dictionary<string, string>();
            // Report options are sent to the server only when both report values are given and
            // waiting is enabled, because FlowProcessor downloads reports only from its finish
            // handler, which runs only in wait mode.
            if (!string.IsNullOrWhiteSpace(reports) && !string.IsNullOrEmpty(reportsFolder) && !CommandParameters.NoWait)
            {
                additionalParameters.Add("--reports", reports);
                additionalParameters.Add("--save-reports-on-server", bool.TrueString);
                if (CommandParameters.ReportTypeHasBeenSetByUser)
                {
                    additionalParameters.Add("--report-type", CommandParameters.ReportType.ToString());
                }
            }

            // CommandParameters.NoWait is read here and copied into the processor, so the timeout
            // handler changing it later affects only processors created afterwards.
            _processor = new FlowProcessor(_apiFacade, ScanProgressLogAction, CommandParameters.NoWait, additionalParameters, CommandParameters.Incremental, scanDirectory, policiesPath, reports, reportsFolder);
            return Task.FromResult<IFlowProcessor>(_processor);
        }

        private void ScanProgressLogAction(string message)
        {
            Console.WriteLine(message);
            _logger.LogInformation(message);
        }

        public override void LogError(Exception ex)
        {
            Console.WriteLine(ex.Message);
            _logger.LogError(ex.Message);
        }

        /// <summary>
        /// Uses the named project's server settings as the base when the project exists. A missing
        /// name, an unknown project or any error falls back to defaults. The given JSON is then
        /// applied with Replace, so its collections replace the base ones rather than being
        /// appended.
        /// </summary>
        protected override async Task<ProjectSettingsFile> GetSettingsWithStartupParametersAsync(string json, JObject jSettings)
        {
            ProjectSettingsFile settings = null;

            try
            {
                if (jSettings.TryGetValue("ProjectName", out JToken value))
                {
                    var projectName = value.ToObject<string>();
                    var project = await _apiFacade.ProjectApiClient.GetProjectByNameWithoutDetailsAsync(projectName);
                    if (project != null)
                    {
                        settings = new ProjectSettingsFile();
                        var jsonSettings = JsonConvert.SerializeObject(await _apiFacade.ProjectApiClient.GetScanSettingsAsync(project.Id, project.SettingsId));
                        JsonConvert.PopulateObject(jsonSettings, settings, new JsonSerializerSettings
                        {
                            ObjectCreationHandling = ObjectCreationHandling.Replace
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                settings = null;
                _logger.LogError(exc, "Can't set settings from project");
            }
            if (settings == null)
            {
                settings = new ProjectSettingsFile();
                settings.SetDefaults();
            }
            // Applied last, so any field present in the caller's JSON overrides both the server
            // values and the defaults.
            JsonConvert.PopulateObject(json, settings, new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace
            });
            return settings;
        }

        /// <summary>
        /// With a connection seen at startup, a timeout ends the current wait through StopAsync;
        /// otherwise it only logs and turns on no-wait mode for later processors.
        /// </summary>
        private async Task TimeoutEventHandlerAsync(Exception e)
        {
            if (_notificationsIsConnected)
            {
                var message = $"Notifications service is not available. Error:{e.Message}";
                ScanProgressLogAction(message);
                await (_processor?.StopAsync() ?? Task.CompletedTask);
            }
            else
            {
                var message = $"Notifications service is not available. Error:{e.Message}. Work in no wait mode";
                ScanProgressLogAction(message);
                CommandParameters.NoWait = true;
            }
        }
    }
}
