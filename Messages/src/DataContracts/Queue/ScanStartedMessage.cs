/*
 * Broadcast message that announces a started scan, with its result under MessagePack key 1 after
 * the inherited Id at key 0.
 */
using System;
using Messages.DataContracts.Common;
using MessagePack;
using Newtonsoft.Json;

namespace Messages.DataContracts.Queue
{
    /// <summary>
    /// Sent when a scan leaves the queue and starts.
    /// </summary>
    [MessagePackObject]
    public sealed class ScanStartedMessage : BroadcastMessage
    {
        #region Properties

        [Key(1)]
        public ScanResult Result { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Both serializers create the message through this constructor, as its properties are
        /// get-only.
        /// </summary>
        [JsonConstructor, MessagePack.SerializationConstructor]
        public ScanStartedMessage(Guid id, ScanResult result)
            : base(id)
        {
            Result = result;
        }

        #endregion
    }
}
