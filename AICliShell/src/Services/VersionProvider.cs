using System.IO;
using System.Reflection;
using AI.Common.Abstract;
using AI.Common.Interfaces;

namespace AI.Cli.Shell.Services
{
    /// <summary>
    /// Reads version data for the "AI.Shell" component from the folder of the entry assembly.
    /// </summary>
    internal class VersionProvider : BaseVersionProvider
    {
        protected override string InstallatorComponentName => "AI.Shell";

        protected override string ClientComponentName => "AI.Shell";

        public VersionProvider() : base(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))
        {
        }
    }
}
