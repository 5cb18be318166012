using MessagePack;
using Newtonsoft.Json;

namespace AI.Enterprise.IssueTracker.Entities
{
    /// <summary>
    /// A user known to the issue tracker; Id is fixed, DisplayName is what is shown.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class UserInfo
    {
        #region Properties

        [JsonProperty("id"), Key(0)]
        public string Id { get; }

        [JsonProperty("displayName"), Key(1)]
        public string DisplayName { get; set; }

        #endregion

        #region Constructors

        [MessagePack.SerializationConstructor, JsonConstructor]
        public UserInfo(string id)
        {
            Id = id;
        }

        #endregion
    }
}
