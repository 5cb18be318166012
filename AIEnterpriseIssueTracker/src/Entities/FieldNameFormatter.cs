/*
 * Writes a FieldName to MessagePack as a string and reads it back, converting through FieldName's
 * explicit casts to and from string.
 */
using MessagePack;
using MessagePack.Formatters;

namespace AI.Enterprise.IssueTracker.Entities
{
    public sealed class FieldNameFormatter : IMessagePackFormatter<FieldName>
    {
        #region IMessagePackFormatter

        public FieldName Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            // A MessagePack nil takes one byte, so readSize is 1 and the default FieldName is
            // returned.
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                readSize = 1;
                return default;
            }

            return (FieldName)MessagePackBinary.ReadString(bytes, offset, out readSize);
        }

        public int Serialize(ref byte[] bytes, int offset, FieldName value, IFormatterResolver formatterResolver) =>
            MessagePackBinary.WriteString(ref bytes, offset, (string)value);

        #endregion
    }
}
