// Stand-in for the enterprise scan server: its in-memory state, and the scan that moves through
// its stages on a timer, publishes the scan notifications and writes the requested reports.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AI.Enterprise.Contracts;
using Messages.DataContracts;
using Messages.DataContracts.Common;
using Messages.DataContracts.Enums;
using Messages.DataContracts.Queue;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace AI.Enterprise.StubServer
{
    internal sealed class ProjectEntry
    {
        public Project Project { get; set; }
        public ScanSettings Settings { get; set; }
        public string Policies { get; set; }
        public string SourcesFolder { get; set; }
        public DateTime? LastScanUtc { get; set; }
    }

    internal sealed class ScanEntry
    {
        public Guid Id { get; set; }
        public ProjectEntry Project { get; set; }
        public ScanType Type { get; set; }
        public IDictionary<string, string> Parameters { get; set; }
        public DateTime StartedUtc { get; set; }
        public Stage Stage { get; set; }
        public bool Removed { get; set; }
        public Dictionary<string, byte[]> Reports { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
    }

    internal sealed class StubState
    {
        private static readonly Regex GitProgress = new Regex(@"^(?<stage>[A-Za-z ]+):\s+(?<value>\d+)%");

        private readonly object _lock = new object();
        private readonly IConfiguration _settings;
        private readonly string _workFolder = Path.Combine(Path.GetTempPath(), "aisa-stub-server", Guid.NewGuid().ToString("N"));
        private readonly Dictionary<Guid, ProjectEntry> _projects = new Dictionary<Guid, ProjectEntry>();
        private readonly Dictionary<Guid, ScanEntry> _scans = new Dictionary<Guid, ScanEntry>();
        private readonly List<NotificationEnvelope> _notifications = new List<NotificationEnvelope>();

        public StubState(IConfiguration settings)
        {
            _settings = settings;
        }

        #region Projects

        public ProjectEntry FindProject(string name)
        {
            lock (_lock)
            {
                return _projects.Values.FirstOrDefault(x => x.Project.Name == name);
            }
        }

        public ProjectEntry GetProject(Guid id)
        {
            lock (_lock)
            {
                return _projects.TryGetValue(id, out var project) ? project : null;
            }
        }

        public ProjectEntry CreateProject(string name, ScanSettings settings)
        {
            lock (_lock)
            {
                var project = FindProject(name) ?? new ProjectEntry { Project = new Project { Id = Guid.NewGuid(), Name = name, SettingsId = Guid.NewGuid() } };
                project.Settings = settings;
                _projects[project.Project.Id] = project;
                return project;
            }
        }

        public bool Update(Guid id, Action<ProjectEntry> update)
        {
            lock (_lock)
            {
                if (!_projects.TryGetValue(id, out var project))
                    return false;

                update(project);
                return true;
            }
        }

        /// <summary>
        /// Replaces the project's sources with the zip's contents.
        /// </summary>
        public void StoreSources(ProjectEntry project, Stream zip)
        {
            var folder = NewSourcesFolder(project);
            zip.Position = 0;
            new ZipArchive(zip).ExtractToDirectory(folder);
            SetSources(project, folder);
        }

        /// <summary>
        /// Clones the repository with git as the project's new sources; returns git's progress
        /// steps, or git's error text.
        /// </summary>
        public async Task<(List<RepositoryProgress> Steps, string Error)> PullRepositoryAsync(ProjectEntry project, string url)
        {
            var folder = NewSourcesFolder(project);
            var start = new ProcessStartInfo("git") { RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var argument in new[] { "clone", "--progress", "--no-local", url, folder })
                start.ArgumentList.Add(argument);
            start.Environment["GIT_TERMINAL_PROMPT"] = "0";

            using var git = Process.Start(start);
            var output = git.StandardError.ReadToEndAsync();
            await git.StandardOutput.ReadToEndAsync();
            await git.WaitForExitAsync();
            var text = await output;
            if (git.ExitCode != 0)
                return (null, text.Trim());

            var steps = text.Split('\r', '\n')
                .Select(line => GitProgress.Match(line.Trim()))
                .Where(match => match.Success)
                .Select(match => new RepositoryProgress { Stage = "Clone", SubStage = match.Groups["stage"].Value, Value = int.Parse(match.Groups["value"].Value) })
                .GroupBy(step => (step.SubStage, step.Value))
                .Select(group => group.First())
                .ToList();
            steps.Add(new RepositoryProgress { Stage = "Clone", Value = 100 });
            SetSources(project, folder);
            return (steps, null);
        }

        private string NewSourcesFolder(ProjectEntry project) =>
            Path.Combine(_workFolder, project.Project.Id.ToString("N"), Guid.NewGuid().ToString("N"));

        private void SetSources(ProjectEntry project, string folder)
        {
            string previous;
            lock (_lock)
            {
                previous = project.SourcesFolder;
                project.SourcesFolder = folder;
            }
            if (previous != null && Directory.Exists(previous))
                Directory.Delete(previous, true);
        }

        #endregion

        #region Scans

        public ScanEntry StartScan(ProjectEntry project, ScanType type, IDictionary<string, string> parameters)
        {
            var scan = new ScanEntry { Id = Guid.NewGuid(), Project = project, Type = type, Parameters = parameters, StartedUtc = DateTime.UtcNow, Stage = Stage.Enqueued };
            lock (_lock)
            {
                _scans[scan.Id] = scan;
            }
            _ = Task.Run(() => RunScanAsync(scan));
            return scan;
        }

        public object ListScans()
        {
            lock (_lock)
            {
                return _scans.Values.OrderBy(x => x.StartedUtc).Select(x => new { x.Id, Project = x.Project.Project.Name, Stage = x.Stage.ToString(), x.Removed }).ToList();
            }
        }

        /// <summary>
        /// Stops a scan where it is and announces the removal.
        /// </summary>
        public bool RemoveScan(Guid id)
        {
            lock (_lock)
            {
                if (!_scans.TryGetValue(id, out var scan) || scan.Removed)
                    return false;

                scan.Removed = true;
            }
            Publish("ScanResultRemoved", id, new ScanResultRemovedMessage(Guid.NewGuid(), id));
            return true;
        }

        public Dictionary<string, byte[]> GetReports(Guid projectId, Guid scanId)
        {
            lock (_lock)
            {
                return _scans.TryGetValue(scanId, out var scan) && scan.Project.Project.Id == projectId && !scan.Removed ? scan.Reports : null;
            }
        }

        public List<NotificationEnvelope> GetNotifications(long after)
        {
            lock (_lock)
            {
                return _notifications.Where(x => x.Sequence > after).ToList();
            }
        }

        private async Task RunScanAsync(ScanEntry scan)
        {
            var delay = TimeSpan.FromMilliseconds(_settings.GetValue("StepDelayMilliseconds", 300));

            await Task.Delay(delay);
            if (!Advance(scan, Stage.Initializing))
                return;
            Publish("ScanStarted", scan.Id, new ScanStartedMessage(Guid.NewGuid(), Result(scan, 0)));

            var files = ScannedFiles(scan);
            foreach (var value in new[] { 25, 50, 75 })
            {
                await Task.Delay(delay);
                if (!Advance(scan, Stage.Scanning))
                    return;
                Publish("ScanProgress", scan.Id, new ProgressMessage(Guid.NewGuid(), scan.Id, new ScanProgress { Stage = Stage.Scanning, Value = value }));
            }

            await Task.Delay(delay);
            WriteReports(scan, files);
            if (!Advance(scan, Stage.Completed))
                return;
            scan.Project.LastScanUtc = scan.StartedUtc;
            Publish("ScanCompleted", scan.Id, new ScanResultMessage(Guid.NewGuid(), Result(scan, 100)));
        }

        private bool Advance(ScanEntry scan, Stage stage)
        {
            lock (_lock)
            {
                if (scan.Removed)
                    return false;

                scan.Stage = stage;
                return true;
            }
        }

        private static ScanResult Result(ScanEntry scan, int value) =>
            new ScanResult { Id = scan.Id, Progress = new ScanProgress { Stage = scan.Stage, Value = value } };

        /// <summary>
        /// The project's source files outside .git; an incremental scan takes only those changed
        /// since the project's last completed scan.
        /// </summary>
        private static List<FileInfo> ScannedFiles(ScanEntry scan)
        {
            var folder = scan.Project.SourcesFolder;
            if (folder == null || !Directory.Exists(folder))
                return new List<FileInfo>();

            var since = scan.Type == ScanType.Incremental ? scan.Project.LastScanUtc : null;
            return new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories)
                .Where(file => !Path.GetRelativePath(folder, file.FullName).Split(Path.DirectorySeparatorChar).Contains(".git"))
                .Where(file => since == null || file.LastWriteTimeUtc > since)
                .OrderBy(file => file.FullName, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// One report per format in "--reports" (e.g. "HTML|JSON"), kept only when
        /// "--save-reports-on-server" is set; a Summary report type leaves out the file list.
        /// </summary>
        private static void WriteReports(ScanEntry scan, List<FileInfo> files)
        {
            if (!scan.Parameters.TryGetValue("--save-reports-on-server", out var save) || !bool.TryParse(save, out var saveReports) || !saveReports ||
                !scan.Parameters.TryGetValue("--reports", out var formats))
                return;

            var reportType = scan.Parameters.TryGetValue("--report-type", out var type) ? type : "Detailed";
            var detailed = !string.Equals(reportType, "Summary", StringComparison.OrdinalIgnoreCase);
            var data = new Dictionary<string, object>
            {
                ["Project"] = scan.Project.Project.Name,
                ["ScanId"] = scan.Id,
                ["ScanType"] = scan.Type.ToString(),
                ["ReportType"] = reportType,
                ["FilesScanned"] = files.Count,
                ["BytesScanned"] = files.Sum(file => file.Length),
                ["Patterns"] = scan.Project.Settings?.PmPatterns ?? new List<string>()
            };
            if (detailed)
                data["Files"] = files.Select(file => new { Path = Path.GetRelativePath(scan.Project.SourcesFolder, file.FullName), Bytes = file.Length }).ToList();

            foreach (var format in formats.Split('|', ',', ';').Select(x => x.Trim().ToLowerInvariant()).Where(x => x.Length > 0).Distinct())
            {
                string text;
                if (format == "json")
                {
                    text = JsonConvert.SerializeObject(data, Formatting.Indented);
                }
                else if (format == "html")
                {
                    var rows = data.Select(pair => $"<tr><th>{pair.Key}</th><td>{WebUtility.HtmlEncode(Plain(pair.Value))}</td></tr>");
                    text = $"<html><body><h1>Scan report: {WebUtility.HtmlEncode(scan.Project.Project.Name)}</h1><table>{string.Join("", rows)}</table></body></html>";
                }
                else
                {
                    text = string.Join(Environment.NewLine, data.Select(pair => $"{pair.Key}: {Plain(pair.Value)}"));
                }
                scan.Reports["report." + format] = Encoding.UTF8.GetBytes(text);
            }
        }

        private static string Plain(object value) =>
            value is string || !(value is System.Collections.IEnumerable items) ? Convert.ToString(value) : JsonConvert.SerializeObject(items);

        private void Publish(string eventName, Guid id, BroadcastMessage message)
        {
            lock (_lock)
            {
                _notifications.Add(new NotificationEnvelope { Sequence = _notifications.Count + 1, EventName = eventName, Id = id, Payload = JsonConvert.SerializeObject(message) });
            }
        }

        #endregion
    }
}
