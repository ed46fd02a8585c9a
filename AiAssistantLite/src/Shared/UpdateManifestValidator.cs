/*
 * Checks the three fields of an update manifest before the update is used. The version must parse,
 * and the installer URL must be an absolute HTTPS address on one fixed host, under a caller-given
 * path prefix, with at most a restricted query string. The hash must be 64 hex digits. TryValidate
 * runs the checks in a fixed order and reports the first failure as a message, while the private
 * helpers each decide one URL part.
 */
using System;
using System.Net;

namespace AiAssistantLite.Shared
{
    internal static class UpdateManifestValidator
    {
        /// <summary>
        /// Returns true only when every check passes; on false, error holds the message of the
        /// first failed check and the later checks are not run.
        /// </summary>
        public static bool TryValidate(
            string version,
            string msiUrl,
            string sha256,
            string expectedPathPrefix,
            out Version manifestVersion,
            out string error)
        {
            manifestVersion = null;
            error = null;

            // Version.TryParse needs two to four numeric parts, so "1.4.2" passes while
            // "1.4.2-beta" or "v1.4" fail; on failure manifestVersion stays null.
            if (!Version.TryParse(version, out manifestVersion))
            {
                error = "Version is not a valid .NET Version.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(msiUrl))
            {
                error = "MsiUrl is empty.";
                return false;
            }

            Uri uri;
            if (!Uri.TryCreate(msiUrl, UriKind.Absolute, out uri))
            {
                error = "MsiUrl is not an absolute URI.";
                return false;
            }

            // Uri stores the scheme in lower case, so this ordinal comparison also accepts an
            // input written as HTTPS.
            if (uri.Scheme != Uri.UriSchemeHttps)
            {
                error = "MsiUrl must use HTTPS.";
                return false;
            }

            if (!string.Equals(uri.Host, "aiassistantlite.example", StringComparison.OrdinalIgnoreCase))
            {
                error = "MsiUrl host is not aiassistantlite.example.";
                return false;
            }

            if (!IsAllowedPath(uri.AbsolutePath, expectedPathPrefix))
            {
                error = "MsiUrl path is not from the expected update directory.";
                return false;
            }

            if (!IsAllowedQueryString(uri.Query))
            {
                error = "MsiUrl query string is not allowed.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(sha256))
            {
                error = "Sha256 is empty.";
                return false;
            }

            if (!IsValidSha256(sha256))
            {
                error = "Sha256 must be 64 hexadecimal characters.";
                return false;
            }

            return true;
        }

        private static bool IsAllowedPath(string path, string expectedPathPrefix)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            // Uri already collapses literal dot segments in AbsolutePath, so these checks run on
            // the percent-decoded form to catch encoded traversal, backslashes and doubled
            // slashes.
            string decodedPath = WebUtility.UrlDecode(path);
            if (decodedPath.Contains("/../") ||
                decodedPath.Contains("\\..") ||
                decodedPath.Contains("\\") ||
                decodedPath.Contains("//"))
            {
                return false;
            }

            // The prefix test uses the undecoded path and ignores case: "/download/app-1.4.2.msi"
            // passes with the prefix "/download/".
            return path.StartsWith(expectedPathPrefix, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsAllowedQueryString(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return true;
            }

            // A non-empty query must look like "?name.msi" and may hold only letters, digits and ?
            // - _ . so "?setup-1.4.msi" passes and "?file=a.msi" fails on the equals sign.
            if (!query.StartsWith("?", StringComparison.Ordinal) ||
                !query.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            foreach (char c in query)
            {
                if (char.IsLetterOrDigit(c))
                {
                    continue;
                }

                if (c == '?' || c == '-' || c == '_' || c == '.')
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts upper, lower or mixed-case hex. It is reached after the null or whitespace check
        /// in TryValidate, and from the updater's ChecksumVerifier with a manifest value that
        /// TryValidate has already passed, so value is not null here.
        /// </summary>
        internal static bool IsValidSha256(string value)
        {
            // 64 characters are the 32 bytes of a SHA-256 digest written as two hex digits each.
            if (value.Length != 64)
            {
                return false;
            }

            foreach (char c in value)
            {
                bool isDigit = c >= '0' && c <= '9';
                bool isLowerHex = c >= 'a' && c <= 'f';
                bool isUpperHex = c >= 'A' && c <= 'F';
                if (!isDigit && !isLowerHex && !isUpperHex)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
