/*
 * Byte-backed flags that pick file properties: parent, name, three timestamps and size.
 */
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
using System;

namespace Utilities.Common.FileSystemHelpers
{
    [Flags]
    public enum CreateOptions : byte
    {
        None = 0,
        Parent = 1 << 0,
        Name = 1 << 1,
        CreationTime = 1 << 2,
        LastAccessTime = 1 << 3,
        LastWriteTime = 1 << 4,
        FileSize = 1 << 5,
        /// <summary>
        /// Sets bits 2 to 4: 4 + 8 + 16 = 28.
        /// </summary>
        AllTime = CreationTime | LastAccessTime | LastWriteTime,
        /// <summary>
        /// 1 + 2 + 28 + 32 = 63, so every defined bit is set.
        /// </summary>
        All = Parent | Name | AllTime | FileSize
    }
}
