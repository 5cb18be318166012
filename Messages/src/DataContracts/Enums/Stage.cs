namespace Messages.DataContracts.Enums
{
    /// <summary>
    /// Stages of a scan; Completed, Aborted and Failed end it.
    /// </summary>
    public enum Stage
    {
        Enqueued,
        Initializing,
        Scanning,
        Reporting,
        Completed,
        Aborted,
        Failed
    }
}
