using System;
using MessagePack;

namespace Messages.DataContracts.Common
{
    /// <summary>
    /// One scan of a project and how far it has got.
    /// </summary>
    [MessagePackObject]
    public class ScanResult
    {
        #region Properties

        [Key(0)]
        public Guid Id { get; set; }

        [Key(1)]
        public ScanProgress Progress { get; set; }

        #endregion
    }
}
