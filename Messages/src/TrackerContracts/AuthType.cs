namespace Messages.TrackerContracts
{
    /// <summary>
    /// Ways a tracker connection can sign in.
    /// </summary>
    public enum AuthType
    {
        Unknown,
        Basic,
        Token,
        OAuth
    }
}
