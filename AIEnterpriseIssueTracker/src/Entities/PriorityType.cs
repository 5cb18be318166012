/*
 * An immutable id and name pair for a ticket priority, written under "id" and "name" in JSON and
 * keys 0 and 1 in MessagePack. Both values come only through the constructor.
 */
using MessagePack;
using Newtonsoft.Json;

namespace AI.Enterprise.IssueTracker.Entities
{
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class PriorityType
    {
        #region Properties

        [JsonProperty("id"), Key(0)]
        public string Id { get; }

        [JsonProperty("name"), Key(1)]
        public string Name { get; }

        #endregion

        #region Constructors

        [MessagePack.SerializationConstructor, JsonConstructor]
        public PriorityType(string id, string name)
        {
            Id   = id;
            Name = name;
        }

        #endregion
    }
}
