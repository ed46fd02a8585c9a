using System;
using System.IO;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("AiAssistantLite.Tests.OwnUserFoldersTestFramework", "AiAssistantLite.Tests")]

namespace AiAssistantLite.Tests
{
    /// <summary>
    /// xunit's own test framework, made before any test runs: it gives the tests their own user
    /// folders first. A module initializer did that too late under Mono, racing with the first
    /// tests that xunit starts in parallel.
    /// </summary>
    public sealed class OwnUserFoldersTestFramework : XunitTestFramework
    {
        public OwnUserFoldersTestFramework(IMessageSink messageSink)
            : base(messageSink)
        {
            TestEnvironment.UseOwnUserFolders();
        }
    }

    internal static class TestEnvironment
    {
        /// <summary>
        /// Under Mono the per-user folders (update state, diagnostics, device token, trusted
        /// certificates) follow XDG_DATA_HOME and XDG_CONFIG_HOME: the tests get folders of their
        /// own before any of the product's paths is computed, once a process.
        /// </summary>
        internal static void UseOwnUserFolders()
        {
            if (Environment.GetEnvironmentVariable("AiAssistantLite_TestRoot") != null)
            {
                return;
            }

            string root = Path.Combine(Path.GetTempPath(), "AiAssistantLite.Tests." + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("AiAssistantLite_TestRoot", root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        }

        internal static string LocalData(params string[] parts)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            foreach (string part in parts)
            {
                path = Path.Combine(path, part);
            }

            return path;
        }
    }
}
