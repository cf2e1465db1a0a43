using System;
using System.Collections.Generic;

namespace VELMENO {
	/// <summary>Remembers the value that a function computes for each key,
	/// so that it is computed once a key.</summary>
	public class Memoize<TKey,TValue> : IEnumerable<KeyValuePair<TKey,TValue>> {
		private readonly Func<TKey,TValue> func;
		private readonly Dictionary<TKey,TValue> cache=new Dictionary<TKey,TValue>();
		private readonly HashSet<TKey> busy=new HashSet<TKey>();

		public Memoize(Func<TKey,TValue> func) {
			if (func == null) {
				throw new ArgumentNullException("func");
			}
			this.func=func;
		}

		public TValue this[TKey key] {
			get {
				TValue value;
				if (!cache.TryGetValue(key,out value)) {
					value=func(key);
					cache[key]=value;
				}
				return value;
			}
		}

		/// <summary>Re-entrant get: while the value of key is being computed,
		/// asking for the same key answers default(TValue) instead of
		/// computing it again.</summary>
		public TValue rget(TKey key) {
			TValue value;
			if (cache.TryGetValue(key,out value) || !busy.Add(key)) {
				return value;
			}
			try {
				value=func(key);
				cache[key]=value;
			} finally {
				busy.Remove(key);
			}
			return value;
		}

		public IEnumerable<TValue> Values {
			get { return cache.Values; }
		}

		public IEnumerator<KeyValuePair<TKey,TValue>> GetEnumerator() {
			return cache.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
