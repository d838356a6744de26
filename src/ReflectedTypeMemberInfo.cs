/*
 * Wraps a reflection MemberInfo together with the TypeInfo that looked it up. Questions about
 * kind, static-ness, special names and types are answered by testing which reflection subclass the
 * member is. Types come back as new CodeTypeReference objects built from the runtime Type, and
 * GetStaticFieldValue reads a live value through reflection.
 */
using System;
using System.Reflection;
using System.CodeDom;


namespace Microsoft.Msil
{
	/// <summary>
	/// Wraps a reflection-defined type member.  
	/// </summary>

	public class ReflectedTypeMemberInfo : TypeMemberInfo
	{
		private MemberInfo memberInfo = null;
		private TypeInfo declaringTypeInfo = null;

		private ReflectedTypeMemberInfo()
		{
		}

		public ReflectedTypeMemberInfo(TypeInfo declaring, MemberInfo member) 
		{
			if (member == null)
				throw new ArgumentNullException("member");
			if (declaring == null)
				throw new ArgumentNullException("declaring");

			this.memberInfo = member;
			this.declaringTypeInfo = declaring;
		}


		public override TypeInfo DeclaringTypeInfo
		{
			get { return declaringTypeInfo; }
		}

		public override string FullName
		{
			// Reflection's signature string, which for methods includes the return and parameter
			// types, so overloads get distinct names.
			get { return memberInfo.ToString(); }
		}

		public override string Name
		{
			get { return memberInfo.Name; }
		}

		public override bool IsInitOnly
		{
			// True only for readonly fields; every other member kind reports false.
			get { return memberInfo is FieldInfo ? ((FieldInfo)memberInfo).IsInitOnly : false; }
		}

		public override bool IsStatic
		{
			get 
			{
				// MethodBase covers both methods and constructors.
				if (memberInfo is MethodBase)
					return ((MethodBase)memberInfo).IsStatic;
				if (memberInfo is PropertyInfo)
				{
					// A property counts as static if any of its accessors, public or not, is static.
					foreach (MethodInfo m in ((PropertyInfo)memberInfo).GetAccessors(true))
					{
						if (m.IsStatic)
							return true;
					}
					return false;
				}
				if (memberInfo is FieldInfo)
					return ((FieldInfo)memberInfo).IsStatic;
				if (memberInfo is EventInfo)
					return ((EventInfo)memberInfo).GetAddMethod(true).IsStatic;
				return false;
			}
		}

		public override bool IsSpecialName
		{
			get 
			{
				if (memberInfo is MethodBase)
					return ((MethodBase)memberInfo).IsSpecialName;
				if (memberInfo is PropertyInfo)
					return ((PropertyInfo)memberInfo).IsSpecialName;
				if (memberInfo is FieldInfo)
					return ((FieldInfo)memberInfo).IsSpecialName;
				if (memberInfo is EventInfo)
					return ((EventInfo)memberInfo).IsSpecialName;
				// Members of any other kind, such as nested types, report false.
				return false;
			}
		}

		public override CodeTypeReference ReturnType
		{
			get 
			{
				Type type = null;
				if (memberInfo is FieldInfo)
				{
					type = ((FieldInfo)memberInfo).FieldType;
				}
				else if (memberInfo is MethodInfo)
				{
					type = ((MethodInfo)memberInfo).ReturnType;
				}
				else if (memberInfo is PropertyInfo)
				{
					type = ((PropertyInfo)memberInfo).PropertyType;
				}
				else if (memberInfo is ConstructorInfo)
				{
					// Constructors return "void"
					type = typeof(void);
				}
				else if (memberInfo is EventInfo)
				{
					type = ((EventInfo)memberInfo).EventHandlerType;
				}
				// Null only for member kinds not listed above.
				return type != null ? new CodeTypeReference(type) : null;
			}
		}

		public override bool IsMethod
		{
			// Constructors are ConstructorInfo, not MethodInfo, so IsMethod is false for them,
			// unlike the declared variant where constructors also count as methods.
			get { return memberInfo is MethodInfo; }
		}

		public override bool IsConstructor
		{
			get { return memberInfo is ConstructorInfo; }
		}

		public override bool IsField
		{
			get { return memberInfo is FieldInfo; }
		}

		public override bool IsProperty
		{
			get { return memberInfo is PropertyInfo; }
		}

		public override bool IsEvent
		{
			get { return memberInfo is EventInfo; }
		}

		public override CodeTypeReference[] GetParameterTypes()
		{
			if (!IsMethod && !IsConstructor && !IsProperty)
				throw new InvalidOperationException("Cannot call GetParameterTypes() on a non-method/constructor/property TypeMemberInfo.");
			
			ParameterInfo[] realParams = null;
			// Properties give their index parameters, so an ordinary property yields an empty
			// array and an indexer yields its index types.
			if (memberInfo is PropertyInfo)
				realParams = ((PropertyInfo)memberInfo).GetIndexParameters();
			else if (memberInfo is MethodBase)
				realParams = ((MethodBase)memberInfo).GetParameters();
			
			CodeTypeReference[] retParams = new CodeTypeReference[realParams.Length];
			for (int i=0;i<realParams.Length;i++)
			{
				// No parameter direction is recorded in UserData here, unlike the declared
				// variant.
				retParams[i] = new CodeTypeReference(realParams[i].ParameterType);
			}
			return retParams;
		}

		public override object GetStaticFieldValue()
		{
			// Instance fields are rejected because reading one needs an object to read from.
			if (IsField && IsStatic)
			{
				return ((FieldInfo)memberInfo).GetValue(null); // null because it's static
			}
			throw new InvalidOperationException("Must call GetStaticFieldValue() on a static field.");
		}
	}
}
