/*
 * Checks the PathEx helpers: trailing-slash and "./" handling, device and standard path forms,
 * file-URL decoding and wildcard-to-regex conversion. It also checks the file operations that
 * move, probe and delete under a temporary folder. Each test instance creates its own folder and
 * Dispose removes it, so file tests never see each other's output.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Utilities.Common.FileSystemHelpers;
using Xunit;

namespace Security.Tests.Utilities
{
    public class PathExTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps each test's folder apart from any other run.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "pathex-" + Guid.NewGuid().ToString("N"));

        public PathExTests() => Directory.CreateDirectory(_root);

        public void Dispose() => PathEx.TryDelete(_root);

        [Fact]
        public void TrailingSlashesFollowThePathsOwnSeparatorAndKeepDriveRoots()
        {
            // The added slash copies the separator already in the path, and an existing trailing
            // slash is not doubled.
            Assert.Equal("a/b/", PathEx.EnsureTrailingSlash("a/b"));
            Assert.Equal("a/b/", PathEx.EnsureTrailingSlash("a/b/"));
            Assert.Equal("C:/dir", PathEx.CutLastTrailingSlash("C:/dir/"));
            // A drive root keeps its slash, while a bare "/" becomes empty.
            Assert.Equal("C:/", PathEx.CutLastTrailingSlash("C:/"));
            Assert.Equal(string.Empty, PathEx.CutLastTrailingSlash("/"));
            Assert.Equal("a", PathEx.CutFirstTrailingSlash("/a"));
            // "a/b" does not begin with a slash, yet the call returns true with '/'; "ab" has no
            // separator and returns false.
            Assert.True(PathEx.TryGetTrailingSlashAtStart("a/b", out var slash) && slash == '/');
            Assert.False(PathEx.TryGetTrailingSlashAtStart("ab", out slash));
        }

        [Fact]
        public void CurrentDirectoryNotationIsTrimmedAndAddedOnlyWhereTheCommentsSay()
        {
            // Every leading "./" is removed, but "../" and a dot that starts a name stay.
            Assert.Equal("a", PathEx.TrimStartCurrentDirectoryNotation("././a"));
            Assert.Equal("../a", PathEx.TrimStartCurrentDirectoryNotation("./../a"));
            Assert.Equal(".hidden", PathEx.TrimStartCurrentDirectoryNotation(".hidden"));
            Assert.Equal(string.Empty, PathEx.TrimStartCurrentDirectoryNotation("./"));

            Assert.Equal("./a/b", PathEx.AppendCurrentDirectoryNotationAtStart("a/b"));
            Assert.Equal("./", PathEx.AppendCurrentDirectoryNotationAtStart(string.Empty));
            Assert.Equal("./x", PathEx.AppendCurrentDirectoryNotationAtStart("./x"));
            // A parent reference still gets the prefix; only an existing "./" or a rooted path is
            // left as is.
            Assert.Equal("./../x", PathEx.AppendCurrentDirectoryNotationAtStart("../x"));
            Assert.Equal("/abs", PathEx.AppendCurrentDirectoryNotationAtStart("/abs"));
        }

        [Fact]
        public void DevicePathsAreWindowsOnlyButStandardPathsStripEitherPrefix()
        {
            // The assertions expect IsDevicePath to reject a "\\?\" path and GetDevicePath to
            // leave a drive path unchanged. GetStandardPath strips both "\\?\UNC\", giving back
            // the leading double backslash, and the plain "\\?\" prefix.
            Assert.False(PathEx.IsDevicePath(@"\\?\C:\x"));
            Assert.Equal("C:/x", PathEx.GetDevicePath("C:/x"));
            Assert.Equal(@"\\server\share", PathEx.GetStandardPath(@"\\?\UNC\server\share"));
            Assert.Equal(@"C:\x", PathEx.GetStandardPath(@"\\?\C:\x"));
        }

        [Fact]
        public void FileUrlBecomesItsDecodedPathKeepingPlusSigns()
        {
            // %20 is decoded to a space, but '+' stays as it is, unlike form decoding.
            Assert.Equal("/tmp/a+b c.txt", "file:///tmp/a+b%20c.txt".GetUrlAbsolutePath());
        }

        [Fact]
        public void WildcardBecomesAnAnchoredRegexForOneFileName()
        {
            // '|' separates alternatives, '*' becomes ".*" and '?' becomes ".", and dots are
            // escaped, all inside one anchored group.
            var regex = PathEx.WildcardToRegex("*.txt|?.log");
            Assert.Equal(@"^(.*\.txt|.\.log)$", regex.ToString());
            Assert.Matches(regex, "notes.txt");
            // "ab.log" fails because '?' matches exactly one character.
            Assert.DoesNotMatch(regex, "ab.log");
            // Surrounding spaces are trimmed and '+' is escaped. Whitespace alone yields null, and
            // a separator or ".." is rejected.
            Assert.Equal("^a\\+b$", PathEx.WildcardToRegex(" a+b ", RegexOptions.IgnoreCase).ToString());
            Assert.Null(PathEx.WildcardToRegex("  "));
            Assert.Throws<ArgumentException>(() => PathEx.WildcardToRegex("a/*.txt"));
            Assert.Throws<ArgumentException>(() => PathEx.WildcardToRegex("..*"));
        }

        [Fact]
        public void MoveWithoutOverwriteNumbersDuplicatesAndRemovesTheSource()
        {
            var source = Write("src/Foo.txt", "new");
            Write("src/sub/Bar.txt", "bar");
            Write("dst/Foo.txt", "old");
            Write("dst/Foo(1).txt", "older");

            // The source path ends in a slash. Foo.txt and Foo(1).txt are both taken, so the
            // incoming file lands on Foo(2).txt; the subfolder moves too, and the source folder is
            // removed.
            PathEx.MoveWithResolveDuplicates(Path.Combine(_root, "src") + "/", Path.Combine(_root, "dst"), overwrite: false);

            Assert.Equal("old", Read("dst/Foo.txt"));
            Assert.Equal("new", Read("dst/Foo(2).txt"));
            Assert.Equal("bar", Read("dst/sub/Bar.txt"));
            Assert.False(Directory.Exists(Path.GetDirectoryName(source)));
        }

        [Fact]
        public void MoveWithOverwriteReplacesTheDestinationFile()
        {
            Write("src/Foo.txt", "new");
            Write("dst/Foo.txt", "old");

            // Called without the overwrite argument, the move replaces the existing file and
            // creates no numbered copy.
            PathEx.MoveWithResolveDuplicates(Path.Combine(_root, "src"), Path.Combine(_root, "dst"));

            Assert.Equal("new", Read("dst/Foo.txt"));
            Assert.False(File.Exists(Path.Combine(_root, "dst/Foo(1).txt")));
        }

        [Fact]
        public void ExistsGuessesDirectoriesAndDeleteRemovesTrees()
        {
            var file = Write("tree/a/b.txt", "x");
            var tree = Path.Combine(_root, "tree") + "/";

            Assert.True(PathEx.Exists(tree, out var isDirectory) && isDirectory);
            Assert.True(PathEx.Exists(file, out isDirectory) && !isDirectory);
            // The path is missing, yet the out flag still reports a directory.
            Assert.False(PathEx.Exists(Path.Combine(_root, "missing"), out isDirectory));
            Assert.True(isDirectory);

            PathEx.Delete(tree);
            Assert.False(PathEx.Exists(tree));
            // Deleting a tree that is already gone does not throw.
            PathEx.Delete(tree);
            // TryDelete on a missing file returns true, but with checkVisible: true a missing path
            // returns false.
            Assert.True(PathEx.TryDelete(Path.Combine(_root, "missing.txt")));
            Assert.False(PathEx.TryDelete(Path.Combine(_root, "missing"), checkVisible: true));
        }

        /// <summary>
        /// Creates the parent folders first and returns the full path for later checks.
        /// </summary>
        private string Write(string relative, string text)
        {
            var path = Path.Combine(_root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private string Read(string relative) => File.ReadAllText(Path.Combine(_root, relative));
    }
}
