/*
 * Runs an update in two launches. The first launch copies its own executable and config to the
 * temp folder, starts that copy with "--runFromTemp 1" and exits. The copy does the real work: it
 * reads the pending manifest JSON, validates it and checks that it names a newer version, waits
 * for Outlook to close, downloads and hash-checks the MSI, asks for license acceptance and runs
 * the per-user install. Progress and failures go to updater.log beside the manifest, and most
 * failures are also shown in a warning box. The exit code tells which step ended the run, and one
 * status window shared by the steps is kept alive by pumping messages between blocking calls.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace AiAssistantLite.Updater
{
    internal static class Program
    {
        /// <summary>
        /// Path prefix handed to UpdateManifestValidator.TryValidate together with the manifest's
        /// MSI URL.
        /// </summary>
        private const string ExpectedUpdatePathPrefix = "/download/";

        /// <summary>
        /// Exit codes: 0 after the first launch hands off, 10 no manifest file, 11 bad or not newer
        /// manifest, 12 temp copy failed to start, 13 Outlook still running, 2 checksum mismatch,
        /// 22 license declined, 1 any exception, the download result's code when the download
        /// fails, otherwise msiexec's own code. STAThread is needed for the WinForms dialogs.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Declared outside the try so the catch and finally blocks can log with them, close
            // the window and dispose the client, whichever step failed.
            System.Net.Http.HttpClient http = null;
            string pendingPath = null;
            string logPath = null;
            UpdateStatusForm statusForm = null;

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Set before any HttpClient exists, since this is a process-wide setting.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // Both launches take the manifest path from "--pending", and the log path is
                // derived from it, so the log lands beside the manifest or in the fallback folder
                // when the argument is absent.
                pendingPath = GetArg(args, "--pending");
                logPath = UpdaterPaths.GetUpdaterLogPath(pendingPath);
                Log(logPath, "Updater started.");

                // Checked before the temp relaunch, so a missing manifest stops the run in the
                // first launch with exit 10.
                if (String.IsNullOrWhiteSpace(pendingPath) || !File.Exists(pendingPath))
                {
                    Log(logPath, "Missing pending-update.json path or file.");
                    ShowFailure(logPath, "Nie znaleziono zapisanych danych aktualizacji. Uruchom Outlook ponownie, aby ponowić sprawdzenie aktualizacji.");
                    return 10;
                }

                string runFromTemp = GetArg(args, "--runFromTemp");
                // Any value other than exactly "1", including a missing flag, marks the first
                // launch.
                if (!String.Equals(runFromTemp, "1", StringComparison.Ordinal))
                {
                    // The process ID keeps copy names apart between runs: PID 4321 gives
                    // "AiAssistantLite.Updater.4321.tmp.exe". An existing file with that name is
                    // overwritten.
                    string tempExe = Path.Combine(Path.GetTempPath(), "AiAssistantLite.Updater." + Process.GetCurrentProcess().Id + ".tmp.exe");
                    string currentExe = typeof(Program).Assembly.Location;
                    Log(logPath, "Copying updater to temp.");
                    // After the relaunch the process doing the install is the temp copy, so it
                    // does not hold the original executable file open.
                    File.Copy(currentExe, tempExe, true);
                    // The copy needs its own "<exe>.config" beside it because .NET reads the
                    // configuration file next to the running executable.
                    TryCopyConfig(currentExe, tempExe, logPath);
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = tempExe;
                    // Forwards the same manifest path and sets the flag that makes the child skip
                    // this branch, so the relaunch happens only once.
                    startInfo.Arguments = "--runFromTemp 1 --pending \"" + pendingPath + "\"";
                    startInfo.UseShellExecute = true;
                    startInfo.WorkingDirectory = Path.GetDirectoryName(tempExe);
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    Process child = Process.Start(startInfo);
                    if (child == null)
                    {
                        Log(logPath, "Failed to start temp updater process.");
                        return 12;
                    }
                    Log(logPath, "Temp updater process started. ProcessId=" + child.Id);
                    // Returns without waiting for the child; exit code 0 here means only that the
                    // handoff started.
                    return 0;
                }

                Log(logPath, "Reading pending manifest.");
                // Returns null only when the JSON cannot be turned into a manifest. A file that
                // cannot be read throws and ends in the catch below with exit 1.
                UpdateManifest manifest = PendingManifestReader.Read(pendingPath);
                if (manifest == null)
                {
                    Log(logPath, "Manifest is missing or malformed JSON.");
                    ShowFailure(logPath, "Manifest aktualizacji jest nieprawidłowy. Aktualizacja została bezpiecznie przerwana.");
                    return 11;
                }

                Version targetVersion;
                string validationError;
                // On success the validator outputs the parsed target version used below. On
                // failure its error text goes only to the log, and the user sees the same message
                // as for malformed JSON.
                if (!Shared.UpdateManifestValidator.TryValidate(manifest.Version, manifest.MsiUrl, manifest.Sha256, ExpectedUpdatePathPrefix, out targetVersion, out validationError))
                {
                    Log(logPath, "Manifest validation failed. " + validationError);
                    ShowFailure(logPath, "Manifest aktualizacji jest nieprawidłowy. Aktualizacja została bezpiecznie przerwana.");
                    return 11;
                }

                Version currentVersion = typeof(Program).Assembly.GetName().Version ?? new Version(0, 0, 0, 0);
                if (targetVersion <= currentVersion)
                {
                    Log(logPath, "Manifest does not describe a newer version.");
                    ShowFailure(logPath, "Manifest aktualizacji nie opisuje nowszej wersji programu. Aktualizacja została przerwana.");
                    return 11;
                }

                // Shown without Application.Run, so it repaints only because SetStatus and the
                // waiter pump messages with DoEvents.
                statusForm = new UpdateStatusForm();
                statusForm.Show();
                statusForm.SetStatus("Oczekiwanie na zamknięcie programu Outlook...");
                Log(logPath, "Waiting for Outlook to exit.");
                OutlookProcessWaiter waiter = new OutlookProcessWaiter(delegate(string message) { Log(logPath, message); });
                // Polls for up to three minutes, and the status callback rewrites the window text
                // on each pass.
                if (!waiter.WaitForExit(TimeSpan.FromMinutes(3), delegate(string text) { statusForm.SetStatus(text); }))
                {
                    // Closed and set to null here so the message box is the only window left and
                    // the finally block skips it.
                    statusForm.Close();
                    statusForm = null;
                    ShowFailure(logPath,
                        "Outlook nie zakończył działania w wymaganym czasie. Aktualizacja została bezpiecznie przerwana." +
                        Environment.NewLine + Environment.NewLine +
                        "Zamknij wszystkie okna Outlooka, sprawdź w Menedżerze zadań, czy proces OUTLOOK.EXE nie działa, a następnie uruchom aktualizację ponownie.");
                    return 13;
                }

                // The MSI and the msiexec log go into the manifest's folder. GetDirectoryName
                // returns null for a root path, and the temp folder is used then.
                string tempRoot = Path.GetDirectoryName(pendingPath) ?? Path.GetTempPath();
                Directory.CreateDirectory(tempRoot);
                string msiPath = Path.Combine(tempRoot, UpdaterPaths.DownloadedMsiFileName);
                string msiLogPath = Path.Combine(tempRoot, "msi-install.log");

                // Created only once Outlook has exited; every path that reaches here disposes it
                // in the finally block.
                http = new System.Net.Http.HttpClient();
                http.Timeout = TimeSpan.FromMinutes(5);
                statusForm.SetStatus("Pobieranie instalatora MSI...");

                Log(logPath, "Downloading MSI.");
                MsiDownloader downloader = new MsiDownloader(delegate(string message) { Log(logPath, message); });
                // HTTP error statuses come back as a result carrying an exit code and a message.
                // Network and file errors throw instead and end with exit 1.
                MsiDownloadResult downloadResult = downloader.Download(http, manifest.MsiUrl, msiPath, pendingPath);
                if (!downloadResult.Success)
                {
                    ShowFailure(logPath, downloadResult.UserMessage);
                    return downloadResult.ExitCode;
                }

                statusForm.SetStatus("Weryfikowanie pobranego instalatora...");
                Log(logPath, "Verifying MSI checksum.");
                // Hashes the file on disk after the download, so the check covers exactly what
                // msiexec will get. A mismatch deletes the file and exits with 2.
                if (!ChecksumVerifier.MatchesSha256(msiPath, manifest.Sha256))
                {
                    Log(logPath, "Checksum mismatch.");
                    TryDelete(msiPath);
                    ShowFailure(logPath, "Pobrany instalator MSI nie przeszedł weryfikacji sumy SHA-256. Aktualizacja została przerwana.");
                    return 2;
                }

                // The license is asked only after the MSI is downloaded and verified. Declining
                // exits with 22 and leaves the MSI file in place.
                statusForm.Hide();
                Log(logPath, "Showing license terms.");
                if (!ShowLicenseAcceptanceDialog(manifest))
                {
                    Log(logPath, "User did not accept license terms.");
                    ShowFailure(logPath, "Aktualizacja została przerwana. Instalacja nowej wersji wymaga zaakceptowania warunków licencji.");
                    return 22;
                }

                statusForm.Show();
                statusForm.SetStatus("Uruchamianie Instalatora Windows...");
                Log(logPath, "Starting per-user MSI major upgrade. MsiLog=" + msiLogPath);
                MsiInstaller installer = new MsiInstaller(delegate(string message) { Log(logPath, message); });
                // Blocks until msiexec ends; its exit code drives everything below and becomes
                // this process's exit code.
                int installExitCode = installer.RunPerUserInstall(msiPath, msiLogPath);
                Log(logPath, "msiexec finished. ExitCode=" + installExitCode);

                // 0 means installed and 3010 means installed but Windows must restart. Only these
                // two codes remove the pending manifest, so after any other code it stays on disk.
                if (installExitCode == 0 || installExitCode == 3010)
                {
                    TryDelete(pendingPath);
                    // Closed before the final message boxes; the finally block calls this again
                    // and does nothing because the variable is now null.
                    CloseStatusForm(ref statusForm);
                    // Outlook is restarted only on a plain 0; with 3010 the user is told to
                    // restart Windows instead.
                    if (installExitCode == 0)
                    {
                        ShowInformation(
                            "Aktualizacja AiAssistant Lite do wersji " + manifest.Version + " została zakończona pomyślnie." +
                            Environment.NewLine + Environment.NewLine +
                            "Kliknij OK, aby ponownie uruchomić program Outlook.");
                        TryStartOutlook(logPath);
                    }
                    else
                    {
                        ShowInformation(
                            "Aktualizacja została zainstalowana. Instalator MSI zakończył działanie kodem 3010." +
                            Environment.NewLine + Environment.NewLine +
                            "Aby dokończyć aktualizację, uruchom ponownie system Windows.");
                    }
                }
                else
                {
                    // The downloaded MSI and the manifest stay on disk here, and the message
                    // points at the msiexec log.
                    ShowFailure(logPath, BuildMsiInstallFailureMessage(installExitCode, msiLogPath));
                }

                // Also returns 3010, so a caller sees a restart-required install as a nonzero exit
                // code.
                return installExitCode;
            }
            catch (Exception ex)
            {
                // logPath is still null if the exception came before it was set, so the path is
                // worked out again from whatever pendingPath holds.
                Log(logPath ?? UpdaterPaths.GetUpdaterLogPath(pendingPath), "Updater failed. " + ex.GetType().Name + ": " + ex.Message);
                ShowFailure(logPath ?? UpdaterPaths.GetUpdaterLogPath(pendingPath), "Aktualizacja nie została ukończona. Szczegóły: " + ex.GetType().Name + " - " + ex.Message);
                return 1;
            }
            finally
            {
                // Runs on every return, including the early ones; a form already closed and nulled
                // above is skipped.
                CloseStatusForm(ref statusForm);
                if (http != null)
                {
                    http.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the variable by reference and nulls it for the caller, so a second call does
        /// nothing. Errors from Close are ignored so this cleanup cannot throw from the finally
        /// block.
        /// </summary>
        private static void CloseStatusForm(ref UpdateStatusForm statusForm)
        {
            if (statusForm == null)
            {
                return;
            }

            try
            {
                statusForm.Close();
            }
            catch
            {
            }
            statusForm = null;
        }

        /// <summary>
        /// Starts Outlook through the shell by executable name, with no path, and does not wait for
        /// it. A null process and an exception both lead to a log entry and a warning asking the
        /// user to start Outlook by hand.
        /// </summary>
        private static void TryStartOutlook(string logPath)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "outlook.exe";
                startInfo.UseShellExecute = true;
                Process outlookProcess = Process.Start(startInfo);
                if (outlookProcess == null)
                {
                    Log(logPath, "Outlook restart failed. Windows did not return a process.");
                    ShowOutlookRestartFailure();
                    return;
                }

                Log(logPath, "Outlook restart requested. ProcessId=" + outlookProcess.Id);
                // Releases only this process's handle; the started Outlook keeps running.
                outlookProcess.Dispose();
            }
            catch (Exception ex)
            {
                Log(logPath, "Outlook restart failed. " + ex.GetType().Name + ": " + ex.Message);
                ShowOutlookRestartFailure();
            }
        }

        /// <summary>
        /// Failures to show the box are ignored, as in the other dialog helpers, so reporting
        /// cannot turn a finished install into an exception.
        /// </summary>
        private static void ShowOutlookRestartFailure()
        {
            try
            {
                MessageBox.Show(
                    "Aktualizacja została zainstalowana, ale nie udało się automatycznie uruchomić programu Outlook." +
                    Environment.NewLine + Environment.NewLine +
                    "Uruchom Outlook ręcznie z menu Start.",
                    "Aktualizacja AiAssistant Lite",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Windows Installer codes 1602 (installation cancelled), 1618 (another installation in
        /// progress) and 1638 (another version already installed) get specific advice. Any other
        /// code gets a generic text, and every text ends with the msiexec log path.
        /// </summary>
        private static string BuildMsiInstallFailureMessage(int exitCode, string msiLogPath)
        {
            // For 1602 the text says admin rights may be needed and asks the user to accept the
            // UAC prompt on a retry.
            if (exitCode == 1602)
            {
                return
                    "Instalator MSI zakończył działanie kodem 1602. Instalacja została anulowana." +
                    Environment.NewLine + Environment.NewLine +
                    "Aktualizacja może wymagać uprawnień administratora. Uruchom aktualizację ponownie i zaakceptuj monit UAC, podając dane administratora, albo skontaktuj się z administratorem systemu." +
                    Environment.NewLine + Environment.NewLine +
                    "Log Instalatora Windows: " + msiLogPath;
            }

            if (exitCode == 1618)
            {
                return
                    "Trwa już inna instalacja systemu Windows (kod 1618). Poczekaj na jej zakończenie i spróbuj ponownie." +
                    Environment.NewLine + Environment.NewLine +
                    "Log Instalatora Windows: " + msiLogPath;
            }

            if (exitCode == 1638)
            {
                return
                    "Instalator wykrył inną wersję AiAssistant Lite, której nie może zastąpić (kod 1638)." +
                    Environment.NewLine + Environment.NewLine +
                    "Log Instalatora Windows: " + msiLogPath;
            }

            return
                "Instalator MSI zakończył działanie kodem " + exitCode + ". Aktualizacja nie została ukończona." +
                Environment.NewLine + Environment.NewLine +
                "Log Instalatora Windows: " + msiLogPath;
        }

        /// <summary>
        /// Appends one line per call: a UTC timestamp in round-trip "O" format, a space, then the
        /// message. It creates the folder first because the manifest's or fallback folder may not
        /// exist yet. Every error is swallowed, so a log that cannot be written never changes the
        /// outcome.
        /// </summary>
        private static void Log(string logPath, string message)
        {
            try
            {
                string dir = Path.GetDirectoryName(logPath);
                if (!String.IsNullOrWhiteSpace(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                File.AppendAllText(logPath, DateTime.UtcNow.ToString("O") + " " + message + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Puts the log path under the message so the user can find the details; a box that cannot
        /// be shown is ignored.
        /// </summary>
        private static void ShowFailure(string logPath, string message)
        {
            try
            {
                MessageBox.Show(
                    message + Environment.NewLine + Environment.NewLine + "Log: " + logPath,
                    "Aktualizacja AiAssistant Lite",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as ShowFailure but with an information icon and no log path.
        /// </summary>
        private static void ShowInformation(string message)
        {
            try
            {
                MessageBox.Show(
                    message,
                    "Aktualizacja AiAssistant Lite",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK and the checkbox is ticked. Closing the
        /// window, Cancel, Esc, or any exception while building or showing the dialog counts as
        /// refusal.
        /// </summary>
        private static bool ShowLicenseAcceptanceDialog(UpdateManifest manifest)
        {
            try
            {
                using (Form dialog = new Form())
                {
                    dialog.Text = "Warunki licencji AiAssistant Lite";
                    dialog.ClientSize = new System.Drawing.Size(620, 520);
                    dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                    dialog.MaximizeBox = false;
                    dialog.MinimizeBox = false;
                    dialog.ShowInTaskbar = true;
                    dialog.StartPosition = FormStartPosition.CenterScreen;
                    dialog.AutoScaleMode = AutoScaleMode.Dpi;

                    // Four rows: the heading and checkbox take their natural height, the terms box
                    // takes all remaining space, and the button row is fixed at 48 pixels.
                    TableLayoutPanel root = new TableLayoutPanel();
                    root.Dock = DockStyle.Fill;
                    root.ColumnCount = 1;
                    root.RowCount = 4;
                    root.Padding = new Padding(18);
                    root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                    root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    root.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));

                    Label intro = new Label();
                    intro.AutoSize = true;
                    intro.Font = new System.Drawing.Font(intro.Font, System.Drawing.FontStyle.Bold);
                    intro.Text = "Przed instalacją zaakceptuj warunki licencji.";
                    intro.Margin = new Padding(0, 0, 0, 10);

                    TextBox terms = new TextBox();
                    terms.Dock = DockStyle.Fill;
                    terms.Multiline = true;
                    terms.ReadOnly = true;
                    terms.ScrollBars = ScrollBars.Vertical;
                    terms.WordWrap = true;
                    // The terms text is chosen by the manifest's version string.
                    terms.Text = AiAssistantLite.Shared.LegalDocuments.GetLicenseTermsText(manifest.Version);
                    terms.Margin = new Padding(0, 0, 0, 12);

                    CheckBox acceptCheckBox = new CheckBox();
                    acceptCheckBox.AutoSize = true;
                    acceptCheckBox.Text = "Akceptuję warunki licencji i chcę kontynuować instalację.";
                    acceptCheckBox.Margin = new Padding(0, 0, 0, 10);

                    // With right-to-left flow the first button added sits at the right edge, so
                    // from left to right the screen shows cancel, privacy, then continue.
                    FlowLayoutPanel buttons = new FlowLayoutPanel();
                    buttons.Dock = DockStyle.Fill;
                    buttons.FlowDirection = FlowDirection.RightToLeft;

                    Button continueButton = new Button();
                    continueButton.Text = "Kontynuuj";
                    // Starts disabled and follows the checkbox state through the CheckedChanged
                    // handler below.
                    continueButton.Enabled = false;
                    continueButton.DialogResult = DialogResult.OK;
                    continueButton.Size = new System.Drawing.Size(110, 31);
                    continueButton.Font = new System.Drawing.Font(continueButton.Font, System.Drawing.FontStyle.Bold);
                    continueButton.Margin = new Padding(6, 8, 0, 0);

                    Button cancelButton = new Button();
                    cancelButton.Text = "Anuluj";
                    cancelButton.DialogResult = DialogResult.Cancel;
                    cancelButton.Size = new System.Drawing.Size(98, 31);
                    cancelButton.Margin = new Padding(6, 8, 0, 0);

                    Button privacyButton = new Button();
                    privacyButton.Text = "Polityka prywatności";
                    privacyButton.Size = new System.Drawing.Size(145, 31);
                    privacyButton.Margin = new Padding(6, 8, 0, 0);
                    // Opens the privacy text in a nested modal dialog; the license dialog and its
                    // checkbox state stay as they are behind it.
                    privacyButton.Click += delegate(object sender, EventArgs args)
                    {
                        ShowDocumentDialog("Informacja o przetwarzaniu danych / Polityka prywatności", AiAssistantLite.Shared.LegalDocuments.GetPrivacyPolicyText());
                    };

                    acceptCheckBox.CheckedChanged += delegate(object sender, EventArgs args)
                    {
                        continueButton.Enabled = acceptCheckBox.Checked;
                    };

                    buttons.Controls.Add(continueButton);
                    buttons.Controls.Add(privacyButton);
                    buttons.Controls.Add(cancelButton);

                    root.Controls.Add(intro, 0, 0);
                    root.Controls.Add(terms, 0, 1);
                    root.Controls.Add(acceptCheckBox, 0, 2);
                    root.Controls.Add(buttons, 0, 3);
                    dialog.Controls.Add(root);

                    dialog.AcceptButton = continueButton;
                    // CancelButton makes Esc close the dialog with a Cancel result.
                    dialog.CancelButton = cancelButton;
                    // Puts keyboard focus on the checkbox when the dialog first appears, so Space
                    // ticks it.
                    dialog.Shown += delegate(object sender, EventArgs args)
                    {
                        acceptCheckBox.Focus();
                    };

                    // Checks the tick again after OK, so an OK result without it still returns
                    // false.
                    return dialog.ShowDialog() == DialogResult.OK && acceptCheckBox.Checked;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Read-only viewer for a long text. Its single button is both AcceptButton and
        /// CancelButton, so Enter and Esc both close it. Unlike the license dialog it has no
        /// try/catch.
        /// </summary>
        private static void ShowDocumentDialog(string title, string text)
        {
            using (Form dialog = new Form())
            {
                dialog.Text = title;
                dialog.ClientSize = new System.Drawing.Size(620, 520);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.ShowInTaskbar = true;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.AutoScaleMode = AutoScaleMode.Dpi;

                TableLayoutPanel root = new TableLayoutPanel();
                root.Dock = DockStyle.Fill;
                root.ColumnCount = 1;
                root.RowCount = 2;
                root.Padding = new Padding(18);
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));

                TextBox content = new TextBox();
                content.Dock = DockStyle.Fill;
                content.Multiline = true;
                content.ReadOnly = true;
                content.ScrollBars = ScrollBars.Vertical;
                content.WordWrap = true;
                content.Text = text;
                content.Margin = new Padding(0, 0, 0, 12);

                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Fill;
                buttons.FlowDirection = FlowDirection.RightToLeft;

                Button closeButton = new Button();
                closeButton.Text = "Zamknij";
                closeButton.DialogResult = DialogResult.OK;
                closeButton.Size = new System.Drawing.Size(98, 31);
                closeButton.Margin = new Padding(6, 8, 0, 0);
                buttons.Controls.Add(closeButton);

                root.Controls.Add(content, 0, 0);
                root.Controls.Add(buttons, 0, 1);
                dialog.Controls.Add(root);
                dialog.AcceptButton = closeButton;
                dialog.CancelButton = closeButton;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Copies "&lt;exe&gt;.config" to "&lt;temp exe&gt;.config" when the source exists. A
        /// missing file is skipped silently, and a failed copy is logged but does not stop the
        /// relaunch.
        /// </summary>
        private static void TryCopyConfig(string sourceExe, string targetExe, string logPath)
        {
            try
            {
                string sourceConfig = sourceExe + ".config";
                if (!File.Exists(sourceConfig))
                {
                    return;
                }

                File.Copy(sourceConfig, targetExe + ".config", true);
            }
            catch (Exception ex)
            {
                Log(logPath, "Could not copy updater config to temp. " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the file if present and ignores any error, so cleanup never replaces the outcome
        /// being reported.
        /// </summary>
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

        /// <summary>
        /// Returns the value after the first case-insensitive match of name. The loop stops one
        /// short of the end, so a name given last with no value yields null, as does an empty
        /// array.
        /// </summary>
        private static string GetArg(string[] args, string name)
        {
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (String.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Progress window the user cannot close, because ControlBox is off. A marquee bar shows
        /// activity without a percentage.
        /// </summary>
        private sealed class UpdateStatusForm : Form
        {
            private readonly Label _statusLabel;

            public UpdateStatusForm()
            {
                this.Text = "Aktualizacja AiAssistant Lite";
                this.ClientSize = new System.Drawing.Size(520, 150);
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.ShowInTaskbar = true;
                this.StartPosition = FormStartPosition.CenterScreen;
                this.AutoScaleMode = AutoScaleMode.Dpi;
                this.ControlBox = false;

                _statusLabel = new Label();
                _statusLabel.AutoSize = false;
                _statusLabel.Dock = DockStyle.Top;
                _statusLabel.Height = 75;
                _statusLabel.Padding = new Padding(18, 18, 18, 8);
                _statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

                ProgressBar progress = new ProgressBar();
                progress.Dock = DockStyle.Top;
                progress.Height = 22;
                progress.Margin = new Padding(18);
                progress.Style = ProgressBarStyle.Marquee;
                progress.MarqueeAnimationSpeed = 30;

                Panel panel = new Panel();
                panel.Dock = DockStyle.Fill;
                panel.Padding = new Padding(18, 0, 18, 18);
                panel.Controls.Add(progress);
                // The label is added after the progress bar. WinForms docks later-added controls
                // first, so the label ends up above the bar.
                panel.Controls.Add(_statusLabel);
                this.Controls.Add(panel);
            }

            /// <summary>
            /// Called on the main thread between blocking steps. Refresh repaints the label at
            /// once, and DoEvents handles queued window messages, since no message loop runs.
            /// </summary>
            public void SetStatus(string text)
            {
                _statusLabel.Text = text;
                _statusLabel.Refresh();
                Application.DoEvents();
            }
        }
    }
}
