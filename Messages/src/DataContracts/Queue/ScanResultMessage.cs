/*
 * Broadcast message that carries a scan's result under MessagePack key 1, after the base class's
 * Id at key 0.
 */
using System;
using Messages.DataContracts.Common;
using MessagePack;
using Newtonsoft.Json;

namespace Messages.DataContracts.Queue
{
    /// <summary>
    /// Sent when a scan ends; Result.Progress.Stage tells how it ended.
    /// </summary>
    [MessagePackObject]
    public sealed class ScanResultMessage : BroadcastMessage
    {
        #region Properties

        [Key(1)]
        public ScanResult Result { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Both JSON and MessagePack build the message through this constructor, because Id and
        /// Result have no setters.
        /// </summary>
        [JsonConstructor, MessagePack.SerializationConstructor]
        public ScanResultMessage(Guid id, ScanResult result)
            : base(id)
        {
            Result = result;
        }

        #endregion
    }
}
