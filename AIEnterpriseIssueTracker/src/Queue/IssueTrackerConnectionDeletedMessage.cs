/*
 * A broadcast queue message carrying only the Guid of a connection, which MessagePack writes under
 * key 1.
 */
using Messages.DataContracts.Queue;
using MessagePack;
using Newtonsoft.Json;
using System;

namespace AI.Enterprise.IssueTracker.Queue
{
    [MessagePackObject]
    public sealed class IssueTrackerConnectionDeletedMessage : BroadcastMessage
    {
        #region Properties

        [Key(1)]
        public Guid ConnectionId { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// The message id is freshly generated and is separate from connectionId.
        /// </summary>
        public IssueTrackerConnectionDeletedMessage(Guid connectionId)
            : this(Guid.NewGuid(), connectionId)
        {
        }

        /// <summary>
        /// Deserializers call this constructor with the stored message id.
        /// </summary>
        [JsonConstructor, MessagePack.SerializationConstructor]
        public IssueTrackerConnectionDeletedMessage(Guid id, Guid connectionId)
            : base(id)
        {
            ConnectionId = connectionId;
        }

        #endregion
    }
}
