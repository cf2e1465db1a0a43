using System;

namespace VELMENO.UnitTest {
	/// <summary>A failed or ignored test when no test framework is loaded.</summary>
	public class IcuException : Exception {
		public IcuException(string message) : base(message) {
		}
	}

	/// <summary>An exception of a delegate run on another thread.</summary>
	public class InnerInvokeException : Exception {
		public InnerInvokeException(string message, Exception inner) : base(message,inner) {
		}
	}
}
