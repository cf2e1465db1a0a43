using System;
using System.Drawing;

namespace VELMENO.UnitTest {
	/// <summary>The settings of a test session (IcuConfig.ToSession).</summary>
	public class IcuConfigSession {
		public string TestDirectory { get; set; }
		public bool OnFailShowDialog { get; set; }
		public bool OnPassShowTest { get; set; }
		public bool PassNewTests { get; set; }
		public bool IsEnabled { get; set; }
		public bool Check { get; set; }
	}

	public enum TestResult {
		/// <summary>Nothing decided: a new test nobody accepted, or checks turned off.</summary>
		Incomplete,
		Pass,
		Fail,
	}

	/// <summary>Values of IcuConfig.CaptureMethod; the default, 0, copies
	/// the view from the screen.</summary>
	public static class CaptureViewType {
		/// <summary>Renders the element itself.</summary>
		public const int Draw=1;
	}

	/// <summary>One check and its outcome.</summary>
	public class IcuTestSpec {
		public string LogTestName { get; set; }
		public string Scenario { get; set; }
		public string TestName { get; set; }
		/// <summary>The caption.</summary>
		public string Note { get; set; }
		/// <summary>Names of stored images shown beside the check.</summary>
		public string[] Gallery { get; set; }
		public int hwnd { get; set; }
		/// <summary>The view's bounds in device pixels, within the client area of hwnd.</summary>
		public Rectangle Clip { get; set; }
		public string Error { get; set; }
		public TestResult Result { get; set; }
	}

	/// <summary>A check under way: its session, its spec and the model checked.</summary>
	public class IcuTestContext {
		public IcuConfigSession Config { get; private set; }
		public IcuTestSpec Spec { get; private set; }
		public TestModel TM { get; set; }

		public IcuTestContext(IcuConfigSession config, IcuTestSpec spec) {
			if (config == null) {
				throw new ArgumentNullException("config");
			}
			if (spec == null) {
				throw new ArgumentNullException("spec");
			}
			Config=config;
			Spec=spec;
		}

		/// <summary>The file in the session's test directory.</summary>
		public string FullPath(string filename) {
			return FileUtil.FullPath(Config.TestDirectory,filename);
		}
	}
}
