using System.Threading;
using System.Threading.Tasks;

namespace AI.Cli.Shell.Services
{
    /// <summary>
    /// Reports whether the running version may be used for a scan.
    /// </summary>
    internal interface IVersionCheckService
    {
        Task<bool> CurrentVersionIsActual(CancellationToken cancellationToken);
    }
}
