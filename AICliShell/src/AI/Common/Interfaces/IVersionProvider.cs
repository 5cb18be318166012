namespace AI.Common.Interfaces
{
    public interface IVersionProvider
    {
        /// <summary>
        /// Null when the version data file or the component's entry is missing.
        /// </summary>
        VersionInfo ClientVersion { get; }
    }
}
