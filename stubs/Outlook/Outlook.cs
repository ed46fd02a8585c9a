// Stand-in for Outlook's object model and its add-in runtime (a host program that can't be had
// here). It holds only the members that the add-in and its UI module call; Host.cs does the rest
// of Outlook's part.
using System;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        internal event EventHandler QuitRequested;

        public void Quit()
        {
            QuitRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>
    /// The base of an add-in's ThisAddIn: the host hands it the Application and the task pane
    /// collection, then raises Startup and, on quit, Shutdown.
    /// </summary>
    public abstract class OutlookAddInBase
    {
        public event EventHandler Startup;

        public event EventHandler Shutdown;

        public Microsoft.Office.Interop.Outlook.Application Application { get; internal set; }

        public Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes { get; internal set; }

        internal void RaiseStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Office.Tools
{
    public class CustomTaskPaneCollection
    {
        public CustomTaskPane Add(UserControl control, string title)
        {
            return new CustomTaskPane(control, title);
        }
    }

    /// <summary>
    /// Outlook docks a task pane beside the mail view; here a visible pane is a window of its own.
    /// </summary>
    public class CustomTaskPane
    {
        private readonly string title;
        private Form window;

        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            this.title = title;
        }

        public UserControl Control { get; private set; }

        public bool Visible
        {
            get { return window != null && window.Visible; }
            set
            {
                if (value && window == null)
                {
                    window = new Form { Text = title, Width = 420, Height = 640 };
                    Control.Dock = DockStyle.Fill;
                    window.Controls.Add(Control);
                }

                if (window != null)
                {
                    window.Visible = value;
                }
            }
        }
    }
}
