/*
 * Wraps one CodeTypeMember together with the TypeInfo that declared it and a full name built by
 * that type's lookup methods. The member's kind is read from its CodeDOM class and whether it is
 * static from the scope bits of its attributes. Its type is read according to whether it is a
 * field, method, property or event. Parameter lists are handed out as fresh CodeTypeReference
 * copies tagged with each parameter's direction.
 */
using System;
using System.Reflection;
using System.CodeDom;

namespace Microsoft.Msil
{
	/// <summary>
	/// A member for a directly declared type info.
	/// </summary>
	public class DeclaredTypeMemberInfo : TypeMemberInfo
	{
		/// <summary>
		/// Never null once the public constructor has run.
		/// </summary>
		CodeTypeMember typeMember = null;
		/// <summary>
		/// An empty name makes FullName fall back to the member's bare Name.
		/// </summary>
		string typeMemberFullName = string.Empty;
		TypeInfo declaringTypeInfo = null;

		private DeclaredTypeMemberInfo()
		{
		}

		public DeclaredTypeMemberInfo(TypeInfo declaring, CodeTypeMember member, string fullName)
		{
			if (member == null)
				throw new ArgumentNullException("member");
			if (declaring == null)
				throw new ArgumentNullException("declaring");
			this.typeMember = member;
			this.typeMemberFullName = fullName;
			this.declaringTypeInfo = declaring;
		}

		public override TypeInfo DeclaringTypeInfo
		{
			get { return declaringTypeInfo; }
		}

		public override string FullName
		{
			get { return typeMemberFullName.Length > 0 ? typeMemberFullName : typeMember.Name; }
		}

		public override string Name
		{
			get { return typeMember.Name; }
		}

		public override bool IsInitOnly
		{
			// True only when the scope bits equal Const exactly; a static field, or one with no
			// scope bits set, reports false.
			get { return (typeMember.Attributes & MemberAttributes.ScopeMask) == MemberAttributes.Const; }
		}

		public override bool IsStatic
		{
			get 
			{
				// Masking with ScopeMask isolates the scope bits, so access bits do not affect the
				// test: Public | Static masks to Static.
				return (typeMember.Attributes & MemberAttributes.ScopeMask) == MemberAttributes.Static;
			}
		}

		public override bool IsSpecialName
		{
			get 
			{
				return false;
			}
		}

		public override CodeTypeReference ReturnType
		{
			get 
			{
				// Stays null for any member kind not handled below, such as a nested type
				// declaration.
				CodeTypeReference type = null;
				if (typeMember is CodeMemberField)
				{
					type = ((CodeMemberField)typeMember).Type;
				}
				else if (typeMember is CodeMemberMethod)
				{
					// For methods this is the declaration's own return type reference, not a copy.
					type = ((CodeMemberMethod)typeMember).ReturnType;
				}
				else if (typeMember is CodeMemberProperty)
				{
					type = ((CodeMemberProperty)typeMember).Type;
				}
				else if (typeMember is CodeMemberEvent)
				{
					type = ((CodeMemberEvent)typeMember).Type;
				}
				else if (typeMember is CodeConstructor || typeMember is CodeTypeConstructor)
				{
					type = new CodeTypeReference(typeof(void));
				}
				return type;
			}
		}

		public override bool IsMethod
		{
			get { return typeMember is CodeMemberMethod; }
		}

		public override bool IsConstructor
		{
			get { return typeMember is CodeConstructor || typeMember is CodeTypeConstructor; }
		}

		public override bool IsField
		{
			get { return typeMember is CodeMemberField; }
		}

		public override bool IsProperty
		{
			get { return typeMember is CodeMemberProperty; }
		}

		public override bool IsEvent
		{
			get { return typeMember is CodeMemberEvent; }
		}

		private CodeTypeReference CopyCodeTypeReference(CodeTypeReference type)
		{
			// Each caller gets a new reference, so writing Direction into UserData leaves the
			// declaration untouched. TypeArguments are shared, not deep-copied; an array's belong to
			// its element type, which the copy already shares, so only a non-array adds them.
			CodeTypeReference copy = new CodeTypeReference();
			copy.ArrayRank = type.ArrayRank;
			copy.ArrayElementType = type.ArrayElementType;
			copy.BaseType = type.BaseType;
			copy.Options = type.Options;
			if (copy.ArrayElementType == null)
				copy.TypeArguments.AddRange(type.TypeArguments);
			return copy;
		}

		public override CodeTypeReference[] GetParameterTypes()
		{
			// Constructors derive from CodeMemberMethod, which is why the cast below also covers
			// them.
			if (!IsMethod && !IsConstructor && !IsProperty)
				throw new InvalidOperationException("Cannot call GetParameterTypes() on a non-method/constructor/property TypeMemberInfo.");
			
			CodeParameterDeclarationExpressionCollection realParams = 
				(IsMethod || IsConstructor) ?
				((CodeMemberMethod)typeMember).Parameters :
				((CodeMemberProperty)typeMember).Parameters;
			
			CodeTypeReference[] retParams = new CodeTypeReference[realParams.Count];
			for (int i=0;i<realParams.Count;i++)
			{
				retParams[i] = CopyCodeTypeReference(realParams[i].Type);
				// The direction (in, out or ref) travels in UserData under the key "Direction"
				// because CodeTypeReference has no field for it.
				retParams[i].UserData["Direction"] = realParams[i].Direction;
			}
			return retParams;
		}

		public override object GetStaticFieldValue()
		{
			if (IsField)
			{
				CodeMemberField field = typeMember as CodeMemberField;
				// Only literal initializers are read: any field with a CodePrimitiveExpression
				// initializer qualifies, and a field initialized by any other expression, or by
				// none, falls through to the exception.
				if (field.InitExpression is CodePrimitiveExpression)
				{
					return ((CodePrimitiveExpression)field.InitExpression).Value;
				}
			}
			throw new InvalidOperationException("Must call GetStaticFieldValue() on a field with a primitive init-expression.");
		}
	}
}
