namespace Messages.DataContracts.Enums
{
    /// <summary>
    /// Incremental scans only what changed since the previous scan.
    /// </summary>
    public enum ScanType
    {
        Full,
        Incremental
    }
}
