namespace Messages.Common
{
    /// <summary>
    /// One rule set of a project's security policies, as stored in a policies file.
    /// </summary>
    public class SecurityPolicy
    {
        public string Id { get; set; }

        public string[] Rules { get; set; }
    }
}
