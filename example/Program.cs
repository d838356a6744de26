/*
 * Prints one method, one constructor, one field and one property for a runtime type and for a
 * class built in memory as a CodeDOM declaration, using the same TypeInfo lookups for both. Main
 * wraps each type in a TypeInfo and asks it for members by name, or by the argument TypeInfos a
 * call would pass. It hands each found member to Print. Lookups that take argument types also
 * receive Resolve, which turns a CodeTypeReference into a ReflectedTypeInfo by loading the runtime
 * type of that name.
 */
using System;
using System.CodeDom;
using Microsoft.Msil;

namespace Microsoft.Msil.Example
{
	/// <summary>
	/// Looks up members on a runtime type and on a class declared with CodeDOM, and prints them.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// The caller's resolver: the declared parameter types here are all runtime types.
		/// </summary>
		private static TypeInfo Resolve(CodeTypeReference typeReference)
		{
			// Passing true makes a name that cannot be loaded throw instead of yielding null, so a
			// bad reference fails at the lookup rather than later.
			return new ReflectedTypeInfo(Type.GetType(typeReference.BaseType, true));
		}

		/// <summary>
		/// The declaration is only data and is never compiled. Start's printed value of 10 can come
		/// only from its InitExpression.
		/// </summary>
		private static CodeTypeDeclaration DeclareCounter()
		{
			CodeTypeDeclaration counter = new CodeTypeDeclaration("Counter");
			CodeMemberField start = new CodeMemberField(typeof(int), "Start");
			start.Attributes = MemberAttributes.Public | MemberAttributes.Static;
			start.InitExpression = new CodePrimitiveExpression(10);
			counter.Members.Add(start);
			CodeConstructor ctor = new CodeConstructor();
			ctor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "value"));
			counter.Members.Add(ctor);
			CodeMemberMethod step = new CodeMemberMethod();
			step.Name = "Step";
			step.ReturnType = new CodeTypeReference(typeof(int));
			step.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "by"));
			counter.Members.Add(step);
			CodeMemberProperty value = new CodeMemberProperty();
			value.Name = "Value";
			value.Type = new CodeTypeReference(typeof(int));
			counter.Members.Add(value);
			return counter;
		}

		private static void Print(string kind, TypeMemberInfo member)
		{
			// Kind is left-aligned in a 12-character column. Only the return type's BaseType is
			// printed, so generic arguments and array ranks do not appear.
			Console.Write("  {0,-12} {1} : {2}", kind, member.FullName, member.ReturnType.BaseType);
			if (!member.IsField)
			{
				Console.Write(" (");
				Console.Write(string.Join(", ", Array.ConvertAll(member.GetParameterTypes(), p => p.BaseType)));
				Console.Write(")");
			}
			// Limited to static fields, because reading the value of an instance field throws
			// InvalidOperationException, as the tests expect.
			if (member.IsField && member.IsStatic)
				Console.Write(" = {0}", member.GetStaticFieldValue());
			Console.WriteLine();
		}

		public static void Main(string[] args)
		{
			TypeInfo longInfo = new ReflectedTypeInfo(typeof(long));
			TypeInfo intInfo = new ReflectedTypeInfo(typeof(int));

			TypeInfo timeSpanInfo = new ReflectedTypeInfo(typeof(TimeSpan));
			Console.WriteLine("{0} (value type: {1})", timeSpanInfo.FullName, timeSpanInfo.IsValueType);
			Print("method", timeSpanInfo.GetMethod(Resolve, "Add", new TypeInfo[] { timeSpanInfo }));
			Print("constructor", timeSpanInfo.GetConstructor(Resolve, new TypeInfo[] { longInfo }));
			Print("field", timeSpanInfo.GetField("Zero"));
			Print("property", timeSpanInfo.GetProperty("Days"));

			// The full name is given apart from the declaration, so FullName reads
			// "Sample.Counter" while the declaration itself is named "Counter".
			TypeInfo counterInfo = new DeclaredTypeInfo(DeclareCounter(), "Sample.Counter");
			// A plain declared class with no base reports System.Object as its base type.
			Console.WriteLine("{0} (base type: {1})", counterInfo.FullName, counterInfo.BaseTypeInfo);
			Print("method", counterInfo.GetMethod(Resolve, "Step", new TypeInfo[] { intInfo }));
			Print("constructor", counterInfo.GetConstructor(Resolve, new TypeInfo[] { intInfo }));
			Print("field", counterInfo.GetField("Start"));
			Print("property", counterInfo.GetProperty("Value"));
		}
	}
}
