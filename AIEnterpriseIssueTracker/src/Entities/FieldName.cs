/*
 * Wraps a string as a value type that converts to and from string only explicitly. Equality and
 * hashing are ordinal and case-sensitive, and the wrapped string goes through JSON unchanged.
 */
using MessagePack;
using Newtonsoft.Json;
using System;

namespace AI.Enterprise.IssueTracker.Entities
{
    /// <summary>
    /// Name of a ticket field, compared ordinally. It is written as a plain string both to
    /// MessagePack (FieldNameFormatter) and to JSON.
    /// </summary>
    [MessagePackFormatter(typeof(FieldNameFormatter)), JsonConverter(typeof(FieldName.StringConverter))]
    public readonly struct FieldName : IEquatable<FieldName>
    {
        /// <summary>
        /// Null in default(FieldName); each member below tolerates that.
        /// </summary>
        private readonly string _value;

        #region Constructors

        public FieldName(string value)
        {
            _value = value;
        }

        #endregion

        #region Operators

        public static explicit operator FieldName(string value) => new FieldName(value);

        public static explicit operator string(FieldName name) => name._value;

        public static bool operator ==(FieldName left, FieldName right) => left.Equals(right);

        public static bool operator !=(FieldName left, FieldName right) => !left.Equals(right);

        #endregion

        #region IEquatable

        /// <summary>
        /// Uses the same ordinal rule as Equals, so names that Equals treats as equal hash alike; a
        /// null value hashes to 0.
        /// </summary>
        public override int GetHashCode() => _value == null ? 0 : StringComparer.Ordinal.GetHashCode(_value);

        public override bool Equals(object obj) => obj is FieldName other && Equals(other);

        public bool Equals(FieldName other) => string.Equals(_value, other._value, StringComparison.Ordinal);

        #endregion

        #region Methods

        public override string ToString() => _value;

        #endregion

        #region JsonConverter

        /// <summary>
        /// Reads and writes the name as a JSON string; JSON null is default(FieldName).
        /// </summary>
        private sealed class StringConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(FieldName);

            /// <summary>
            /// A JSON null token yields default, with null inside; any other token is cast to
            /// string, so a non-string token fails the cast.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.Null ? default : new FieldName((string)reader.Value);

            /// <summary>
            /// Writes the raw value, so default(FieldName) comes out as JSON null and reads back as
            /// default.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(((FieldName)value)._value);
        }

        #endregion
    }
}
