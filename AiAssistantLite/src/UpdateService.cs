/*
 * Checks for a newer add-in version and, with the user's consent, starts a separate updater
 * process and asks Outlook to quit. A check either runs once on a background task after startup or
 * runs from the UI, and both go through CheckForUpdateAsync. That method honours a config switch,
 * a one-week snooze and a 12-hour throttle, downloads a JSON manifest, validates it with
 * UpdateManifestValidator and stores it as pending-update.json. The prompt then snoozes, cancels,
 * or finds AiAssistantLite.Updater.exe among assembly, registry and fixed install folders and
 * starts it with the pending file's path. State kept between runs lives only in small files under
 * the per-user update directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AiAssistantLite.Shared;
using Microsoft.Win32;

namespace AiAssistantLite
{
    internal static class UpdateService
    {
        private const string ManifestUrl = "https://aiassistantlite.example/download/update.json";
        private const string UpdateChannelDirectoryName = "update";
        /// <summary>
        /// Passed to UpdateManifestValidator as the required start of the MSI URL path.
        /// </summary>
        private const string ExpectedUpdatePathPrefix = "/download/";

        /// <summary>
        /// Per-user folder for the pending manifest, the check timestamp, the snooze deadline and
        /// the launch log; the callers create it before writing.
        /// </summary>
        private static readonly string UpdateDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AiAssistantLite",
            UpdateChannelDirectoryName);

        private static readonly string PendingPath = Path.Combine(UpdateDir, "pending-update.json");
        private static readonly string LastCheckPath = Path.Combine(UpdateDir, "last-check.txt");
        private static readonly string SnoozeUntilPath = Path.Combine(UpdateDir, "snooze-until.txt");
        private static readonly string LastLaunchLogPath = Path.Combine(UpdateDir, "updater-launch.log");

        /// <summary>
        /// 0 until the first ScheduleCheckAfterStartup call sets it to 1; it is never reset, so at
        /// most one background check is scheduled.
        /// </summary>
        private static int _scheduled;

        public static void ScheduleCheckAfterStartup(TimeSpan delay, SynchronizationContext uiContext)
        {
            // Exchange returns the previous value, so only the first caller sees 0 and goes on.
            if (Interlocked.Exchange(ref _scheduled, 1) == 1)
            {
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    // The delay and the network call run on a thread-pool thread, so startup
                    // continues while the check waits.
                    await Task.Delay(delay).ConfigureAwait(false);

                    UpdateInfo update = await CheckForUpdateAsync().ConfigureAwait(false);
                    if (update == null)
                    {
                        return;
                    }

                    // The prompt shows WinForms dialogs, so it is posted to the UI context instead
                    // of running on the pool thread.
                    PostToUi(uiContext, () => PromptAndLaunchUpdater(update));
                }
                catch
                {
                    // Update check is best-effort. Outlook startup must not be blocked by network failures.
                }
            });
        }

        /// <summary>
        /// async void, so it catches everything itself, because an exception escaping here could
        /// not be observed by any caller.
        /// </summary>
        internal static async void CheckForUpdatesFromUi()
        {
            try
            {
                DateTime snoozeUntil;
                // Checked before CheckForUpdateAsync because that method returns null for a
                // snooze, which would otherwise be reported as being up to date.
                if (IsUpdateCheckSnoozed(out snoozeUntil))
                {
                    MessageBox.Show(
                        "Sprawdzanie aktualizacji jest odłożone do " + snoozeUntil.ToLocalTime().ToString("dd.MM.yyyy HH:mm") + ".",
                        "Aktualizacja AiAssistant Lite",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // ignoreRecentCheck bypasses the 12-hour throttle, and throwOnFailure lets network
                // or manifest errors reach the catch below. ConfigureAwait(true) resumes on the UI
                // thread for the dialogs. A null from the DisableUpdates switch is also shown as
                // up to date.
                UpdateInfo update = await CheckForUpdateAsync(true, true).ConfigureAwait(true);
                if (update == null)
                {
                    MessageBox.Show(
                        "Masz zainstalowaną aktualną wersję AiAssistant Lite.",
                        "Aktualizacja AiAssistant Lite",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                PromptAndLaunchUpdater(update);
            }
            catch
            {
                MessageBox.Show(
                    "Nie udało się sprawdzić aktualizacji. Sprawdź połączenie z internetem i spróbuj ponownie później.",
                    "Aktualizacja AiAssistant Lite",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Background variant: it respects the throttle and turns failures into null.
        /// </summary>
        private static Task<UpdateInfo> CheckForUpdateAsync()
        {
            return CheckForUpdateAsync(false, false);
        }

        /// <summary>
        /// Returns the update to offer, or null. The disable switch and the snooze are checked
        /// before the throttle, and inside the throttle window the saved pending manifest is
        /// re-offered instead of being downloaded again.
        /// </summary>
        private static async Task<UpdateInfo> CheckForUpdateAsync(bool ignoreRecentCheck, bool throwOnFailure)
        {
            if (IsUpdatesDisabled())
            {
                return null;
            }

            Directory.CreateDirectory(UpdateDir);

            DateTime snoozeUntil;
            if (IsUpdateCheckSnoozed(out snoozeUntil))
            {
                return null;
            }

            if (!ignoreRecentCheck && ShouldSkipDueToRecentCheck(TimeSpan.FromHours(12)))
            {
                // Re-validates and re-compares the stored manifest, so an update installed since
                // the last check is no longer offered.
                return TryReadPendingUpdate();
            }

            HttpClient http = null;
            try
            {
                // SecurityProtocol is a process-wide setting, so this also affects other
                // ServicePointManager-based connections in the same process.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                http = new HttpClient();
                // When the timeout elapses, GetStringAsync throws, and the catch below handles it
                // like any other failure.
                http.Timeout = TimeSpan.FromSeconds(5);
                string json = await http.GetStringAsync(ManifestUrl).ConfigureAwait(false);

                // Stamped as soon as the download succeeds, so a manifest that later fails to
                // parse or validate still starts the 12-hour wait.
                TouchLastCheck();

                // DeserializeJson returns null for bad JSON, and CreateUpdateInfoIfNewer turns
                // that null into InvalidDataException.
                UpdateManifest manifest = DeserializeJson<UpdateManifest>(json);

                UpdateInfo info = CreateUpdateInfoIfNewer(manifest);
                if (info == null)
                {
                    // With no newer version, the stale pending file is removed so neither the
                    // throttled path nor the launcher can pick it up.
                    TryDelete(PendingPath);
                    return null;
                }

                // Stores the re-serialized manifest, which holds only the three data members,
                // rather than the raw download; the updater receives this file.
                File.WriteAllText(PendingPath, SerializeJson(manifest), Encoding.UTF8);
                return info;
            }
            catch
            {
                // UI checks rethrow so an error can be shown, while the background path stamps the
                // check time so a failing server is retried at most every 12 hours.
                if (throwOnFailure)
                {
                    throw;
                }

                try { TouchLastCheck(); } catch { }
                return null;
            }
            finally
            {
                if (http != null)
                {
                    http.Dispose();
                }
            }
        }

        /// <summary>
        /// Any read, parse or validation failure yields null, so a damaged pending file only means
        /// that no cached update is offered.
        /// </summary>
        private static UpdateInfo TryReadPendingUpdate()
        {
            try
            {
                if (!File.Exists(PendingPath))
                {
                    return null;
                }

                UpdateManifest manifest = DeserializeJson<UpdateManifest>(File.ReadAllText(PendingPath, Encoding.UTF8));
                return CreateUpdateInfoIfNewer(manifest);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Throws InvalidDataException for a missing or invalid manifest and returns null when the
        /// version is not newer; each caller decides whether that exception is shown or swallowed.
        /// </summary>
        private static UpdateInfo CreateUpdateInfoIfNewer(UpdateManifest manifest)
        {
            if (manifest == null)
            {
                throw new InvalidDataException("Manifest aktualizacji jest pusty.");
            }

            Version latest;
            string validationError;
            if (!UpdateManifestValidator.TryValidate(
                manifest.Version,
                manifest.MsiUrl,
                manifest.Sha256,
                ExpectedUpdatePathPrefix,
                out latest,
                out validationError))
            {
                throw new InvalidDataException("Manifest aktualizacji jest nieprawidłowy: " + validationError);
            }

            Version current = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
            if (latest <= current)
            {
                return null;
            }

            return new UpdateInfo(current, latest, manifest.MsiUrl);
        }

        /// <summary>
        /// Any exception from the dialog, the launch or the quit request is swallowed here.
        /// </summary>
        private static void PromptAndLaunchUpdater(UpdateInfo update)
        {
            try
            {
                string message =
                    "Obecna wersja: " + update.CurrentVersion + Environment.NewLine +
                    "Nowa wersja: " + update.LatestVersion + Environment.NewLine + Environment.NewLine +
                    "Aktualizacja pobierze instalator MSI. W zależności od konfiguracji komputera i zasad bezpieczeństwa organizacji " +
                    "instalacja może wymagać zatwierdzenia lub podania danych administratora. Jeśli nie masz odpowiednich uprawnień, skontaktuj się z działem IT. " +
                    "Outlook zostanie zamknięty, aby instalator mógł wymienić pliki dodatku." + Environment.NewLine + Environment.NewLine +
                    "Czy uruchomić aktualizację teraz?";

                UpdatePromptResult result = ShowUpdatePrompt(message);

                if (result == UpdatePromptResult.SnoozeOneWeek)
                {
                    // Snoozing also deletes the pending manifest, so the first check after the
                    // week downloads a fresh one.
                    SnoozeUpdatesForOneWeek();
                    return;
                }

                if (result != UpdatePromptResult.InstallNow)
                {
                    return;
                }

                LaunchUpdaterResult launchResult = TryLaunchUpdaterIfPending();
                if (launchResult.Success)
                {
                    // Outlook is asked to quit only after the updater process has started, so the
                    // installer can replace the add-in files.
                    TryCloseOutlookForUpdate();
                    return;
                }

                // The log path is shown because Fail has already written the failure details
                // there.
                MessageBox.Show(
                    "Nie udało się uruchomić aktualizatora." + Environment.NewLine + Environment.NewLine +
                    "Szczegóły: " + launchResult.UserMessage + Environment.NewLine +
                    "Log: " + LastLaunchLogPath + Environment.NewLine + Environment.NewLine +
                    "Spróbuj ponownie później albo pobierz instalator ze strony AiAssistant Lite.",
                    "Aktualizacja AiAssistant Lite",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch
            {
                // Update prompt is best-effort.
            }
        }

        /// <summary>
        /// Builds a modal dialog with a logo, a title, the message and three buttons, then maps its
        /// result to UpdatePromptResult; the font, bitmap and form are disposed when it closes.
        /// </summary>
        private static UpdatePromptResult ShowUpdatePrompt(string message)
        {
            using (Font titleFont = new Font(SystemFonts.MessageBoxFont.FontFamily, 12, FontStyle.Bold))
            using (Bitmap logo = Properties.Resources.AiAssistant_Lite_multi.ToBitmap())
            using (Form dialog = new Form())
            {
                dialog.Text = "Aktualizacja AiAssistant Lite";
                dialog.Icon = Properties.Resources.AiAssistant_Lite_multi;
                dialog.ShowIcon = true;
                dialog.ClientSize = new Size(550, 380);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.ShowInTaskbar = false;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.AutoScaleMode = AutoScaleMode.Dpi;

                TableLayoutPanel root = new TableLayoutPanel();
                root.Dock = DockStyle.Fill;
                root.ColumnCount = 1;
                root.RowCount = 2;
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                // The lower row is fixed at 62 pixels for the button strip, and the upper row
                // takes the rest.
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 62F));

                TableLayoutPanel content = new TableLayoutPanel();
                content.Dock = DockStyle.Fill;
                content.BackColor = SystemColors.Window;
                content.ColumnCount = 2;
                content.RowCount = 1;
                content.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 78F));
                content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                content.Padding = new Padding(0, 30, 25, 20);

                PictureBox logoBox = new PictureBox();
                logoBox.Image = logo;
                logoBox.SizeMode = PictureBoxSizeMode.CenterImage;
                logoBox.Dock = DockStyle.Fill;
                logoBox.Margin = new Padding(25, 0, 0, 0);

                TableLayoutPanel messagePanel = new TableLayoutPanel();
                messagePanel.Dock = DockStyle.Top;
                messagePanel.AutoSize = true;
                messagePanel.ColumnCount = 1;
                messagePanel.RowCount = 2;
                messagePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                messagePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                messagePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                messagePanel.Margin = Padding.Empty;

                Label titleLabel = new Label();
                titleLabel.AutoSize = true;
                titleLabel.Dock = DockStyle.Fill;
                titleLabel.Font = titleFont;
                titleLabel.Text = "Dostępna jest nowa wersja AiAssistant Lite.";
                titleLabel.Margin = new Padding(0, 10, 0, 15);

                Label messageLabel = new Label();
                messageLabel.AutoSize = true;
                messageLabel.Dock = DockStyle.Fill;
                // A maximum width with zero height lets the AutoSize label wrap at 430 pixels and
                // grow downwards.
                messageLabel.MaximumSize = new Size(430, 0);
                messageLabel.Text = message;
                messageLabel.Margin = Padding.Empty;

                messagePanel.Controls.Add(titleLabel, 0, 0);
                messagePanel.Controls.Add(messageLabel, 0, 1);

                content.Controls.Add(logoBox, 0, 0);
                content.Controls.Add(messagePanel, 1, 0);

                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Fill;
                // Right-to-left flow puts the first button added, Install now, at the far right.
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Padding = new Padding(0, 16, 24, 0);
                buttons.BackColor = SystemColors.Control;

                Button yesButton = new Button();
                yesButton.Text = "Instaluj teraz";
                yesButton.DialogResult = DialogResult.Yes;
                yesButton.Size = new Size(118, 31);
                yesButton.Font = new Font(yesButton.Font, FontStyle.Bold);
                yesButton.Margin = new Padding(6, 0, 0, 0);

                Button retryLaterButton = new Button();
                retryLaterButton.Text = "Odłóż o tydzień";
                retryLaterButton.DialogResult = DialogResult.Retry;
                retryLaterButton.Size = new Size(124, 31);
                retryLaterButton.Margin = new Padding(6, 0, 0, 0);

                Button noButton = new Button();
                noButton.Text = "Anuluj";
                noButton.DialogResult = DialogResult.No;
                noButton.Size = new Size(98, 31);
                noButton.Margin = new Padding(6, 0, 0, 0);

                buttons.Controls.Add(yesButton);
                buttons.Controls.Add(retryLaterButton);
                buttons.Controls.Add(noButton);

                root.Controls.Add(content, 0, 0);
                root.Controls.Add(buttons, 0, 1);
                dialog.Controls.Add(root);
                dialog.AcceptButton = yesButton;
                // Enter activates Install now and Escape activates the No button.
                dialog.CancelButton = noButton;
                dialog.Shown += delegate { yesButton.Focus(); };

                // Only Yes and Retry have their own outcomes; every other result, including Cancel
                // from closing the window, becomes UpdatePromptResult.Cancel.
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.Yes)
                {
                    return UpdatePromptResult.InstallNow;
                }

                if (result == DialogResult.Retry)
                {
                    return UpdatePromptResult.SnoozeOneWeek;
                }

                return UpdatePromptResult.Cancel;
            }
        }

        /// <summary>
        /// Both catch branches show the same request to close Outlook manually.
        /// </summary>
        private static void TryCloseOutlookForUpdate()
        {
            try
            {
                Globals.ThisAddIn.Application.Quit();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                MessageBox.Show(
                    "Nie udało się automatycznie zamknąć Outlooka. Zamknij Outlook ręcznie, aby instalacja mogła się rozpocząć.",
                    "Aktualizacja AiAssistant Lite",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch
            {
                MessageBox.Show(
                    "Nie udało się automatycznie zamknąć Outlooka. Zamknij Outlook ręcznie, aby instalacja mogła się rozpocząć.",
                    "Aktualizacja AiAssistant Lite",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns a result instead of throwing; every failure path goes through
        /// LaunchUpdaterResult.Fail, which also appends the failure to the launch log.
        /// </summary>
        private static LaunchUpdaterResult TryLaunchUpdaterIfPending()
        {
            try
            {
                Directory.CreateDirectory(UpdateDir);
                WriteLaunchLog("Start launching updater.");

                if (!File.Exists(PendingPath))
                {
                    return LaunchUpdaterResult.Fail("Nie znaleziono pliku pending-update.json. Aktualizacja nie ma zapisanych danych do uruchomienia.");
                }

                FileInfo pendingFile = new FileInfo(PendingPath);
                // A zero-length pending file is rejected before the updater is searched for.
                if (pendingFile.Length == 0)
                {
                    return LaunchUpdaterResult.Fail("Plik pending-update.json jest pusty. Manifest aktualizacji musi zostać pobrany ponownie.");
                }

                List<string> checkedPaths = new List<string>();
                // checkedPaths collects every probed path, so a miss can be logged in full.
                string updaterPath = ResolveUpdaterPath(checkedPaths);
                if (string.IsNullOrWhiteSpace(updaterPath))
                {
                    WriteLaunchLog("Updater not found. Checked paths: " + string.Join("; ", checkedPaths.ToArray()));
                    return LaunchUpdaterResult.Fail("Nie znaleziono pliku AiAssistantLite.Updater.exe. Szczegółowa lista sprawdzonych lokalizacji została zapisana w logu.");
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = updaterPath;
                // The pending path is quoted because it lies under the user profile, which may
                // contain spaces.
                psi.Arguments = "--pending \"" + PendingPath + "\"";
                // With UseShellExecute the start goes through the Windows shell, and Process.Start
                // can then return null when it produces no process handle.
                psi.UseShellExecute = true;
                psi.WorkingDirectory = Path.GetDirectoryName(updaterPath);
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                Process processHandle = Process.Start(psi);
                if (processHandle == null)
                {
                    return LaunchUpdaterResult.Fail("System Windows nie zwrócił procesu aktualizatora po próbie uruchomienia.");
                }

                WriteLaunchLog("Updater process started. Path=" + updaterPath + " ProcessId=" + processHandle.Id);
                return LaunchUpdaterResult.Ok();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // NativeErrorCode puts the Windows error number, for example 2 for file not found,
                // into both the message and the log.
                return LaunchUpdaterResult.Fail("Błąd Windows podczas uruchamiania aktualizatora: " + ex.NativeErrorCode + " - " + ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                return LaunchUpdaterResult.Fail("Brak uprawnień do uruchomienia aktualizatora: " + ex.Message);
            }
            catch (Exception ex)
            {
                return LaunchUpdaterResult.Fail("Nieoczekiwany błąd podczas uruchamiania aktualizatora: " + ex.GetType().Name + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first candidate that exists, or null; checkedPaths receives candidates in
        /// probe order without duplicates, up to the one found.
        /// </summary>
        private static string ResolveUpdaterPath(List<string> checkedPaths)
        {
            foreach (string candidate in GetUpdaterCandidatePaths())
            {
                if (string.IsNullOrWhiteSpace(candidate))
                {
                    continue;
                }

                if (!checkedPaths.Contains(candidate))
                {
                    checkedPaths.Add(candidate);
                }

                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Probe order is the assembly's Location and CodeBase folders (these differ under shadow
        /// copying), the AppDomain base, add-in registry entries, and then
        /// fixed install folders. AddDirectory deduplicates, so the earliest occurrence keeps its
        /// priority.
        /// </summary>
        private static IEnumerable<string> GetUpdaterCandidatePaths()
        {
            const string updaterFileName = "AiAssistantLite.Updater.exe";
            List<string> installDirectories = new List<string>();

            AddDirectory(installDirectories, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            AddDirectory(installDirectories, GetDirectoryFromCodeBase(Assembly.GetExecutingAssembly()));
            AddDirectory(installDirectories, AppDomain.CurrentDomain.BaseDirectory);

            foreach (string registryDirectory in GetInstallDirectoriesFromOutlookRegistry())
            {
                AddDirectory(installDirectories, registryDirectory);
            }

            // Fixed per-user install folders come before the Program Files ones, and each is tried
            // with and without a space in the product folder name.
            AddDirectory(installDirectories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs",
                "ValraTia",
                "Ai Assistant Lite"));

            AddDirectory(installDirectories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs",
                "ValraTia",
                "AiAssistantLite"));

            AddDirectory(installDirectories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "ValraTia",
                "Ai Assistant Lite"));

            AddDirectory(installDirectories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "ValraTia",
                "AiAssistantLite"));

            AddDirectory(installDirectories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "ValraTia",
                "Ai Assistant Lite"));

            AddDirectory(installDirectories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "ValraTia",
                "AiAssistantLite"));

            // The whole list is built before the first yield, but only once the caller starts
            // enumerating.
            foreach (string directory in installDirectories)
            {
                yield return Path.Combine(directory, updaterFileName);
            }
        }

        private static string GetDirectoryFromCodeBase(Assembly assembly)
        {
            try
            {
#pragma warning disable 0618
                string codeBase = assembly.CodeBase;
#pragma warning restore 0618

                if (string.IsNullOrWhiteSpace(codeBase))
                {
                    return null;
                }

                Uri uri;
                if (Uri.TryCreate(codeBase, UriKind.Absolute, out uri) && uri.IsFile)
                {
                    return Path.GetDirectoryName(uri.LocalPath);
                }

                return Path.GetDirectoryName(codeBase);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The order sets priority: per-user entries first, then the machine-wide 64-bit and 32-bit
        /// views. As an iterator, it reads the registry only when enumeration starts.
        /// </summary>
        private static IEnumerable<string> GetInstallDirectoriesFromOutlookRegistry()
        {
            List<string> directories = new List<string>();
            AddRegistryInstallDirectories(directories, RegistryHive.CurrentUser, RegistryView.Default);
            AddRegistryInstallDirectories(directories, RegistryHive.LocalMachine, RegistryView.Registry64);
            AddRegistryInstallDirectories(directories, RegistryHive.LocalMachine, RegistryView.Registry32);

            foreach (string directory in directories)
            {
                yield return directory;
            }
        }

        /// <summary>
        /// Adds the folder of every add-in entry under this hive and view whose key name, manifest,
        /// friendly name or description mentions the product; an error is logged and keeps the
        /// entries found so far.
        /// </summary>
        private static void AddRegistryInstallDirectories(List<string> directories, RegistryHive hive, RegistryView view)
        {
            const string outlookAddinsPath = @"Software\Microsoft\Office\Outlook\Addins";

            RegistryKey baseKey = null;
            RegistryKey addinsKey = null;

            try
            {
                baseKey = RegistryKey.OpenBaseKey(hive, view);
                addinsKey = baseKey.OpenSubKey(outlookAddinsPath);
                if (addinsKey == null)
                {
                    return;
                }

                string[] subKeyNames = addinsKey.GetSubKeyNames();
                for (int i = 0; i < subKeyNames.Length; i++)
                {
                    string subKeyName = subKeyNames[i];
                    using (RegistryKey addinKey = addinsKey.OpenSubKey(subKeyName))
                    {
                        if (addinKey == null)
                        {
                            continue;
                        }

                        // Environment variables are left unexpanded here and expanded later in
                        // GetDirectoryFromManifestValue and AddDirectory.
                        string manifest = Convert.ToString(addinKey.GetValue("Manifest", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                        string friendlyName = Convert.ToString(addinKey.GetValue("FriendlyName", null));
                        string description = Convert.ToString(addinKey.GetValue("Description", null));

                        if (!IsAiAssistantLiteRegistryEntry(subKeyName, manifest, friendlyName, description))
                        {
                            continue;
                        }

                        string directory = GetDirectoryFromManifestValue(manifest);
                        if (!string.IsNullOrWhiteSpace(directory))
                        {
                            AddDirectory(directories, directory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLaunchLog("Could not read Outlook add-in registry entries from " + hive + "/" + view + ". " + ex.GetType().Name + ": " + ex.Message);
            }
            finally
            {
                // The add-ins key is released before its base key.
                if (addinsKey != null)
                {
                    addinsKey.Dispose();
                }

                if (baseKey != null)
                {
                    baseKey.Dispose();
                }
            }
        }

        private static bool IsAiAssistantLiteRegistryEntry(string subKeyName, string manifest, string friendlyName, string description)
        {
            return ContainsAiAssistantLiteMarker(subKeyName)
                || ContainsAiAssistantLiteMarker(manifest)
                || ContainsAiAssistantLiteMarker(friendlyName)
                || ContainsAiAssistantLiteMarker(description);
        }

        /// <summary>
        /// Matches either spelling and ignores case; null or blank values never match.
        /// </summary>
        private static bool ContainsAiAssistantLiteMarker(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && (value.IndexOf("AiAssistantLite", StringComparison.OrdinalIgnoreCase) >= 0
                    || value.IndexOf("Ai Assistant Lite", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string GetDirectoryFromManifestValue(string manifest)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(manifest))
                {
                    return null;
                }

                string value = Environment.ExpandEnvironmentVariables(manifest.Trim());
                int pipeIndex = value.IndexOf('|');
                if (pipeIndex >= 0)
                {
                    value = value.Substring(0, pipeIndex);
                }

                Uri uri;
                if (Uri.TryCreate(value, UriKind.Absolute, out uri) && uri.IsFile)
                {
                    value = uri.LocalPath;
                }

                if (string.Equals(Path.GetExtension(value), ".vsto", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetExtension(value), ".dll", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetExtension(value), ".exe", StringComparison.OrdinalIgnoreCase))
                {
                    return Path.GetDirectoryName(value);
                }

                return value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Normalizes to a full path so different spellings of one folder compare equal. Blank or
        /// unresolvable values are dropped, and a duplicate, compared ignoring case, keeps the
        /// position of its first occurrence.
        /// </summary>
        private static void AddDirectory(List<string> directories, string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return;
            }

            try
            {
                // GetFullPath resolves a relative value against the process's current directory.
                directory = Path.GetFullPath(Environment.ExpandEnvironmentVariables(directory));
            }
            catch
            {
                return;
            }

            foreach (string existing in directories)
            {
                if (string.Equals(existing, directory, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            directories.Add(directory);
        }

        /// <summary>
        /// Appends one line with a round-trip UTC timestamp and never throws, so it can be called
        /// from catch blocks and from Fail.
        /// </summary>
        private static void WriteLaunchLog(string message)
        {
            try
            {
                Directory.CreateDirectory(UpdateDir);
                File.AppendAllText(
                    LastLaunchLogPath,
                    DateTime.UtcNow.ToString("O") + " " + message + Environment.NewLine,
                    Encoding.UTF8);
            }
            catch
            {
                // Logging is diagnostic only.
            }
        }

        /// <summary>
        /// Without a context the action runs at once on the calling thread; Post queues it and
        /// returns without waiting.
        /// </summary>
        private static void PostToUi(SynchronizationContext uiContext, Action action)
        {
            if (uiContext == null)
            {
                action();
                return;
            }

            uiContext.Post(_ => action(), null);
        }

        /// <summary>
        /// True when last-check.txt holds a time less than maxAge ago, while a missing, unreadable
        /// or unparsable file means check now. A stamp in the future gives a negative age and also
        /// counts as recent.
        /// </summary>
        private static bool ShouldSkipDueToRecentCheck(TimeSpan maxAge)
        {
            try
            {
                if (!File.Exists(LastCheckPath))
                {
                    return false;
                }

                string content = File.ReadAllText(LastCheckPath, Encoding.UTF8).Trim();
                DateTime parsed;
                // RoundtripKind keeps the UTC kind of the "O" strings written by TouchLastCheck,
                // so the subtraction compares UTC with UTC.
                if (!DateTime.TryParse(content, null, DateTimeStyles.RoundtripKind, out parsed))
                {
                    return false;
                }

                TimeSpan age = DateTime.UtcNow - parsed;
                return age < maxAge;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reports whether the snooze deadline lies in the future; an unparsable or expired snooze
        /// file is deleted so it is not read again.
        /// </summary>
        private static bool IsUpdateCheckSnoozed(out DateTime snoozeUntilUtc)
        {
            snoozeUntilUtc = DateTime.MinValue;

            try
            {
                if (!File.Exists(SnoozeUntilPath))
                {
                    return false;
                }

                string content = File.ReadAllText(SnoozeUntilPath, Encoding.UTF8).Trim();
                if (!DateTime.TryParse(content, null, DateTimeStyles.RoundtripKind, out snoozeUntilUtc))
                {
                    TryDelete(SnoozeUntilPath);
                    return false;
                }

                // Converted to UTC so that a file holding a local-time value still compares
                // correctly with UtcNow.
                snoozeUntilUtc = snoozeUntilUtc.ToUniversalTime();
                if (DateTime.UtcNow < snoozeUntilUtc)
                {
                    return true;
                }

                TryDelete(SnoozeUntilPath);
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static void SnoozeUpdatesForOneWeek()
        {
            try
            {
                Directory.CreateDirectory(UpdateDir);
                // The deadline is seven days from now in UTC, written in round-trip format for
                // IsUpdateCheckSnoozed to parse.
                File.WriteAllText(SnoozeUntilPath, DateTime.UtcNow.AddDays(7).ToString("O"), Encoding.UTF8);
                TryDelete(PendingPath);
            }
            catch
            {
                // Best effort.
            }
        }

        private static void TouchLastCheck()
        {
            try
            {
                // Relies on UpdateDir already existing, which CheckForUpdateAsync ensures before
                // calling this.
                File.WriteAllText(LastCheckPath, DateTime.UtcNow.ToString("O"), Encoding.UTF8);
            }
            catch
            {
                // Best effort.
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
                // Best effort.
            }
        }

        /// <summary>
        /// Returns null for any failure, including invalid JSON or an object of another type,
        /// instead of throwing.
        /// </summary>
        private static T DeserializeJson<T>(string json) where T : class
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    return serializer.ReadObject(ms) as T;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes JSON keyed by the DataMember names, so DeserializeJson can read the output back.
        /// </summary>
        private static string SerializeJson<T>(T obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Holds the two versions for the prompt text plus the MSI URL of the validated manifest,
        /// fixed after construction.
        /// </summary>
        private sealed class UpdateInfo
        {
            public UpdateInfo(Version currentVersion, Version latestVersion, string msiUrl)
            {
                CurrentVersion = currentVersion;
                LatestVersion = latestVersion;
                MsiUrl = msiUrl;
            }

            public Version CurrentVersion { get; private set; }

            public Version LatestVersion { get; private set; }

            public string MsiUrl { get; private set; }
        }

        /// <summary>
        /// Creating a failure through Fail also logs it, while Ok carries an empty message.
        /// </summary>
        private sealed class LaunchUpdaterResult
        {
            private LaunchUpdaterResult(bool success, string userMessage)
            {
                Success = success;
                UserMessage = userMessage;
            }

            public bool Success { get; private set; }

            public string UserMessage { get; private set; }

            public static LaunchUpdaterResult Ok()
            {
                return new LaunchUpdaterResult(true, string.Empty);
            }

            public static LaunchUpdaterResult Fail(string userMessage)
            {
                WriteLaunchLog("Launch failed. " + userMessage);
                return new LaunchUpdaterResult(false, userMessage);
            }
        }

        /// <summary>
        /// Cancel is 0, the default value, and ShowUpdatePrompt returns it for any dialog result
        /// other than Yes or Retry.
        /// </summary>
        private enum UpdatePromptResult
        {
            Cancel = 0,
            InstallNow = 1,
            SnoozeOneWeek = 2
        }

        /// <summary>
        /// Shape of both the downloaded manifest and pending-update.json; a missing key leaves its
        /// property null, which the validator rejects.
        /// </summary>
        [DataContract]
        private sealed class UpdateManifest
        {
            [DataMember(Name = "version")]
            public string Version { get; set; }

            [DataMember(Name = "msiUrl")]
            public string MsiUrl { get; set; }

            [DataMember(Name = "sha256")]
            public string Sha256 { get; set; }
        }

        /// <summary>
        /// Updates are disabled only when the DisableUpdates app setting parses as true, ignoring
        /// case; a missing, empty or unparsable value, or a config read error, leaves them on.
        /// </summary>
        private static bool IsUpdatesDisabled()
        {
            try
            {
                string value = ConfigurationManager.AppSettings["DisableUpdates"];
                bool disabled;
                return !string.IsNullOrEmpty(value) && bool.TryParse(value, out disabled) && disabled;
            }
            catch
            {
                return false;
            }
        }
    }
}
