/*
 * Holds a type, a member and a message, all three set only in the constructor.
 */
using System;
using System.Reflection;

namespace VELMENO.UnitTest.Arch {
	public class ArchMsg {
		public Type Type { get; private set; }
		public MemberInfo Member { get; private set; }
		public string Msg { get; private set; }

		public ArchMsg(Type type, MemberInfo member, string msg) {
			Type = type;
			Member = member;
			Msg = msg;
		}
	}
}
