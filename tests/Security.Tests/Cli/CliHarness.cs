/*
 * Test harness that starts the built aisa tool and the stub server through dotnet as child
 * processes. Build finds the solution root by walking up to Security.slnx and maps a project and
 * dll to its bin folder under the same configuration as the test build. Start launches dotnet and
 * gathers both output streams into a caller's StringBuilder under a lock. StubServer picks a free
 * loopback port, starts the server on it and polls until it answers. Aisa wraps one tool process
 * with its own HOME, and the collection definition makes the aisa tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Cli
{
    // aisa holds a machine-wide single-instance mutex, so the tests that start it run one at a time.
    [CollectionDefinition("aisa", DisableParallelization = true)]
    public class AisaCollection
    {
    }

    /// <summary>
    /// Locates the built aisa and stand-in server beside this test build.
    /// </summary>
    internal static class Build
    {
        /// <summary>
        /// BaseDirectory is for example .../bin/Release/net10.0/, whose parent folder name gives
        /// "Release", so the tool and server are taken from the same configuration as the tests.
        /// </summary>
        private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        internal static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // The search walks up from the test output folder. If no Security.slnx is found,
                // dir becomes null past the file system root and the next check throws a
                // NullReferenceException.
                while (!File.Exists(Path.Combine(dir.FullName, "Security.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// For example, Output("AICliShell", "aisa.dll") gives
        /// &lt;root&gt;/AICliShell/bin/&lt;configuration&gt;/net10.0/aisa.dll.
        /// </summary>
        internal static string Output(string project, string dll) => Path.Combine(Root, project, "bin", Configuration, "net10.0", dll);

        /// <summary>
        /// Starts the dll with dotnet; both output streams are read into <paramref name="output"/>
        /// as they come, so a full pipe never blocks the process.
        /// </summary>
        internal static Process Start(string dll, IEnumerable<string> args, StringBuilder output, string home = null)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // ArgumentList passes each argument separately, so a value with spaces such as "not a
            // uri" arrives as one argument without any quoting.
            start.ArgumentList.Add(dll);
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            if (home != null)
                start.Environment["HOME"] = home;

            var process = Process.Start(start);
            // The two streams raise their events on separate threads, so appends share the lock
            // with readers. The null Data that marks the end of a stream adds an empty line.
            DataReceivedEventHandler collect = (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            // Reading starts only after both handlers are attached, so no early line is missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }
    }

    /// <summary>
    /// The stand-in server on a free 127.0.0.1 port, with extra settings on its command line.
    /// </summary>
    internal sealed class StubServer : IDisposable
    {
        private readonly StringBuilder _log = new StringBuilder();
        private readonly Process _process;
        private readonly HttpClient _http = new HttpClient();

        public StubServer(params string[] settings)
        {
            // Port 0 asks the OS for a free port. The listener is stopped at once so the server
            // can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The default delay of 100 ms comes before the caller's settings, so a caller can
            // override it.
            _process = Build.Start(Build.Output("stubs/Server", "EnterpriseServer.dll"), new[] { "--urls", Url, "--Stub:StepDelayMilliseconds=100" }.Concat(settings), _log);
            _http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "test-token");
            // It polls up to 150 times, 200 ms apart (about 30 seconds), and stops early if the
            // server process has exited.
            for (var i = 0; i < 150 && !_process.HasExited; i++)
            {
                try
                {
                    // Wait wraps a refused connection or an error status in an AggregateException.
                    // Any response that succeeds means the server is ready.
                    _http.GetStringAsync(Url + "/api/patterns").Wait();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(200);
                }
            }
            string log;
            lock (_log)
                log = _log.ToString();
            // The server's collected output goes into the exception to show why it did not start.
            throw new TimeoutException("The stand-in server did not start: " + log);
        }

        public string Url { get; }

        public JToken Get(string path) => JToken.Parse(_http.GetStringAsync(Url + path).Result);

        public void Delete(string path) => _http.DeleteAsync(Url + path).Result.EnsureSuccessStatusCode();

        public void Dispose()
        {
            // Kill(true) ends the whole process tree that dotnet started.
            _process.Kill(true);
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// One aisa process with its own HOME; Output holds what it has printed so far.
    /// </summary>
    internal sealed class Aisa
    {
        private readonly StringBuilder _output = new StringBuilder();
        private readonly Process _process;

        public Aisa(string home, params string[] args)
        {
            _process = Build.Start(Build.Output("AICliShell", "aisa.dll"), args, _output, home);
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>
        /// Starts a process and blocks until it exits, using the 90-second default.
        /// </summary>
        public static (int ExitCode, string Output) Run(string home, params string[] args) => new Aisa(home, args).Wait();

        public (int ExitCode, string Output) Wait(int seconds = 90)
        {
            // If the process outlives the timeout, it is killed and the test fails with whatever
            // it has printed so far.
            if (!_process.WaitForExit(seconds * 1000))
            {
                _process.Kill(true);
                throw new TimeoutException("aisa did not exit: " + Output);
            }
            // After the timed wait succeeds, the wait with no timeout also waits until the
            // redirected output has been fully read, so Output is complete.
            _process.WaitForExit();
            return (_process.ExitCode, Output);
        }

        public void WaitFor(string text)
        {
            // It polls up to 300 times, 100 ms apart (about 30 seconds). The Assert.Contains after
            // the loop then fails with the full output if the text never appeared.
            for (var i = 0; i < 300 && !Output.Contains(text); i++)
                Thread.Sleep(100);
            Assert.Contains(text, Output);
        }
    }
}
