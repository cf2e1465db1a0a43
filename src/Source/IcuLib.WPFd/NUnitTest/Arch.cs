using System;
using VELMENO;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using VELMENO.Strings;
using System.Diagnostics;
using System.Globalization;

namespace VELMENO.UnitTest.Arch {
	/// <summary>Extension methods that classify types by their structure
	/// and report couplings between sets of types.</summary>
	public static class Architecture {

		public static TypeSet ToTypeSet(this Assembly asm) {
			// A null name falls back to the assembly's simple name.
			return ToTypeSet(asm,null);
		}

		public static TypeSet ToTypeSet(this Assembly asm, string name) {
			if (asm == null) {
				throw new ArgumentNullException("asm");
			}
			if (name == null) {
				name = asm.GetName().Name;
			}
			// GetTypes throws ReflectionTypeLoadException when any type in the assembly fails to
			// load.
			return asm.GetTypes().Where(IsManMade).ToTypeSet(name);
		}

		public static TypeSet ToTypeSet(this IEnumerable<Type> list, string name) {
			return new TypeSet(name,list);
		}

		public static bool IsManMade(this Type t) {
			// A '<' in the full name also catches nested types inside such generated types.
			return !IsAnonymous(t) && !t.FullName.Contains("<");
		}

		/// <summary>Writes the classifications, in Msg order, 
		/// then by type.</summary>
		public static void ClassifyAll(this TypeSet set,
				TextWriter writer) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			// A type with several classifications is listed under each heading.
			var all=set.Types.SelectMany(t=>Classify(t))
				.GroupBy(m=>m.Msg).OrderBy(g=>g.Key);
			foreach (var g in all) {
				writer.WriteLine("\n"+g.Key+" types:");
				foreach (var m in g) {
					writer.WriteLine("    "+m.Type);
				}
			}
		}

		/// <summary>Writes the suggestions, in Msg order, 
		/// then by type.</summary>
		public static void SuggestAll(this TypeSet set,
				TextWriter writer) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			var all=set.Types.SelectMany(t=>Suggestions(t))
				.GroupBy(m=>m.Msg).OrderBy(g=>g.Key);
			foreach (var g in all) {
				writer.WriteLine("\nAlmost "+g.Key+" type except:");
				foreach (var m in g) {
					writer.WriteLine("    "+m.Type+" \t."+m.Member.Name);
				}
			}
		}

		/// <summary>Lists member functions depending on more than one 'root' type.</summary>
		public static void FunctionDependents(this TypeSet set,
				TextWriter writer) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			foreach (var t in set.Types) {
				writer.WriteLine("\n"+t.Name);
				var methods=t.GetMethods(BindingAll).Where(m=>m.
					DeclaringType.Equals(t));
				foreach (var m in methods) {
					var deps=get_func_dependents(m).Where(x=>!x.IsPrimitive && 
						set.Types.Contains(x));
					// Groups by simple Name, so same-named types from different namespaces share
					// one count.
					var q=deps.GroupBy(x=>x.Name).OrderByDescending(g=>g.Count()).ToList();
					// Every method yields its own declaring type first, so a single group means it
					// touches only its own type. Only methods that also use other set types are
					// printed, e.g. " Bar[2] Foo[1]" for a method of Foo with two Bar locals.
					if (q.Count() != 1) {
						writer.Write("  "+m.Name+" : \t");
						foreach (var g in q) {
							writer.Write(" "+g.Key+"["+g.Count()+"]");
						}
						writer.WriteLine();
					}
				}
			}
		}

		private static IEnumerable<Type> get_func_dependents(MethodInfo m) {
			// Always yielded first so the declaring type is counted even for a method with no
			// body.
			yield return m.DeclaringType;
			// Null for abstract, extern and interface methods, which then contribute only their
			// declaring type.
			var body=m.GetMethodBody();
			if (body != null) {
				foreach (var v in body.LocalVariables) {
					yield return v.LocalType;
				}
			}
		}

		/// <summary>Writes out the public API, grouped by type,
		/// then sorted by MemberType, then by name.</summary>
		public static void PublicApi(this TypeSet set,
				TextWriter writer) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			var q=from t in set.Types
				from m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public)
				where m.DeclaringType.IsPublic && set.Types.Contains(m.DeclaringType)
				select core_info(m);
			// Several accessors map to the same property or event, so duplicates are removed
			// before grouping.
			var all=q.Distinct().GroupBy(m=>m.DeclaringType.FullName).OrderBy(g=>g.Key);
			foreach (var g in all) {
				writer.WriteLine("\n"+g.Key);
				// MemberTypes order puts events before fields, fields before methods and methods
				// before properties.
				var list=g.OrderBy(m=>m.MemberType).Select(m=>format_member(m))
					.Distinct();
				foreach (var line in list) {
					writer.WriteLine("    "+line);
				}
			}
		}

		/// <summary>Converts a method like get_Title to 
		/// useful information about the corresponding 
		/// property. Get_Title is of no use to anyone else.
		/// </summary>
		private static MemberInfo core_info(MemberInfo m) {
			var name=m.Name;
			if (m.MemberType != MemberTypes.Property) {
				if (name.StartsWithInv("get_") || name.StartsWithInv("set_")) {
					// "get_" and "set_" are both four characters, so this leaves the property
					// name.
					var prop_name=name.Substring(4);
					var prop=m.DeclaringType.GetProperty(prop_name);
					if (prop != null) {
						return prop;
					}
				}
			}
			// Any other name is also tried as an event name. If no event matches, the member
			// itself is returned.
			if (m.MemberType != MemberTypes.Event) {
				var event_name=name;
				if (name.StartsWithInv("add_")) {
					event_name=name.Substring(4);
				}
				if (name.StartsWithInv("remove_")) {
					// "remove_" is seven characters; "add_" above is four.
					event_name=name.Substring(7);
				}
				var event_info=m.DeclaringType.GetEvent(event_name);
				if (event_info != null) {
					return event_info;
				}
			}
			return m;
		}

		private static string format_member(MemberInfo m) {
			if (m is EventInfo) {
				return "event "+m.Name;
			}
			var p=m as PropertyInfo;
			if (p != null) {
				var x=p.Name+" { ";
				// Only public accessors are listed, since GetGetMethod and GetSetMethod without
				// arguments ignore non-public ones.
				if (p.GetGetMethod() != null) {
					x+="get; ";
				}
				if (p.GetSetMethod() != null) {
					x+="set; ";
				}
				return x+"}";
			}
			return m.Name;
		}

		/// <summary>Gives you darn tootin' messages.</summary>
		public static IEnumerable<ArchMsg> Classify(this Type type) {
			var success=false;
			if (type.IsInterface) {
				success=true;
				yield return new ArchMsg(type,null,"Interface");
			}
			if (type.IsEnum) {
				success=true;
				yield return new ArchMsg(type,null,"Enum");
			}
			// InitOnly takes precedence: a type that passes IsInitOnly is never also reported as
			// ReadOnly. A type with no instance fields is InitOnly.
			if (type.IsInitOnly()) {
				success=true;
				yield return new ArchMsg(type,null,"InitOnly");
			} else if (type.IsReadOnly()) {
				success=true;
				yield return new ArchMsg(type,null,"ReadOnly");
			}
			if (type.IsDataObject()) {
				success=true;
				yield return new ArchMsg(type,null,"DataObject");
			}
			if (type.IsService()) {
				success=true;
				yield return new ArchMsg(type,null,"Service");
			}
			// A type may collect several messages; Unclassified appears only when none of the
			// checks matched.
			if (!success) {
				yield return new ArchMsg(type,null,"Unclassified");
			}
		}

		/// <summary>
		/// Shared and returned to callers, so no caller may add to it.
		/// </summary>
		private static List<ArchMsg> no_msg=new List<ArchMsg>();
		
		/// <summary>Gives hints as to what the type could become if you 
		/// fixed one or two things.
		/// Will actually give you an empty list the tyep is in 
		/// good shape, or there is no-hint possible.
		/// <para>You can test with Any and then give a message: Got Any,
		/// expect all.empty().</para>
		/// <para>Enums are a problem: They will return empty lists.</para></summary>
		public static IEnumerable<ArchMsg> Suggestions(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			if (type.IsEnum) {
				// no message wanted!
				return no_msg;
			}
			var a1=almost_readonly(type);
			var a2=almost_dataobject(type);
			var a3=almost_service(type);
			return a1.Concat(a2).Concat(a3);
		}

		private static IEnumerable<ArchMsg> almost_readonly(Type type) {
			var list=MutableMembers(type).ToList();
			var count=list.Count();
			// Only one or two offending members count as "almost". None means already fine, and
			// three or more means too far off.
			if (count ==0 || count>2) {
				return no_msg;
			}
			return list.Select(f=>new ArchMsg(type,f,"Readonly"));
		}

		private static IEnumerable<ArchMsg> almost_dataobject(Type type) {
			var list=type.NonDataMethods().ToList();
			var count=list.Count();
			if (count ==0 || count>2) {
				return no_msg;
			}
			// A virtual or anonymous method blocks the suggestion entirely, even when it is the
			// only offender.
			if (list.Any(m=>m.IsVirtual || m.IsAnonymous())) {
				return no_msg;
			}
			return list.Select(m=>new ArchMsg(type,m,"Data object"));
		}
		
		private static IEnumerable<ArchMsg> almost_service(Type type) {
			// An existing service gets no "almost service" hint.
			if (type.IsService()) {
				return no_msg;
			}
			var list=type.MutableFields().ToList();
			var count=list.Count();
			if (count ==0 || count>2) {
				return no_msg;
			}
			return list.Select(f=>new ArchMsg(type,f,"Service"));
		}

		//-------
		
		/// <summary>Use this to figure out if a set of root types
		/// form a good boundary group.
		/// <para>Result is true when no set uses a type of 
		/// another set.</para></summary>
		public static bool AreIndependent(params TypeSet[] sets) {
			return !DependentBoundaries(sets).Any();
		}

		/// <summary>Like AreIndependent, except it returns
		/// a set of List{T} items, each containing two sets
		/// where the first uses the second. It will
		/// return an empty list when AreIndependent is true.
		/// </summary>
		public static IEnumerable<List<TypeSet>> DependentBoundaries(
				params TypeSet[] sets) {
			// Both orders are tested, so two mutually dependent sets give two pairs, each as
			// [user, used]. The query is lazy and re-runs on each enumeration.
			var q=from a in sets
				from b in sets
				where a!=b && a.Uses(b)
				select new List<TypeSet>(new TypeSet[]{a,b});
			return q;
		}

		/// <summary>Returns true if any type in this set uses
		/// any of the types in the given set.
		/// </summary>
		public static bool Uses(this TypeSet set, TypeSet aSet) {
			if (set == null) {
				throw new ArgumentNullException("a");
			}
			return set.Types.Any(t=>t.Uses(aSet));
		}

		/// <summary>True when the given type "Uses"/is-coupled-to any type
		/// in the given set.</summary>
		public static bool Uses(this Type type, TypeSet set) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			return type.Couplings(set).Any();
		}

		/// <summary>Trivial really: just does includes. Included for
		/// completeness.</summary>
		public static bool Uses(this TypeSet set, Type type) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			return set.Types.Contains(type);
		}
		
		/// <summary>True when type uses aType.</summary>
		public static bool Uses(this Type type, Type aType) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			return type.Couplings(aType).Any();
		}

		/// <summary>Lists each pair of a source type and a target type
		/// it is coupled to.</summary>
		public static IEnumerable<List<Type>> Couplings(
				this TypeSet source, TypeSet target) {
			if (source == null) {
				throw new ArgumentNullException("set");
			}
			if (target == null) {
				throw new ArgumentNullException("aSet");
			}
			var q=from s in source.Types
				from t in s.Couplings(target.Types)
				select new List<Type>(new Type[]{s,t});
			return q;
		}

		/// <summary>Returns the types in the set which are coupled to
		/// type.</summary>
		public static IEnumerable<Type> Couplings(
				this Type type, TypeSet set) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			return type.Couplings(set.Types);
		}

		public static IEnumerable<Type> Couplings(
				this Type type, IList<Type> types) {
			return types.Where(x=>type.IsCoupledTo(x));
		}

		/// <summary>Yields dependent when it is a coupling of type.</summary>
		public static IEnumerable<Type> Couplings(
				this Type type, Type dependent) {
			if (type.IsCoupledTo(dependent)) {
				yield return dependent;
			}
		}
		
		/// <summary>Returns true when one type
		/// depends on another.
		/// </summary>
		public static bool IsCoupledTo(this Type type, Type to) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			if (to == null) {
				throw new ArgumentNullException("to");
			}
			var result=couples[new Type[]{type,to}];
			if (result) {
				// Traces every positive check, including repeated ones.
				Trace.WriteLine(type.Name+" -> \t"+to.Name);
			}
			return result;
		}

		//-----------

		private static bool calc_is_coupled(Type from, Type to) {
			// Coupling is direct only, never transitive. A field of type List<Foo> adds List<Foo>,
			// not Foo, so it does not couple to Foo.
			return Dependents(from).Contains(to);
		}

		/// <summary>Factored our for readability.</summary>
		public static HashSet<Type> Dependents(this Type type) {
			return deps[type];
		}

		/// <summary>Converts the given sequence to a hash set: generic.</summary>
		public static HashSet<T> ToHashSet<T>(this IEnumerable<T> list) {
			return new HashSet<T>(list);
		}

		/// <summary>Return an iterator of all dependent types.
		/// Used by IsCoupledTo to create the dependent map.</summary>
		public static IEnumerable<Type> DependentSeq(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			// Enums have no dependents, so an enum is never coupled to anything.
			if (type.IsEnum) {
				yield break;
			}
			if (type.BaseType != null) {
				yield return type.BaseType;
			}
			foreach (var t in type.GetInterfaces()) {
				yield return t;
			}
			foreach (var f in type.GetFields(BindingAll)){
				yield return f.FieldType;
			}
			// GetMethods includes inherited methods and property accessors, so property types are
			// picked up through their get_ and set_ methods.
			foreach (var m in type.GetMethods(BindingAll)) {
				foreach (var p in m.GetParameters()) {
					yield return p.ParameterType;
				}
				yield return m.ReturnType;
			}
		}
		
		//-------

		public static bool IsPropertyMethod(this MethodInfo m) {
			if (m == null) {
				throw new ArgumentNullException("m");
			}
			// IsSpecialName is required, so an ordinary method named like get_X is not mistaken
			// for an accessor.
			if (!m.IsSpecialName) {
				return false;
			}
			return m.Name.StartsWithInv("get_") || m.Name.StartsWithInv("set_");
		}

		public static bool IsAnonymous(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			// Names starting with "<>" cannot be declared in C# source.
			return type.Name.StartsWithInv("<>");
		}

		public static bool IsAnonymous(this MethodInfo m) {
			if (m == null) {
				throw new ArgumentNullException("m");
			}
			return m.Name.StartsWithInv("<");
		}

		/// <summary>Returns true for types which have no member functions apart
		/// from get and set functions, from object, or ToString. Won't work
		/// at all for many critical object types, but is useful to get rid of 
		/// some misattributed classes.</summary>
		public static bool IsDataObject(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			if (type.IsEnum || type.IsInterface) {
				return false;
			}
			if (type.IsEmpty()) {
				return false;
			}
			// A type without instance fields carries no data, so it is not a data object.
			if (type.GetFields(BindingAll).Length==0) {
				return false;
			}
			// Object's own methods and any ToString are allowed. An Equals or GetHashCode override
			// declared on the type still counts as a non-data method.
			return !type.NonDataMethods().Any();
		}

		/// <summary>True when type has no methods and no fields -
		/// atypical for a DataObject.</summary>
		public static bool IsEmpty(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			return (0==type.GetMethods(BindingAll).Length + type.GetFields(BindingAll).Length);
		}

		private static IEnumerable<MethodInfo> NonDataMethods(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			var m1=type.GetMethods(BindingAll)
				.Where(m=>m.DeclaringType!=typeof(object) && !m.Name.Equals("ToString"));
			var m2=m1.Where(m=>!(m.IsPropertyMethod()));
			return m2;
		}

		/// <summary>Clumsy implementation of IsService. The result for
		/// each type is remembered, so the collection of known services
		/// grows as types are checked.</summary>
		public static bool IsService(this Type type) {
			return is_service.rget(type);
		}

		public static IEnumerable<Type> KnownServices() {
			return is_service.Where(k=>k.Value)
				.Select(k=>k.Key);
		}

		/// <summary>A service class has methods, and no mutable data fields.</summary>
		private static bool calc_is_service(Type t) {
			if (t.IsInterface) {
				return false;
			}
			return t.GetMethods(BindingAll).Any() && !t.MutableFields().Any();
		}

		/// <summary>Returns the fields that are neither private nor
		/// readonly, and the properties with a non-private setter.</summary>
		public static IEnumerable<MemberInfo> MutableMembers(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			var fields=type.GetFields(BindingAll)
				.Where(f=>!field_is_internal(f)).Cast<MemberInfo>();
			var props=type.GetProperties(BindingAll)
				.Where(p=>!prop_is_internal(p)).Cast<MemberInfo>();
			return fields.Concat(props);
		}

		/// <summary>Damn fields.</summary>
		public static IEnumerable<FieldInfo> MutableFields(
				this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			// A field holding a service does not count as mutable state, so fields typed as
			// services are skipped.
			return type.GetFields(BindingAll).Where(f=>!f.IsInitOnly
				&& !is_service.rget(f.FieldType));
		}
		
		/// <summary>True when the type is not an interface and all 
		/// of its instance fields are readonly.</summary>
		public static bool IsInitOnly(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			if (type.IsInterface) {
				return false;
			}
			var list=type.GetFields(BindingAll);
			// All is true for an empty field list, so a fieldless class or struct qualifies.
			return list.All(f=>f.IsInitOnly);
		}

		/// <summary>True when every instance field is private or readonly
		/// and no property has a non-private setter.
		/// </summary>
		public static bool IsReadOnly(this Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			var fields=type.GetFields(BindingAll);
			var props=type.GetProperties(BindingAll);
			return fields.All(field_is_internal) && props.All(prop_is_internal);
		}

		private static bool field_is_internal(FieldInfo f) {
			return f.IsPrivate || f.IsInitOnly;
		}
		
		private static bool prop_is_internal(PropertyInfo p) {
			// GetSetMethod() with no argument returns only a public setter, so an internal,
			// protected or private setter all count as internal here.
			var set_func=p.GetSetMethod();
			return set_func==null || set_func.IsPrivate;
		}

		//-------

		public static IEnumerable<string> ToNames(this IEnumerable<Type> list) {
			return list.Select(t=>t.Name);
		}

		public static void ListIt(this IEnumerable<string> list, string header) {
			using (var sw=new StringWriter(CultureInfo.CurrentCulture)) {
				ListIt(list,sw,header);
				Trace.WriteLine(sw.ToString());
			}			
		}

		public static void ListIt(this IEnumerable<string> list, TextWriter writer, string header) {
			// A null writer silently produces no output, while a null list still throws.
			if (writer==null) {
				return;
			}
			if (list==null) {
				throw new ArgumentNullException("list");
			}
			writer.WriteLine("\n"+header+": ");
			foreach (var x in list) {
				writer.WriteLine("    "+x);
			}
		}

		//-------
		private static BindingFlags BindingAll=(
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);		
		/// <summary>
		/// Results are memoized per key, so the reflection work for each type is done once for the
		/// life of the process.
		/// </summary>
		private static Memoize<Type[],bool> couples
			=new Memoize<Type[],bool>(p=>calc_is_coupled(p[0],p[1]));
		private static Memoize<Type,HashSet<Type>> deps
			=new Memoize<Type, HashSet<Type>>(t=>t.DependentSeq().ToHashSet());
		private static Memoize<Type,bool> is_service=new Memoize<Type,bool>(calc_is_service);

	}
}
