/*
 * A set of FieldSettings keyed by field name, recording the values each field should get. Fields
 * exposes them under the "fields" key, and the constructor rebuilds the name index from that
 * collection. Lookups, additions and removals go by name.
 */
using MessagePack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Utilities.Common;
using Utilities.Common.Extensions;

namespace AI.Enterprise.IssueTracker.Entities
{
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class TicketTemplate : IEquatable<TicketTemplate>
    {
        /// <summary>
        /// Keyed by FieldSettings.Name, so each name appears at most once.
        /// </summary>
        private readonly Dictionary<FieldName, FieldSettings> _fieldsByName;

        #region Properties

        [JsonProperty("fields"), Key("fields")]
        public IReadOnlyCollection<FieldSettings> Fields => _fieldsByName.Values;

        [IgnoreMember, JsonIgnore]
        public FieldSettings this[FieldName name]
        {
            // Returns null for a name that is not in the template.
            get => _fieldsByName.TryGetValue(name, out var field) ? field : null;
            set => _fieldsByName[name] = value;
        }

        #endregion

        #region Constructors

        public TicketTemplate()
            : this(null)
        {
        } // TicketTemplate

        [MessagePack.SerializationConstructor, JsonConstructor]
        public TicketTemplate(IReadOnlyCollection<FieldSettings> fields)
        {
            // Null gives an empty template. ToDictionary throws if two settings share a Name.
            _fieldsByName = fields?.ToDictionary(x => x.Name) ?? new Dictionary<FieldName, FieldSettings>();
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear() => _fieldsByName.Clear();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetField(FieldName name, out FieldSettings field) =>
            _fieldsByName.TryGetValue(name, out field);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsField(FieldName name) => _fieldsByName.ContainsKey(name);

        /// <summary>
        /// If the name is already present, the new settings replace the old ones instead of
        /// throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AddField(FieldSettings field) => _fieldsByName[field.Name] = field;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool RemoveField(FieldName name) => _fieldsByName.Remove(name);

        #endregion

        #region IEquatable

        public override int GetHashCode() =>
            new HashCode(-2145360672)
               .AddEnumerable(Fields);

        public override bool Equals(object obj) => obj is TicketTemplate other && Equals(other);

        /// <summary>
        /// Compares the two name-keyed dictionaries through SafeDictionaryEqual, not the Fields
        /// sequences.
        /// </summary>
        public bool Equals(TicketTemplate other) =>
            other != null && _fieldsByName.SafeDictionaryEqual(other._fieldsByName);

        #endregion
    }
}
