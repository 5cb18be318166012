/*
 * Holds a ticket's key, project, ticket type and fields. The fields are stored in a dictionary
 * keyed by each field's Name, so lookup, replacement and removal all go by name. Fields exposes
 * the dictionary's values for serialization, and the constructors rebuild the dictionary from
 * them.
 */
using MessagePack;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AI.Enterprise.IssueTracker.Entities
{
    [JsonObject(MemberSerialization.OptOut), MessagePackObject]
    public class Ticket
    {
        /// <summary>
        /// The only storage for this ticket's fields.
        /// </summary>
        private readonly Dictionary<FieldName, FieldInfo> _fieldsByName;

        #region Properties

        [JsonProperty("key"), Key(0)]
        public string Key { get; set; }

        [JsonProperty("project"), Key(1)]
        public string Project { get; set; }

        [JsonProperty("ticketType"), Key(2)]
        public string TicketType { get; set; }

        [JsonProperty("fields"), Key(3)]
        public IReadOnlyCollection<FieldInfo> Fields => _fieldsByName.Values;

        [IgnoreMember, JsonIgnore]
        public FieldInfo this[FieldName name]
        {
            // A missing name gives null rather than throwing.
            get => _fieldsByName.TryGetValue(name, out var field) ? field : null;
            // Adds the field, or replaces the field already stored under that name.
            set => _fieldsByName[name] = value;
        }

        #endregion

        #region Constructors

        public Ticket()
            : this(null)
        {
        } // Ticket

        /// <summary>
        /// Json.NET passes the "fields" array here, then sets key, project and ticketType through
        /// their setters.
        /// </summary>
        [JsonConstructor]
        public Ticket(IEnumerable<FieldInfo> fields)
        {
            // A null collection gives an empty dictionary. ToDictionary throws if two fields share
            // a Name.
            _fieldsByName = fields?.ToDictionary(x => x.Name) ?? new Dictionary<FieldName, FieldInfo>();
        } // Ticket

        /// <summary>
        /// MessagePack matches the parameters of an integer-keyed constructor to the keys by
        /// position, so this one takes keys 0 to 3 in order.
        /// </summary>
        [MessagePack.SerializationConstructor]
        public Ticket(string key, string project, string ticketType, IReadOnlyCollection<FieldInfo> fields)
            : this(fields)
        {
            Key        = key;
            Project    = project;
            TicketType = ticketType;
        } // Ticket

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetField(FieldName name, out FieldInfo field) => _fieldsByName.TryGetValue(name, out field);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsField(FieldName name) => _fieldsByName.ContainsKey(name);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool RemoveField(FieldName name) => _fieldsByName.Remove(name);

        #endregion
    }
}
