namespace AI.Common
{
    /// <summary>
    /// Version of one installed component, as written in the version data file.
    /// </summary>
    public class VersionInfo
    {
        public string Version { get; set; }
    }
}
