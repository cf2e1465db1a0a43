/*
 * Named collection of types that enumerates them without duplicates, sorted by full name; a null
 * input gives an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELMENO.UnitTest.Arch {
	public class TypeSet : IEnumerable<Type> {
		public string Name { get; private set; }
		public IList<Type> Types { get; private set; }
			
		public TypeSet(string name, IEnumerable<Type> types) {
			Name = name;
		    types = types ?? new List<Type>();
		    // Duplicates are removed before sorting, so a type passed twice appears once, and the
		    // order does not depend on input order.
		    Types = types.Distinct().OrderBy(t => t.FullName).ToList();
		}

		public IEnumerator<Type> GetEnumerator() {
			return Types.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return Types.GetEnumerator();
		}
	}
}
