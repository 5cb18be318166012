/*
 * An immutable id and name pair for a selectable option, written by name in JSON and under keys 0
 * and 1 in MessagePack.
 */
using MessagePack;
using Newtonsoft.Json;

namespace AI.Enterprise.IssueTracker.Entities
{
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class OptionValue
    {
        #region Properties

        [JsonProperty("id"), Key(0)]
        public string Id { get; }

        [JsonProperty("name"), Key(1)]
        public string Name { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Uses the id as the name too.
        /// </summary>
        public OptionValue(string id)
            : this(id, id)
        {
        }

        [MessagePack.SerializationConstructor, JsonConstructor]
        public OptionValue(string id, string name)
        {
            Id   = id;
            Name = name;
        } // OptionValue

        #endregion
    }
}
