/*
 * Starts the backend server as a child dotnet process for the test collection, captures its
 * console output, and answers the tests' waits by matching that output. The constructor blocks
 * until the server prints its certificate path and accepts connections, then trusts the
 * certificate before any test runs. WaitForOutput and WaitForCode poll the captured lines, and
 * Dispose kills the process when the collection ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace AiAssistantLite.Tests
{
    /// <summary>
    /// Starts the server stand-in (stubs/Backend) on the loopback port that the tests' own
    /// BackendApiBaseUrl names, with an update channel folder, and makes this process trust its
    /// certificate as `cert-sync --user` does for a user.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        /// <summary>
        /// The server is started on this address, so it must match the base address the client
        /// reads from the test configuration.
        /// </summary>
        internal const string BaseUrl = "https://localhost:47443/";
        private readonly Process server;
        /// <summary>
        /// The output thread fills this list while tests read it, so every access locks it.
        /// </summary>
        private readonly List<string> output = new List<string>();

        public BackendFixture()
        {
            // A unique temporary folder for each run, passed to the server as its update folder.
            UpdatesDirectory = Path.Combine(Path.GetTempPath(), "AiAssistantLite.Updates." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(UpdatesDirectory);
            // The server assembly's path comes from the BackendAssembly metadata attribute; Single
            // throws unless exactly one such attribute exists.
            string backendAssembly = typeof(BackendFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(attribute => attribute.Key == "BackendAssembly").Value;
            server = Process.Start(new ProcessStartInfo(
                "dotnet",
                "\"" + backendAssembly + "\" --urls " + BaseUrl.TrimEnd('/') + " --updates \"" + UpdatesDirectory + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            server.OutputDataReceived += (sender, args) =>
            {
                lock (output)
                {
                    // The null line that arrives when the stream ends is stored as empty.
                    output.Add(args.Data ?? string.Empty);
                }
            };
            server.BeginOutputReadLine();

            // Waits for the certificate path line and then for the port, so the certificate is
            // trusted only once the server is up.
            string pemPath = WaitForOutput(@"^Certyfikat: (.+)$");
            WaitForPort();
            using (Process certSync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + pemPath + "\"") { UseShellExecute = false }))
            {
                certSync.WaitForExit();
            }
        }

        internal string UpdatesDirectory { get; private set; }

        /// <summary>
        /// The e-mail code that the stand-in printed for this challenge.
        /// </summary>
        internal string WaitForCode(BackendEmailChallengeResponse challenge)
        {
            // The challenge id ties the printed six-digit code to the right request when several
            // sign-ins have run.
            return WaitForOutput(@"^Kod weryfikacyjny dla .+: (\d{6}) \(wyzwanie " + challenge.ChallengeId + @"\)$");
        }

        internal string WaitForOutput(string pattern)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.Elapsed < TimeSpan.FromSeconds(15))
            {
                lock (output)
                {
                    // The latest matching line wins, so a repeated message yields its newest
                    // value.
                    Match match = output.Select(line => Regex.Match(line, pattern, RegexOptions.IgnoreCase)).LastOrDefault(m => m.Success);
                    if (match != null)
                    {
                        // Returns the first capture group when the pattern has one, otherwise the
                        // whole match.
                        return match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
                    }
                }

                Thread.Sleep(100);
            }

            // After 15 seconds of polling every 100 ms, fails with all captured output in the
            // message.
            throw new TimeoutException("The server stand-in printed no line like " + pattern + ":\n" + string.Join("\n", output));
        }

        private static void WaitForPort()
        {
            Uri uri = new Uri(BaseUrl);
            // Up to 100 attempts 200 ms apart, about 20 seconds; if none connects it returns
            // anyway.
            for (int attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    using (TcpClient client = new TcpClient(uri.Host, uri.Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException when the process has already exited, and
                // that is ignored.
                server.Kill();
            }
            catch (InvalidOperationException)
            {
            }

            server.Dispose();
        }
    }

    /// <summary>
    /// Binds the collection name to one shared fixture, so the server starts once for all tests in
    /// the collection.
    /// </summary>
    [CollectionDefinition("Backend")]
    public sealed class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }
}
