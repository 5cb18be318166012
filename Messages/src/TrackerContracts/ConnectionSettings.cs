using System;
using MessagePack;
using Newtonsoft.Json;

namespace Messages.TrackerContracts
{
    /// <summary>
    /// A stored connection to an issue tracker, carried by the connection queue messages.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class ConnectionSettings
    {
        #region Properties

        [JsonProperty("id"), Key(0)]
        public Guid Id { get; set; }

        [JsonProperty("type"), Key(1), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TrackerType Type { get; set; }

        #endregion
    }
}
