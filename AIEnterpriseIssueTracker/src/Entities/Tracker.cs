/*
 * Pairs a tracker type with its authentication types. In JSON, the type and each AuthType entry
 * are written as enum names.
 */
using Messages.DataContracts;
using Messages.TrackerContracts;
using MessagePack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AI.Enterprise.IssueTracker.Entities
{
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class Tracker
    {
        #region Properties

        [JsonProperty("type"), Key(0), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TrackerType Type { get; set; }

        /// <summary>
        /// ItemConverterType applies the converter to each item, not to the list itself.
        /// </summary>
        [JsonProperty("authType", ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter)), Key(1)]
        public IReadOnlyCollection<AuthType> AuthType { get; set; }

        #endregion
    }
}
