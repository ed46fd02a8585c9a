/*
 * Tests UpdateManifestValidator.TryValidate. It checks a version, an installer URL, a SHA-256
 * string and an expected path prefix in a fixed order and reports only the first failure.
 */
using System;
using AiAssistantLite.Shared;
using Xunit;

namespace AiAssistantLite.Tests
{
    public sealed class UpdateManifestValidatorTests
    {
        /// <summary>
        /// The value mixes upper and lower case in 64 characters, so its passing shows the hex
        /// check accepts either case.
        /// </summary>
        private const string Sha256 = "0123456789abcdef0123456789ABCDEF0123456789abcdef0123456789abcdef";

        [Fact]
        public void ValidManifestGivesItsVersion()
        {
            Version version;
            string error;
            Assert.True(UpdateManifestValidator.TryValidate(
                "1.2.3", "https://aiassistantlite.example/download/setup-1.2.3.msi", Sha256, "/download/", out version, out error));
            Assert.Equal(new Version(1, 2, 3), version);
            Assert.Null(error);
        }

        /// <summary>
        /// Each row passes every check before the one it breaks, so the expected message also pins
        /// the order: version, empty URL, absolute URI, HTTPS, host, path prefix, query string,
        /// then the hash. A host that only begins with the expected name fails. An encoded
        /// backslash path climbing out of the directory fails the prefix check.
        /// </summary>
        [Theory]
        [InlineData("1.x", "https://aiassistantlite.example/download/a.msi", Sha256, "Version is not a valid .NET Version.")]
        [InlineData("1.2", " ", Sha256, "MsiUrl is empty.")]
        [InlineData("1.2", "download/a.msi", Sha256, "MsiUrl is not an absolute URI.")]
        [InlineData("1.2", "http://aiassistantlite.example/download/a.msi", Sha256, "MsiUrl must use HTTPS.")]
        [InlineData("1.2", "https://aiassistantlite.example.evil/download/a.msi", Sha256, "MsiUrl host is not aiassistantlite.example.")]
        [InlineData("1.2", "https://aiassistantlite.example/other/a.msi", Sha256, "MsiUrl path is not from the expected update directory.")]
        [InlineData("1.2", "https://aiassistantlite.example/download/%5C..%5Ca.msi", Sha256, "MsiUrl path is not from the expected update directory.")]
        [InlineData("1.2", "https://aiassistantlite.example/download/a.msi?file=a.msi", Sha256, "MsiUrl query string is not allowed.")]
        [InlineData("1.2", "https://aiassistantlite.example/download/a.msi", "", "Sha256 is empty.")]
        [InlineData("1.2", "https://aiassistantlite.example/download/a.msi", "0123456789abcdefg", "Sha256 must be 64 hexadecimal characters.")]
        public void FirstFailingCheckIsReported(string version, string msiUrl, string sha256, string expectedError)
        {
            Version parsed;
            string error;
            Assert.False(UpdateManifestValidator.TryValidate(version, msiUrl, sha256, "/download/", out parsed, out error));
            Assert.Equal(expectedError, error);
        }
    }
}
