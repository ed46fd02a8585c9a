/*
 * Hosts a WPF control, created by reflection from a separately loaded assembly, inside a Windows
 * Forms user control, and makes Ctrl+Space insert a literal space into the focused editable WPF
 * RichTextBox. The constructor hides the ElementHost behind a solid cover panel colored from the
 * saved theme. Load hooks native windows and posts the WPF load, which attaches the control and
 * removes the cover only after two render passes and an idle turn. The plugin and its dependencies
 * are found by name or by probing a list of candidate directories. Ctrl+Space is caught by a
 * message filter, ProcessCmdKey and native window hooks, which all call one insertion routine with
 * a short duplicate guard.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Color = System.Drawing.Color;
using MessageBox = System.Windows.Forms.MessageBox;
using Panel = System.Windows.Forms.Panel;
using RichTextBox = System.Windows.Controls.RichTextBox;
using UserControl = System.Windows.Forms.UserControl;


namespace AiAssistantLite
{
    /// <summary>
    /// Implementing IMessageFilter lets the control see keyboard messages of the thread's message
    /// loop before they are dispatched to any window, including the WPF child.
    /// </summary>
    public class WpfHostControl : UserControl, IMessageFilter
    {
        /// <summary>
        /// Simple name used both to find an already loaded copy and for Assembly.Load, while the
        /// file name below is what the directory probing looks for.
        /// </summary>
        private const string UiPluginAssemblySimpleName = "AiAssistantLite.WpfPages";
        private const string UiPluginAssemblyFileName = "AiAssistantLite.WpfPages.dll";
        /// <summary>
        /// GetType is called with throwOnError, so a missing type surfaces as an exception caught
        /// by the load routine.
        /// </summary>
        private const string UiPluginTypeName = "AiAssistantLite.MyWpfControl";
        /// <summary>
        /// Message ids compared by IsCtrlSpaceMessage and IsCtrlSpaceSystemCommand; the SC values
        /// are compared after the low four bits of wParam are masked off.
        /// </summary>
        private const int WmKeyDown = 0x0100;
        private const int WmSysCommand = 0x0112;
        private const int WmSysKeyDown = 0x0104;
        private const int ScSize = 0xF000;
        private const int ScMove = 0xF010;
        private const int ScKeyMenu = 0xF100;
        /// <summary>
        /// The same Ctrl+Space can reach the filter, ProcessCmdKey and a native hook, so a repeat
        /// inside this many milliseconds is consumed without inserting a second space.
        /// </summary>
        private const int DuplicateShortcutSuppressMs = 75;

        /// <summary>
        /// Returns true when the message was consumed, which makes the hook skip the window's own
        /// procedure.
        /// </summary>
        private delegate bool NativeMessageHandler(ref Message message);

        /// <summary>
        /// Subclasses an existing window through AssignHandle so every message to that handle
        /// reaches the handler first.
        /// </summary>
        private sealed class NativeCtrlSpaceHook : NativeWindow
        {
            private readonly NativeMessageHandler handler;

            internal NativeCtrlSpaceHook(NativeMessageHandler handler)
            {
                this.handler = handler;
            }

            protected override void WndProc(ref Message m)
            {
                // A consumed message never reaches base.WndProc, so the original window procedure
                // does not see the keystroke.
                if (handler != null && handler(ref m))
                {
                    return;
                }

                base.WndProc(ref m);
            }
        }


        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// Hooks currently attached to window handles; they are released and rebuilt on every
        /// registration so a handle is never subclassed twice by this list.
        /// </summary>
        private readonly List<NativeCtrlSpaceHook> nativeCtrlSpaceHooks = new List<NativeCtrlSpaceHook>();
        /// <summary>
        /// The loading flag is cleared in a finally block while the loaded flag is set only on
        /// success, so a failed load can be tried again on a later Load.
        /// </summary>
        private bool isWpfControlLoading;
        private bool isWpfControlLoaded;
        /// <summary>
        /// One-way flag set by DisposeWpfContent; queued load callbacks and hook registration check
        /// it and stop.
        /// </summary>
        private bool wpfContentDisposed;
        /// <summary>
        /// Solid panel kept above the ElementHost until WPF has rendered, so the pane shows the
        /// theme color instead of an unpainted area.
        /// </summary>
        private Panel firstFrameCover;
        private EventHandler firstRenderHandler;
        /// <summary>
        /// Counts CompositionTarget.Rendering callbacks; the cover is removed on the second one.
        /// </summary>
        private int firstRenderPassCount;
        private Assembly uiPluginAssembly;
        private bool messageFilterRegistered;
        /// <summary>
        /// Static, so the duplicate guard is shared by every instance and by all three interception
        /// paths.
        /// </summary>
        private static int lastCtrlSpaceHandledTick = 0;
        /// <summary>
        /// Holds 0 or 1 for Interlocked.Exchange so the AssemblyResolve handler is added once per
        /// AppDomain.
        /// </summary>
        private static int assemblyResolveRegistered;
        private IContainer components;
        private ElementHost elementHost1;

        public WpfHostControl()
        {
            Stopwatch sw = Stopwatch.StartNew();
            StartupDiagnostics.LogEvent("WpfHostControl_Construct_Begin");
            try
            {
                InitializeComponent();
                // Owner-drawn, double-buffered painting reduces flicker while only the background
                // cover is showing.
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                UpdateStyles();

                // The theme color is read before the first paint so the host, ElementHost and
                // cover all start in the same color.
                Color savedBackgroundColor = GetSavedThemeBackgroundColor();
                firstFrameCover = new Panel
                {
                    Dock = DockStyle.Fill,
                    TabStop = false
                };
                // The cover is added after the ElementHost and brought to the front, so it sits
                // above it in z-order while the ElementHost stays hidden until content is
                // attached.
                Controls.Add(firstFrameCover);
                ApplyHostBackground(savedBackgroundColor);
                elementHost1.Visible = false;
                firstFrameCover.BringToFront();

                Load += WpfHostControl_Load;
                Disposed += WpfHostControl_Disposed;
                // Handle creation and re-parenting change the chain of ancestor windows, so each
                // of these events rebuilds the native hooks against the current handles.
                HandleCreated += WpfHostControl_HandleCreated;
                ParentChanged += WpfHostControl_HandleCreated;
                elementHost1.HandleCreated += WpfHostControl_HandleCreated;
                RegisterMessageFilter();
            }
            finally
            {
                StartupDiagnostics.LogDuration("WpfHostControl_Construct", sw);
            }
        }

        /// <summary>
        /// Returning true stops the message from being dispatched; that happens only when the
        /// insertion routine handled it, and any exception is logged and lets the message pass on.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            try
            {
                if (!IsCtrlSpaceMessage(m))
                {
                    return false;
                }

                return TryInsertSpaceIntoFocusedRichTextBox();
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("TaskPane_CtrlSpaceFilter_Failed", ex);
                return false;
            }
        }

        private void WpfHostControl_HandleCreated(object sender, EventArgs e)
        {
            RegisterNativeCtrlSpaceHooks();
        }

        /// <summary>
        /// Second chance for Ctrl+Space when the message filter did not consume it; otherwise
        /// normal command-key handling continues.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            try
            {
                if (IsCtrlSpaceKeyData(keyData) && TryInsertSpaceIntoFocusedRichTextBox())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("TaskPane_CtrlSpaceCommandKey_Failed", ex);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Guards against adding the same filter twice, since both construction and disposal depend
        /// on this flag.
        /// </summary>
        private void RegisterMessageFilter()
        {
            if (messageFilterRegistered)
            {
                return;
            }

            try
            {
                Application.AddMessageFilter(this);
                messageFilterRegistered = true;
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("TaskPane_CtrlSpaceFilter_Register_Failed", ex);
            }
        }

        /// <summary>
        /// Collects the ElementHost handle chain first, then the host's own chain, skipping
        /// duplicates, and attaches one hook per handle after releasing the old ones. A zero handle
        /// for a control without a window yet contributes nothing.
        /// </summary>
        private void RegisterNativeCtrlSpaceHooks()
        {
            if (wpfContentDisposed || IsDisposed || Disposing)
            {
                return;
            }

            try
            {
                ReleaseNativeCtrlSpaceHooks();

                List<IntPtr> handles = new List<IntPtr>();
                AddNativeCtrlSpaceHookHandles(handles, elementHost1.IsHandleCreated ? elementHost1.Handle : IntPtr.Zero);
                AddNativeCtrlSpaceHookHandles(handles, IsHandleCreated ? Handle : IntPtr.Zero);

                foreach (IntPtr handle in handles)
                {
                    NativeCtrlSpaceHook hook = new NativeCtrlSpaceHook(TryHandleNativeCtrlSpaceMessage);
                    hook.AssignHandle(handle);
                    nativeCtrlSpaceHooks.Add(hook);
                }
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("TaskPane_CtrlSpaceNativeHooks_Register_Failed", ex);
            }
        }

        /// <summary>
        /// Adds the start handle and its parents, at most eight handles in total, stopping early
        /// when GetParent returns zero at the top of the chain or when the start handle is zero.
        /// </summary>
        private static void AddNativeCtrlSpaceHookHandles(List<IntPtr> handles, IntPtr startHandle)
        {
            IntPtr handle = startHandle;
            for (int depth = 0; depth < 8 && handle != IntPtr.Zero; depth++, handle = GetParent(handle))
            {
                if (!handles.Contains(handle))
                {
                    handles.Add(handle);
                }
            }
        }

        /// <summary>
        /// Releasing gives each window back its original procedure; a failed release is logged and
        /// the loop moves on, and the list is cleared either way.
        /// </summary>
        private void ReleaseNativeCtrlSpaceHooks()
        {
            foreach (NativeCtrlSpaceHook hook in nativeCtrlSpaceHooks)
            {
                try
                {
                    hook.ReleaseHandle();
                }
                catch (Exception ex)
                {
                    StartupDiagnostics.LogException("TaskPane_CtrlSpaceNativeHook_Release_Failed", ex);
                }
            }

            nativeCtrlSpaceHooks.Clear();
        }

        /// <summary>
        /// Detaches the static render handler and the native hooks first, then removes the message
        /// filter; the flag is reset in finally even if removal throws.
        /// </summary>
        private void WpfHostControl_Disposed(object sender, EventArgs e)
        {
            RemoveFirstRenderHandler();
            ReleaseNativeCtrlSpaceHooks();
            if (!messageFilterRegistered)
            {
                return;
            }

            try
            {
                Application.RemoveMessageFilter(this);
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("TaskPane_CtrlSpaceFilter_Unregister_Failed", ex);
            }
            finally
            {
                messageFilterRegistered = false;
            }
        }


        /// <summary>
        /// Idempotent; the flag is set first so pending load callbacks and hook registration stop.
        /// The WPF child is disposed if it is IDisposable, then detached in finally even when
        /// disposal throws, and failures log only the exception type name.
        /// </summary>
        internal void DisposeWpfContent()
        {
            if (wpfContentDisposed)
            {
                return;
            }

            wpfContentDisposed = true;
            RemoveFirstRenderHandler();
            try
            {
                (elementHost1?.Child as IDisposable)?.Dispose();
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogEvent("TaskPane_WpfDispose_Failed_" + ex.GetType().Name);
            }
            finally
            {
                try
                {
                    if (elementHost1 != null)
                    {
                        elementHost1.Child = null;
                    }
                }
                catch (Exception ex)
                {
                    StartupDiagnostics.LogEvent("TaskPane_WpfDetach_Failed_" + ex.GetType().Name);
                }
            }
        }

        /// <summary>
        /// The virtual-key code is the low word of wParam; modifier state comes from the current
        /// keyboard state through ModifierKeys, not from the message. Control must be held with
        /// neither Shift nor Alt, and the system key-down form is accepted as well.
        /// </summary>
        private static bool IsCtrlSpaceMessage(Message message)
        {
            if (message.Msg != WmKeyDown && message.Msg != WmSysKeyDown)
            {
                return false;
            }

            return ((int)message.WParam & 0xFFFF) == (int)Keys.Space
                && (ModifierKeys & Keys.Control) == Keys.Control
                && (ModifierKeys & Keys.Shift) == 0
                && (ModifierKeys & Keys.Alt) == 0;
        }

        /// <summary>
        /// System commands carry no key code, so key-menu, move and size commands count as
        /// Ctrl+Space only while Control is held without Shift or Alt. Masking with 0xFFF0 drops
        /// the low four bits before the comparison.
        /// </summary>
        private static bool IsCtrlSpaceSystemCommand(Message message)
        {
            if (message.Msg != WmSysCommand)
            {
                return false;
            }

            int command = ((int)message.WParam & 0xFFF0);
            if (command != ScKeyMenu && command != ScMove && command != ScSize)
            {
                return false;
            }

            return (ModifierKeys & Keys.Control) == Keys.Control
                && (ModifierKeys & Keys.Shift) == 0
                && (ModifierKeys & Keys.Alt) == 0;
        }

        /// <summary>
        /// keyData combines the key code with modifier flags, so the key code is isolated with
        /// Keys.KeyCode and each modifier is tested separately.
        /// </summary>
        private static bool IsCtrlSpaceKeyData(Keys keyData)
        {
            return (keyData & Keys.KeyCode) == Keys.Space
                && (keyData & Keys.Control) == Keys.Control
                && (keyData & Keys.Shift) == 0
                && (keyData & Keys.Alt) == 0;
        }

        /// <summary>
        /// Returns false when no editable RichTextBox has keyboard focus, letting the key continue
        /// normally; otherwise it returns true whether a space was inserted or a duplicate was
        /// suppressed.
        /// </summary>
        private static bool TryInsertSpaceIntoFocusedRichTextBox()
        {
            RichTextBox richTextBox = GetFocusedRichTextBox();
            if (richTextBox == null || richTextBox.IsReadOnly || !richTextBox.IsKeyboardFocusWithin)
            {
                return false;
            }

            // Duplicate guard: last=1000 and now=1040 gives 40, under 75, so the key is consumed
            // without inserting; now=1080 gives 80, so a space is inserted and last becomes 1080.
            // A negative difference never suppresses.
            int now = Environment.TickCount;
            if (now - lastCtrlSpaceHandledTick >= 0 && now - lastCtrlSpaceHandledTick < DuplicateShortcutSuppressMs)
            {
                return true;
            }

            InsertPlainTextAtCaret(richTextBox, " ");
            lastCtrlSpaceHandledTick = now;
            return true;
        }

        /// <summary>
        /// Starts at the element with keyboard focus and climbs parents, using the visual parent
        /// and falling back to the logical one, returning the element itself or the nearest
        /// RichTextBox above it, or null.
        /// </summary>
        private static RichTextBox GetFocusedRichTextBox()
        {
            DependencyObject source = Keyboard.FocusedElement as DependencyObject;
            while (source != null)
            {
                RichTextBox richTextBox = source as RichTextBox;
                if (richTextBox != null)
                {
                    return richTextBox;
                }

                source = VisualTreeHelper.GetParent(source) ?? LogicalTreeHelper.GetParent(source);
            }

            return null;
        }

        /// <summary>
        /// A non-empty selection is replaced by the text and the caret moves to the selection's
        /// end. Otherwise the text goes into the run at the caret and the caret moves forward by
        /// its length: one position for a single space, or stays at the insert point if that offset
        /// is unavailable.
        /// </summary>
        private static void InsertPlainTextAtCaret(RichTextBox richTextBox, string text)
        {
            if (!richTextBox.Selection.IsEmpty)
            {
                richTextBox.Selection.Text = text;
                richTextBox.CaretPosition = richTextBox.Selection.End;
                return;
            }

            TextPointer insertPointer = richTextBox.CaretPosition;
            insertPointer.InsertTextInRun(text);
            TextPointer caretPointer = insertPointer.GetPositionAtOffset(text.Length, LogicalDirection.Forward);
            richTextBox.CaretPosition = caretPointer ?? insertPointer;
        }

        /// <summary>
        /// Native hooks see both the key-down form and the system-command form; any failure is
        /// logged and the message goes on to the window procedure.
        /// </summary>
        private static bool TryHandleNativeCtrlSpaceMessage(ref Message message)
        {
            try
            {
                if (!IsCtrlSpaceMessage(message) && !IsCtrlSpaceSystemCommand(message))
                {
                    return false;
                }

                return TryInsertSpaceIntoFocusedRichTextBox();
            }
            catch (Exception ex)
            {
                StartupDiagnostics.LogException("TaskPane_CtrlSpaceNativeHook_Failed", ex);
                return false;
            }
        }

        private void WpfHostControl_Load(object sender, EventArgs e)
        {
            // Hooks are attached before the WPF load is queued, so the shortcut works as soon as
            // content appears.
            RegisterNativeCtrlSpaceHooks();
            BeginLoadWpfControl();
        }

        /// <summary>
        /// Skips when disposed, loading or already loaded. BeginInvoke posts the work to the
        /// message loop so Load returns and the cover can paint first. Disposal is checked again
        /// when the callback runs and after creation; a control created for a host that has since
        /// gone away is disposed instead of attached.
        /// </summary>
        private void BeginLoadWpfControl()
        {
            if (wpfContentDisposed || IsDisposed || Disposing || isWpfControlLoading || isWpfControlLoaded)
            {
                return;
            }

            isWpfControlLoading = true;
            BeginInvoke(new Action(() =>
            {
                if (wpfContentDisposed || IsDisposed || Disposing)
                {
                    return;
                }

                Stopwatch sw = Stopwatch.StartNew();
                StartupDiagnostics.LogEvent("WpfControl_Load_Begin");
                try
                {
                    UIElement wpfControl = CreateWpfControl();
                    if (wpfContentDisposed || IsDisposed || Disposing)
                    {
                        (wpfControl as IDisposable)?.Dispose();
                        return;
                    }

                    elementHost1.Child = wpfControl;
                    isWpfControlLoaded = true;
                    RevealWpfControlAfterFirstRenderedFrames(wpfControl);
                }
                catch (Exception ex)
                {
                    StartupDiagnostics.LogException("WpfControl_Load_Failed", ex);
                    // On failure the error is logged and shown to the user; the loaded flag stays
                    // false, so the load can be tried again.
                    MessageBox.Show("Nie udało się załadować modułu AiAssistant Lite UI: " + ex.Message,
                        "AiAssistant Lite", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    isWpfControlLoading = false;
                    StartupDiagnostics.LogDuration("WpfControl_Load", sw);
                }
            }));
        }

        /// <summary>
        /// Keeps the host, ElementHost and cover in one color so no seam shows between them before
        /// WPF paints.
        /// </summary>
        private void ApplyHostBackground(Color color)
        {
            BackColor = color;
            elementHost1.BackColor = color;
            if (firstFrameCover != null)
            {
                firstFrameCover.BackColor = color;
            }
        }

        /// <summary>
        /// The ElementHost is made visible under the cover so WPF can render. On the second
        /// Rendering callback the handler is removed, an ApplicationIdle callback is queued on the
        /// WPF dispatcher, and from there BeginInvoke hides the cover on the host's thread, each
        /// step checking the host and cover still exist.
        /// </summary>
        private void RevealWpfControlAfterFirstRenderedFrames(UIElement wpfControl)
        {
            RemoveFirstRenderHandler();
            firstRenderPassCount = 0;
            firstRenderHandler = delegate
            {
                firstRenderPassCount++;
                if (firstRenderPassCount < 2)
                {
                    return;
                }

                RemoveFirstRenderHandler();
                wpfControl.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsDisposed || firstFrameCover == null || firstFrameCover.IsDisposed)
                    {
                        return;
                    }

                    BeginInvoke(new Action(() =>
                    {
                        if (!IsDisposed && firstFrameCover != null && !firstFrameCover.IsDisposed)
                        {
                            firstFrameCover.Visible = false;
                        }
                    }));
                }), DispatcherPriority.ApplicationIdle);
            };

            // CompositionTarget.Rendering is a static event, so the handler keeps firing every
            // frame until RemoveFirstRenderHandler detaches it.
            CompositionTarget.Rendering += firstRenderHandler;
            elementHost1.Visible = true;
            firstFrameCover.BringToFront();
            // Requests a render pass so Rendering fires even if nothing else would redraw.
            wpfControl.InvalidateVisual();
        }

        /// <summary>
        /// Safe to call repeatedly; it does nothing once the handler is null.
        /// </summary>
        private void RemoveFirstRenderHandler()
        {
            if (firstRenderHandler == null)
            {
                return;
            }

            CompositionTarget.Rendering -= firstRenderHandler;
            firstRenderHandler = null;
        }

        /// <summary>
        /// Reads ThemeMode under the current user's key; the value Dark, in any case, gives dark
        /// gray (32,32,32). A missing key, any other value or any error gives near-white
        /// (250,250,250).
        /// </summary>
        private static Color GetSavedThemeBackgroundColor()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ValraTia\AiAssistantLite"))
                {
                    object themeMode = key?.GetValue("ThemeMode");
                    if (string.Equals(themeMode?.ToString(), "Dark", StringComparison.OrdinalIgnoreCase))
                    {
                        return Color.FromArgb(32, 32, 32);
                    }
                }
            }
            catch
            {
            }

            return Color.FromArgb(250, 250, 250);
        }

        /// <summary>
        /// Creates the handle if needed, lays out, keeps the cover on top and invalidates the
        /// control and its children; Update then paints synchronously instead of waiting for the
        /// message loop.
        /// </summary>
        internal void PaintNativeBackgroundNow()
        {
            if (!IsHandleCreated)
            {
                CreateControl();
            }

            PerformLayout();
            if (firstFrameCover != null)
            {
                firstFrameCover.BringToFront();
            }

            Invalidate(true);
            Update();
        }

        /// <summary>
        /// Prefers a constructor taking the application object and an update-check callback, then
        /// falls back to one taking the application object only; if neither exists a
        /// MissingMethodException is thrown. The assembly is cached in the field after the first
        /// successful load.
        /// </summary>
        private UIElement CreateWpfControl()
        {
            Stopwatch sw = Stopwatch.StartNew();
            StartupDiagnostics.LogEvent("WpfControl_Create_Begin");
            try
            {
                uiPluginAssembly = uiPluginAssembly ?? LoadUiPluginAssembly();
                Type controlType = uiPluginAssembly.GetType(UiPluginTypeName, true);
                ConstructorInfo updateAwareConstructor = controlType.GetConstructor(new[] { typeof(object), typeof(Action) });
                if (updateAwareConstructor != null)
                {
                    return (UIElement)updateAwareConstructor.Invoke(new object[] { Globals.ThisAddIn.Application, new Action(UpdateService.CheckForUpdatesFromUi) });
                }

                ConstructorInfo legacyConstructor = controlType.GetConstructor(new[] { typeof(object) });
                if (legacyConstructor == null)
                {
                    throw new MissingMethodException(UiPluginTypeName, ".ctor(object)");
                }

                return (UIElement)legacyConstructor.Invoke(new object[] { Globals.ThisAddIn.Application });
            }
            finally
            {
                StartupDiagnostics.LogDuration("WpfControl_Create", sw);
            }
        }

        /// <summary>
        /// Gives other code the same lookup and dependency resolution without creating a control.
        /// </summary>
        internal static Assembly LoadUiPluginAssemblyForBackgroundUse()
        {
            return LoadUiPluginAssembly();
        }

        /// <summary>
        /// Registers the dependency resolver, reuses a copy already loaded under the simple name
        /// (compared case-insensitively), then tries Assembly.Load by name, where only
        /// FileNotFoundException is swallowed. Next the candidate paths are probed in order and the
        /// first existing file is loaded; if none exist, the exception lists every path checked.
        /// </summary>
        private static Assembly LoadUiPluginAssembly()
        {
            Stopwatch sw = Stopwatch.StartNew();
            StartupDiagnostics.LogEvent("UiPluginAssembly_Load_Begin");
            try
            {
                EnsureUiPluginAssemblyResolveRegistered();

                Assembly alreadyLoaded = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(assembly => string.Equals(assembly.GetName().Name, UiPluginAssemblySimpleName, StringComparison.OrdinalIgnoreCase));
                if (alreadyLoaded != null)
                {
                    return alreadyLoaded;
                }
                try
                {
                    return Assembly.Load(UiPluginAssemblySimpleName);
                }
                catch (FileNotFoundException)
                {
                }

                List<string> probedPaths = GetUiPluginCandidatePaths().ToList();
                foreach (string candidatePath in probedPaths)
                {
                    if (File.Exists(candidatePath))
                    {
                        return Assembly.LoadFrom(candidatePath);
                    }
                }

                throw new FileNotFoundException(
                    "Nie znaleziono modułu UI AiAssistant Lite. Sprawdzone lokalizacje: " + string.Join("; ", probedPaths),
                    UiPluginAssemblyFileName);
            }
            finally
            {
                StartupDiagnostics.LogDuration("UiPluginAssembly_Load", sw);
            }
        }

        /// <summary>
        /// Lazily pairs each candidate directory with the plugin's file name.
        /// </summary>
        private static IEnumerable<string> GetUiPluginCandidatePaths()
        {
            foreach (string directory in GetUiPluginDirectoryCandidatePaths())
            {
                yield return Path.Combine(directory, UiPluginAssemblyFileName);
            }
        }

        /// <summary>
        /// Order sets priority: this assembly's location, its code base, the AppDomain base, add-in
        /// registry entries, then per-user and program-files folders under two spellings.
        /// AddDirectory normalizes and drops repeats, keeping the earliest position.
        /// </summary>
        private static IEnumerable<string> GetUiPluginDirectoryCandidatePaths()
        {
            List<string> directories = new List<string>();
            AddDirectory(directories, Path.GetDirectoryName(typeof(WpfHostControl).Assembly.Location));
            AddDirectory(directories, GetDirectoryFromCodeBase(typeof(WpfHostControl).Assembly));
            AddDirectory(directories, AppDomain.CurrentDomain.BaseDirectory);
            foreach (string installDirectory in GetInstallDirectoriesFromOutlookRegistry())
            {
                AddDirectory(directories, installDirectory);
            }
            AddDirectory(directories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs",
                "ValraTia",
                "Ai Assistant Lite"));
            AddDirectory(directories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs",
                "ValraTia",
                "AiAssistantLite"));
            AddDirectory(directories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "ValraTia",
                "Ai Assistant Lite"));
            AddDirectory(directories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "ValraTia",
                "AiAssistantLite"));
            AddDirectory(directories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "ValraTia",
                "Ai Assistant Lite"));
            AddDirectory(directories, Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "ValraTia",
                "AiAssistantLite"));

            return directories;
        }

        private static void EnsureUiPluginAssemblyResolveRegistered()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and subscribes;
            // later and concurrent callers return.
            if (Interlocked.Exchange(ref assemblyResolveRegistered, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveUiPluginDependency;
        }

        /// <summary>
        /// Reduces the requested full name to its simple name, for example Foo with version and
        /// culture becomes Foo, and looks for Foo.dll in the same directories. Satellite resource
        /// requests and blank names are skipped, and any error returns null so the runtime
        /// continues with its normal failure.
        /// </summary>
        private static Assembly ResolveUiPluginDependency(object sender, ResolveEventArgs args)
        {
            try
            {
                string requestedName = new AssemblyName(args.Name).Name;
                if (string.IsNullOrWhiteSpace(requestedName)
                    || requestedName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                string dependencyFileName = requestedName + ".dll";
                foreach (string directory in GetUiPluginDirectoryCandidatePaths())
                {
                    string dependencyPath = Path.Combine(directory, dependencyFileName);
                    if (File.Exists(dependencyPath))
                    {
                        return Assembly.LoadFrom(dependencyPath);
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        private static string GetDirectoryFromCodeBase(Assembly assembly)
        {
            try
            {
                string codeBase = assembly.CodeBase;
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
        /// Searches the current user's key in the default view, then the machine key in both the
        /// 64-bit and 32-bit views.
        /// </summary>
        private static IEnumerable<string> GetInstallDirectoriesFromOutlookRegistry()
        {
            List<string> directories = new List<string>();
            AddRegistryInstallDirectories(directories, RegistryHive.CurrentUser, RegistryView.Default);
            AddRegistryInstallDirectories(directories, RegistryHive.LocalMachine, RegistryView.Registry64);
            AddRegistryInstallDirectories(directories, RegistryHive.LocalMachine, RegistryView.Registry32);
            return directories;
        }

        /// <summary>
        /// Each subkey under the add-in registration key is read; Manifest is read unexpanded and
        /// expanded later in GetDirectoryFromManifestValue. Only entries carrying a marker are
        /// used, errors are swallowed, and subkeys are closed by using while the two outer keys are
        /// closed in finally.
        /// </summary>
        private static void AddRegistryInstallDirectories(List<string> directories, RegistryHive hive, RegistryView view)
        {
            RegistryKey baseKey = null;
            RegistryKey addinsKey = null;
            try
            {
                baseKey = RegistryKey.OpenBaseKey(hive, view);
                addinsKey = baseKey.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins");
                if (addinsKey == null)
                {
                    return;
                }

                foreach (string subKeyName in addinsKey.GetSubKeyNames())
                {
                    using (RegistryKey addinKey = addinsKey.OpenSubKey(subKeyName))
                    {
                        if (addinKey == null)
                        {
                            continue;
                        }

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
            catch
            {
            }
            finally
            {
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


        /// <summary>
        /// An entry matches when any one of the four values contains a marker.
        /// </summary>
        private static bool IsAiAssistantLiteRegistryEntry(string subKeyName, string manifest, string friendlyName, string description)
        {
            return ContainsAiAssistantLiteMarker(subKeyName)
                || ContainsAiAssistantLiteMarker(manifest)
                || ContainsAiAssistantLiteMarker(friendlyName)
                || ContainsAiAssistantLiteMarker(description);
        }

        /// <summary>
        /// Blank values never match; either spelling matches anywhere in the value, ignoring case.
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
        /// Blank entries and paths that cannot be expanded and made absolute are skipped; the rest
        /// are compared case-insensitively so each directory appears once.
        /// </summary>
        private static void AddDirectory(List<string> directories, string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return;
            }

            try
            {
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
        /// Managed disposal releases the WPF content before designer components and the base
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeWpfContent();
            }

            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the ElementHost fills the control; the white colors here are replaced
        /// by ApplyHostBackground in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            elementHost1 = new ElementHost();
            SuspendLayout();
            elementHost1.BackColor = Color.White;
            elementHost1.Dock = DockStyle.Fill;
            elementHost1.Location = new System.Drawing.Point(0, 0);
            elementHost1.Name = "elementHost1";
            elementHost1.Size = new System.Drawing.Size(150, 150);
            elementHost1.TabIndex = 0;
            elementHost1.Text = "elementHost1";
            elementHost1.Child = null;
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(elementHost1);
            Name = "WpfHostControl";
            ResumeLayout(false);
        }
    }
}
