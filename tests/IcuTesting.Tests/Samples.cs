/*
 * Small types for the architecture tests: an interface, an enum, a class with a readonly field,
 * classes of public fields, a method using another type, a mutating counter and a self-referencing
 * node.
 */
namespace IcuTesting.Tests.Samples {
	public interface IShape {
		double Area();
	}

	public enum Color {
		Red,
		Green,
	}

	public class ReadOnlyPoint {
		private readonly int x;

		public ReadOnlyPoint(int x) {
			this.x=x;
		}

		public int X {
			get { return x; }
		}
	}

	public class Person {
		public string Name;
		public int Age;
	}

	public class Calculator {
		public Person Older(Person a, Person b) {
			var older=a.Age > b.Age ? a : b;
			return older;
		}
	}

	public class Counter {
		public int count;

		public void Increment() {
			count++;
		}
	}

	public class Node {
		public Node Next;
		public int Value;
	}
}
