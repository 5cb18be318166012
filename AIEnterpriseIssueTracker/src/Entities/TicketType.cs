/*
 * An immutable id and name pair for a ticket type, written under "id" and "name" in JSON and keys
 * 0 and 1 in MessagePack.
 */
using MessagePack;
using Newtonsoft.Json;

namespace AI.Enterprise.IssueTracker.Entities
{
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class TicketType
    {
        #region Properties

        [JsonProperty("id"), Key(0)]
        public string Id { get; }

        [JsonProperty("name"), Key(1)]
        public string Name { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Given only an id, uses it as the name as well.
        /// </summary>
        public TicketType(string id)
            : this(id, id)
        {
        }

        [MessagePack.SerializationConstructor, JsonConstructor]
        public TicketType(string id, string name)
        {
            Id   = id;
            Name = name;
        }

        #endregion
    }
}
