/*
 * Lets the library report ignored tests and failed checks through whichever unit-test framework is
 * loaded in the process, without referencing any of them. TestRunnerInfo maps each supported
 * runner to its assembly, namespace and member names. The static constructor of TestFramework
 * picks the first runner whose assembly is already loaded, then uses reflection to find its Assert
 * methods. When none are found, Ignore and IsTrue fall back to throwing IcuException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using VELMENO;
using VELMENO.UnitTest;
using System.Windows;

namespace IcuTesting.WPF
{
	public enum TestRunner
	{
		MSTest = 0,
		NUnit = 1,
		XUnit = 2,
		MbUnit = 3,
	}

	/// <summary>
	/// For XUnit there is no test-class attribute and no method names, so no methods are reflected
	/// and the fallbacks are used.
	/// </summary>
	public class TestRunnerInfo
	{
		public TestRunnerInfo(TestRunner runner)
		{
			Runner = runner;
			Framework = runner.ToString();
			
			switch (runner)
			{
				case TestRunner.MSTest:
                    AssemblyName = "Microsoft.VisualStudio.QualityTools.UnitTestFramework";
					Namespace = "Microsoft.VisualStudio.TestTools.UnitTesting";
					TestClass = "TestClass";
					TestMethod = "TestMethod";
					IgnoreMethod = "Inconclusive";
					IsTrueMethod = "IsTrue";
					break;
				case TestRunner.NUnit:
					AssemblyName = "nunit.framework";
					Namespace = "NUnit.Framework";
					TestClass = "TestFixture";
					TestMethod = "Test";
					IgnoreMethod = "Ignore";
					IsTrueMethod = "IsTrue";
					break;
				case TestRunner.MbUnit:
                    AssemblyName = "MbUnit.Framework";
					Namespace = "MbUnit.Framework";
					TestClass = "TestFixture";
					TestMethod = "Test";
					IgnoreMethod = "Ignore";
					IsTrueMethod = "IsTrue";
					break;
				default:
					AssemblyName = "Xunit";
					Namespace = "Xunit";
					TestClass = null;
					TestMethod = "Fact";
					IgnoreMethod = null;
					IsTrueMethod = null;
					break;
			}
		}
		public TestRunner Runner {get; private set;}
		public string Framework { get; private set; }
        public string AssemblyName { get; private set; }
		public string Namespace { get; private set; }
		public string TestClass { get; private set; }
		public string TestMethod { get; private set; }
		public string IgnoreMethod { get; private set; }
		public string IsTrueMethod { get; private set; }
	}

	internal static class TestFramework
	{        
		static MethodInfo meth_ignore;
		static MethodInfo meth_istrue;
        static TestRunnerInfo tri = null;

        /// <summary>
        /// Assemblies are keyed by their simple name, the FullName text before the first comma;
        /// e.g. "nunit.framework, Version=..., Culture=neutral" gives "nunit.framework". Runners
        /// are tried in enum order, so if the MSTest and NUnit assemblies are both loaded, MSTest
        /// wins.
        /// </summary>
        static TestFramework()
        {            
            var lu = AppDomain.CurrentDomain.GetAssemblies()
                    .ToLookup( a => a.FullName.Split(',')[0] );
            foreach ( TestRunner kind in Enum.GetValues(typeof(TestRunner)) )
            {
                // This local only supplies the assembly name to look for; the static tri is set in
                // load_common.
                var tri = new TestRunnerInfo(kind);
                var name = tri.AssemblyName;
                if (lu.Contains(name))
                {
                    load_common( lu[name].First(), kind );
                    return;
                }                
            }
            // When no runner is found, XUnit is recorded with no assembly, which leaves both
            // reflected methods null.
            load_common( null, TestRunner.XUnit );
        }

        private static void load_common(Assembly assembly, TestRunner tr)
        {
            tri = new TestRunnerInfo(tr);
            if (assembly == null)
            {
                return;
            }
            // The Assert type name is built from the runner's namespace, e.g.
            // NUnit.Framework.Assert. If that type is absent, the fallbacks are used.
            var assert_type = assembly.GetType(tri.Namespace + ".Assert");
            if (assert_type == null)
            {
                return;
            }
            if (tri.IgnoreMethod != null)
            {
                // The signatures must match exactly: one string for the ignore method, and a bool
                // and a string for IsTrue.
                meth_ignore = assert_type.GetMethod(tri.IgnoreMethod, new[] { typeof(string) });
            }
            if (tri.IsTrueMethod != null)
            {
                meth_istrue = assert_type.GetMethod(tri.IsTrueMethod, new[] { typeof(bool), typeof(string) });
            }
        }


        [DebuggerStepThrough]
        public static void Ignore(string s)
		{
			if (meth_ignore == null)
			{
				throw new IcuException(s);
			}
			// Reflection wraps the runner's exception in a TargetInvocationException. throw_inner
			// rethrows the innermost exception, so the runner sees its own ignore or assertion
			// exception.
			try
			{
				meth_ignore.Invoke(null, new object[] { s } );
			}
			catch (Exception e)
			{
				throw_inner(e);
			}
		}
        
        public static void IsTrue(bool b, string s)
		{
			// The fallback throws only when the condition is false.
			if (meth_istrue == null)
			{
				if (!b)
				{
					throw new IcuException(s);
				}
				return;
			}
			try
			{
				meth_istrue.Invoke(null, new object[] { b, s });
			}
			catch (Exception e)
			{
                throw_inner(e);
			}
        }

        /// <summary>
        /// Walks to the deepest InnerException and throws it, so this method never returns
        /// normally.
        /// </summary>
        [DebuggerNonUserCode]
        private static void throw_inner(Exception e)
        {
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }
            throw e;
        }

    }
}
