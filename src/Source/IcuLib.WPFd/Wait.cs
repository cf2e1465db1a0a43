using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace VELMENO {
	public static class Wait {
		/// <summary>Returns when the dispatcher has done its work down to
		/// ApplicationIdle priority.</summary>
		public static void ForIdle(Dispatcher disp) {
			if (disp.CheckAccess()) {
				var frame=new DispatcherFrame();
				disp.BeginInvoke(DispatcherPriority.ApplicationIdle,new Action(()=>frame.Continue=false));
				Dispatcher.PushFrame(frame);
			} else {
				disp.Invoke(new Action(()=>{}),DispatcherPriority.ApplicationIdle);
			}
		}

		/// <summary>ForIdle of the application's dispatcher, when there is an application.</summary>
		public static void ForIdleUI() {
			var app=Application.Current;
			if (app != null) {
				ForIdle(app.Dispatcher);
			}
		}

		/// <summary>Polls condition every interval ms, on the application's thread
		/// when there is an application, until it holds; TimeoutException
		/// after timeout ms.</summary>
		public static void Until(Func<bool> condition, int timeout, int interval) {
			if (condition == null) {
				throw new ArgumentNullException("condition");
			}
			var app=Application.Current;
			var disp=app == null ? null : app.Dispatcher;
			var clock=Stopwatch.StartNew();
			while (!(disp == null ? condition() : GuiUtil.Invoke(disp,condition))) {
				if (clock.ElapsedMilliseconds >= timeout) {
					throw new TimeoutException("Condition not met within "+timeout+" ms.");
				}
				if (disp != null && disp.CheckAccess()) {
					pump(disp,interval);
				} else {
					Thread.Sleep(interval);
				}
			}
		}

		/// <summary>Lets the dispatcher work for interval ms.</summary>
		private static void pump(Dispatcher disp, int interval) {
			var frame=new DispatcherFrame();
			var timer=new DispatcherTimer(TimeSpan.FromMilliseconds(interval),DispatcherPriority.Background,
				(sender,e)=>frame.Continue=false,disp);
			timer.Start();
			Dispatcher.PushFrame(frame);
			timer.Stop();
		}
	}
}
