using System.IO;
using System.Threading;

namespace Utilities.Common.FileSystemHelpers
{
    /// <summary>
    /// Walks a file system tree entry by entry.
    /// </summary>
    public static class FileSystemWalker
    {
        #region Methods

        /// <summary>
        /// Deletes a file or a whole folder tree, clearing read-only attributes on the way; the
        /// token is checked before each entry.
        /// </summary>
        public static void Delete(string path, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
                return;
            }
            if (!Directory.Exists(path))
                return;

            // A linked folder is removed as a link; the tree it points to is left alone.
            if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) == 0)
            {
                foreach (var entry in Directory.EnumerateFileSystemEntries(path))
                    Delete(entry, token);
            }

            new DirectoryInfo(path).Attributes = FileAttributes.Directory;
            Directory.Delete(path, false);
        }

        #endregion
    }
}
