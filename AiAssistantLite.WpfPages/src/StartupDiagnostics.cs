/*
 * Records startup and runtime events as one tab-separated line each in
 * LocalApplicationData\AiAssistantLite\diagnostics\startup.log. Each line is built on the caller's
 * thread and written from a thread-pool work item, and all file access goes through one lock. Once
 * the file passes 256 KiB it is reset to a single rotation marker before the next append.
 * ReadRecentRecords parses the newest lines into records that keep the event name, timings, a
 * short error type and a SHA-256 hash of the raw line, but no message text. The background
 * uploader sends the latest 200 such records through the backend client using a stored device
 * session. Every step swallows its own failures so logging cannot break the app.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AiAssistantLite
{
    public static class StartupDiagnosticsBackgroundUploader
    {
        /// <summary>
        /// Skips the upload when there are no records or the client cannot be configured, and logs
        /// which case occurred. Cancellation ends the method silently, while any other failure is
        /// logged as an event rather than thrown.
        /// </summary>
        public static async Task UploadAsync(string appVersion, CancellationToken cancellationToken)
        {
            try
            {
                IReadOnlyList<StartupDiagnostics.StartupDiagnosticRecord> records =
                    StartupDiagnostics.ReadRecentRecords(200);
                if (records.Count == 0)
                {
                    StartupDiagnostics.LogEvent("Backend_StartupDiagnostics_AutoUpload_Skipped_NoRecords");
                    return;
                }

                BackendApiClient client = BackendApiClient.CreateFromConfiguration();
                if (client == null)
                {
                    StartupDiagnostics.LogEvent("Backend_StartupDiagnostics_AutoUpload_Skipped_NoConfiguration");
                    return;
                }

                // A false result is logged as the no-session case, so the bool is read as whether
                // a stored device session allowed the upload.
                bool uploaded = await client.TryUploadDiagnosticsWithStoredDeviceSessionAsync(
                        appVersion,
                        records,
                        cancellationToken)
                    .ConfigureAwait(false);
                StartupDiagnostics.LogEvent(uploaded
                    ? "Backend_StartupDiagnostics_AutoUpload_Succeeded"
                    : "Backend_StartupDiagnostics_AutoUpload_Skipped_NoSession");
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                StartupDiagnostics.LogException("Backend_StartupDiagnostics_AutoUpload_Failed", exception);
            }
        }
    }

    internal static class StartupDiagnostics
    {
        /// <summary>
        /// This is 256 × 1024 bytes. RotateIfNeeded checks it before each append, so the file can
        /// grow past it by one line.
        /// </summary>
        private const long MaxLogBytes = 262144L;
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Starts when the class is first used, so sessionMs counts milliseconds since then rather
        /// than since process start.
        /// </summary>
        private static readonly Stopwatch SessionClock = Stopwatch.StartNew();
        private static readonly string LogDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AiAssistantLite",
            "diagnostics");
        private static readonly string LogPath = Path.Combine(LogDirectory, "startup.log");

        internal static void LogEvent(string eventName)
        {
            QueueWrite(eventName, null);
        }

        internal static void LogDuration(string eventName, Stopwatch stopwatch)
        {
            QueueWrite(eventName, stopwatch == null ? (long?)null : stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// The detail is the exception type name and message joined by a colon, for example
        /// "IOException: ...". A null exception produces an empty detail.
        /// </summary>
        internal static void LogException(string eventName, Exception exception)
        {
            try
            {
                string detail = exception == null
                    ? string.Empty
                    : exception.GetType().Name + ": " + exception.Message;
                QueueWrite(eventName, null, detail);
            }
            catch
            {
            }
        }

        internal static IReadOnlyList<StartupDiagnosticRecord> ReadRecentRecords(int maxRecords)
        {
            List<StartupDiagnosticRecord> records = new List<StartupDiagnosticRecord>();
            try
            {
                if (maxRecords <= 0 || !File.Exists(LogPath))
                {
                    return records;
                }

                string[] lines;
                // Reading under the same lock as WriteLine means the file is never read halfway
                // through an append or rotation.
                lock (SyncRoot)
                {
                    lines = File.ReadAllLines(LogPath, Encoding.UTF8);
                }

                int firstLine = Math.Max(0, lines.Length - maxRecords);
                for (int index = firstLine; index < lines.Length; index++)
                {
                    StartupDiagnosticRecord record;
                    if (TryParseRecord(lines[index], out record))
                    {
                        records.Add(record);
                    }
                }
            }
            catch
            {
            }

            return records;
        }

        private static void QueueWrite(string eventName, long? durationMs)
        {
            QueueWrite(eventName, durationMs, string.Empty);
        }

        private static void QueueWrite(string eventName, long? durationMs, string detail)
        {
            try
            {
                string line = BuildLine(eventName, durationMs, detail);
                // The line is built, timestamp included, before queueing, so the time reflects
                // when the event was logged rather than when it was written.
                ThreadPool.QueueUserWorkItem(delegate { WriteLine(line); });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Immutable view of one parsed log line. It holds no detail text, only the error type
        /// taken from it and a hash of the whole line.
        /// </summary>
        internal sealed class StartupDiagnosticRecord
        {
            public StartupDiagnosticRecord(
                DateTime? eventUtc,
                string eventName,
                int? durationMs,
                int? sessionMs,
                string errorType,
                string logLineHash)
            {
                EventUtc = eventUtc;
                EventName = eventName;
                DurationMs = durationMs;
                SessionMs = sessionMs;
                ErrorType = errorType;
                LogLineHash = logLineHash;
            }

            public DateTime? EventUtc { get; private set; }
            public string EventName { get; private set; }
            public int? DurationMs { get; private set; }
            public int? SessionMs { get; private set; }
            public string ErrorType { get; private set; }
            public string LogLineHash { get; private set; }
        }

        /// <summary>
        /// Produces a line such as "&lt;UTC round-trip
        /// time&gt;\tevent=App_Start\tdurationMs=\tsessionMs=1530\tdetail=". An empty durationMs
        /// means no stopwatch was supplied.
        /// </summary>
        private static string BuildLine(string eventName, long? durationMs, string detail)
        {
            string safeEventName = SanitizeEventName(eventName);
            string durationText = durationMs.HasValue
                ? durationMs.Value.ToString(CultureInfo.InvariantCulture)
                : string.Empty;
            string safeDetail = SanitizeDetail(detail);
            return DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)
                + "\tevent=" + safeEventName
                + "\tdurationMs=" + durationText
                + "\tsessionMs="
                + SessionClock.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture)
                + "\tdetail=" + safeDetail
                + Environment.NewLine;
        }

        /// <summary>
        /// Keeps only letters, digits, underscore, hyphen and dot. It therefore never returns an
        /// empty or blank value: "a b!" becomes "ab", and "!!" becomes "Unknown".
        /// </summary>
        private static string SanitizeEventName(string eventName)
        {
            if (string.IsNullOrWhiteSpace(eventName))
            {
                return "Unknown";
            }

            StringBuilder builder = new StringBuilder(eventName.Length);
            foreach (char character in eventName)
            {
                if (char.IsLetterOrDigit(character) || character == '_' || character == '-' || character == '.')
                {
                    builder.Append(character);
                }
            }

            return builder.Length == 0 ? "Unknown" : builder.ToString();
        }

        private static string SanitizeDetail(string detail)
        {
            if (string.IsNullOrWhiteSpace(detail))
            {
                return string.Empty;
            }

            // Tabs and line breaks become spaces so the detail stays inside one field of one line.
            // The result is then cut to 500 characters.
            string cleaned = detail
                .Replace('\r', ' ')
                .Replace('\n', ' ')
                .Replace('\t', ' ')
                .Trim();

            return cleaned.Length <= 500 ? cleaned : cleaned.Substring(0, 500);
        }

        private static bool TryParseRecord(string line, out StartupDiagnosticRecord record)
        {
            record = null;
            try
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    return false;
                }

                string[] fields = line.Split('\t');
                if (fields.Length == 0)
                {
                    return false;
                }

                DateTime eventUtc;
                DateTime? parsedEventUtc = null;
                // The first field should be the timestamp. If it fails to parse, the record is
                // still kept with a null EventUtc.
                if (DateTime.TryParse(
                    fields[0],
                    null,
                    DateTimeStyles.RoundtripKind,
                    out eventUtc))
                {
                    parsedEventUtc = eventUtc.ToUniversalTime();
                }

                string eventName = null;
                int? durationMs = null;
                int? sessionMs = null;
                string detail = null;

                for (int index = 1; index < fields.Length; index++)
                {
                    // The split happens at the first '=', so a value may itself contain '='. A
                    // field with no '=' or with an empty key is ignored.
                    int separator = fields[index].IndexOf('=');
                    if (separator <= 0)
                    {
                        continue;
                    }

                    string key = fields[index].Substring(0, separator);
                    string value = fields[index].Substring(separator + 1);
                    if (string.Equals(key, "event", StringComparison.OrdinalIgnoreCase))
                    {
                        eventName = SanitizeEventName(value);
                    }
                    else if (string.Equals(key, "durationMs", StringComparison.OrdinalIgnoreCase))
                    {
                        durationMs = ParseNonNegativeInt(value);
                    }
                    else if (string.Equals(key, "sessionMs", StringComparison.OrdinalIgnoreCase))
                    {
                        sessionMs = ParseNonNegativeInt(value);
                    }
                    else if (string.Equals(key, "detail", StringComparison.OrdinalIgnoreCase))
                    {
                        detail = SanitizeDetail(value);
                    }
                }

                // SanitizeEventName never returns blank, so this only rejects lines with no event
                // field at all.
                if (string.IsNullOrWhiteSpace(eventName))
                {
                    return false;
                }

                record = new StartupDiagnosticRecord(
                    parsedEventUtc,
                    eventName,
                    durationMs,
                    sessionMs,
                    ExtractErrorType(detail),
                    ComputeSha256Hex(line));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// NumberStyles.None accepts digits only, with no sign or spaces. A value above
        /// int.MaxValue fails to parse and becomes null, as does any negative value.
        /// </summary>
        private static int? ParseNonNegativeInt(string value)
        {
            int parsed;
            return !string.IsNullOrWhiteSpace(value)
                && int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out parsed)
                && parsed >= 0
                    ? parsed
                    : (int?)null;
        }

        /// <summary>
        /// Takes the text before the first colon as the type. "IOException: disk" gives
        /// "IOException". A detail starting with ':' is sanitized whole, so ": x" gives "x".
        /// </summary>
        private static string ExtractErrorType(string detail)
        {
            if (string.IsNullOrWhiteSpace(detail))
            {
                return null;
            }

            int typeSeparator = detail.IndexOf(':');
            string candidate = typeSeparator > 0
                ? detail.Substring(0, typeSeparator)
                : detail;
            candidate = SanitizeEventName(candidate);
            return string.IsNullOrWhiteSpace(candidate) ? null : candidate;
        }

        /// <summary>
        /// A SHA-256 hash is 32 bytes, which becomes 64 lowercase hex characters. The same line
        /// always yields the same hash.
        /// </summary>
        private static string ComputeSha256Hex(string value)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte hashByte in hash)
                {
                    builder.Append(hashByte.ToString("x2", CultureInfo.InvariantCulture));
                }

                return builder.ToString();
            }
        }

        private static void WriteLine(string line)
        {
            try
            {
                lock (SyncRoot)
                {
                    // The folder is created on every write, so the log recovers if the directory
                    // is deleted while the app runs.
                    Directory.CreateDirectory(LogDirectory);
                    RotateIfNeeded();
                    File.AppendAllText(LogPath, line, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }

        private static void RotateIfNeeded()
        {
            try
            {
                if (!File.Exists(LogPath))
                {
                    return;
                }

                FileInfo info = new FileInfo(LogPath);
                if (info.Length <= MaxLogBytes)
                {
                    return;
                }

                // Rotation discards all previous content and starts the file with this marker
                // line. The marker has no detail field, which TryParseRecord tolerates.
                string rotated = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)
                    + "\tevent=LogRotated"
                    + "\tdurationMs="
                    + "\tsessionMs="
                    + SessionClock.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture)
                    + Environment.NewLine;
                File.WriteAllText(LogPath, rotated, Encoding.UTF8);
            }
            catch
            {
            }
        }
    }
}
