/*
 * Abstract view of one member of a TypeInfo, implemented over both CodeDOM members and reflection
 * members. The Is* flags tell callers when GetParameterTypes and GetStaticFieldValue can be called
 * without an InvalidOperationException.
 */
using System.Reflection;
using System.CodeDom;


namespace Microsoft.Msil
{
	public abstract class TypeMemberInfo
	{
		protected TypeMemberInfo()
		{
		}

		public abstract TypeInfo DeclaringTypeInfo { get; }
		public abstract string FullName { get; }
		public abstract string Name { get; }
		public abstract bool IsInitOnly { get; }
		public abstract bool IsStatic { get; }
		public abstract bool IsSpecialName { get; }
		public abstract CodeTypeReference ReturnType { get; }

		public abstract bool IsConstructor { get; }
		public abstract bool IsMethod { get; }
		public abstract bool IsField { get; }
		public abstract bool IsProperty { get; }
		public abstract bool IsEvent { get; }

		public abstract CodeTypeReference[] GetParameterTypes();
		/// <summary>
		/// Both implementations throw InvalidOperationException when the member cannot supply a
		/// value.
		/// </summary>
		public abstract object GetStaticFieldValue();
	}
}
