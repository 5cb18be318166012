namespace Messages.TrackerContracts
{
    /// <summary>
    /// Kinds of issue tracker a connection can point to.
    /// </summary>
    public enum TrackerType
    {
        Unknown,
        Jira,
        YouTrack,
        Redmine
    }
}
