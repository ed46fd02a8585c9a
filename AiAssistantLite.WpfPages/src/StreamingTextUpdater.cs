/*
 * Collects text fragments from any thread and shows them in a RichTextBox in batches every 50 ms,
 * on the control's dispatcher. Each batch is appended to one Run at the end of the last paragraph,
 * and the caret and scroll position follow the end of the text. The constructor and Stop must run
 * on the UI thread. Append only takes a lock, so any thread may call it. Stop(true) renders what
 * is still pending, while Dispose and Stop(false) drop it.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace AiAssistantLite
{
    internal sealed class StreamingTextUpdater : IDisposable
    {
        private readonly RichTextBox target;
        private readonly DispatcherTimer timer;
        private readonly object syncRoot = new object();
        private readonly StringBuilder pendingText = new StringBuilder();
        private bool stopped;
        private Run streamingRun;

        internal StreamingTextUpdater(RichTextBox target)
        {
            this.target = target ?? throw new ArgumentNullException("target");
            // The timer is bound to the target's dispatcher, so the constructor must already be on
            // that thread.
            target.Dispatcher.VerifyAccess();
            timer = new DispatcherTimer(
                DispatcherPriority.Background,
                target.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(50)
            };
            timer.Tick += OnTick;
            timer.Start();
        }

        internal void Append(string delta)
        {
            if (string.IsNullOrEmpty(delta))
            {
                return;
            }

            lock (syncRoot)
            {
                // After Stop, new fragments are silently dropped instead of being kept in the
                // buffer.
                if (!stopped)
                {
                    pendingText.Append(delta);
                }
            }
        }

        internal void Stop(bool flushPending)
        {
            target.Dispatcher.VerifyAccess();
            string remaining;
            lock (syncRoot)
            {
                // A repeated Stop or Dispose returns here, so the timer is unhooked and the last
                // flush is rendered only once.
                if (stopped)
                {
                    return;
                }

                stopped = true;
                remaining = flushPending ? pendingText.ToString() : string.Empty;
                pendingText.Clear();
            }

            timer.Stop();
            timer.Tick -= OnTick;
            Render(remaining);
        }

        public void Dispose()
        {
            Stop(false);
        }

        private void OnTick(object sender, EventArgs e)
        {
            string batch;
            lock (syncRoot)
            {
                if (stopped || pendingText.Length == 0)
                {
                    return;
                }

                // Taking and clearing the buffer under the lock keeps each fragment in exactly one
                // batch. Rendering happens outside the lock, so Append is never blocked by the UI
                // work.
                batch = pendingText.ToString();
                pendingText.Clear();
            }

            Render(batch);
        }

        private void Render(string text)
        {
            if (text.Length == 0)
            {
                return;
            }

            try
            {
                Paragraph paragraph = target.Document.Blocks.LastBlock as Paragraph;
                if (paragraph == null)
                {
                    paragraph = new Paragraph();
                    target.Document.Blocks.Add(paragraph);
                }

                // If other content was added after the run, a new run is started so the streamed
                // text stays at the end.
                if (streamingRun == null || paragraph.Inlines.LastInline != streamingRun)
                {
                    streamingRun = new Run();
                    paragraph.Inlines.Add(streamingRun);
                }

                streamingRun.Text += text;
                target.CaretPosition = target.Document.ContentEnd;
                target.ScrollToEnd();
            }
            catch (Exception exception)
            {
                // A rendering failure stops the updater and drops any pending text. Because Stop
                // has already set the stopped flag, the Render call inside Dispose receives empty
                // text and returns.
                Dispose();
                StartupDiagnostics.LogEvent("StreamingPreview_Render_Failed_" + exception.GetType().Name);
            }
        }
    }
}
