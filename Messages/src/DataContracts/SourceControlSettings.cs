namespace Messages.DataContracts
{
    /// <summary>
    /// Repository the server pulls the sources from instead of an upload.
    /// </summary>
    public class SourceControlSettings
    {
        public string Url { get; set; }
    }
}
