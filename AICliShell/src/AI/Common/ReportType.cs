namespace AI.Common
{
    /// <summary>
    /// How much a requested report contains; the server decides when none is given.
    /// </summary>
    public enum ReportType
    {
        Detailed,
        Summary
    }
}
