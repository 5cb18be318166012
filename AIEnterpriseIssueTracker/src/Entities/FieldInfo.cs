/*
 * Describes one ticket field: its id, name, display name, string values, type, and array, required
 * and custom flags. It is written to JSON by property name and to MessagePack under integer keys 0
 * to 7. Equality and hashing both rest on the same four members: Type, IsArray, IsCustom and Id.
 */
using MessagePack;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;
using Utilities.Common;
using Utilities.Common.Extensions;

namespace AI.Enterprise.IssueTracker.Entities
{
    [DebuggerDisplay("{Name}({Id})"), JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class FieldInfo : IEquatable<FieldInfo>
    {
        #region Properties

        [JsonProperty("id"), Key(0)]
        public string Id { get; set; }

        [JsonProperty("name"), Key(1)]
        public FieldName Name { get; set; }

        [JsonProperty("friendlyName"), Key(2)]
        public string FriendlyName { get; set; }

        [JsonProperty("value"), Key(3)]
        public IReadOnlyCollection<string> Values { get; set; }

        /// <summary>
        /// In JSON the type is written as its enum member name, not its number.
        /// </summary>
        [JsonProperty("type"), Key(4), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public FieldType Type { get; set; }

        [JsonProperty("isArray"), Key(5)]
        public bool IsArray { get; set; }

        [JsonProperty("isRequired"), Key(6)]
        public bool IsRequired { get; set; }

        [JsonProperty("isCustom"), Key(7)]
        public bool IsCustom { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Values is copied into a new array, so changing the clone's collection leaves this one
        /// alone. A null Values stays null.
        /// </summary>
        public FieldInfo Clone() =>
            new FieldInfo
            {
                Id            = this.Id,
                Name          = this.Name,
                FriendlyName  = this.FriendlyName,
                Values        = this.Values?.ToArray(),
                Type          = this.Type,
                IsArray       = this.IsArray,
                IsRequired    = this.IsRequired,
                IsCustom      = this.IsCustom
            };

        #endregion

        #region IEquatable

        public override int GetHashCode() =>
            new HashCode(0xE0A6C8E)
               .Add((byte)Type)
               .Add(IsArray)
               .Add(IsCustom)
               .Add(Id, StringComparer.Ordinal);

        public override bool Equals(object obj) => obj is FieldInfo other && Equals(other);

        /// <summary>
        /// Name, FriendlyName, Values and IsRequired are ignored. Two fields with the same Id, Type
        /// and flags are equal even when their values differ.
        /// </summary>
        public bool Equals(FieldInfo other) =>
            other != null
         && Type == other.Type
         && IsArray == other.IsArray
         && IsCustom == other.IsCustom
         && Id.OrdinalEquals(other.Id);

        #endregion
    }
}
