/*
 * Runs the aisa tool as a child process against a local stub server and checks its exit codes,
 * printed lines and the files it leaves behind. Each test gets a fresh temporary root holding a
 * HOME folder and a two-file source folder, which the constructor creates and Dispose deletes, so
 * settings stored by one test never reach another. Scan builds the shared scan arguments, and
 * Write drops project, policy or settings files into the root. Tests that need a slow scan use an
 * Aisa instance directly: WaitFor blocks until a line appears, the test then changes or queries
 * the server, and Wait collects the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Cli
{
    /// <summary>
    /// Each job of the aisa CLI, run as a user runs it against the stand-in server.
    /// </summary>
    [Collection("aisa")]
    public class AisaJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for every test, so each test gets its own root under
        /// the temp folder, named by a 32-digit GUID with no dashes.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "aisa-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _home;
        private readonly string _sources;

        public AisaJobsTests()
        {
            // This folder becomes the tool's HOME, and the tool keeps its user settings under
            // home/aisa/appSettings.user.json, as the set-settings test reads back.
            _home = Directory.CreateDirectory(Path.Combine(_root, "home")).FullName;
            _sources = Directory.CreateDirectory(Path.Combine(_root, "src")).FullName;
            // The full scan below reports FilesScanned as 2 because of these two files.
            File.WriteAllText(Path.Combine(_sources, "main.c"), "int main() { return 0; }\n");
            File.WriteAllText(Path.Combine(_sources, "app.py"), "print('hi')\n");
        }

        /// <summary>
        /// The recursive delete also removes reports, cloned repositories and stored settings left
        /// under the root.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Writes the text into the root, replacing any file of that name, and returns the full
        /// path for use as a command-line argument.
        /// </summary>
        private string Write(string name, string text)
        {
            var path = Path.Combine(_root, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// For example, Scan(server, "p.json", "--no-wait") yields -u &lt;url&gt; -t test-token
        /// --project-settings-file p.json --scan-target &lt;src&gt; --no-wait. The token matches
        /// the bearer token the StubServer's own client sends.
        /// </summary>
        private string[] Scan(StubServer server, string project, params string[] more) =>
            new[] { "-u", server.Url, "-t", "test-token", "--project-settings-file", project, "--scan-target", _sources }.Concat(more).ToArray();

        [Fact]
        public void VersionPrintsTheVersionDataFile()
        {
            // No server is started here, so printing the version needs no connection.
            var (exitCode, output) = Aisa.Run(_home, "--version");

            Assert.Equal(0, exitCode);
            Assert.Equal("1.0.0", output.Trim());
        }

        [Fact]
        public void SetSettingsStoresAValidConnectionAndRefusesBadOnes()
        {
            var (exitCode, output) = Aisa.Run(_home, "--set-settings", "-u", "http://127.0.0.1:9/", "-t", "abc");
            Assert.Equal(0, exitCode);
            // The settings are read back from the file under HOME to check that the URL and token
            // were stored unchanged.
            var stored = JObject.Parse(File.ReadAllText(Path.Combine(_home, "aisa", "appSettings.user.json")))["ServerConnectSettings"];
            Assert.Equal(("http://127.0.0.1:9/", "abc"), (stored["EnterpriseApiUri"].Value<string>(), stored["AccessToken"].Value<string>()));

            (exitCode, output) = Aisa.Run(_home, "--set-settings", "-u", "not a uri", "-t", "abc");
            // A value that is not an absolute URI gives exit code 2, and the tool also prints that
            // code in its output.
            Assert.Equal(2, exitCode);
            Assert.Contains("Exit code:2", output);

            (exitCode, output) = Aisa.Run(_home, "--set-settings", "-u", "http://127.0.0.1:9/", "-t", " ");
            // A token of only whitespace is refused with code 3, while the URL alone would have
            // been accepted.
            Assert.Equal(3, exitCode);
            Assert.Contains("Exit code:3", output);
        }

        [Fact]
        public void ScanUploadsStoresPoliciesWaitsAndDownloadsReports()
        {
            using var server = new StubServer();
            var project = Write("project.json", "{ \"ProjectName\": \"Web\", \"CompressReport\": true }");
            // The policy Id "high" is read back from the server at the end of the test to show the
            // policies were stored there.
            var policies = Write("policies.json", "[{ \"Id\": \"high\", \"Rules\": [\"Level >= High\"] }]");
            var reports = Path.Combine(_root, "out");

            // The pipe-separated "HTML|JSON" asks for both report.json and report.html in the
            // reports folder.
            var (exitCode, output) = Aisa.Run(_home, Scan(server, project, "--policies-path", policies, "--reports", "HTML|JSON", "--reports-folder", reports, "--report-type", "summary"));

            Assert.Equal(0, exitCode);
            // Each line is checked with Contains only, so the order of the progress lines is not
            // tested.
            foreach (var line in new[] { "Store policies to DataBase", "Upload sources 100%", "Scan was sent to queue.", "Scan started", "Scanning 50%", "Scan was completed with stage Completed", "Exit code:0" })
                Assert.Contains(line, output);
            var report = JObject.Parse(File.ReadAllText(Path.Combine(reports, "report.json")));
            // The scan type is Full because --incremental is absent, and the 2 scanned files are
            // the ones the constructor wrote.
            Assert.Equal(("Web", "Full", "Summary", 2), (report["Project"].Value<string>(), report["ScanType"].Value<string>(), report["ReportType"].Value<string>(), report["FilesScanned"].Value<int>()));
            Assert.Contains("HardcodedSecrets", report["Patterns"].ToObject<string[]>());
            Assert.Contains("<table>", File.ReadAllText(Path.Combine(reports, "report.html")));
            // Looking a project up by name returns an object whose Id addresses that project's
            // policies.
            var id = server.Get("/api/projects?name=Web")["Id"];
            Assert.Equal("high", server.Get($"/api/projects/{id}/policies")[0]["Id"].Value<string>());
        }

        [Fact]
        public void LaterRunsMergeTheFileOverTheServerSettingsAndIncrementalScansOnlyChanges()
        {
            using var server = new StubServer();
            // The first run creates project Api with CompressReport set to true.
            Assert.Equal(0, Aisa.Run(_home, Scan(server, Write("first.json", "{ \"ProjectName\": \"Api\", \"CompressReport\": true }"))).ExitCode);

            var reports = Path.Combine(_root, "out");
            // The second file leaves out CompressReport and sets only ConsiderPreviousScan, so the
            // server settings checked below show whether the file was merged in or replaced the
            // old settings.
            var (exitCode, _) = Aisa.Run(_home, Scan(server, Write("second.json", "{ \"ProjectName\": \"Api\", \"ConsiderPreviousScan\": false }"), "--incremental", "--reports", "JSON", "--reports-folder", reports));

            Assert.Equal(0, exitCode);
            var project = server.Get("/api/projects?name=Api");
            var settings = server.Get($"/api/projects/{project["Id"]}/settings/{project["SettingsId"]}");
            // CompressReport is still true from the first run, so keys missing from the second
            // file keep their server values.
            Assert.True(settings["CompressReport"].Value<bool>());
            Assert.False(settings["ConsiderPreviousScan"].Value<bool>());
            var report = JObject.Parse(File.ReadAllText(Path.Combine(reports, "report.json")));
            // FilesScanned is 0 because the source files have not changed since the first scan.
            Assert.Equal(("Incremental", 0), (report["ScanType"].Value<string>(), report["FilesScanned"].Value<int>()));
        }

        [Fact]
        public void ScanPullsTheRepositoryNamedInTheSettings()
        {
            using var server = new StubServer();
            var repository = Path.Combine(_root, "repo");
            // The commands run in order: init creates the repository folder, then add and commit
            // run inside it through -C.
            foreach (var args in new[] { "init -q " + repository, $"-C {repository} add .", $"-C {repository} -c user.name=t -c user.email=t@t commit -qm init" })
            {
                // readme.txt is written before add so there is something to commit; writing it
                // again before commit leaves the same content.
                if (args.StartsWith("-C"))
                    File.WriteAllText(Path.Combine(repository, "readme.txt"), "hello");
                // This uses the git found on PATH, and git's exit codes are not checked.
                using var git = Process.Start("git", args);
                git.WaitForExit();
            }
            var project = Write("repo.json", "{ \"ProjectName\": \"Repo\", \"SourceControlSettings\": { \"Url\": \"" + repository + "\" } }");
            var reports = Path.Combine(_root, "out");

            // There is no --scan-target, so the tool has to take its sources from the repository
            // URL in the project file.
            var (exitCode, output) = Aisa.Run(_home, "-u", server.Url, "-t", "test-token", "--project-settings-file", project, "--reports", "JSON", "--reports-folder", reports);

            Assert.Equal(0, exitCode);
            Assert.Contains("Pull sources Clone:100%", output);
            Assert.DoesNotContain("Upload sources", output);
            // The only source is the committed readme.txt, so it is the first file in the report.
            Assert.Equal("readme.txt", JObject.Parse(File.ReadAllText(Path.Combine(reports, "report.json")))["Files"][0]["Path"].Value<string>());
        }

        [Fact]
        public void InvalidPoliciesStopTheRunWithTheirExitCode()
        {
            using var server = new StubServer();

            var (exitCode, output) = Aisa.Run(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"Bad\" }"), "--policies-path", Write("bad.json", "{ not json")));

            // Policies that are not valid JSON end the run with code 5 before any scan is queued.
            Assert.Equal(5, exitCode);
            Assert.Contains("Can't parse policies rules", output);
            Assert.DoesNotContain("Scan was sent to queue.", output);
        }

        [Fact]
        public void NoWaitExitsOnceTheScanIsQueued()
        {
            using var server = new StubServer();

            var (exitCode, output) = Aisa.Run(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"Queued\" }"), "--no-wait"));

            Assert.Equal(0, exitCode);
            Assert.Contains("Scan was sent to queue.", output);
            // No printed line contains "Wait", so with --no-wait the tool exits before any waiting
            // stage.
            Assert.DoesNotContain("Wait", output);
        }

        [Fact]
        public void ConnectionArgumentsWithAScanAreStoredFirst()
        {
            using var server = new StubServer();

            var (exitCode, output) = Aisa.Run(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"Stored\" }"), "--no-wait"));

            Assert.Equal(0, exitCode);
            // Passing the URL and token together with a scan also saves them to the user settings
            // file, besides creating the project on the server.
            Assert.Contains(server.Url, File.ReadAllText(Path.Combine(_home, "aisa", "appSettings.user.json")));
            Assert.Equal("Stored", server.Get("/api/projects?name=Stored")["Name"].Value<string>());
        }

        [Fact]
        public void AnOutdatedVersionStopsTheRun()
        {
            // The server reports 9.9.9 as the latest aisa version, and the run ends with code 27
            // and the outdated message.
            using var server = new StubServer("--Stub:LatestVersions:aisa=9.9.9");

            var (exitCode, output) = Aisa.Run(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"Old\" }")));

            Assert.Equal(27, exitCode);
            Assert.Contains("Version is outdated", output);
        }

        [Fact]
        public void AServerWithoutScanAgentsRefusesTheScan()
        {
            // With no scan agents on the server, the run ends with code 28.
            using var server = new StubServer("--Stub:ScanAgents=0");

            var (exitCode, output) = Aisa.Run(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"NoAgents\" }")));

            Assert.Equal(28, exitCode);
            Assert.Contains("Active scan agents not found", output);
        }

        [Fact]
        public void AScanRemovedOnTheServerEndsTheWait()
        {
            // This setting comes after the default of 100 that StubServer adds, and the later
            // command-line value takes effect, so the scan stays in the waiting stage long enough
            // for the test to delete it.
            using var server = new StubServer("--Stub:StepDelayMilliseconds=3000");
            var aisa = new Aisa(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"Removed\" }")));
            // Blocks until the tool has printed a line containing "Wait", so the scan exists on
            // the server before it is deleted.
            aisa.WaitFor("Wait");

            // The only scan on this server is this run's scan, so the first entry in the list is
            // the one to remove.
            server.Delete("/api/scans/" + server.Get("/api/scans")[0]["Id"]);

            // Removing the scan ends the wait with code 0 and the removal message, not a
            // completion message.
            var (exitCode, output) = aisa.Wait(30);
            Assert.Equal(0, exitCode);
            Assert.Contains("Scan was removed", output);
            Assert.DoesNotContain("Scan was completed", output);
        }

        [Fact]
        public void UnreachableNotificationsStopTheRunningFlow()
        {
            using var server = new StubServer("--Stub:NotificationsEnabled=false");

            // With notifications turned off on the server, the run still exits with 0 but stops
            // before the scan completes.
            var (exitCode, output) = Aisa.Run(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"Deaf\" }")));

            Assert.Equal(0, exitCode);
            Assert.Contains("Notifications service is not available", output);
            Assert.DoesNotContain("Scan was completed", output);
        }

        [Fact]
        public void ASecondInstanceIsRefused()
        {
            using var server = new StubServer("--Stub:StepDelayMilliseconds=3000");
            var first = new Aisa(_home, Scan(server, Write("p.json", "{ \"ProjectName\": \"Busy\" }")));
            // The first instance stays in its waiting stage, so it is still running when the
            // second one starts.
            first.WaitFor("Wait");

            // Even --version is refused while another instance runs.
            var (exitCode, output) = Aisa.Run(_home, "--version");

            // The scan is deleted and the first instance is waited for before the asserts, so the
            // first process exits even if an assert fails.
            server.Delete("/api/scans/" + server.Get("/api/scans")[0]["Id"]);
            first.Wait(30);
            // -1 leaves the process as 255 on Linux.
            Assert.Equal(255, exitCode);
            Assert.Contains("Another instance already started", output);
            Assert.Contains("Exit code:-1", output);
        }
    }
}
