/*
 * Answers the same type questions as the declared variant, but for a type that exists at run time,
 * by delegating to System.Type and reflection lookups. Methods, properties, fields and events are
 * searched with DeclaredOnly over public and non-public, static and instance members, so inherited
 * members are not found. Argument TypeInfos are turned into a Type array, with every non-reflected
 * one mapped to object, before reflection resolves overloads. An ambiguous match raises a debug
 * assertion and yields null; successful lookups are wrapped in ReflectedTypeMemberInfo.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.CodeDom;

namespace Microsoft.Msil
{
	/// <summary>
	/// Reflected type information.  Fulfills the TypeInfo paradigm.
	/// </summary>

	public class ReflectedTypeInfo : TypeInfo
	{
		/// <summary>
		/// Set once by the public constructor and never null afterwards.
		/// </summary>
		private	Type reflectedType			= null;

		private ReflectedTypeInfo()
		{
		}


		public ReflectedTypeInfo(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			
			this.reflectedType = type;
		}


		#region >> Properties


		public override bool IsArray
		{
			get { return reflectedType.IsArray;	}
		}

		
		public override TypeInfo BaseTypeInfo
		{
			get	
			{ 
				// A new wrapper is made on every read; Equals compares the wrapped Type, so two
				// reads still compare equal. System.Object and interfaces have a null BaseType and
				// so give null.
				return reflectedType.BaseType != null ? new ReflectedTypeInfo(reflectedType.BaseType) : null;
			}
			set
			{
				// Runtime types don't change their base type...
				throw new InvalidOperationException("Cannot set a ReflectedTypeInfo's base type.");
			}
		}


		public override TypeInfo ElementTypeInfo
		{
			// Non-arrays give null; int[] gives a wrapper over Int32.
			get { return reflectedType.IsArray ? new ReflectedTypeInfo(reflectedType.GetElementType()) : null; }
		}

		
		public override bool IsDelegate
		{
			get
			{ 
				// System.Delegate is not a subclass of itself, so typeof(Delegate) reports false,
				// while a concrete delegate type reports true.
				return reflectedType.IsSubclassOf(typeof(System.Delegate));
			}
		}

		
		public override CodeTypeReference[] GetDelegateParameters()
		{
			CodeTypeReference[] parameters = new CodeTypeReference[0];
			if (IsDelegate)
			{
				MethodInfo invokeMethod = null;
				try
				{
					// A delegate's signature is read from its Invoke method; if that lookup is
					// ambiguous or finds nothing, the empty array from above is returned.
					invokeMethod = reflectedType.GetMethod("Invoke");
				}
				catch (AmbiguousMatchException)
				{
					invokeMethod = null;
				}
				if (invokeMethod != null)
				{
					ParameterInfo[] reflParams = invokeMethod.GetParameters();
					parameters = new CodeTypeReference[reflParams.Length];
					int i=0;
					foreach(ParameterInfo reflparam in reflParams)
					{
						parameters[i++] = new CodeTypeReference(reflparam.ParameterType);
					}
				}
			}
			return parameters;
		}


		public override CodeTypeReference GetDelegateReturnType()
		{
			if (IsDelegate)
			{
				MethodInfo invokeMethod = null;
				try
				{
					invokeMethod = reflectedType.GetMethod("Invoke");
				}
				catch (AmbiguousMatchException)
				{
					invokeMethod = null;
				}
				if (invokeMethod != null)
				{
					// Null for non-delegates and when Invoke cannot be resolved.
					return new CodeTypeReference(invokeMethod.ReturnType);
				}
			}
			return null;
		}		

		
		public override int ArrayRank
		{
			// Example: int[,] reports 2 and int[] reports 1, while a non-array reports 0 rather
			// than letting GetArrayRank throw.
			get {return reflectedType.IsArray ?  reflectedType.GetArrayRank() : 0; }
		}

		
		public override string FullName
		{
			// Uses Type.ToString, so generic instantiations appear in reflection's bracketed form,
			// such as "System.Collections.Generic.List`1[System.Int32]".
			get { return reflectedType.ToString(); }
		}

		
		public override bool IsInterface
		{
			get { return reflectedType.IsInterface; }
		}

		
		public override bool IsEnum
		{
			get { return reflectedType.IsEnum; }
		}

		
		public override bool IsValueType
		{
			get { return reflectedType.IsValueType; }
		}


		public override int GetHashCode()
		{
			// Consistent with Equals, which compares the wrapped Type.
			return reflectedType.GetHashCode();
		}

		public override bool Equals(object rhs)
		{
			// Requires the same runtime class, so a DeclaredTypeInfo with the same name is never
			// equal here.
			if (rhs==null || GetType() != rhs.GetType())
				return false;
			return Equals((ReflectedTypeInfo)rhs);
		}

		public bool Equals(ReflectedTypeInfo rhs)
		{
			return rhs.reflectedType.Equals(this.reflectedType);
		}


		#endregion


		#region >> Methods/MemberInfo


		public override TypeMemberInfo GetMethod(TypeResolver resolver, string methodName, TypeInfo[] parameters)
		{
			if (parameters==null)
				parameters = new TypeInfo[0];

			MethodInfo methodInfo = null;
			try
			{
				// No binder or modifiers are passed, so reflection's default binder chooses among
				// overloads for the converted argument types.
				methodInfo = reflectedType.GetMethod(methodName,
						BindingFlags.Static |
						BindingFlags.Instance |
						BindingFlags.Public |
						BindingFlags.NonPublic |
						BindingFlags.DeclaredOnly,
						null,
						TypeInfoArrayToTypeArray(parameters),
						null);
			}
			catch (AmbiguousMatchException)
			{
				// Debug builds stop here; release builds fall through and return null.
				Debug.Assert(false, "Ambiguous method match '" + methodName + "': " + reflectedType);
				methodInfo = null;
			}
			
			return methodInfo != null ? new ReflectedTypeMemberInfo(this, methodInfo) : null;
		}

		private Type[] TypeInfoArrayToTypeArray(TypeInfo[] parameters)
		{
			Type[] realTypes = new Type[parameters.Length];
			
			for (int i=0;i<parameters.Length;i++)
			{
				// Example: arguments (int, a declared type) become [Int32, Object]; NullTypeInfo
				// wraps object and so also maps to Object.
				realTypes[i] = parameters[i].HasReflectedType ? parameters[i].ReflectedType : typeof(object);
			}
			return realTypes;
		}

		public override TypeMemberInfo GetTypeConstructor(TypeResolver resolver, TypeInfo[] parameters)
		{
			// The resolver is not passed on; reflected lookups work from Type objects alone.
			return GetConstructorWork(parameters, true);
		}

		public override TypeMemberInfo GetConstructor(TypeResolver resolver, TypeInfo[] parameters)
		{
			return GetConstructorWork(parameters, false);
		}

		private TypeMemberInfo GetConstructorWork(TypeInfo[] parameters, bool isStatic)
		{
			if (parameters==null)
				parameters = new TypeInfo[0];

			ConstructorInfo constructorInfo = null;
			try
			{
				// Instance constructors are searched among public ones only; a type initializer is
				// always private, so the static lookup includes non-public constructors.
				constructorInfo = reflectedType.GetConstructor(
							BindingFlags.Public | 
							(isStatic ? BindingFlags.Static | BindingFlags.NonPublic : BindingFlags.Instance),
							null,
							TypeInfoArrayToTypeArray(parameters),
							null);
			}
			catch (AmbiguousMatchException)
			{
				Debug.Assert(false, "Ambiguous constructor match " + reflectedType);
				constructorInfo = null;
			}
			// Unlike the declared variant, no constructor is synthesized: a missing match gives
			// null.
			return constructorInfo != null ?  new ReflectedTypeMemberInfo(this, constructorInfo) : null;
		}

		public override TypeMemberInfo GetProperty(string propertyName)
		{
			PropertyInfo reflProp = null;
			try
			{
				// Without a type array, a name shared by several properties, such as overloaded
				// indexers, is ambiguous and lands in the catch below.
				reflProp = reflectedType.GetProperty(
						propertyName,
						BindingFlags.Static |
						BindingFlags.Instance |
						BindingFlags.Public |
						BindingFlags.NonPublic |
						BindingFlags.DeclaredOnly);
			}
			catch (AmbiguousMatchException)
			{
				Debug.Assert(false, "Ambiguous property match '" + propertyName + "': " + reflectedType);
				reflProp = null;
			}
			return reflProp != null ? new ReflectedTypeMemberInfo(this, reflProp) : null;
		}


		public override TypeMemberInfo GetIndexerProperty(TypeResolver resolver, TypeInfo[] parameters)
		{
			if (parameters==null)
				parameters = new TypeInfo[0];

			PropertyInfo indexProp = null;
			try
			{
			// Indexers are looked up under the name "Item" and include inherited ones, since no
			// binding flags are passed.
			indexProp = reflectedType.GetProperty("Item", TypeInfoArrayToTypeArray(parameters));
			}
			catch (AmbiguousMatchException)
			{
				Debug.Assert(false, "Ambiguous property match 'Item': " + reflectedType);
				indexProp = null;
			}
			return indexProp  != null ? new ReflectedTypeMemberInfo(this, indexProp) : null;
		}

		public override TypeMemberInfo GetField(string fieldName)
		{
			// The name must match exactly; DeclaredOnly excludes inherited fields, so a base-class
			// field yields null.
			FieldInfo field = reflectedType.GetField(fieldName,
						BindingFlags.Static |
						BindingFlags.Instance |
						BindingFlags.Public |
						BindingFlags.NonPublic |
						BindingFlags.DeclaredOnly);
			return field != null ? new ReflectedTypeMemberInfo(this, field) : null;
		}

		public override TypeMemberInfo GetEvent(string eventName)
		{
			EventInfo evt = reflectedType.GetEvent(eventName,
						BindingFlags.Static |
						BindingFlags.Instance |
						BindingFlags.Public |
						BindingFlags.NonPublic |
						BindingFlags.DeclaredOnly);
			return evt != null ? new ReflectedTypeMemberInfo(this, evt) : null;
		}

		public override CodeTypeParameterCollection GetTypeParameters()
		{
			CodeTypeParameterCollection codeTypes = new CodeTypeParameterCollection();
			// Unbound type parameters have a null FullName, so they are named by their own name.
			if (reflectedType.IsGenericType)
			{

				// Load up the parameters
				foreach (Type genArg in reflectedType.GetGenericArguments())
				{
					// Example: List<int> gives a parameter named "System.Int32", while the open
					// List<> gives "T". Non-generic types give an empty collection.
					codeTypes.Add(new CodeTypeParameter(genArg.FullName != null ? genArg.FullName : genArg.Name));
				}
			}
			return codeTypes;
		}

		#endregion

		public override bool HasReflectedType
		{
			get { return true; }
		}
		/// <summary>
		/// Never null, since the constructor rejects a null type.
		/// </summary>
		public override Type ReflectedType
		{
			get { return reflectedType; }
		}
		public override bool HasDeclaredType
		{
			get { return false; }
		}
		public override CodeTypeDeclaration DeclaredType
		{
			get { return null; }
		}

		public override Assembly Assembly
		{
			// The assembly that defines the wrapped type.
			get { return reflectedType.Assembly; }
		}
	}
}
