using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace VELMENO.UnitTest {
	/// <summary>When Run returns.</summary>
	public enum ResumeOn {
		/// <summary>When the application exits.</summary>
		AppExit,
	}

	/// <summary>Owns the STA thread of the application under test.</summary>
	public class AppRunner {
		private Thread thread;

		public Application App { get; private set; }
		public Window Window { get; private set; }

		/// <summary>Starts the application's thread and runs appMainMethod there,
		/// or, when it is null, a plain Application; returns once the
		/// Application exists and its dispatcher runs.</summary>
		public void Start(Action appMainMethod) {
			Exception error=null;
			var ended=new ManualResetEvent(false);
			thread=new Thread(()=>{
				try {
					(appMainMethod ?? run_plain)();
				} catch (Exception e) {
					error=e;
				} finally {
					ended.Set();
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground=true;
			thread.Start();
			while (Application.Current == null && !ended.WaitOne(10)) {
			}
			var app=Application.Current;
			var running=new ManualResetEvent(false);
			if (app != null) {
				app.Dispatcher.BeginInvoke(new Action(()=>running.Set()));
			}
			if (WaitHandle.WaitAny(new WaitHandle[]{running,ended}) != 0) {
				thread=null;
				throw new InvalidOperationException("The application did not start.",error);
			}
			App=app;
			Window=GuiUtil.Invoke(app.Dispatcher,()=>app.MainWindow ?? new Window());
		}

		/// <summary>A plain application that runs until it is shut down,
		/// with a main window of its own that is not shown.</summary>
		private void run_plain() {
			var app=new Application{ShutdownMode=ShutdownMode.OnExplicitShutdown};
			app.MainWindow=new Window();
			app.Run();
		}

		/// <summary>Runs app with window on the calling thread, as App and
		/// Window, until the application exits.</summary>
		public void Run(Application app, Window window, ResumeOn resumeOn) {
			App=app;
			Window=window;
			app.Run(window);
		}

		/// <summary>Shuts the application down and waits for its thread.</summary>
		public void Stop() {
			if (thread == null) {
				return;
			}
			var app=App;
			if (app != null) {
				app.Dispatcher.BeginInvoke(new Action(app.Shutdown));
			}
			thread.Join();
			thread=null;
			App=null;
			Window=null;
		}
	}
}
