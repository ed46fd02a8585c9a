/*
 * Tests the updater's download, checksum and pending-manifest pieces against the shared backend
 * fixture, which serves files placed in its updates directory. Each test instance gets its own
 * temporary folder, so files from one test never meet another's.
 */
extern alias Updater;

using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using Updater::AiAssistantLite.Updater;
using Xunit;

namespace AiAssistantLite.Tests
{
    /// <summary>
    /// Joins the Backend collection to share one BackendFixture; xUnit does not run tests of the
    /// same collection in parallel.
    /// </summary>
    [Collection("Backend")]
    public sealed class UpdaterTests
    {
        private readonly BackendFixture backend;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "AiAssistantLite.Updater." + Guid.NewGuid().ToString("N"));

        public UpdaterTests(BackendFixture backend)
        {
            this.backend = backend;
            Directory.CreateDirectory(folder);
        }

        [Fact]
        public void DownloadWritesThePackageWholeAndItsChecksumMatches()
        {
            // A fixed seed gives the same 300000 bytes on every run.
            byte[] package = new byte[300000];
            new Random(7).NextBytes(package);
            File.WriteAllBytes(Path.Combine(backend.UpdatesDirectory, "setup-2.0.msi"), package);
            string msiPath = Path.Combine(folder, UpdaterPaths.DownloadedMsiFileName);
            // An existing file at the target shows that the download replaces it whole rather than
            // keeping old bytes.
            File.WriteAllText(msiPath, "previous installer");

            MsiDownloadResult result;
            using (HttpClient http = new HttpClient())
            {
                result = new MsiDownloader(null).Download(http, BackendFixture.BaseUrl + "download/setup-2.0.msi", msiPath, Path.Combine(folder, "pending-update.json"));
            }

            Assert.True(result.Success);
            Assert.Equal(package, File.ReadAllBytes(msiPath));
            // No partial ".download" file may remain next to the installer after success.
            Assert.False(File.Exists(msiPath + ".download"));
            string sha256;
            using (SHA256 sha = SHA256.Create())
            {
                // BitConverter gives upper-case pairs separated by dashes; removing the dashes
                // leaves 64 upper-case hex characters.
                sha256 = BitConverter.ToString(sha.ComputeHash(package)).Replace("-", string.Empty);
            }

            Assert.True(ChecksumVerifier.MatchesSha256(msiPath, sha256));
            Assert.False(ChecksumVerifier.MatchesSha256(msiPath, new string('0', 64)));
            // A hash one character short (63) must not match, even though it is a suffix of the
            // right one.
            Assert.False(ChecksumVerifier.MatchesSha256(msiPath, sha256.Substring(1)));
        }

        [Fact]
        public void MissingPackageRemovesThePendingFileWithExitCodeThree()
        {
            string pendingPath = Path.Combine(folder, "pending-update.json");
            File.WriteAllText(pendingPath, "{}");

            MsiDownloadResult result;
            using (HttpClient http = new HttpClient())
            {
                result = new MsiDownloader(null).Download(http, BackendFixture.BaseUrl + "download/missing.msi", Path.Combine(folder, "a.msi"), pendingPath);
            }

            Assert.False(result.Success);
            // A 404 from the server gives exit code 3 and a message naming the status, and it
            // removes the pending manifest.
            Assert.Equal(3, result.ExitCode);
            Assert.Contains("404", result.UserMessage);
            Assert.False(File.Exists(pendingPath));
        }

        [Fact]
        public void PendingManifestIsReadAndBrokenJsonGivesNull()
        {
            string pendingPath = Path.Combine(folder, "pending-update.json");
            File.WriteAllText(pendingPath, "{\"version\":\"2.0\",\"msiUrl\":\"https://aiassistantlite.example/download/a.msi\",\"sha256\":\"ab\"}");
            UpdateManifest manifest = PendingManifestReader.Read(pendingPath);
            Assert.Equal("2.0", manifest.Version);
            // The reader does not validate the hash, so a two-character value is returned as
            // stored.
            Assert.Equal("ab", manifest.Sha256);

            File.WriteAllText(pendingPath, "{\"version\":");
            // Truncated JSON gives null, while a missing file throws FileNotFoundException
            // instead.
            Assert.Null(PendingManifestReader.Read(pendingPath));
            Assert.Throws<FileNotFoundException>(() => PendingManifestReader.Read(Path.Combine(folder, "none.json")));
        }
    }
}
