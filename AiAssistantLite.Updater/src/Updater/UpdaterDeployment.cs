/*
 * Support types for the updater run: the log and download locations, reading the pending manifest
 * JSON, polling until no Outlook process remains, downloading the MSI into a side file that is
 * renamed only after a full copy, and checking a file's SHA-256. HTTP error statuses come back as
 * MsiDownloadResult values, while I/O and network errors reach the caller as exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Net;

namespace AiAssistantLite.Updater
{
    internal static class UpdaterPaths
    {
        /// <summary>
        /// Name the verified MSI takes in the manifest's folder; the download first lands under
        /// this name plus ".download".
        /// </summary>
        public const string DownloadedMsiFileName = "Ai Assistant Lite Update.msi";

        public static string GetUpdaterLogPath(string pendingPath)
        {
            string dir;
            if (!String.IsNullOrWhiteSpace(pendingPath))
            {
                dir = Path.GetDirectoryName(pendingPath) ?? Path.GetTempPath();
            }
            else
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                dir = Path.Combine(localAppData, "AiAssistantLite", "update");
            }
            return Path.Combine(dir, "updater.log");
        }

        /// <summary>
        /// Builds the path under the local application data "Programs" folder and ends it with a
        /// directory separator.
        /// </summary>
        public static string GetPerUserInstallDirectory()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localAppData, "Programs", "ValraTia", "Ai Assistant Lite") + Path.DirectorySeparatorChar;
        }
    }

    internal static class PendingManifestReader
    {
        /// <summary>
        /// File read errors are not caught here and reach the caller; only deserialization failures
        /// become null.
        /// </summary>
        public static UpdateManifest Read(string pendingPath)
        {
            string json = File.ReadAllText(pendingPath, Encoding.UTF8);
            return DeserializeJson<UpdateManifest>(json);
        }

        /// <summary>
        /// Any serializer exception, or a result of another type, gives null instead of throwing.
        /// </summary>
        private static T DeserializeJson<T>(string json) where T : class
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    return serializer.ReadObject(stream) as T;
                }
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Polls the process list by name. Each pass takes about a second, pumping window messages ten
    /// times with 100 ms sleeps in between.
    /// </summary>
    internal sealed class OutlookProcessWaiter
    {
        private readonly Action<string> log;

        public OutlookProcessWaiter(Action<string> log)
        {
            // A null logger becomes a no-op, so later calls need no null check.
            this.log = log ?? delegate { };
        }

        /// <summary>
        /// Returns true as soon as no process named "OUTLOOK" exists. Time is checked only at the
        /// top of each pass, so three minutes gives about 180 passes and may run slightly over. On
        /// timeout it logs the IDs still running, for example "RemainingProcessIds=1234,5678", and
        /// returns false.
        /// </summary>
        public bool WaitForExit(TimeSpan maxWait, Action<string> setStatus)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (sw.Elapsed < maxWait)
            {
                var processes = System.Diagnostics.Process.GetProcessesByName("OUTLOOK");
                try
                {
                    if (processes == null || processes.Length == 0)
                    {
                        log("Outlook exited.");
                        return true;
                    }

                    if (setStatus != null)
                    {
                        setStatus(
                            "Oczekiwanie na zamknięcie programu Outlook..." + Environment.NewLine +
                            "Jeśli Outlook nie jest widoczny, sprawdź proces OUTLOOK.EXE w Menedżerze zadań.");
                    }
                }
                finally
                {
                    // Each pass gets new Process objects, and they are disposed at once so handles
                    // do not build up over the wait.
                    DisposeProcesses(processes);
                }

                for (int i = 0; i < 10; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
            }

            var remainingProcesses = System.Diagnostics.Process.GetProcessesByName("OUTLOOK");
            try
            {
                System.Text.StringBuilder ids = new System.Text.StringBuilder();
                foreach (var remainingProcess in remainingProcesses)
                {
                    if (ids.Length > 0)
                    {
                        ids.Append(",");
                    }
                    ids.Append(remainingProcess.Id);
                }
                log("Timed out waiting for Outlook. RemainingProcessIds=" + ids);
            }
            finally
            {
                DisposeProcesses(remainingProcesses);
            }
            return false;
        }

        private static void DisposeProcesses(System.Diagnostics.Process[] processes)
        {
            if (processes == null)
            {
                return;
            }

            foreach (System.Diagnostics.Process process in processes)
            {
                process.Dispose();
            }
        }

    }

    internal sealed class MsiDownloadResult
    {
        /// <summary>
        /// Private, so values come only from Ok (success, exit code 0, empty message) or Fail.
        /// </summary>
        private MsiDownloadResult(bool success, int exitCode, string userMessage)
        {
            Success = success;
            ExitCode = exitCode;
            UserMessage = userMessage;
        }

        public bool Success { get; private set; }
        public int ExitCode { get; private set; }
        public string UserMessage { get; private set; }

        public static MsiDownloadResult Ok()
        {
            return new MsiDownloadResult(true, 0, String.Empty);
        }

        public static MsiDownloadResult Fail(int exitCode, string userMessage)
        {
            return new MsiDownloadResult(false, exitCode, userMessage);
        }
    }

    internal sealed class MsiDownloader
    {
        private readonly Action<string> log;

        public MsiDownloader(Action<string> log)
        {
            this.log = log ?? delegate { };
        }

        /// <summary>
        /// Streams the response into msiPath + ".download", then moves it over msiPath, so msiPath
        /// only ever holds a finished download. Any non-success status returns exit code 3, and a
        /// 404 also deletes the pending manifest.
        /// </summary>
        public MsiDownloadResult Download(System.Net.Http.HttpClient http, string msiUrl, string msiPath, string pendingPath)
        {
            string downloadPath = msiPath + ".download";
            // Removes a leftover side file first because FileMode.CreateNew below fails when the
            // file exists.
            TryDelete(downloadPath);

            try
            {
                // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk
                // rather than buffered in memory; the async call is waited on synchronously.
                using (var response = http.GetAsync(msiUrl, System.Net.Http.HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        string status = ((int)response.StatusCode) + " " + response.ReasonPhrase;
                        log("MSI download failed. Status=" + status);
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            TryDelete(pendingPath);
                        }
                        return MsiDownloadResult.Fail(
                            3,
                            "Nie udało się pobrać instalatora MSI. Serwer zwrócił: " + status + ".");
                    }

                    using (var input = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                    using (var output = new FileStream(downloadPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, FileOptions.SequentialScan))
                    {
                        input.CopyTo(output);
                        // Flush(true) pushes buffered data through to disk before the file is
                        // renamed.
                        output.Flush(true);
                    }

                    // File.Move fails if the target exists, so an older MSI is removed first.
                    TryDelete(msiPath);
                    File.Move(downloadPath, msiPath);
                    log("MSI downloaded. Bytes=" + new FileInfo(msiPath).Length);
                }

                return MsiDownloadResult.Ok();
            }
            catch
            {
                // On any exception the partial side file is removed and the exception rethrown
                // unchanged.
                TryDelete(downloadPath);
                throw;
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }
    }

    internal static class ChecksumVerifier
    {
        /// <summary>
        /// If the validator rejects the expected value as a SHA-256 string, this returns false
        /// without reading the file. Otherwise the file's lowercase hex hash is compared ignoring
        /// case, so an uppercase hash in the manifest still matches.
        /// </summary>
        public static bool MatchesSha256(string filePath, string expectedSha256)
        {
            if (!Shared.UpdateManifestValidator.IsValidSha256(expectedSha256))
            {
                return false;
            }

            string actual = ComputeSha256(filePath);
            return actual.Equals(expectedSha256, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hashes the file stream and formats each of the 32 bytes as two lowercase hex digits,
        /// giving 64 characters.
        /// </summary>
        public static string ComputeSha256(string filePath)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                byte[] hash = sha.ComputeHash(stream);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
