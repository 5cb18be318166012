/*
 * Holds the string values set for one named field in a ticket template, under the keys "name" and
 * "values" in both JSON and MessagePack. Name is fixed at construction, while Values can be
 * replaced.
 */
using MessagePack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Utilities.Common;
using Utilities.Common.Extensions;

namespace AI.Enterprise.IssueTracker.Entities
{
    [DebuggerDisplay("{Name}"), JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public sealed class FieldSettings : IEquatable<FieldSettings>
    {
        #region Properties

        [JsonProperty("name"), Key("name")]
        public FieldName Name { get; }

        [JsonProperty("values"), Key("values")]
        public ICollection<string> Values { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty, writable list of values.
        /// </summary>
        public FieldSettings(FieldName name)
            : this(name, new List<string>())
        {
        }

        [MessagePack.SerializationConstructor, JsonConstructor]
        public FieldSettings(FieldName name, ICollection<string> values)
        {
            Name   = name;
            Values = values;
        }

        #endregion
        
        #region IEquatable

        /// <summary>
        /// Name is left out of the hash. This stays consistent because Equals also requires equal
        /// Values, so equal settings hash alike.
        /// </summary>
        public override int GetHashCode() =>
            new HashCode(-904710149)
               .AddEnumerable(Values, StringComparer.Ordinal);

        public override bool Equals(object obj) => obj is FieldSettings other && Equals(other);

        /// <summary>
        /// Values are compared with StringComparer.Ordinal through SafeSequenceEqual.
        /// </summary>
        public bool Equals(FieldSettings other) =>
            other != null
         && Name == other.Name
         && Values.SafeSequenceEqual(other.Values, StringComparer.Ordinal);

        #endregion
    }
}
