using System;
using System.Reflection;
using VELMENO.UnitTest.Arch;

namespace ArchReport {
	/// <summary>Writes the architecture reports of the assembly whose path is given.</summary>
	static class Program {
		static void Main(string[] args) {
			var set=Assembly.LoadFrom(args[0]).ToTypeSet();
			set.ClassifyAll(Console.Out);
			set.SuggestAll(Console.Out);
			set.PublicApi(Console.Out);
			set.FunctionDependents(Console.Out);
		}
	}
}
