using System;
using Messages.DataContracts.Common;
using MessagePack;
using Newtonsoft.Json;

namespace Messages.DataContracts.Queue
{
    /// <summary>
    /// Sent while a scan runs; a terminal Stage in Progress also reports its end.
    /// </summary>
    [MessagePackObject]
    public sealed class ProgressMessage : BroadcastMessage
    {
        #region Properties

        [Key(1)]
        public Guid ScanResultId { get; }

        [Key(2)]
        public ScanProgress Progress { get; }

        #endregion

        #region Constructors

        [JsonConstructor, MessagePack.SerializationConstructor]
        public ProgressMessage(Guid id, Guid scanResultId, ScanProgress progress)
            : base(id)
        {
            ScanResultId = scanResultId;
            Progress     = progress;
        }

        #endregion
    }
}
