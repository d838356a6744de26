/*
 * Answers type questions for a type that exists only as a CodeDOM declaration, reading flags,
 * members and delegate signatures straight from the wrapped CodeTypeDeclaration. Member lookups
 * scan the declaration's own members in order and compare names ordinally. They check argument
 * types through the caller's resolver in HasSameTypes and wrap the first hit in a
 * DeclaredTypeMemberInfo named after this type's FullName. The base type can be supplied at
 * construction or later through the setter; otherwise it is filled in lazily from the
 * declaration's kind and cached. Array shape is stored, not derived: only the second constructor
 * sets an element type and rank.
 */
using System;
using System.Reflection;
using System.CodeDom;

namespace Microsoft.Msil
{
	/// <summary>
	/// Information about types declared in source.  CodeDOM is used to track the
	/// user-defined declarations
	/// </summary>

	public class DeclaredTypeInfo : TypeInfo
	{
		/// <summary>
		/// Replaced in both public constructors; the default instance only backs the private
		/// constructor.
		/// </summary>
		private	CodeTypeDeclaration declaredType		= new CodeTypeDeclaration();
		/// <summary>
		/// FullName prefers this over the declaration's Name whenever it is non-empty.
		/// </summary>
		private string declaredTypeFullName				= string.Empty;
		/// <summary>
		/// Null until set by a constructor or the setter, or filled lazily by BaseTypeInfo's
		/// getter.
		/// </summary>
		private	TypeInfo baseType						= null;
		private	TypeInfo elementType					= null;
		/// <summary>
		/// Zero means not an array; IsArray also requires elementType to be set.
		/// </summary>
		private int arrayRank							= 0;

		private DeclaredTypeInfo()
		{
		}

		public DeclaredTypeInfo(CodeTypeDeclaration typeDeclaration, string fullName)
		{
			if (typeDeclaration == null) throw new ArgumentNullException("typeDeclaration");
			this.declaredType = typeDeclaration;
			this.declaredTypeFullName = fullName;
		}

		/// <summary>
		/// Describes an array-like type. The three references must be non-null, but rank is taken
		/// as given, so a rank of 0 yields IsArray false even with an element type.
		/// </summary>
		public DeclaredTypeInfo(CodeTypeDeclaration typeDeclaration, string fullName, TypeInfo baseTypeInfo, TypeInfo element, int rank)
		{
			if (typeDeclaration == null) throw new ArgumentNullException("typeDeclaration");
			if (element == null) throw new ArgumentNullException("element");
			if (baseTypeInfo == null) throw new ArgumentNullException("baseTypeInfo");
			this.elementType = element;
			this.arrayRank = rank;
			this.baseType = baseTypeInfo;
			this.declaredType = typeDeclaration;
			this.declaredTypeFullName = fullName;
		}

		#region >> Properties

		public override bool IsArray
		{
			// Both parts matter: the first constructor leaves elementType null and rank 0, so such
			// an instance is never an array.
			get	{ return elementType != null && arrayRank > 0; }
		}

		public override TypeInfo BaseTypeInfo
		{
			get	
			{
				if (baseType != null)
				{
					return baseType;
				}
				else
				{
					// Defaults follow the declaration kind: an enum gets System.Enum, a struct
					// System.ValueType and a class System.Object. The result is cached in
					// baseType, so later reads skip this chain.
					if (declaredType.IsEnum)
					{
						baseType = new ReflectedTypeInfo(typeof(System.Enum));
					}
					else if (declaredType.IsStruct)
					{
						baseType = new ReflectedTypeInfo(typeof(System.ValueType));
					}
					else if (declaredType.IsClass)
					{
						baseType = new ReflectedTypeInfo(typeof(Object));
					}
					// If none of the three kinds applies, baseType stays null, null is returned,
					// and the chain runs again on the next read.
					return baseType;
				}
			}
			set
			{
				// Work as expected
				baseType = value;
			}
		}

		
		public override TypeInfo ElementTypeInfo
		{
			get { return elementType; }
		}

		
		public override bool IsDelegate
		{
			// Decided by the declaration's runtime class, not by any flag on it.
			get	{ return declaredType is CodeTypeDelegate;	}
		}

		
		public override CodeTypeReference[] GetDelegateParameters()
		{
			CodeTypeReference[] parameters = new CodeTypeReference[0];
			if (IsDelegate)
			{
				CodeTypeDelegate del = declaredType as CodeTypeDelegate;
				// Only the parameter types are copied; the names and directions of the delegate's
				// parameters are dropped. Non-delegates get the empty array from above, never
				// null.
				parameters = new CodeTypeReference[del.Parameters.Count];
				int i=0;
				foreach (CodeParameterDeclarationExpression param in del.Parameters)
				{
					parameters[i++] = param.Type;
				}
			}
			return parameters;
		}


		/// <summary>
		/// Returns null for a non-delegate declaration.
		/// </summary>
		public override CodeTypeReference GetDelegateReturnType()
		{
			if (IsDelegate)
			{
				return ((CodeTypeDelegate)declaredType).ReturnType;
			}
			return null;
		}		

		
		public override int ArrayRank
		{
			get	{ return arrayRank; }
		}

		
		public override string FullName
		{
			// Example: a declaration named "Foo" built with fullName "NS.Foo" reports "NS.Foo";
			// built with an empty string it reports "Foo".
			get { return declaredTypeFullName.Length > 0 ? declaredTypeFullName : declaredType.Name; }
		}

		
		public override bool IsInterface
		{
			get	{ return declaredType.IsInterface; }
		}

		
		public override bool IsEnum
		{
			get	{ return declaredType.IsEnum; }
		}

		
		public override bool IsValueType
		{
			// Only enums and structs count; a declaration with neither flag is treated as a
			// reference type.
			get	{ return declaredType.IsEnum || declaredType.IsStruct; }
		}


		public override int GetHashCode()
		{
			// Hashes the full name, which is what Equals compares.
			return FullName.GetHashCode();
		}
		public override bool Equals(object rhs)
		{
			// The runtime types must match exactly, so through this overload a DeclaredTypeInfo
			// never equals a ReflectedTypeInfo, even when the names agree.
			if (rhs==null || GetType() != rhs.GetType())
				return false;
			return Equals((DeclaredTypeInfo)rhs);
		}
		public bool Equals(TypeInfo rhs)
		{
			// Through this overload any TypeInfo with the same name is equal, compared ordinally
			// and so case-sensitively.
			return (String.CompareOrdinal(rhs.FullName, FullName) == 0);
		}

		/// <summary>
		/// Checks an argument list against declared parameters, resolving each parameter's
		/// CodeTypeReference to a TypeInfo with the caller's resolver.
		/// </summary>
		private bool HasSameTypes(TypeResolver resolver, CodeParameterDeclarationExpressionCollection parameters, TypeInfo[] expressions)
		{
			// The counts must match first; there are no optional-parameter or params-array rules
			// here.
			if (parameters.Count != expressions.Length)
				return false;
			
			for (int i=0;i<expressions.Length;i++)
			{
				TypeInfo paramType = resolver(parameters[i].Type);
				// A null argument (NullTypeInfo) matches any parameter that is not a value type;
				// otherwise the argument's own Equals decides. Example: parameters (string, int)
				// against arguments (NullTypeInfo, int) skip the first check and compare only the
				// second.
				if (paramType.IsValueType || !expressions[i].IsNullType)
				{
					if (!expressions[i].Equals(paramType))
						return false;
				}
			}
			return true;
		}


		#endregion

		#region >> Methods/MemberInfo

		public override TypeMemberInfo GetMethod(TypeResolver resolver, string methodName, TypeInfo[] parameters)
		{
			if (parameters==null)
				parameters = new TypeInfo[0];

			foreach (CodeTypeMember member in declaredType.Members)
			{
				// The first member in declaration order that matches name, kind and argument types
				// wins.
				if (String.CompareOrdinal(methodName, member.Name)==0 &&
					member is CodeMemberMethod && HasSameTypes(resolver, ((CodeMemberMethod)member).Parameters, parameters))
				{
					// Example: method Bar on "NS.Foo" gets the member name "NS.Foo.Bar".
					return new DeclaredTypeMemberInfo(this, member, this.FullName + "." + member.Name);
				}
				
			}
			return null;
		}

		public override TypeMemberInfo GetTypeConstructor(TypeResolver resolver, TypeInfo[] parameters)
		{
			return GetConstructorWork(resolver, parameters, true);
		}

		public override TypeMemberInfo GetConstructor(TypeResolver resolver, TypeInfo[] parameters)
		{
			return GetConstructorWork(resolver, parameters, false);
		}

		/// <summary>
		/// Shared by GetConstructor and GetTypeConstructor; isStatic picks which CodeDOM
		/// constructor class is matched.
		/// </summary>
		private TypeMemberInfo GetConstructorWork(TypeResolver resolver, TypeInfo[] parameters, bool isStatic)
		{
			if (parameters==null)
				parameters = new TypeInfo[0];

			foreach (CodeTypeMember member in declaredType.Members)
			{
				CodeMemberMethod mmethod = 
					isStatic ?
					member as CodeTypeConstructor :
					member as CodeConstructor;

				// All constructors have the same name, so this just needs type validation
				if (mmethod != null && HasSameTypes(resolver, mmethod.Parameters, parameters))
				{
					// Constructor names become "NS.Foo..ctor" or "NS.Foo..cctor", the extra dot
					// coming from the separator.
					return new DeclaredTypeMemberInfo(this, member, this.FullName + "." + (isStatic ? ".cctor" : ".ctor"));
				}
			}
			// When nothing matches, a fresh parameterless constructor object is wrapped instead,
			// so this method never returns null. The new object is not added to the declaration's
			// Members.
			CodeTypeMember ctor = 
				isStatic ?
				new CodeTypeConstructor( ) :
				new CodeConstructor( );

			return new DeclaredTypeMemberInfo(this, ctor, this.FullName + "." + (isStatic ? ".cctor" : ".ctor"));
		}

		/// <summary>
		/// Matches by name and kind only; parameters are not examined, and the first match in
		/// declaration order is returned.
		/// </summary>
		public override TypeMemberInfo GetProperty(string propertyName)
		{
			foreach (CodeTypeMember member in declaredType.Members)
			{
				if (String.CompareOrdinal(propertyName, member.Name)==0 &&
					member is CodeMemberProperty)
				{
					return new DeclaredTypeMemberInfo(this, member, this.FullName + "." + member.Name);
				}
			}

			return null;
		}

		public override TypeMemberInfo GetIndexerProperty(TypeResolver resolver, TypeInfo[] parameters)
		{
			if (parameters==null)
				parameters = new TypeInfo[0];

			foreach (CodeTypeMember member in declaredType.Members)
			{
				CodeMemberProperty property = member as CodeMemberProperty;
				
				// An indexer here is a property named "Item" with at least one parameter; a
				// parameterless property named "Item" is skipped.
				if (property != null &&
					property.Parameters.Count > 0 &&
					String.CompareOrdinal("Item", member.Name)==0 &&
					HasSameTypes(resolver, property.Parameters, parameters))
				{
					return new DeclaredTypeMemberInfo(this, member, this.FullName + "." + member.Name);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when no field has exactly this name.
		/// </summary>
		public override TypeMemberInfo GetField(string fieldName)
		{
			foreach (CodeTypeMember member in declaredType.Members)
			{
				if (String.CompareOrdinal(fieldName, member.Name)==0 &&
					member is CodeMemberField)
				{
					return new DeclaredTypeMemberInfo(this, member, this.FullName + "." + member.Name);
				}
			}
			
			return null;
		}

		public override TypeMemberInfo GetEvent(string eventName)
		{
			foreach (CodeTypeMember member in declaredType.Members)
			{
				if (member is CodeMemberEvent &&
					String.CompareOrdinal(eventName, member.Name)==0)
				{
					return new DeclaredTypeMemberInfo(this, member, this.FullName + "." + member.Name);
				}
			}
			return null;
		}
	
		/// <summary>
		/// Returns the declaration's own collection, so a caller's changes to it show up in the
		/// declaration.
		/// </summary>
		public override CodeTypeParameterCollection GetTypeParameters()
		{
			return this.declaredType.TypeParameters;
		}

		#endregion

		/// <summary>
		/// Declared types have no runtime Type or Assembly, so these members report false and null;
		/// DeclaredType is the source of detail instead.
		/// </summary>
		public override bool HasReflectedType
		{
			get { return false; }
		}
		public override Type ReflectedType
		{
			get { return null; }
		}
		public override bool HasDeclaredType
		{
			get { return true; }
		}
		public override CodeTypeDeclaration DeclaredType
		{
			get { return declaredType; }
		}
		public override Assembly Assembly
		{
			get { return null; }
		}

	}
}
