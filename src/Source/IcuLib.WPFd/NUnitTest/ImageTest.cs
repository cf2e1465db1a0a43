using System;
using System.Windows.Media.Imaging;

namespace VELMENO.UnitTest {
	/// <summary>Checks a model against its stored file, asks through
	/// the dialogs when the session wants it, and writes the result
	/// into the context's spec.</summary>
	public class ImageTest {
		public IcuViews Views { get; private set; }

		public ImageTest() {
			Views=new IcuViews();
		}

		public void CheckModel(IcuTestContext ctx) {
			if (ctx == null) {
				throw new ArgumentNullException("ctx");
			}
			var config=ctx.Config;
			var spec=ctx.Spec;
			var tm=ctx.TM;
			spec.Result=TestResult.Incomplete;
			if (!config.Check) {
				return;
			}
			try {
				if (!tm.HasExpected) {
					if (config.PassNewTests || (config.OnFailShowDialog && Views.ShowCheck(ctx,true))) {
						tm.Save();
						spec.Result=TestResult.Pass;
					}
				} else if (tm.Matches()) {
					spec.Result=TestResult.Pass;
					if (config.OnPassShowTest) {
						Views.ShowCheck(ctx,false);
					}
				} else {
					spec.Result=TestResult.Fail;
					if (config.OnFailShowDialog && Views.ShowCheck(ctx,true)) {
						tm.Save();
						spec.Result=TestResult.Pass;
					}
				}
			} catch (Exception e) {
				spec.Error=e.Message;
				spec.Result=TestResult.Fail;
			}
		}

		/// <summary>Checks the bitmap as the image named ctx.Spec.TestName.</summary>
		public void CheckBitmap(IcuTestContext ctx, BitmapSource bitmap) {
			var name=ctx.Spec.TestName;
			ctx.TM=new ImageTestModel(name,ctx.FullPath(name+".png"),bitmap);
			CheckModel(ctx);
		}

		/// <summary>Compares two stored images: Pass when equal, else Fail.</summary>
		public void CheckTestImages(IcuTestContext ctx, string test1, string test2) {
			var spec=ctx.Spec;
			try {
				var second=ImageTestModel.Load(ctx.FullPath(test2+".png"));
				ctx.TM=new ImageTestModel(test1,ctx.FullPath(test1+".png"),second);
				spec.Result=ctx.TM.Matches() ? TestResult.Pass : TestResult.Fail;
			} catch (Exception e) {
				spec.Error=e.Message;
				spec.Result=TestResult.Fail;
			}
		}
	}
}
