using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AI.Common.Interfaces;

namespace AI.Cli.Shell.Services
{
    /// <summary>
    /// Asks the update server whether a newer release of this product exists.
    /// </summary>
    internal class VersionCheckService : IVersionCheckService
    {
	    private readonly ApiClientFacade _apiClientFacade;

        private const string Product = "aisa";

        private readonly string _currentVersion;

        public VersionCheckService(ApiClientFacade apiClientFacade, IVersionProvider versionProvider)
        {
	        _apiClientFacade = apiClientFacade;
	        _currentVersion = versionProvider.ClientVersion?.Version;
        }

        /// <returns>
        /// true - if Windows OS outside a container, or no newer version is available
        /// false - if a newer version is available and not Windows OS or running in a container
        /// </returns>
        public async Task<bool> CurrentVersionIsActual(CancellationToken cancellationToken)
        {
            // On Windows outside a container the server is never asked and the version counts as
            // current; elsewhere only the part before the first '-' is sent, so "1.2.3-beta" is
            // checked as "1.2.3".
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !InDocker ||
                   !await _apiClientFacade.UpdateClient.HasNewVersionAsync(Product, _currentVersion?.Split('-').FirstOrDefault(), cancellationToken);
        }

        private bool InDocker
        {
            get
            {
                // .NET container images set this variable to "true"; any other value, or none,
                // counts as not in a container.
                var inDocker = Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER");

                return inDocker == "true";
            }
        }
    }
}
