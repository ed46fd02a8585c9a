using System;
using System.IO;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace AiAssistantLite.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Under Mono the per-user folders (update state, diagnostics, device token, trusted
        /// certificates) follow XDG_DATA_HOME and XDG_CONFIG_HOME: the tests get folders of their
        /// own before any of the product's paths is computed.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnUserFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "AiAssistantLite.Tests." + Guid.NewGuid().ToString("N"));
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
