using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMENO.UnitTest {
	/// <summary>Captures views and checks them, and the test logs,
	/// against the files of the session's test directory.</summary>
	public class IcuTestCore {
		public IcuConfigSession Config { get; set; }
		public ImageTest ImageTester { get; private set; }

		public IcuTestCore() {
			ImageTester=new ImageTest();
		}

		/// <summary>Renders the view itself, at its size, and checks it as spec.TestName.</summary>
		public void CheckView(IcuTestSpec spec, UIElement view) {
			var bitmap=GuiUtil.Invoke(view.Dispatcher,()=>{
				var size=view.RenderSize;
				var visual=new DrawingVisual();
				using (var dc=visual.RenderOpen()) {
					dc.DrawRectangle(new VisualBrush(view),null,new Rect(size));
				}
				var target=new RenderTargetBitmap((int)Math.Ceiling(size.Width),(int)Math.Ceiling(size.Height),
					96,96,PixelFormats.Pbgra32);
				target.Render(visual);
				target.Freeze();
				return target;
			});
			check(spec,bitmap);
		}

		/// <summary>Copies the pixels of spec.Clip in the window spec.hwnd from
		/// the screen, and checks them as spec.TestName.</summary>
		public void CheckView(IcuTestSpec spec) {
			var clip=spec.Clip;
			var origin=new POINT{X=clip.X,Y=clip.Y};
			if (!ClientToScreen(new IntPtr(spec.hwnd),ref origin)) {
				throw new InvalidOperationException("Cannot find the window "+spec.hwnd+".");
			}
			BitmapSource bitmap;
			var format=System.Drawing.Imaging.PixelFormat.Format32bppArgb;
			using (var screen=new System.Drawing.Bitmap(clip.Width,clip.Height,format)) {
				using (var g=System.Drawing.Graphics.FromImage(screen)) {
					g.CopyFromScreen(origin.X,origin.Y,0,0,clip.Size);
				}
				var data=screen.LockBits(new System.Drawing.Rectangle(0,0,clip.Width,clip.Height),
					System.Drawing.Imaging.ImageLockMode.ReadOnly,format);
				try {
					bitmap=BitmapSource.Create(clip.Width,clip.Height,96,96,PixelFormats.Bgra32,null,
						data.Scan0,data.Stride*clip.Height,data.Stride);
				} finally {
					screen.UnlockBits(data);
				}
			}
			bitmap.Freeze();
			check(spec,bitmap);
		}

		public void ShowTestImages(string[] gallery) {
			ImageTester.Views.ShowGallery(Config,gallery);
		}

		public void ShowInfo() {
			ImageTester.Views.ShowInfo(Config);
		}

		private void check(IcuTestSpec spec, BitmapSource bitmap) {
			ImageTester.CheckBitmap(new IcuTestContext(Config,spec),bitmap);
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct POINT {
			public int X;
			public int Y;
		}

		[DllImport("user32.dll")]
		private static extern bool ClientToScreen(IntPtr hwnd, ref POINT point);
	}

	/// <summary>Starts the application once an AppDomain, and a core for
	/// each test directory.</summary>
	public static class IcuTestCoreStarter {
		private static AppRunner main;

		public static AppRunner Main {
			get {
				if (main == null) {
					main=new AppRunner();
				}
				return main;
			}
		}

		/// <summary>Starts Main unless it runs already; the core's session
		/// comes from its caller.</summary>
		public static IcuTestCore Startup(string testDirectory, Action appMainMethod) {
			if (Main.App == null) {
				Main.Start(appMainMethod);
			}
			return new IcuTestCore();
		}
	}
}
