using Messages.DataContracts.Enums;
using MessagePack;

namespace Messages.DataContracts.Common
{
    /// <summary>
    /// Stage of a scan, an optional substage, and the percent done within it.
    /// </summary>
    [MessagePackObject]
    public class ScanProgress
    {
        #region Properties

        [Key(0)]
        public Stage Stage { get; set; }

        [Key(1)]
        public string SubStage { get; set; }

        [Key(2)]
        public int Value { get; set; }

        #endregion
    }
}
