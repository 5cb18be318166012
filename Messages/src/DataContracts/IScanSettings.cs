namespace Messages.DataContracts
{
    /// <summary>
    /// Scan settings of a project as the server stores them.
    /// </summary>
    public interface IScanSettings
    {
        /// <summary>
        /// The settings shared by every kind of scan.
        /// </summary>
        ScanSettings Common { get; }

        void UpdateFrom(ScanSettings settings);
    }
}
