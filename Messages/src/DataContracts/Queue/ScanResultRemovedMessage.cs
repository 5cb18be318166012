/*
 * Broadcast to all listeners when a scan result is removed, carrying the removed result's id next
 * to the message's own Id inherited from BroadcastMessage.
 */
using System;
using MessagePack;
using Newtonsoft.Json;

namespace Messages.DataContracts.Queue
{
    /// <summary>
    /// Sent when a scan result is removed on the server.
    /// </summary>
    [MessagePackObject]
    public sealed class ScanResultRemovedMessage : BroadcastMessage
    {
        #region Properties

        [Key(1)]
        public Guid ScanResultId { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Both serializers build the message through this constructor, so its parameters follow
        /// key order: id for key 0, scanResultId for key 1.
        /// </summary>
        [JsonConstructor, MessagePack.SerializationConstructor]
        public ScanResultRemovedMessage(Guid id, Guid scanResultId)
            : base(id)
        {
            ScanResultId = scanResultId;
        }

        #endregion
    }
}
