/*
 * Starts and stops the hosted WPF application that tests run in, and hands out IcuTest instances.
 * A single AppRunner is created lazily through Main. StartApp and Shutdown take the same lock.
 * IcuFromDir caches one IcuTest per test directory, so repeated lookups reuse it until Shutdown
 * disposes them all.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace IcuTesting.WPF
{
    public class IcuTestStarter
    {
		public static VELMENO.UnitTest.AppRunner Main
		{
			get
			{
				if (main == null)
				{
					main = new VELMENO.UnitTest.AppRunner();
				}
				return main;
			}
            internal set
			{
				main = value;
			}
		}
        private static VELMENO.UnitTest.AppRunner main;
        public static IcuTest Startup( string testDirectory)
        {
            return Startup(testDirectory, null);
        }
        /// <summary>
        /// The finally closes the wait window even when startup or the wait for an idle UI throws,
        /// so a failed start doesn't leave the window on screen.
        /// </summary>
        public static IcuTest Startup( string testDirectory, Action appMainMethod )
		{
            IcuTest icu = null;
            try
            {
                icu = IcuTestDirect.Startup(testDirectory, appMainMethod);
                VELMENO.Wait.ForIdleUI();                
            }
            finally
            {
                WaitWindow.close_wait();
            }            
            return icu;
		}
        /// <summary>
        /// Stops the runner and drops it, so the next use of Main creates a new one. It then
        /// disposes every cached IcuTest and clears the cache.
        /// </summary>
        public static void Shutdown()
        {
            lock (appLock)
            {
                if (Main != null)
                {
                    Main.Stop();
                }
                main = null;
            
                if (icu_cache != null)
                {
                    foreach (var icu in icu_cache.Values)
                    {
                        icu.Dispose();
                    }
                    icu_cache = null;
                }
            }
        }
        static object appLock = new object();
        internal static Application StartApp(Action appMainMethod, string msg)
		{
            lock (appLock)
            {
                // The wait message is shown after the runner starts, while the lock is still held;
                // close_wait in Startup removes it.
                Main.Start(appMainMethod);
                WaitWindow.show_wait("Loading IcuTest...\n" + msg);
            }
			return Main.App;
		}
        public static void Run(Application app, Window window)
        {
            Main.Run(app, window, VELMENO.UnitTest.ResumeOn.AppExit);            
        }
        public static IcuTest IcuFromType(Type classUnderTestType)
        {
            var dir = UserAndClassDirectory(classUnderTestType);
            return IcuFromDir(dir);            
        }
        static VELMENO.Memoize<string, IcuTest> icu_cache = null;
        /// <summary>
        /// The cache is created on first use, with Startup as the factory for each directory key.
        /// </summary>
        public static IcuTest IcuFromDir(string testDirectory)
        {
            if (icu_cache == null)
            {
                icu_cache = new VELMENO.Memoize<string, IcuTest>(
                    dir => Startup(dir));
            }
            return icu_cache[testDirectory];
        }
        /// <summary>
        /// For example, a class My.Tests.LoginTests maps to IcuTests\My.Tests.LoginTests under the
        /// user's Personal (Documents) folder.
        /// </summary>
        public static string UserAndClassDirectory(Type classUnderTestType)
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine( documents, Path.Combine("IcuTests", classUnderTestType.FullName));
        }

    }
}
