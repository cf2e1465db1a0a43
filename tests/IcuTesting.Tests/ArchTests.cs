/*
 * Runs the architecture reports over the sample types and checks both the answers given for single
 * types and the text the reports write. Each report writes into a StringWriter through report,
 * with line ends folded to \n. The shared samples set is built once, from the Samples namespace
 * alone, so the assertions on sections and their order see a fixed set of types.
 */
using System;
using System.IO;
using System.Linq;
using IcuTesting.Tests.Samples;
using NUnit.Framework;
using VELMENO.UnitTest.Arch;

namespace IcuTesting.Tests {
	[TestFixture]
	public class ArchTests {
		/// <summary>
		/// Filtering to the Samples namespace keeps the test classes out, so the reports list the
		/// sample types alone.
		/// </summary>
		static readonly TypeSet samples=typeof(Person).Assembly.GetTypes()
			.Where(t=>t.Namespace == typeof(Person).Namespace).ToTypeSet("Samples");
		const string ns="IcuTesting.Tests.Samples.";

		static string report(Action<TypeSet,TextWriter> write) {
			var writer=new StringWriter();
			write(samples,writer);
			// Reports end lines with the writer's newline, which may be \r\n; folding it to \n
			// lets one expected string hold everywhere.
			return writer.ToString().Replace("\r\n","\n");
		}

		static string[] msgs(Type type) {
			return type.Classify().Select(m=>m.Msg).ToArray();
		}

		[Test]
		public void ToTypeSetKeepsTheAssemblysOwnTypesInOrder() {
			var set=typeof(Person).Assembly.ToTypeSet();
			Assert.AreEqual("IcuTesting.Tests",set.Name);
			Assert.That(set.Types,Has.Member(typeof(Node)).And.Member(typeof(ArchTests)));
			Assert.That(set.Types.Where(t=>t.FullName.Contains("<")),Is.Empty);
			Assert.That(set.Types.Select(t=>t.FullName),Is.Ordered);
			// Duplicates collapse and names sort: Node, Color, Node gives Color, Node.
			Assert.That(new[]{typeof(Node),typeof(Color),typeof(Node)}.ToTypeSet("two").Types,
				Is.EqualTo(new[]{typeof(Color),typeof(Node)}));
		}

		[Test]
		public void ClassifyNamesWhatEachTypeIs() {
			Assert.That(msgs(typeof(IShape)),Is.EqualTo(new[]{"Interface","ReadOnly"}));
			Assert.That(msgs(typeof(Color)),Has.Member("Enum"));
			Assert.That(msgs(typeof(ReadOnlyPoint)),Is.EqualTo(new[]{"InitOnly","DataObject","Service"}));
			Assert.That(msgs(typeof(Calculator)),Is.EqualTo(new[]{"InitOnly","Service"}));
			// a field of its own type: the service check asks about Node while it computes Node
			Assert.That(msgs(typeof(Node)),Is.EqualTo(new[]{"DataObject"}));
			Assert.That(msgs(typeof(Counter)),Is.Not.Empty);

			var all=report(Architecture.ClassifyAll);
			// Within a section the names are expected sorted by full name, each on its own line
			// indented four spaces.
			StringAssert.Contains("\nDataObject types:\n    "+ns+"Node\n    "+ns+"Person\n    "+ns+"ReadOnlyPoint\n",all);
			StringAssert.Contains("\nInterface types:\n    "+ns+"IShape\n",all);
			// Sections are expected in the alphabetical order of their headers: DataObject before
			// Enum, InitOnly before Interface.
			Assert.That(all.IndexOf("DataObject types"),Is.LessThan(all.IndexOf("Enum types")));
			Assert.That(all.IndexOf("InitOnly types"),Is.LessThan(all.IndexOf("Interface types")));
		}

		[Test]
		public void SuggestionsNameTheMembersInTheWay() {
			var counter=typeof(Counter).Suggestions().Select(m=>m.Msg+" "+m.Member.Name).ToList();
			Assert.That(counter,Has.Member("Readonly count").And.Member("Data object Increment"));
			Assert.That(typeof(Node).Suggestions().Select(m=>m.Msg+" "+m.Member.Name),Has.Member("Service Next"));
			Assert.That(typeof(Color).Suggestions(),Is.Empty);
			Assert.That(typeof(Calculator).Suggestions().Where(m=>m.Msg == "Service"),Is.Empty);

			// Each entry is the type's full name, a space and a tab, then a dot and the member
			// that keeps the type out of the category.
			StringAssert.Contains("\nAlmost Data object type except:\n    "+ns+"Calculator \t.Older\n    "
				+ns+"Counter \t.Increment\n",report(Architecture.SuggestAll));
		}

		[Test]
		public void FunctionDependentsListsMethodsThatUseOtherTypes() {
			var lines=report(Architecture.FunctionDependents).Split('\n');
			// The type's bare name stands on a line of its own, and its methods are expected on
			// the lines after it; Counter's next line is expected empty.
			var calculator=Array.IndexOf(lines,"Calculator");
			Assert.That(lines[calculator+1],Does.StartWith("  Older : \t Person[").And.EndWith(" Calculator[1]"));
			Assert.AreEqual("",lines[Array.IndexOf(lines,"Counter")+1]);
		}

		[Test]
		public void PublicApiListsEachTypesPublicMembers() {
			var api=report(Architecture.PublicApi);
			StringAssert.Contains("\n"+ns+"ReadOnlyPoint\n    .ctor\n    X { get; }\n",api);
			StringAssert.Contains("\n"+ns+"Person\n    .ctor\n    Name\n    Age\n",api);
			StringAssert.DoesNotContain("ToString",api);
		}

		[Test]
		public void BoundariesFollowTheCouplings() {
			var calculator=new[]{typeof(Calculator)}.ToTypeSet("calculator");
			var person=new[]{typeof(Person)}.ToTypeSet("person");
			var color=new[]{typeof(Color)}.ToTypeSet("color");
			Assert.IsFalse(Architecture.AreIndependent(calculator,person));
			Assert.IsTrue(Architecture.AreIndependent(person,color));
			var boundaries=Architecture.DependentBoundaries(calculator,person,color).ToList();
			Assert.AreEqual(1,boundaries.Count);
			// Only calculator and person are expected to be coupled, so color lies in no boundary.
			Assert.That(boundaries[0],Is.EqualTo(new[]{calculator,person}));
			Assert.That(calculator.Couplings(person),Is.EqualTo(new[]{new[]{typeof(Calculator),typeof(Person)}}));
			// Couplings are directed: Calculator uses Person, but Person is not expected to use
			// Calculator.
			Assert.That(person.Couplings(calculator),Is.Empty);
		}

		[Test]
		public void ListItWritesAHeaderAndTheNames() {
			var writer=new StringWriter();
			new[]{typeof(Node),typeof(Person)}.ToNames().ListIt(writer,"Types");
			Assert.AreEqual("\nTypes: \n    Node\n    Person\n",writer.ToString().Replace("\r\n","\n"));
			// A null list of names is refused.
			Assert.Throws<ArgumentNullException>(()=>((string[])null).ListIt(writer,"x"));
		}
	}
}
