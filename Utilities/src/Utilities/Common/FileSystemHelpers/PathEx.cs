using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text.RegularExpressions;

using Utilities.Common.Extensions;

namespace Utilities.Common.FileSystemHelpers
{
    /// <summary>
    /// Path variables contain file or folder paths.
    /// <para>Here are several examples of fully qualified paths.</para>
    ///   <para>C:\Documents\Newsletters\Summer2018.pdf</para>
    ///       <para>A file in a hierarchical file system.</para>
    ///   <para>\\Server2\Share\Test\Foo.txt</para>
    ///       <para>A file in a UNC path.</para>
    ///   <para>\\?\D:\VeryLongPath</para>
    ///       <para>A device path - allowed maximum path length for traditional NTFS paths.</para>
    ///   <para>D:\VeryLongPath</para>
    ///       <para>Normal path. Limited to 260 characters (MAX_PATH).</para>
    ///   <para>\Device\HarddiskVolume1\VeryLongPath</para>
    ///       <para>A local device path - allowed maximum path length for NT-based file systems.</para>
    ///   <para>https://www.contoso.com/very long path</para>
    ///       <para>A web path. Spaces are allowed in a path.</para>
    /// </summary>
    public static class PathEx
    {
        #region Constants

        /// <summary>
        /// Both separators, so IndexOfAny finds whichever style a path uses. On platforms where the
        /// two are the same character, both entries are equal.
        /// </summary>
        private static readonly char[] DirectorySeparatorChars = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
        /// <summary>
        /// Current-directory prefixes in each separator style, e.g. ".\" and "./" on Windows.
        /// </summary>
        private static readonly string CurrentDirectorySegment = $".{Path.DirectorySeparatorChar}";
        private static readonly string AltCurrentDirectorySegment = $".{Path.AltDirectorySeparatorChar}";

        // DIRECTORY UP COMMAND - '..'
        private const string DIRECTORY_UP_COMMAND = "..";

        // DOS DEVICE SYNTAX - allowed maximum path length 32,767 characters (mostly used for NT-based file systems)
        private const string DOS_DEVICE_PATH_SPECIFIER = @"\\?\";
        /// <summary>
        /// This extends the plain device prefix, so any string matching it also matches
        /// DOS_DEVICE_PATH_SPECIFIER. Tests that tell them apart must try this one first.
        /// </summary>
        private const string DOS_DEVICE_PATH_SPECIFIER_UNC = @"\\?\UNC" + "\\";

        #endregion
        #region URL

        /// <summary>
        /// Converts URL path to absolute windows path
        /// </summary>
        /// <param name="path">Path to convert</param>
        /// <returns>Decoded <see cref="Uri.AbsolutePath"/> of the <paramref name="path"/>, or <paramref name="path"/>, if <paramref name="path"/> is null or whitespace</returns>
        public static string GetUrlAbsolutePath(this string path)
        {
            return path.IsNullOrWhiteSpace() ? path : Uri.UnescapeDataString(new Uri(path).AbsolutePath);
        }

        #endregion
        #region Device Syntax

        /// <summary>
        /// Checks if the <paramref name="path"/> is a device path (e.g. \\?\C:\Path1, \\?\UNC\server\share) using strings comparison.
        /// </summary>
        /// <param name="path">Path for checking.</param>
        /// <returns>The result of checking.</returns>
        public static bool IsDevicePath(string path)
        {
            if (path.IsNullOrWhiteSpace())
                return false;
            // Device syntax is treated as Windows-only, so elsewhere every path is reported as not
            // a device path.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return false;

            // Forward slashes are normalized first, so "//?/C:/x" is recognized too.
            path = path.Replace('/', '\\');
            return path.StartsWith(DOS_DEVICE_PATH_SPECIFIER) || path.StartsWith(DOS_DEVICE_PATH_SPECIFIER_UNC);
        }
        /// <summary>
        /// Converts a standard path to a device path.
        /// </summary>
        /// <param name="path">Path for convering.</param>
        /// <returns>The result of converting.</returns>
        public static string GetDevicePath(string path)
        {
            if (path.IsNullOrWhiteSpace())
                return path;
            // Off Windows the input is returned exactly as given, slashes included.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return path;

            path = path.Replace('/', '\\');
            // Paths that already have a prefix are returned as they are, so repeated calls never
            // stack prefixes.
            if (path.StartsWith(DOS_DEVICE_PATH_SPECIFIER) || path.StartsWith(DOS_DEVICE_PATH_SPECIFIER_UNC))
                return path;
            // "\\server\share" loses both leading backslashes and becomes "\\?\UNC\server\share".
            if (path.StartsWith(@"\\"))
                return DOS_DEVICE_PATH_SPECIFIER_UNC + path.TrimStart('\\');
            // "C:\x" becomes "\\?\C:\x". Any leading backslashes are dropped here as well.
            return DOS_DEVICE_PATH_SPECIFIER + path.TrimStart('\\');
        }
        /// <summary>
        /// Converts a device path to a standard path. If the path is not a device path, then the original is returned.
        /// </summary>
        /// <param name="path">Path for convering.</param>
        /// <returns>The result of converting.</returns>
        public static string GetStandardPath(string path)
        {
            // No slash normalization or platform check happens here, so only backslash prefixes
            // are recognized.
            if (!path.IsNullOrWhiteSpace())
            {
                // Substring(7) keeps the backslash after "UNC", and one more is prepended:
                // "\\?\UNC\server\share" gives "\\server\share". This check must come before the
                // plain-prefix check, which would otherwise leave "UNC\server\share".
                if (path.StartsWith(DOS_DEVICE_PATH_SPECIFIER_UNC))
                    return @"\" + path.Substring(7, path.Length - 7);
                // Drops the four characters "\\?\": "\\?\C:\x" gives "C:\x".
                if (path.StartsWith(DOS_DEVICE_PATH_SPECIFIER))
                    return path.Substring(DOS_DEVICE_PATH_SPECIFIER.Length);
            }
            return path;
        }

        #endregion

        #region Signature Methods

        /// <summary>
        /// Checks if the last character of the <paramref name="path"/> is <see cref="Path.DirectorySeparatorChar"/> or <see cref="Path.AltDirectorySeparatorChar"/>.
        /// <para>If the <paramref name="path"/> is <see langword="null"/>, empty or whitespace, the method returns <see langword="false"/>.</para>
        /// </summary>
        /// <param name="path">Path for verification.</param>
        public static bool IsLastCharTrailingSlash(string path)
        {
            if (path.IsNullOrWhiteSpace())
                return false;

            // The check above guarantees at least one character, so this index is in range.
            char lastChar = path[path.Length - 1];
            return lastChar == Path.DirectorySeparatorChar || lastChar == Path.AltDirectorySeparatorChar;
        }

        /// <summary>
        /// Checks if the <paramref name="path"/> ends with a character <see cref="Path.DirectorySeparatorChar"/> or <see cref="Path.AltDirectorySeparatorChar"/> and if not, adds the necessary characters at the end of the path.
        /// </summary>
        /// <param name="path">Path to modify.</param>
        /// <returns>Modified path, if the <paramref name="path"/> does not end with a trailng slash, otherwise <paramref name="path"/> unchanged.</returns>
        public static string? EnsureTrailingSlash(string? path)
        {
            if (path.IsNullOrWhiteSpace())
                return path;
            if (PathEndsWithDirectorySeparator())
                return path;

            // Appends the first separator already in the path, to keep one style: "a/b" gives
            // "a/b/". A path with no separator gets Path.DirectorySeparatorChar.
            return $"{path}{GetDirectorySeparatorUsedInPath()}";

            // check if the path ends with directory separator
            bool PathEndsWithDirectorySeparator()
            {
                char pathLastChar = path[path.Length - 1];
                return pathLastChar == Path.DirectorySeparatorChar || pathLastChar == Path.AltDirectorySeparatorChar;
            }

            // gets the path separator is used to divide the path into segments
            char GetDirectorySeparatorUsedInPath()
            {
                int index = path.IndexOfAny(DirectorySeparatorChars);
                return index != -1 ? path[index] : Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Gets the <see cref="char"/> that is used to separate the <paramref name="path"/> into segments.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>The <see cref="char"/> that is used to separate the <paramref name="path"/> into segments.</returns>
        /// <exception cref="ArgumentException">If <paramref name="path"/> is null or whitespace.</exception>
        public static char GetTrailingSlashAtStart(string path)
        {
            if (path.IsNullOrWhiteSpace())
                throw new ArgumentException("value can't be null or whitespace", nameof(path));

            // Returns the first separator found, not the last: "a/b\c" gives '/'.
            int index = path.IndexOfAny(DirectorySeparatorChars);
            return index != -1 ? path[index] : Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Cut the first character of the <paramref name="path"/> if it is <see cref="Path.DirectorySeparatorChar"/> or <see cref="Path.AltDirectorySeparatorChar"/>. Else, <paramref name="path"/> will be unchanged.
        /// </summary>
        /// <param name="path">The path to modify.</param>
        /// <returns>Path without the first directory separator character.</returns>
        public static string CutFirstTrailingSlash(string path)
        {
            if (!path.IsNullOrWhiteSpace())
            {
                if (path[0] == Path.DirectorySeparatorChar || path[0] == Path.AltDirectorySeparatorChar)
                    return path.Substring(1, path.Length - 1);
            }
            return path;
        }

        /// <summary>
        /// Removes the leading current directory segments (e.g. ./ or .\) from the <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path to modified.</param>
        /// <returns>The path without the leading current directory segments, or <paramref name="path"/> unchanged if there are none.</returns>
        public static string TrimStartCurrentDirectoryNotation(string path)
        {
            const char dot = '.';

            // Consumes leading "./" or ".\" pairs. "./.\a" gives "a", "./" and "." give empty,
            // "../a" stays unchanged, and "./../a" gives "../a".
            int index = 0;
            if (!path.IsNullOrWhiteSpace())
            {
                while (path[index] == dot)
                {
                    ++index;
                    if (path.Length == index)
                        return string.Empty;

                    if (path[index] != Path.DirectorySeparatorChar && path[index] != Path.AltDirectorySeparatorChar)
                    {
                        // Steps back onto the dot, so a segment such as ".." or ".hidden" is kept
                        // whole.
                        --index;
                        break;
                    }

                    ++index;
                    if (path.Length == index)
                        return string.Empty;
                }
            }

            return index > 0 ? path.Substring(index, path.Length - index) : path;
        }

        /// <summary>
        /// Adds the specified current (or alternative) directory segment to the beginning of the <paramref name="path"/>.
        /// <para>The current sub-directory is marked in the input <paramref name="path"/> using a symbol <see cref="Path.DirectorySeparatorChar"/> at the beginning of the <paramref name="path"/>.</para>
        /// </summary>
        /// <param name="path">The path to modified.</param>
        /// <returns>The modified path with the added current directory.</returns>
        public static string AppendCurrentDirectoryNotationAtStart(string path)
        {
            // This runs before the whitespace check, so empty input yields the bare
            // current-directory segment (".\" on Windows) instead of being returned unchanged.
            if (path == string.Empty)
                return GetCurrentDirectorySegment(path);
            // A path with leading whitespace is left alone rather than prefixed.
            if (path.IsNullOrWhiteSpace() || char.IsWhiteSpace(path[0]))
                return path;
            if (Path.IsPathRooted(path))
                return path;

            // "." and paths already starting with "./" or ".\" stay unchanged. "..\x" and
            // ".hidden" still get a prefix, e.g. ".\..\x".
            if (path[0] == '.')
                if (path.Length == 1 || path[1] == Path.DirectorySeparatorChar || path[1] == Path.AltDirectorySeparatorChar)
                    return path;

            return $"{GetCurrentDirectorySegment(path)}{path}";

            // gets the proper current directory segment 
            static string GetCurrentDirectorySegment(string path)
            {
                // The prefix style follows the path's first separator: "a/b" gives "./a/b".
                // Without a separator, the platform style is used.
                return GetTrailingSlash(path) == Path.DirectorySeparatorChar ? CurrentDirectorySegment : AltCurrentDirectorySegment;
            }

            // gets the trailng slash used in path or default if not finded
            static char GetTrailingSlash(string path)
            {
                return path.IsNullOrWhiteSpace() ? Path.DirectorySeparatorChar : GetTrailingSlashAtStart(path);
            }
        }

        /// <summary>
        /// Cut the last character of the <paramref name="path"/> if it is <see cref="Path.DirectorySeparatorChar"/> or <see cref="Path.AltDirectorySeparatorChar"/>. This does not apply if the end path characters are part of the drive name (e.g. C:/ and C:\). Else, <paramref name="path"/> will be unchanged.
        /// </summary>
        /// <param name="path">The path to modify.</param>
        /// <returns>Path without the last character <see cref="Path.DirectorySeparatorChar"/>.</returns>
        public static string CutLastTrailingSlash(string path)
        {
            if (!path.IsNullOrWhiteSpace())
            {
                // A slash right after a drive colon stays: "C:\" is unchanged, while "C:\dir\"
                // gives "C:\dir". Only one trailing separator is removed, and a lone "/" becomes
                // empty.
                if (path[path.Length - 1] == Path.DirectorySeparatorChar || path[path.Length - 1] == Path.AltDirectorySeparatorChar)
                    if (path.Length < 2 || path[path.Length - 2] != ':')
                        return path.Substring(0, path.Length - 1);
            }
            return path;
        }

        /// <summary>
        /// Determines whether the specified <paramref name="path"/> contains the <see cref="DIRECTORY_UP_COMMAND"/>.
        /// </summary>
        /// <param name="path">The path to verification.</param>
        public static bool ContainsCommand(string path)
        {
            // This is a plain substring test, so names such as "a..b" also count.
            return !path.IsNullOrWhiteSpace() && path.Contains(DIRECTORY_UP_COMMAND);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="path"/> contains <see cref="Path.DirectorySeparatorChar"/> or <see cref="Path.AltDirectorySeparatorChar"/>.
        /// </summary>
        /// <param name="path">The path to verification.</param>
        public static bool ContainsTrailingSlash(string path)
        {
            return !path.IsNullOrWhiteSpace() && path.IndexOfAny(DirectorySeparatorChars) != -1;
        }

        /// <summary>
        /// Tries to get the <see cref="char"/> that is used to separate the <paramref name="path"/> into segments.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="trailingSlash">The <see cref="char"/> that is used to separate the <paramref name="path"/> into segments, if get successful, otherwiese default <see cref="char"/>.</param>
        public static bool TryGetTrailingSlashAtStart(string path, out char trailingSlash)
        {
            // On failure the out value is '\0'.
            trailingSlash = default;
            if (!path.IsNullOrWhiteSpace())
            {
                int index = path.IndexOfAny(DirectorySeparatorChars);
                if (index != -1)
                {
                    trailingSlash = path[index];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves a directory (<paramref name="source"/>) to one location (<paramref name="destination"/>), resloving duplicates when moves.
        /// </summary>
        /// <param name="source">Source directory.</param>
        /// <param name="destination">New directory location.</param>
        /// <param name="overwrite">If <see langword="true"/> then files is overwrited object if this object is exists.</param>
        public static void MoveWithResolveDuplicates(string source, string destination, bool overwrite = true)
        {
            // slash cutting
            string destinationDir = CutLastTrailingSlash(destination);
            // create new directory if without this directory nothing to works
            if (!Directory.Exists(destinationDir))
                Directory.CreateDirectory(destinationDir);

            // Files are copied, not moved. The source tree is deleted only after every file and
            // subfolder has been copied, so a failed copy leaves the source in place and the
            // destination partly filled.
            string dirSource = CutLastTrailingSlash(source);
            // files copying
            foreach (string file in Directory.GetFiles(dirSource))
            {
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(destination, fileName);
                if (overwrite)
                {
                    // In overwrite mode, a destination file with the same name is replaced
                    // silently.
                    File.Copy(file, destFile, true);
                }
                else
                {
                    // The counter restarts for each file, so numbering is per name.
                    int i = 1;
                    // verification on duplicates. If any, name counting (e.g. Foo(1).txt, Foo(2).txt)
                    string destFileCorrect = destFile;
                    string ext = Path.GetExtension(file);
                    string onlyName = Path.GetFileNameWithoutExtension(file);
                    while (File.Exists(destFileCorrect))
                    {
                        // If "Foo.txt" clashes, the loop tries "Foo(1).txt", then "Foo(2).txt",
                        // until a free name is found.
                        string objName = $"{onlyName}({i++})";
                        destFileCorrect = Path.Combine(destination, objName + ext);
                    }
                    // With overwrite false, this copy never replaces an existing file.
                    File.Copy(file, destFileCorrect, false);
                }
            }
            // subdirectories copying
            foreach (string subdir in Directory.GetDirectories(dirSource))
            {
                string dirName = Path.GetFileName(subdir);
                string destDir = Path.Combine(destination, dirName);
                // Recursion merges each subfolder into the destination subfolder of the same name,
                // using the same duplicate rule. It deletes that source subfolder on return.
                MoveWithResolveDuplicates(subdir, destDir, overwrite);
            }
            // after copying old directory is removed
            Directory.Delete(dirSource, true);
        }

        /// <summary>
        /// Determines whether a specified <paramref name="path"/> refer to an existing file or directory on the file system.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="checkVisible">Check if the <paramref name="path"/> is visible is resource. If check fails, then the exception is thrown.</param>
        /// <returns><see langword="true"/> if <paramref name="path"/> refers to an existing file or directory; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="UnauthorizedAccessException">If <paramref name="checkVisible"/> is set and the <paramref name="path"/> is not visible.</exception>
        public static bool Exists(string path, bool checkVisible = false)
        {
            // With checkVisible set, an invisible path throws instead of returning false.
            if (checkVisible && !IsVisible(path))
                throw new UnauthorizedAccessException();

            // The directory test trims a trailing separator ("C:\dir\"), while the file test uses
            // the path as given.
            return Directory.Exists(CutLastTrailingSlash(path)) || File.Exists(path);
        }

        /// <summary>
        /// Determines whether a specified <paramref name="path"/> refer to an existing file or directory on the file system.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="isDirectory">The result of checking for directory existence.</param>
        /// <param name="checkVisible">Check if the <paramref name="path"/> is visible is resource. If check fails, then the exception is thrown.</param>
        /// <returns><see langword="true"/> if <paramref name="path"/> refers to an existing file or directory; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="UnauthorizedAccessException">If <paramref name="checkVisible"/> is set and the <paramref name="path"/> is not visible.</exception>
        public static bool Exists(string path, out bool isDirectory, bool checkVisible = false)
        {
            if (checkVisible && !IsVisible(path))
                throw new UnauthorizedAccessException();

            isDirectory = false;
            bool result = false;
            if (Directory.Exists(CutLastTrailingSlash(path)))
            {
                isDirectory = true;
                result = true;
            }
            else if (File.Exists(path))
            {
                result = true;
            }
            else if (IsLastCharTrailingSlash(path) || string.IsNullOrWhiteSpace(Path.GetExtension(path)))
            {
                // Nothing exists here, so isDirectory is only a guess: a trailing separator or no
                // extension means directory. The result stays false.
                isDirectory = true;
            }
            return result;
        }

        /// <inheritdoc cref="Delete(string, bool)"/>
        public static bool TryDelete(string path, bool checkVisible = false)
        {
            // Every exception is caught and reported as false, including the
            // UnauthorizedAccessException raised by checkVisible.
            try
            {
                Delete(path, checkVisible);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the <paramref name="path"/> recursively if it exists.
        /// </summary>
        /// <param name="path">The path to delete.</param>
        /// <param name="checkVisible">Check if the <paramref name="path"/> is visible is resource. If check fails, then the exception is thrown.</param>
        /// <inheritdoc cref="Exists(string, bool)" path="/exception"/>
        public static void Delete(string path, bool checkVisible = false)
        {
            // A path that does not exist is a no-op, not an error.
            if (Exists(path, out bool isDirectory, checkVisible))
            {
                try
                {
                    if (isDirectory)
                        Directory.Delete(CutLastTrailingSlash(path), true);
                    else
                        File.Delete(path);
                }
                catch (UnauthorizedAccessException)
                {
                    // Only access denial gets a second attempt, through FileSystemWalker with
                    // backslash separators on Windows. Other platforms rethrow it.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        FileSystemWalker.Delete(path.Replace('/', '\\'), CancellationToken.None);
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Checks if the <paramref name="path"/> is visible to the current user.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns><see langword="true"/> if the object is visible; <see langword="false"/> otherwise.</returns>
        public static bool IsVisible(string path)
        {
            // The directory is tried first, and a path visible as either kind counts.
            return IsDirectoryVisible(path) || IsFileVisible(path);
        }

        /// <inheritdoc cref="IsVisible(string)"/>
        public static bool IsDirectoryVisible(string path)
        {
            try
            {
                _ = new DirectoryInfo(CutLastTrailingSlash(path)).GetAccessControl();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial still shows the object exists, so it counts as visible. Any other
                // failure, such as a missing path, does not.
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <inheritdoc cref="IsVisible(string)"/>
        public static bool IsFileVisible(string path)
        {
            try
            {
                _ = new FileInfo(path).GetAccessControl();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Same rule as IsDirectoryVisible: denial still means visible.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Converts a filename wildcard: '*' becomes ".*", '?' becomes ".", and '|' separates
        /// alternatives. "*.txt|*.log" becomes "^(.*\.txt|.*\.log)$". Every other character is
        /// matched literally.
        /// </summary>
        public static Regex? WildcardToRegex(string wildcard, RegexOptions options = RegexOptions.None)
        {
            // Null or whitespace yields null rather than a pattern.
            if (wildcard.IsNullOrWhiteSpace()) 
                return null;

            string trimmedWildcard = wildcard.Trim();
            // Separators and ".." are rejected, so the wildcard can only describe a single file
            // name.
            if (trimmedWildcard.IndexOfAny(DirectorySeparatorChars) >= 0 || trimmedWildcard.Contains(DIRECTORY_UP_COMMAND))
                throw new ArgumentException("invalid filename wildcard", nameof(wildcard));

            StringBuilder builder = StringBuilderPool.Allocate();
            string pattern = string.Empty;
            try
            {
                // Escaping first turns "*", "?" and "|" into "\*", "\?" and "\|", which are then
                // replaced. Every other metacharacter stays escaped.
                builder.Append(Regex.Escape(trimmedWildcard))
                       .Replace(@"\*", ".*")
                       .Replace(@"\?", ".")
                       .Replace(@"\|", "|");

                var isPipe = false;
                for (int i = 0; i < builder.Length; i++)
                {
                    if (builder[i] == '|')
                    {
                        isPipe = true;
                        break;
                    }
                }

                // Grouping makes the anchors apply to every alternative; without it, "^a|b$" would
                // match any string starting with "a".
                if (isPipe)
                    builder.Insert(0, '(').Append(')');

                builder.Insert(0, '^').Append('$');
                pattern = builder.ToString();
            }
            finally
            {
                // The builder goes back to the pool only after the pattern is copied out, and the
                // Regex is built afterward.
                StringBuilderPool.ReturnAndFree(builder);
            }
            return new Regex(pattern, options);
        }

        #endregion
    }
}
