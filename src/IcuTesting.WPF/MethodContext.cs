/*
 * Holds per-test state for a named test: its spec, its scenario, a lazily created log writer and a
 * count of incomplete results. handle_test_result updates the count from each spec result. EndTest
 * reports the count as ignored tests, then drops the writer.
 */
using System.Diagnostics;
using VELMENO.UnitTest;
using System.IO;

namespace IcuTesting.WPF
{
    internal class MethodContext
    {
        public ITestScenario Scenario;
        public IcuTestSpec Spec;
        public int NumSkipped;
        private TextWriter tw;
        public MethodContext(string testContextName)
        {
            Spec = new IcuTestSpec();
            Spec.LogTestName = testContextName;
            NumSkipped = 0;
            Out = null;
        }
        /// <summary>
        /// Setting this to null makes the next read create a new, empty writer.
        /// </summary>
        public TextWriter Out
        {
            get
            {
                if (tw == null)
                {
                    tw = new LogStringWriter();
                }
                return tw;
            }
            set
            {
                tw = value;
            }
        }
        [DebuggerStepThrough]
        public virtual void EndTest(bool green)
        {
            // For example, three incomplete results give "Ignored 3 tests.". The count is reset
            // before reporting, because reporting may end the method with an exception.
            if (NumSkipped > 0)
            {
                var s = "Ignored " + NumSkipped + " tests.";
                NumSkipped = 0;
                IcuTest.Ignore(s);
            }
            Out = null;
        }
        /// <summary>
        /// Incomplete results are counted. A failure sets the count to -1, so EndTest won't also
        /// report ignores, and then raises the failure through IsTrue. Other results leave the
        /// count unchanged.
        /// </summary>
        internal void handle_test_result(string fail_msg)
        {
            switch (Spec.Result)
            {
                case TestResult.Incomplete:
                    NumSkipped++;
                    break;

                case TestResult.Fail:
                    NumSkipped = -1;
                    IcuTest.IsTrue(false, fail_msg);
                    break;
            }
        }

    }    
}
