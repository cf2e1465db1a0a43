using System;
using System.IO;

namespace VELMENO.UnitTest {
	/// <summary>What a check compares: the actual value, and the expected one
	/// stored in a file of the test directory.</summary>
	public abstract class TestModel {
		public string Name { get; private set; }
		public string Path { get; private set; }

		protected TestModel(string name, string path) {
			Name=name;
			Path=path;
		}

		public bool HasExpected {
			get { return File.Exists(Path); }
		}

		/// <summary>The stored value, read from Path.</summary>
		public abstract object Expected { get; }
		public abstract object Actual { get; }
		public abstract bool Matches();
		/// <summary>Stores the actual value as the expected one.</summary>
		public abstract void Save();
	}

	/// <summary>The text of a test log against its stored text.</summary>
	public class LogTestModel : TestModel {
		private readonly string text;

		public LogTestModel(string name, string path, string text) : base(name,path) {
			this.text=text;
		}

		public override object Expected {
			get { return File.ReadAllText(Path); }
		}

		public override object Actual {
			get { return text; }
		}

		public override bool Matches() {
			return string.Equals((string)Expected,text,StringComparison.Ordinal);
		}

		public override void Save() {
			File.WriteAllText(Path,text);
		}
	}
}
