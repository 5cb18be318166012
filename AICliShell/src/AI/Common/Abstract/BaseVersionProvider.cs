/*
 * Looks up the client component's version in a JSON map of component name to version kept in the
 * folder given by the derived class, which also supplies the component names. Each read of
 * ClientVersion opens and parses the file again.
 */
using System.Collections.Generic;
using System.IO;
using AI.Common.Interfaces;
using Newtonsoft.Json;

namespace AI.Common.Abstract
{
    /// <summary>
    /// Reads component versions from version.json in the given folder, a map of component name to
    /// version, e.g. { "AI.Shell": "1.0.0" }.
    /// </summary>
    public abstract class BaseVersionProvider : IVersionProvider
    {
        private const string VersionFileName = "version.json";

        private readonly string _folder;

        protected BaseVersionProvider(string folder)
        {
            _folder = folder;
        }

        protected abstract string InstallatorComponentName { get; }

        protected abstract string ClientComponentName { get; }

        public VersionInfo ClientVersion => ReadVersion(ClientComponentName);

        private VersionInfo ReadVersion(string componentName)
        {
            var path = Path.Combine(_folder, VersionFileName);
            // A missing file gives null rather than an exception, so callers see it the same as a
            // missing entry.
            if (!File.Exists(path))
            {
                return null;
            }

            // A file holding only JSON null deserializes to null, which the check below treats
            // like a missing key.
            var versions = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            return versions != null && versions.TryGetValue(componentName, out var version)
                ? new VersionInfo { Version = version }
                : null;
        }
    }
}
