/*
 * Byte-sized choices for resolving a save conflict, with Default as zero.
 */
namespace Utilities.Common
{
    public enum SaveConflictResolution : byte
    {
        Default = 0,
        KeepBoth = 1,
        Replace = 2,
        Skip = 3,
        Break = 4,
    }
}
