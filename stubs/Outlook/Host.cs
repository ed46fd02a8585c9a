// Stand-in for Outlook as the host program of the add-in: it loads AiAssistantLite.dll with
// AiAssistantLite.dll.config as its configuration, creates ThisAddIn, hands it the Application,
// raises Startup, shows the task panes and raises Shutdown on quit. Mails for the selection come
// from the files named on its command line.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;

namespace Microsoft.Office
{
    internal static class Host
    {
        private const string AddInFileName = "AiAssistantLite.dll";
        private const string AddInTypeName = "AiAssistantLite.ThisAddIn";

        [STAThread]
        private static int Main(string[] args)
        {
            string addInPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AddInFileName);
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                // As Outlook's add-in runtime does, the add-in runs in a domain of its own whose
                // configuration file is the add-in's .dll.config.
                AppDomainSetup setup = new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = addInPath + ".config"
                };
                AppDomain domain = AppDomain.CreateDomain("AiAssistantLite", null, setup);
                return domain.ExecuteAssembly(typeof(Host).Assembly.Location, args);
            }

            Application.EnableVisualStyles();
            Interop.Outlook.Application outlook = new Interop.Outlook.Application();
            Form mainWindow = new Form { Text = "Outlook", Width = 640, Height = 420 };
            ListBox mails = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Subject" };
            foreach (string mailFile in args)
            {
                mails.Items.Add(Interop.Outlook.MailItem.Load(mailFile));
            }

            // The selected mail is the active explorer's selection.
            mails.SelectedIndexChanged += delegate
            {
                outlook.ActiveExplorer().Selection.Items.Clear();
                if (mails.SelectedItem != null)
                {
                    outlook.ActiveExplorer().Selection.Items.Add((Interop.Outlook.MailItem)mails.SelectedItem);
                }
            };
            mainWindow.Controls.Add(mails);
            if (mails.Items.Count > 0)
            {
                mails.SelectedIndex = 0;
            }

            OutlookAddInBase addIn = (OutlookAddInBase)Activator.CreateInstance(
                Assembly.LoadFrom(addInPath).GetType(AddInTypeName, true),
                true);
            addIn.Application = outlook;
            addIn.CustomTaskPanes = new CustomTaskPaneCollection();

            outlook.QuitRequested += delegate { mainWindow.Close(); };
            mainWindow.Shown += delegate { Report("Startup", addIn.RaiseStartup); };
            mainWindow.FormClosed += delegate { Report("Shutdown", addIn.RaiseShutdown); };
            Application.Run(mainWindow);
            return 0;
        }

        /// <summary>
        /// An exception from the add-in is reported as Outlook reports a failing add-in; Outlook
        /// itself keeps running.
        /// </summary>
        private static void Report(string stage, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Dodatek AiAssistant Lite zgłosił błąd (" + stage + "): " + ex.GetType().Name + " - " + ex.Message,
                    "Outlook",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
