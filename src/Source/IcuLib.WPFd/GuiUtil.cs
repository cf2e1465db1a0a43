using System;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace VELMENO {
	/// <summary>Runs code on the thread of a dispatcher, and reads the
	/// windows that show an element.</summary>
	public static class GuiUtil {
		/// <summary>Runs action on the dispatcher's thread and waits for it;
		/// its exception reaches the caller.</summary>
		public static void Invoke(Dispatcher disp, Action action) {
			Invoke<object>(disp,()=>{
				action();
				return null;
			});
		}

		public static void Invoke(DispatcherObject obj, Action action) {
			Invoke(obj.Dispatcher,action);
		}

		public static R Invoke<R>(Dispatcher disp, Func<R> func) {
			if (disp == null) {
				throw new ArgumentNullException("disp");
			}
			if (disp.CheckAccess()) {
				return func();
			}
			var result=default(R);
			ExceptionDispatchInfo error=null;
			disp.Invoke(new Action(()=>{
				try {
					result=func();
				} catch (Exception e) {
					error=ExceptionDispatchInfo.Capture(e);
				}
			}));
			if (error != null) {
				error.Throw();
			}
			return result;
		}

		/// <summary>Queues action on the dispatcher and returns at once.</summary>
		public static DispatcherOperation InvokeBegin(Dispatcher disp, Action action) {
			return disp.BeginInvoke(action);
		}

		/// <summary>The handle of the window that shows the element, 0 when none does.</summary>
		public static int HWND(UIElement view) {
			return Invoke(view.Dispatcher,()=>{
				var source=PresentationSource.FromVisual(view) as HwndSource;
				return source == null ? 0 : unchecked((int)source.Handle.ToInt64());
			});
		}

		/// <summary>The bounds of view in device pixels, within the client area
		/// of relativeTo, or of its own window when relativeTo is null.</summary>
		public static System.Drawing.Rectangle ViewBounds(UIElement view, Window relativeTo) {
			return Invoke(view.Dispatcher,()=>{
				var source=PresentationSource.FromVisual(view);
				if (source == null) {
					throw new InvalidOperationException("The element is not shown in a window.");
				}
				var root=relativeTo ?? source.RootVisual;
				var bounds=view.TransformToAncestor(root).TransformBounds(new Rect(view.RenderSize));
				bounds.Transform(source.CompositionTarget.TransformToDevice);
				return new System.Drawing.Rectangle((int)Math.Round(bounds.X),(int)Math.Round(bounds.Y),
					(int)Math.Round(bounds.Width),(int)Math.Round(bounds.Height));
			});
		}
	}
}
