/*
 * Base UI tester that holds the application's dispatcher, the test configuration and the per-test
 * MethodContext. A test calls BeginTest to create a fresh context. It then runs work on the UI
 * thread through Invoke, which waits for the work, or InvokeQueued, which only queues it, and uses
 * the Wait helpers. EndTest sends the captured log to Trace and to CheckLogTest. CheckView,
 * ShowTestImages, ShowInfo and CheckLogTest do nothing in this class; IcuTestDirect overrides
 * them. ConfigBuffer is built from the config together with update_config when initialize_config
 * runs.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using VELMENO;
using VELMENO.UnitTest;
using VELMENO.UnitTest.Arch;

namespace IcuTesting.WPF {
    /// <summary>
    /// Performs tests designed to look at user interface.
    /// </summary>
    public class IcuTest : IIcuTester, IDisposable {
        internal Dispatcher Disp;
        internal VMBuffer ConfigBuffer;

        public IcuConfig Config { get; private set; }

        MethodContext methodContext;

        /// <summary>
        /// Execution context used by MethodContexts.
        /// </summary>
        internal MethodContext MethodContext {
            // Creates an unnamed context on first use, so Out and Spec work even before BeginTest
            // or after EndTest.
            get {
                if (methodContext == null) {
                    methodContext = new MethodContext(null);
                }
                return methodContext;
            }
            set { methodContext = value; }
        }

        internal IcuTest() {
        }

        public TextWriter Out
        {
            get { return MethodContext.Out; }
        }

        protected virtual void update_config() {
        }

        protected void initialize_app(Action appMainMethod, string msg) {
            var app = IcuTestStarter.StartApp(appMainMethod, msg);
            Disp = app.Dispatcher;
        }

        protected void initialize_config(IcuConfig config) {
            VELMENO.UnitTest.FileUtil.MakeDir(config.TestDirectory);
            Config = config;
            ConfigBuffer = new VMBuffer(Config, update_config);
            ConfigBuffer.NeedsFlush = true;
        }

        #region Init/Term

        public virtual void BeginTest(string testContextName) {
            this.MethodContext = new MethodContext(testContextName);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public virtual void EndTest() {
            // A negative skip count marks an error. In that case the log is not checked, and the
            // context is kept rather than reset.
            if (MethodContext.NumSkipped < 0) {
                // Error has occurred so don't do end actions
                return;
            }
            end_log_test();
            MethodContext.EndTest(true);
            // With the field cleared, the next access creates a fresh unnamed context.
            MethodContext = null;
        }

        void end_log_test() {
            // Only a non-empty log is traced and passed to CheckLogTest.
            var log = Out.ToString();
            if (!string.IsNullOrEmpty(log)) {
                System.Diagnostics.Trace.Write(log);
                CheckLogTest(log);
            }
        }

        #endregion

        #region TestFramework

        [System.Diagnostics.DebuggerStepThrough]
        public static void IsTrue(bool condition, string message) {
            TestFramework.IsTrue(condition, message);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void Ignore(string message) {
            TestFramework.Ignore(message);
        }

        #endregion

        #region Invoke

        [System.Diagnostics.DebuggerStepThrough]
        public void Invoke(Action method) {
            GuiUtil.Invoke(Disp, method);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public R Invoke<R>(Func<R> func) {
            return GuiUtil.Invoke<R>(Disp, func);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void Invoke(UIElement ctrl, Action method) {
            // This overload and the next one use the control's own dispatcher instead of Disp,
            // which matters when the element belongs to a different dispatcher.
            if (ctrl == null) {
                throw new ArgumentNullException("ctrl");
            }
            GuiUtil.Invoke(ctrl.Dispatcher, method);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public R Invoke<R>(UIElement ctrl, Func<R> func) {
            if (ctrl == null) {
                throw new ArgumentNullException("ctrl");
            }
            return GuiUtil.Invoke<R>(ctrl.Dispatcher, func);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public DispatcherOperation InvokeQueued(Action method) {
            // Returns without waiting for the method to run; ModalTest follows it with
            // WaitForIdle.
            return GuiUtil.InvokeBegin(Disp, method);
        }

        #endregion

        #region Waits - IIcuTester

        public void WaitForIdle() {
            Wait.ForIdle(Disp);
        }

        /// <summary>
        /// Each evaluation of the condition adds 100 to i. With timeout 500, the condition first
        /// returns true on the sixth evaluation, when i reaches 600. The limit passed is twice the
        /// timeout.
        /// </summary>
        public void WaitUntil(int timeout) {
            int interval = 100;
            int i = 0;
            Wait.Until(() => (i += interval) > timeout, timeout * 2, interval);
        }

        public void WaitUntil(Func<bool> condition) {
            Wait.Until(condition, 30000, 200);
        }

        public void WaitUntil(Func<bool> condition, int timeout, int interval) {
            Wait.Until(condition, timeout, interval);
        }

        public void WaitUntilClosed(Window window) {
            // The limit of int.MaxValue means the wait has no practical timeout; it polls until
            // the window is no longer visible.
            Wait.Until(() => !window.IsVisible, int.MaxValue, 1000);
        }

        #endregion

        #region CheckView, Show, Check (Virtual)

        public void CheckView(UIElement view, string testName) {
            CheckView(view, testName, null, null);
        }

        public void CheckView(UIElement view, string testName, string caption) {
            CheckView(view, testName, caption, null);
        }

        public virtual void CheckView(UIElement view, string testName, string caption, params string[] gallery) {
            // (do nothing)
            // realized in IcuTestDirect
        }

        public virtual void ShowTestImages(params string[] gallery) {
            // (do nothing)
            // realized in IcuTestDirect
        }

        public virtual void ShowInfo() {
            // (do nothing)
            // realized in IcuTestDirect
        }

        public virtual void CheckLogTest(string text) {
            // (do nothing)
            // realized in IcuTestDirect
        }

        protected IcuTestSpec view_to_hwnd_spec(UIElement view, string testName, string caption, string[] gallery) {
            IcuTestSpec spec = MethodContext.Spec;
            // A zero handle means no window was found for the view, so the check is cancelled with
            // an explanatory message.
            spec.hwnd = GuiUtil.HWND(view);
            if (spec.hwnd == 0) {
                throw new OperationCanceledException("Cannot find Window handle. Make sure the Window is visible.");
            }
            // These lines write into the method context's spec, so each call overwrites the clip,
            // name, note, gallery and error left by the previous view.
            spec.Clip = GuiUtil.ViewBounds(view, null);
            spec.TestName = testName;
            spec.Note = caption;
            spec.Gallery = gallery;
            spec.Error = null; // Clear prior error message
            return spec;
        }

        #endregion

        /// <summary>
        /// Needs initialize_config to have run first; until then Config is null.
        /// </summary>
        public string FullPath(string filename) {
            return VELMENO.UnitTest.FileUtil.FullPath(Config.TestDirectory, filename);
        }

        public virtual void Dispose() {
        }
    }
}
