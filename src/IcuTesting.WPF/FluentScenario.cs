/*
 * Extension methods that build and run a given/when/then style UI test scenario. Given links the
 * IcuTest to the scenario, AsA, IWant and SoThat fill in its description, and AndArrange, When,
 * Then and AndFinally each wrap it in a new Scenario that carries one extra delegate. Test runs
 * Arrange, Act and Asserts in a single dispatcher call, waiting for idle between them. ModalTest
 * queues Act without waiting for it, so the calling thread stays free while Act runs (for example
 * while a modal dialog is open), and rethrows any Act exception after each wait. Both run Finally
 * even on failure and then clear the method context's scenario.
 */
using System;
using VELMENO;
using VELMENO.UnitTest;

namespace IcuTesting.WPF {
    public static class FluentScenario {
        public static T AsA<T>(this T scenario, string role)
            where T : ITestScenario
        {
            scenario.Role = role;
            return scenario;
        }

        public static T IWant<T>(this T scenario, string feature)
            where T : ITestScenario
        {
            scenario.Feature = feature;
            return scenario;
        }

        public static T SoThat<T>(this T scenario, string benefit)
            where T : ITestScenario
        {
            scenario.Benefit = benefit;
            return scenario;
        }

        public static T Given<T>(this IcuTest icu, T scenario)
            where T : ITestScenario
        {
            scenario.Icu = icu;
            return scenario;
        }

        public static Scenario AndArrange(this ITestScenario scenario, Action arrange) {
            // The new arrange step runs the original scenario's Arrange first and the supplied
            // action after it.
            return new Scenario(scenario) {
                ArrangeAction = () => { scenario.Arrange(); arrange(); }
            };
        }

        public static Scenario When(this ITestScenario scenario, Action act) {
            return new Scenario(scenario) {
                ActAction = () => { scenario.Act(); act(); }
            };
        }

        public static Scenario Then(this ITestScenario scenario, Action assert) {
            // Unlike the other steps, the assert action is stored on its own and does not chain to
            // the original scenario's Asserts.
            return new Scenario(scenario) { AssertAction = assert };
        }

        public static Scenario AndFinally(this ITestScenario scenario, Action final) {
            // The order is reversed here: the added action runs before the original Finally.
            return new Scenario(scenario) {
                FinallyAction = () => { final(); scenario.Finally(); }
            };
        }

        /// <summary>
        /// Links the scenario to the method context and copies its summary into the spec, so checks
        /// made during the run can see them.
        /// </summary>
        static IcuTest init_icutest(ITestScenario scenario) {
            var icu = scenario.Icu;
            var mc = icu.MethodContext;
            mc.Scenario = scenario;
            mc.Spec.Scenario = scenario.Summary;
            return icu;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void Test(this ITestScenario scenario) {
            IcuTest icu = init_icutest(scenario);
            icu.Invoke(() => {
                try {
                    scenario.Arrange();
                    Wait.ForIdleUI();
                    scenario.Act();
                    icu.WaitForIdle();
                    scenario.Asserts();
                } finally {
                    scenario.Finally();
                    icu.MethodContext.Scenario = null;
                }
            });
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public static void ModalTest(this ITestScenario scenario) {
            var icu = init_icutest(scenario);
            Exception err = null;
            try {
                icu.Invoke(() => {
                    scenario.Arrange();
                    Wait.ForIdleUI();
                });
                
                icu.InvokeQueued(() => {
                    try {
                        scenario.Act();
                    } catch (Exception e) {
                        err = e;
                    }
                });
                
                // The queued Act may not have started yet, so the code waits for idle twice before
                // asserting. The checks before and after the waits report an exception from Act as
                // an InnerInvokeException.
                check_exception(err);
                icu.WaitForIdle();
                icu.WaitForIdle();
                check_exception(err);
                icu.Invoke(scenario.Asserts);
                check_exception(err);

            } finally {
                // The Act error is stored on the scenario before Finally runs, so Finally can read
                // it.
                scenario.Err = err; 
                icu.Invoke(scenario.Finally);
                icu.MethodContext.Scenario = null;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private static void check_exception(Exception e) {
            if (e != null) {
                throw new InnerInvokeException("Scenario Exception", e);
            }
        }
    }
}
