using AI.Enterprise.API.Client;
using AI.Enterprise.API.Client.Authorization;
using AI.Enterprise.Contracts;
using AI.Enterprise.Notifications.Client;
using AI.Enterprise.Security.Jwt;
using AI.Common.Options;
using Logger.Common;
using System;
using System.Threading.Tasks;

namespace AI.Cli.Shell.Services
{
    /// <summary>
    /// Holds the server API clients, all sharing one token provider created from the stored
    /// connection settings.
    /// </summary>
    internal class ApiClientFacade
    {
        internal ProjectsApiClient ProjectApiClient;

        internal ScanApiClient ScanApiClient;

        internal NotificationsClient NotificationsClient;
        internal FileContentClient FileContentClient;

        internal StoreClient StoreClient;

        internal UpdateApiClient UpdateClient;

        public void Init(ITokenReader tokenReader, ServerConnectSettings settings)
        {
            InitTokenProvider(tokenReader, settings);

            ProjectApiClient = new ProjectsApiClient(_tokenProvider, settings.EnterpriseApiUri);
            ScanApiClient = new ScanApiClient(_tokenProvider, settings.EnterpriseApiUri);
			FileContentClient = new FileContentClient(_tokenProvider, settings.EnterpriseApiUri);
			StoreClient = new StoreClient(_tokenProvider, settings.EnterpriseApiUri);
            UpdateClient = new UpdateApiClient(_tokenProvider, settings.EnterpriseApiUri);
		}

        /// <summary>
        /// The notifications client gets its own random client id on every call.
        /// </summary>
        public void InitNotifications(ITokenReader tokenReader, ServerConnectSettings settings, Func<Exception, Task> notificationsTimeoutEventHandler)
        {
            InitTokenProvider(tokenReader, settings);

            var connectionSettings = new ConnectionParams(
	            settings.EnterpriseApiUri,
	            TimeSpan.FromSeconds(10),
	            90,
	            false,
	            true);
            NotificationsClient = new NotificationsClient(null, _tokenProvider, Guid.NewGuid().ToString(), notificationsTimeoutEventHandler, connectionSettings);
        }

        /// <summary>
        /// Only the first call creates the provider; later calls keep it even if other settings are
        /// passed.
        /// </summary>
        private void InitTokenProvider(ITokenReader tokenReader, ServerConnectSettings settings)
        {
            if (_tokenProvider == null)
            {
                lock (_lockObject)
                {
                    _tokenProvider = TokenProviderByAccessToken.Create(tokenReader, settings.EnterpriseApiUri, settings.AccessToken, true);
                }
            }
        }

        private readonly object _lockObject = new object();

        private ITokenProvider _tokenProvider;
    }
}
