/*
 * Drives ImageTest.CheckModel with a LogTestModel in a fresh temporary folder for each test, so
 * each case starts with no stored log.txt. The session leaves both dialog settings false, so only
 * Check and PassNewTests decide the result and whether the text is stored.
 */
using System;
using System.IO;
using IcuTesting.WPF;
using NUnit.Framework;
using VELMENO;
using VELMENO.UnitTest;

namespace IcuTesting.Tests {
	[TestFixture]
	public class CheckTests {
		string dir;

		[SetUp]
		public void MakeTestDirectory() {
			dir=Path.Combine(Path.GetTempPath(),"IcuTests-"+Guid.NewGuid());
			FileUtil.MakeDir(dir);
		}

		[TearDown]
		public void RemoveTestDirectory() {
			Directory.Delete(dir,true);
		}

		IcuTestSpec check(string text, bool passNewTests=false, bool checks=true) {
			var session=new IcuConfigSession{TestDirectory=dir,Check=checks,PassNewTests=passNewTests};
			var ctx=new IcuTestContext(session,new IcuTestSpec{LogTestName="log"});
			ctx.TM=new LogTestModel("log",ctx.FullPath("log.txt"),text);
			new ImageTest().CheckModel(ctx);
			return ctx.Spec;
		}

		string stored {
			get { return File.ReadAllText(Path.Combine(dir,"log.txt")); }
		}

		[Test]
		public void SettingAConfigPropertyIsHandedOnOnce() {
			var config=new IcuConfig(dir);
			var flushes=0;
			// Any PropertyChanged of the config sets NeedsFlush; Flush calls back only while it is
			// set and then clears it, so two flushes after one change give one call.
			var buffer=new VMBuffer(config,()=>flushes++);
			buffer.Flush();
			Assert.AreEqual(0,flushes);
			config.PassNewTests=true;
			Assert.IsTrue(buffer.NeedsFlush);
			buffer.Flush();
			buffer.Flush();
			Assert.AreEqual(1,flushes);
			Assert.IsFalse(buffer.NeedsFlush);
		}

		[Test]
		public void ANewLogIsIncompleteUnlessNewTestsPass() {
			Assert.AreEqual(TestResult.Incomplete,check("first").Result);
			// With no stored file, PassNewTests off and no dialog, CheckModel neither saves nor
			// passes.
			Assert.IsFalse(File.Exists(Path.Combine(dir,"log.txt")));

			Assert.AreEqual(TestResult.Pass,check("first",passNewTests:true).Result);
			Assert.AreEqual("first",stored);
		}

		[Test]
		public void AStoredLogPassesTheSameTextAndFailsAChange() {
			File.WriteAllText(Path.Combine(dir,"log.txt"),"first");
			Assert.AreEqual(TestResult.Pass,check("first").Result);

			var changed=check("second",passNewTests:true);
			// The texts differ and no dialog can accept the change, so the result stays Fail;
			// PassNewTests only touches tests with no stored file.
			Assert.AreEqual(TestResult.Fail,changed.Result);
			Assert.IsNull(changed.Error);
			Assert.AreEqual("first",stored);
		}

		[Test]
		public void ChecksOffDecideNothingAndWriteNothing() {
			Assert.AreEqual(TestResult.Incomplete,check("first",passNewTests:true,checks:false).Result);
			Assert.IsFalse(File.Exists(Path.Combine(dir,"log.txt")));
		}

		[Test]
		public void AnErrorWhileCheckingGoesIntoTheSpec() {
			// Without the folder, Save's write throws; CheckModel catches it, keeps its message
			// and fails. The folder is made again so TearDown can delete it.
			Directory.Delete(dir,true);
			var spec=check("first",passNewTests:true);
			Assert.AreEqual(TestResult.Fail,spec.Result);
			StringAssert.Contains("log.txt",spec.Error);
			Directory.CreateDirectory(dir);
		}
	}
}
