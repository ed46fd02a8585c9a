// Stand-in for Outlook's object model and its add-in runtime (a host program that can't be had
// here). It holds only the members that the add-in and its UI module call; Host.cs does the rest
// of Outlook's part.
using System;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public class Application
    {
        private readonly Explorer explorer = new Explorer();

        internal event EventHandler QuitRequested;

        public NameSpace Session { get; } = new NameSpace();

        public void Quit()
        {
            QuitRequested?.Invoke(this, EventArgs.Empty);
        }

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class NameSpace
    {
        public Recipient CurrentUser { get; } = new Recipient { Address = Environment.UserName + "@" + Environment.MachineName + ".example" };
    }

    public class Recipient
    {
        public string Address { get; internal set; }
    }

    public class Explorer
    {
        public Selection Selection { get; } = new Selection();
    }

    /// <summary>
    /// The mails selected in the main window; the index is 1-based, as in Outlook.
    /// </summary>
    public class Selection
    {
        internal readonly System.Collections.Generic.List<MailItem> Items = new System.Collections.Generic.List<MailItem>();

        public int Count
        {
            get { return Items.Count; }
        }

        public object this[object index]
        {
            get { return Items[Convert.ToInt32(index) - 1]; }
        }
    }

    public class MailItem
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public string To { get; set; }

        public string SenderEmailAddress { get; internal set; }

        public MailItem Reply()
        {
            return new MailItem { To = SenderEmailAddress, Subject = "RE: " + Subject, Body = Quote() };
        }

        public MailItem Forward()
        {
            return new MailItem { Subject = "FW: " + Subject, Body = Quote() };
        }

        /// <summary>
        /// Opens the mail in a window of its own, as Outlook's inspector does.
        /// </summary>
        public void Display()
        {
            Form window = new Form { Text = Subject, Width = 560, Height = 480 };
            window.Controls.Add(new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                Text = "Do: " + To + Environment.NewLine + "Temat: " + Subject + Environment.NewLine + Environment.NewLine + Body
            });
            window.Show();
        }

        private string Quote()
        {
            return Environment.NewLine + Environment.NewLine + "Od: " + SenderEmailAddress + Environment.NewLine + "Temat: " + Subject + Environment.NewLine + Body;
        }

        /// <summary>
        /// A mail file: header lines (Subject:, From:) up to the first blank line, then the body.
        /// </summary>
        internal static MailItem Load(string path)
        {
            string[] lines = System.IO.File.ReadAllLines(path);
            MailItem mail = new MailItem { Subject = System.IO.Path.GetFileNameWithoutExtension(path) };
            int index = 0;
            for (; index < lines.Length && lines[index].Length > 0; index++)
            {
                if (lines[index].StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))
                {
                    mail.Subject = lines[index].Substring(8).Trim();
                }
                else if (lines[index].StartsWith("From:", StringComparison.OrdinalIgnoreCase))
                {
                    mail.SenderEmailAddress = lines[index].Substring(5).Trim();
                }
            }

            mail.Body = string.Join(Environment.NewLine, lines, Math.Min(index + 1, lines.Length), Math.Max(0, lines.Length - index - 1));
            return mail;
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
