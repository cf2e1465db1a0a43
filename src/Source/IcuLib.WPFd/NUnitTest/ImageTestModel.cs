/*
 * Compares a bitmap with a PNG file at Path for ImageTest's checks. Expected and Matches reread
 * the file on every call, and Save overwrites it with the held bitmap.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMENO.UnitTest {
	/// <summary>A bitmap against its stored PNG file.</summary>
	public class ImageTestModel : TestModel {
		private readonly BitmapSource bitmap;

		public ImageTestModel(string name, string path, BitmapSource bitmap) : base(name,path) {
			if (bitmap == null) {
				throw new ArgumentNullException("bitmap");
			}
			this.bitmap=bitmap;
		}

		public override object Expected {
			get { return Load(Path); }
		}

		public override object Actual {
			get { return bitmap; }
		}

		/// <summary>True when both have the same size and the same pixels in Bgra32.</summary>
		public override bool Matches() {
			// If the file is missing, Load throws. ImageTest calls Matches only when HasExpected
			// is true.
			var expected=Load(Path);
			return expected.PixelWidth == bitmap.PixelWidth && expected.PixelHeight == bitmap.PixelHeight
				&& pixels(expected).SequenceEqual(pixels(bitmap));
		}

		public override void Save() {
			var encoder=new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (var stream=File.Create(Path)) {
				encoder.Save(stream);
			}
		}

		/// <summary>Reads a PNG file into a frozen bitmap.</summary>
		public static BitmapSource Load(string path) {
			using (var stream=File.OpenRead(path)) {
				// OnLoad reads every pixel before the stream closes, so the frame still works
				// after the using block. Freeze lets other threads use it, such as the dialog's
				// dispatcher.
				var frame=new PngBitmapDecoder(stream,BitmapCreateOptions.PreservePixelFormat,
					BitmapCacheOption.OnLoad).Frames[0];
				frame.Freeze();
				return frame;
			}
		}

		private static byte[] pixels(BitmapSource source) {
			var bgra=new FormatConvertedBitmap(source,PixelFormats.Bgra32,null,0);
			// Bgra32 uses four bytes per pixel with no padding: a 10x3 bitmap gives a stride of 40
			// and 120 bytes.
			var stride=bgra.PixelWidth*4;
			var data=new byte[stride*bgra.PixelHeight];
			bgra.CopyPixels(data,stride,0);
			return data;
		}
	}
}
