/*
 * Links a project to an issue tracker connection: which tracker project and ticket type to use, an
 * optional trigger, and a TicketTemplate of field values, all serialized under string keys. Clone
 * copies the settings through a MessagePack round trip and, unless asCopy is true, gives the copy
 * a new Id. Equality covers every property except Id.
 */
using System;
using MessagePack;
using Messages.Extensions;
using Newtonsoft.Json;
using Utilities.Common;
using Utilities.Common.Extensions;

namespace AI.Enterprise.IssueTracker.Entities
{
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class IssueTrackerIntegrationSettings : IEquatable<IssueTrackerIntegrationSettings>
    {
        #region Properties

        [JsonProperty("id"), Key("id")]
        public Guid Id { get; }

        [JsonProperty("projectId"), Key("projectId")]
        public Guid ProjectId { get; }

        [JsonProperty("triggerId"), Key("triggerId")]
        public Guid? TriggerId { get; set; }

        [JsonProperty("connectionId"), Key("connectionId")]
        public Guid ConnectionId { get; set; }

        [JsonProperty("project"), Key("project")]
        public string Project { get; set; }

        [JsonProperty("ticketType"), Key("ticketType")]
        public string TicketType { get; set; }

        [JsonProperty("template"), Key("template")]
        public TicketTemplate Template { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new settings with a fresh random Id and an empty template.
        /// </summary>
        public IssueTrackerIntegrationSettings(Guid projectId)
            : this(Guid.NewGuid(), projectId, null)
        {
        } // IssueTrackerIntegrationSettings

        [MessagePack.SerializationConstructor, JsonConstructor]
        public IssueTrackerIntegrationSettings(Guid id, Guid projectId, TicketTemplate template)
        {
            Id        = id;
            ProjectId = projectId;
            // Template is never null after construction, even when a serializer passes null.
            Template  = template ?? new TicketTemplate();
        } // IssueTrackerIntegrationSettings

        #endregion

        #region Methods

        public IssueTrackerIntegrationSettings Clone(bool asCopy = false)
        {
            // Serializing and then deserializing gives a deep copy, template included, with no
            // collections shared with this instance.
            var bytes = MessagePackSerializer.Serialize(this);

            if (!asCopy)
            {
                // When asCopy is false, the "id" value is located in the serialized bytes and
                // overwritten in place with a new Guid, so the clone gets its own Id. With asCopy
                // true, the Id is kept.
                var offset = bytes.GetPropertyOffset("id", 0, out var _);

                MessagePackSerializer.DefaultResolver
                                     .GetFormatter<Guid>()
                                     .Serialize(ref bytes, offset, Guid.NewGuid(), MessagePackSerializer.DefaultResolver);
            }

            return MessagePackSerializer.Deserialize<IssueTrackerIntegrationSettings>(bytes);
        }

        #endregion

        #region IEquatable

        public override int GetHashCode() =>
            new HashCode(unchecked((int)0x843F1DF2))
               .Add(ProjectId.GetHashCode())
               .Add(TriggerId?.GetHashCode() ?? 0)
               .Add(ConnectionId.GetHashCode())
               .Add(Project,      StringComparer.Ordinal)
               .Add(TicketType,   StringComparer.Ordinal)
               .Add(Template);

        public override bool Equals(object obj) => obj is IssueTrackerIntegrationSettings other && Equals(other);

        /// <summary>
        /// Id is not compared, so a clone made with a new Id still equals its source.
        /// </summary>
        public bool Equals(IssueTrackerIntegrationSettings other) =>
            other != null
         && ProjectId    == other.ProjectId
         && TriggerId    == other.TriggerId
         && ConnectionId == other.ConnectionId
         && Project      .OrdinalEquals(other.Project)
         && TicketType   .OrdinalEquals(other.TicketType)
         && Template     .SafeEquals(other.Template);

        #endregion
    }
}
