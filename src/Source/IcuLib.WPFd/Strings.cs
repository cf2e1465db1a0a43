/*
 * Adds a string extension that checks a prefix without regard to the current culture.
 */
using System;

namespace VELMENO.Strings {
	public static class StringExtensions {
		/// <summary>StartsWith, culture-invariant.</summary>
		public static bool StartsWithInv(this string s, string prefix) {
			return s.StartsWith(prefix,StringComparison.InvariantCulture);
		}
	}
}
