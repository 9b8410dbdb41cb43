/*
 * Starts the logbook service as a child `dotnet` process on a loopback port. It gathers every line
 * the service writes to standard output and error into one shared list, and the constructor
 * returns only once the service answers HTTP. The constructor picks a port with FreePort, finds
 * the built DLL with ServerDll, attaches both output handlers before starting the asynchronous
 * reads, and then polls with WaitUntilAnswering. Tests read the output through Lines or
 * WaitForLine, which lock the same list the handlers append to. xUnit creates one instance for the
 * "server" collection and disposes it after that collection's tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TelbeTra.Tests
{
    /// <summary>
    /// Runs the stand-in logbook service (stubs/LogbookService, built by the test project's
    /// reference) in its own process on a free port and collects the lines it prints.
    /// </summary>
    public class LogbookServer : IDisposable
    {
        /// <summary>
        /// The child process. Dispose kills and releases it, and so does WaitUntilAnswering when
        /// the service never answers.
        /// </summary>
        readonly Process process;
        /// <summary>
        /// Lines from both streams in arrival order. Every access locks this list, because the
        /// handlers append on other threads while tests read.
        /// </summary>
        readonly List<string> lines = new List<string>();

        public string BaseUrl { get; }

        public LogbookServer()
        {
            var port = FreePort();
            // BaseUrl adds the /api/ prefix that requests use, while --urls below gives the
            // process only the bare origin.
            BaseUrl = $"http://127.0.0.1:{port}/api/";
            // UseShellExecute must be false for the redirections to work. ArgumentList passes each
            // item as its own argument, so a DLL path containing spaces stays whole.
            process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { ServerDll(), "--urls", $"http://127.0.0.1:{port}" },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            // A null Data marks the end of the stream, so it is not stored as a line.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            // Reading starts only after both handlers are attached, so no early line is missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // If the service never answers, this call disposes the process and throws, so no
            // half-started server is returned.
            WaitUntilAnswering();
        }

        public string[] Lines
        {
            // Returns a copy taken under the lock, so callers can enumerate it while new lines
            // keep arriving.
            get { lock (lines) return lines.ToArray(); }
        }

        /// <summary>
        /// The first printed line containing all the parts, waiting a little for it: the reply can
        /// reach the client before the line reaches this process. Null if none comes.
        /// </summary>
        public string WaitForLine(params string[] parts)
        {
            // Polls every 20 ms for up to five seconds. The do-loop runs its body at least once,
            // so a line already collected is returned without sleeping.
            var until = DateTime.UtcNow.AddSeconds(5);
            do
            {
                // Contains is ordinal and case-sensitive. With no parts at all, All is true and
                // the first line collected matches.
                var line = Lines.FirstOrDefault(l => parts.All(l.Contains));
                if (line != null)
                    return line;
                Thread.Sleep(20);
            } while (DateTime.UtcNow < until);
            return null;
        }

        public void Dispose()
        {
            // Only a process that is still running is killed, together with any processes it
            // started.
            if (!process.HasExited)
                process.Kill(entireProcessTree: true);
            // Waiting without a timeout also lets the asynchronous readers take in the last output
            // before the handle is disposed.
            process.WaitForExit();
            process.Dispose();
        }

        // The server's output folder mirrors this one: tests/TelbeTra.Tests/bin/<config>/<tfm>/ gives
        // stubs/LogbookService/bin/<config>/<tfm>/.
        static string ServerDll()
        {
            // Walks up from the test output folder to the first folder holding TelbeTra.sln and
            // treats that folder as the repository root.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (root != null && !File.Exists(Path.Combine(root.FullName, "TelbeTra.sln")))
                root = root.Parent;
            if (root == null)
                throw new InvalidOperationException("TelbeTra.sln not found above " + AppContext.BaseDirectory);
            var output = Path.GetRelativePath(Path.Combine(root.FullName, "tests", "TelbeTra.Tests"), AppContext.BaseDirectory);
            var dll = Path.Combine(root.FullName, "stubs", "LogbookService", output, "LogbookService.dll");
            // Fails with the exact path that was looked for, rather than leaving dotnet to fail on
            // a missing file.
            if (!File.Exists(dll))
                throw new InvalidOperationException("Stand-in server not built: " + dll);
            return dll;
        }

        /// <summary>
        /// Binding port 0 makes the OS choose an unused loopback port. The number is read back and
        /// the listener stopped, so the service can bind that port.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void WaitUntilAnswering()
        {
            // Each request is cut off after two seconds, within 30 seconds overall. The loop also
            // ends as soon as the process exits.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            var until = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < until && !process.HasExited)
            {
                try
                {
                    // Any answer will do; without a key it is a refusal.
                    http.GetAsync(BaseUrl + "EventType").Result.Dispose();
                    return;
                }
                catch (AggregateException)
                {
                    // A refused connection or a request timeout reaches Result as an
                    // AggregateException, so the request is retried after 100 ms.
                    Thread.Sleep(100);
                }
            }
            // The process is disposed before throwing, because a constructor that throws leaves no
            // instance for xUnit to dispose. The collected lines go into the message to show why
            // the service did not start.
            Dispose();
            throw new InvalidOperationException("Stand-in server did not answer at " + BaseUrl + ":\n" + string.Join("\n", Lines));
        }
    }

    /// <summary>
    /// Tests marked with [Collection("server")] share one LogbookServer and do not run in parallel
    /// with one another.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<LogbookServer>
    {
    }
}
