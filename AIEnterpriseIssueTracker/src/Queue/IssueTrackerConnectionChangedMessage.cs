/*
 * A broadcast queue message carrying a changed ConnectionSettings, which MessagePack writes under
 * key 1.
 */
using Messages.DataContracts.Queue;
using Messages.TrackerContracts;
using MessagePack;
using Newtonsoft.Json;
using System;

namespace AI.Enterprise.IssueTracker.Queue
{
    [MessagePackObject]
    public sealed class IssueTrackerConnectionChangedMessage : BroadcastMessage
    {
        #region Properties

        [Key(1)]
        public ConnectionSettings Settings { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Gives the message a new random id and passes it on to BroadcastMessage.
        /// </summary>
        public IssueTrackerConnectionChangedMessage(ConnectionSettings settings)
            : this(Guid.NewGuid(), settings)
        {
        }

        /// <summary>
        /// Deserializers call this constructor with the stored message id instead of generating a
        /// new one.
        /// </summary>
        [JsonConstructor, MessagePack.SerializationConstructor]
        public IssueTrackerConnectionChangedMessage(Guid id, ConnectionSettings settings)
            : base(id)
        {
            Settings = settings;
        }

        #endregion
    }
}
