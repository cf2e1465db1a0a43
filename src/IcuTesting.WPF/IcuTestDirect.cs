/*
 * IcuTest subclass that forwards checks to an IcuTestCore. Startup starts the core and app, takes
 * the app's dispatcher and shows a wait window. It then loads an IcuConfig from the test directory
 * and passes it to the core as a session. Each read of Core first flushes ConfigBuffer, and
 * ImageTester and Views read through Core. CheckView, CheckLogTest and CheckBitmap set up a spec
 * or test context, run the check, and hand the result to the method context with a failure
 * message.
 */
using System;
using System.Windows.Media.Imaging;
using VELMENO;
using VELMENO.UnitTest;

namespace IcuTesting.WPF {

    /// <summary>
    /// (Internal) IcuTest implementation using IcuTestCore.
    /// </summary>
    class IcuTestDirect : IcuTest {
        IcuTestCore core;
        IcuConfigSession ConfigSession { get; set; }

        internal static IcuTest Startup(string testDirectory, Action appMainMethod) {
            var icu = new IcuTestDirect();
            icu.core = IcuTestCoreStarter.Startup(testDirectory, appMainMethod);
            // Points the shared starter at the core's main, so Main.Window and Main.App refer to
            // the application the core started.
            IcuTestStarter.Main = IcuTestCoreStarter.Main;
            icu.Disp = IcuTestStarter.Main.App.Dispatcher;

            // Wait till app is loaded
            WaitWindow.show_wait("Loading IcuTest...\n" + testDirectory);

            // Load configuration
            var config = new IcuConfig(testDirectory);
            icu.initialize_config(config);
            // Called directly once, so the core has a config session as soon as Startup returns.
            icu.update_config();
            return icu;
        }

        ImageTest ImageTester
        {
            get { return Core.ImageTester; }
        }

        internal IcuViews Views {
            get { return ImageTester.Views; }
        }

        public IcuTestCore Core {
            get {
                ConfigBuffer.Flush();
                return core;
            }
        }

        protected override void update_config()
        {
            // Uses the core field rather than Core, because Core would flush ConfigBuffer first.
            core.Config = ConfigSession = Config.ToSession();
        }

        public override void CheckView(System.Windows.UIElement view, string testName, string caption, params string[] gallery) {
            // When testing is disabled, the view is neither focused nor checked.
            if (!Config.IsEnabled) {
                return;
            }

            Invoke(() => {
                IcuTestStarter.Main.Window.Focus();
            });
            var spec = view_to_hwnd_spec(view, testName, caption, gallery);
            // Draw capture also passes the view itself; the other capture types rely on the spec's
            // window handle and clip.
            if (Config.CaptureMethod == CaptureViewType.Draw) {
                Core.CheckView(spec, view);
            } else {
                Core.CheckView(spec);
            }
            // An error that the core left in the spec is raised as OperationCanceledException
            // before the result is handled.
            if (spec.Error != null) {
                throw new OperationCanceledException(spec.Error);
            }
            MethodContext.handle_test_result("Image test failed");
        }

        public override void ShowTestImages(params string[] gallery)
        {
            Core.ShowTestImages(gallery);
        }

        public override void ShowInfo()
        {
            Core.ShowInfo();
        }

        public override void CheckLogTest(string text) {
            var ctx = NewTestContext("Log Check", null, null);
            var testname = ctx.Spec.LogTestName;
            // The log is stored as a .txt file named after the spec's LogTestName, with the path
            // resolved by the context.
            var path = ctx.FullPath(testname + ".txt");
            ctx.TM = new LogTestModel(testname, path, text);
            ImageTester.CheckModel(ctx);
            MethodContext.handle_test_result("Log text has changed");
        }

        internal void CheckTestImages(string test1, string test2) {
            var ctx = NewTestContext(test1, null, null);
            ImageTester.CheckTestImages(ctx, test1, test2);
        }

        internal void CheckBitmap(BitmapSource bm, string testName, string caption) {
            var ctx = NewTestContext(testName, caption, null);
            ImageTester.CheckBitmap(ctx, bm);
            MethodContext.handle_test_result("Image test failed");
        }

        /// <summary>
        /// Create new IcuTestContext with information in MethodSpec.
        /// </summary>
        private IcuTestContext NewTestContext(string testName, string caption, string[] gallery) {
            // The config buffer is flushed before ConfigSession is read, and the spec's test
            // fields are then reset for this check.
            ConfigBuffer.Flush();
            var ctx = new IcuTestContext(ConfigSession, MethodContext.Spec);
            var spec = ctx.Spec;
            spec.TestName = testName;
            spec.Note = caption;
            spec.Gallery = gallery;
            spec.Error = null; //clear prior error message
            return ctx;
        }
    }
}
