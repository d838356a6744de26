/*
 * Defines a common shape for type information, whether it comes from a runtime Type or a CodeDOM
 * declaration. Callers can query flags, array shape, base and element types, delegate signatures
 * and members without knowing the source. Subclasses supply every abstract member; the base class
 * itself holds only a null-type marker and a parameter direction.
 */
using System;
using System.Reflection;
using System.CodeDom;

namespace Microsoft.Msil
{
	/// <summary>
	/// A basic interface for accessing type information.  Depending on the subclass,
	/// this type info may be coming from reflection (reflected types) or the
	/// original CodeDOM tree (declared types).
	/// </summary>

	public abstract class TypeInfo
	{
		protected TypeInfo()
		{
		}


		//
		// Statics
		//

		public static TypeInfo NullTypeInfo;

		static TypeInfo()
		{
			// NullTypeInfo represents a null argument. It wraps object, so reflected lookups treat
			// it as object, and its isNull flag lets declared lookups match it against any
			// parameter that is not a value type.
			NullTypeInfo = new ReflectedTypeInfo(typeof(object));
			NullTypeInfo.isNull = true;
		}


		//
		// Modifiers/Fields
		//

		private bool isNull = false;
		/// <summary>
		/// isNull is private and only the static constructor sets it, so this is true only for
		/// NullTypeInfo.
		/// </summary>
		public bool IsNullType { get { return isNull; } }

		private FieldDirection direction = FieldDirection.In;
		/// <summary>
		/// Defaults to In and is settable per instance, so a shared instance such as NullTypeInfo
		/// carries whatever direction was set last.
		/// </summary>
		public FieldDirection Direction { get { return direction; } set { direction = value; } }



		//
		// Methods
		//

		public override string ToString()
		{
			// The text form is the type's full name.
			return FullName;
		}
		
		public abstract bool IsArray	{ get; }
		public abstract int ArrayRank	{ get; }
		public abstract TypeInfo ElementTypeInfo { get; }
		public abstract string FullName { get; }
		public abstract bool IsInterface { get; }
		public abstract bool IsEnum { get; }
		public abstract bool IsValueType { get; }
		public abstract bool IsDelegate { get; }

		public abstract bool HasReflectedType { get; }
		public abstract Type ReflectedType { get; }
		public abstract bool HasDeclaredType { get; }
		public abstract CodeTypeDeclaration DeclaredType { get; }
		public abstract TypeInfo BaseTypeInfo { get; set; }
		public abstract CodeTypeReference[] GetDelegateParameters();
		public abstract CodeTypeReference GetDelegateReturnType();

		public abstract TypeMemberInfo GetMethod(TypeResolver resolver, string methodName, TypeInfo[] parameters);
		public abstract TypeMemberInfo GetField(string fieldName);
		public abstract TypeMemberInfo GetProperty(string propertyName);
		public abstract TypeMemberInfo GetIndexerProperty(TypeResolver resolver, TypeInfo[] parameters);
		public abstract TypeMemberInfo GetConstructor(TypeResolver resolver, TypeInfo[] parameters);
		public abstract TypeMemberInfo GetTypeConstructor(TypeResolver resolver, TypeInfo[] parameters);
		public abstract TypeMemberInfo GetEvent(string eventName);
		public abstract CodeTypeParameterCollection GetTypeParameters();

		public abstract System.Reflection.Assembly Assembly { get; }
	}
}
