using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Tools;

namespace AiAssistantLite
{
    /// <summary>
    /// The add-in that Outlook's add-in runtime creates: it hands in the Application and the task
    /// pane collection, then raises Startup and, when Outlook quits, Shutdown. Failures are logged,
    /// never thrown at Outlook.
    /// </summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        private const string TaskPaneTitle = "AiAssistant Lite";

        /// <summary>
        /// Long enough for Outlook to finish opening before the update check goes to the network.
        /// </summary>
        private static readonly TimeSpan UpdateCheckDelay = TimeSpan.FromSeconds(5);

        private CustomTaskPane taskPane;
        private CancellationTokenSource diagnosticsUploadCancellation;

        public ThisAddIn()
        {
            Globals.ThisAddIn = this;
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Stopwatch sw = Stopwatch.StartNew();
            StartupDiagnostics.LogEvent("ThisAddIn_Startup_Begin");
            try
            {
                // The pane and the UI module are separate steps so that a failing pane still lets
                // the update check and the diagnostics upload start.
                try
                {
                    CreateTaskPane();
                }
                catch (Exception ex)
                {
                    StartupDiagnostics.LogException("TaskPane_Create_Failed", ex);
                }

                Task.Run(() => LoadUiPluginAssemblyInBackground());

                // The prompt builds a Windows Forms dialog, so it needs this thread's context; a
                // Windows Forms context is installed where none is current yet.
                SynchronizationContext uiContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
                UpdateService.ScheduleCheckAfterStartup(UpdateCheckDelay, uiContext);

                diagnosticsUploadCancellation = new CancellationTokenSource();
                string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Task.Run(() => StartupDiagnosticsBackgroundUploader.UploadAsync(appVersion, diagnosticsUploadCancellation.Token));
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("ThisAddIn_Startup_Failed", ex);
            }
            finally
            {
                StartupDiagnostics.LogDuration("ThisAddIn_Startup", sw);
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            StartupDiagnostics.LogEvent("ThisAddIn_Shutdown");
            diagnosticsUploadCancellation?.Cancel();
            try
            {
                DisposeTaskPaneContent();
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("TaskPane_Dispose_Failed", ex);
            }
        }

        /// <summary>
        /// The themed cover is painted at once, so the pane never shows a blank surface while the
        /// UI module loads.
        /// </summary>
        private void CreateTaskPane()
        {
            WpfHostControl hostControl = new WpfHostControl();
            taskPane = CustomTaskPanes.Add(hostControl, TaskPaneTitle);
            taskPane.Visible = true;
            hostControl.PaintNativeBackgroundNow();
        }

        private void DisposeTaskPaneContent()
        {
            (taskPane?.Control as WpfHostControl)?.DisposeWpfContent();
        }

        private static void LoadUiPluginAssemblyInBackground()
        {
            try
            {
                WpfHostControl.LoadUiPluginAssemblyForBackgroundUse();
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("UiPluginAssembly_BackgroundLoad_Failed", ex);
            }
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
