using System.Collections.Generic;
using MessagePack;

namespace Messages.Extensions
{
    public static class MessagePackExtensions
    {
        #region Methods

        /// <summary>
        /// Reads the string-keyed MessagePack map at <paramref name="offset"/> and returns the
        /// offset of the value stored under <paramref name="name"/>; readSize is that value's
        /// length in bytes.
        /// </summary>
        /// <exception cref="KeyNotFoundException">If the map has no such key.</exception>
        public static int GetPropertyOffset(this byte[] bytes, string name, int offset, out int readSize)
        {
            var count = MessagePackBinary.ReadMapHeader(bytes, offset, out var size);
            offset += size;
            for (var i = 0; i < count; i++)
            {
                var key = MessagePackBinary.ReadString(bytes, offset, out size);
                offset += size;
                readSize = MessagePackBinary.ReadNextBlock(bytes, offset);
                if (key == name)
                    return offset;

                offset += readSize;
            }

            throw new KeyNotFoundException($"Property '{name}' is not in the map.");
        }

        #endregion
    }
}
