/*
 * Uses xUnit facts to check that ReflectedTypeInfo and DeclaredTypeInfo answer the same TypeInfo
 * questions for a runtime type and for a CodeDOM declaration. The questions cover the type's shape
 * and base type, member lookup by name or by argument TypeInfos, details of found members,
 * delegate signatures, equality as hash keys, and the exceptions thrown on wrong use. The nested
 * Widget class and DeclareWidget describe matching members, so reflected and declared facts can
 * look up the same names. Resolve is passed to each lookup that takes argument types.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Msil;
using Xunit;

namespace Microsoft.Msil.Tests
{
	/// <summary>
	/// One test a job of the library, then the rules and error paths the jobs rest on.
	/// </summary>
	public class TypeInfoTests
	{
		/// <summary>
		/// Runtime counterpart of DeclareWidget. It adds a static constructor, a static event and a
		/// private static property, which the reflected facts need and the declaration lacks.
		/// </summary>
		public class Widget
		{
			public static int Count = 3;
			public readonly string Label = "w";
			static Widget()
			{
			}
			public Widget(int size)
			{
			}
			public string Scale(string label, int factor)
			{
				return label;
			}
			public string Name { get { return Label; } }
			public string this[int index] { get { return Label; } }
			public event EventHandler Changed { add { } remove { } }
			public static event EventHandler Reset { add { } remove { } }
			private static int Serial { get { return 0; } }
		}

		private static readonly TypeInfo IntInfo = new ReflectedTypeInfo(typeof(int));
		private static readonly TypeInfo StringInfo = new ReflectedTypeInfo(typeof(string));

		/// <summary>
		/// The caller's part: declared references resolve to runtime types by name.
		/// </summary>
		private static TypeInfo Resolve(CodeTypeReference typeReference)
		{
			return new ReflectedTypeInfo(Type.GetType(typeReference.BaseType, true));
		}

		/// <summary>
		/// Scale's second parameter is ref, while the facts match it with a plain IntInfo. Limit is
		/// declared Const and has no initializer, so it can be set against the static Count.
		/// </summary>
		private static CodeTypeDeclaration DeclareWidget()
		{
			CodeTypeDeclaration widget = new CodeTypeDeclaration("Widget");
			CodeMemberMethod scale = new CodeMemberMethod();
			scale.Name = "Scale";
			scale.ReturnType = new CodeTypeReference(typeof(string));
			scale.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "label"));
			CodeParameterDeclarationExpression factor = new CodeParameterDeclarationExpression(typeof(int), "factor");
			factor.Direction = FieldDirection.Ref;
			scale.Parameters.Add(factor);
			widget.Members.Add(scale);
			CodeConstructor ctor = new CodeConstructor();
			ctor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "size"));
			widget.Members.Add(ctor);
			CodeMemberField count = new CodeMemberField(typeof(int), "Count");
			count.Attributes = MemberAttributes.Public | MemberAttributes.Static;
			count.InitExpression = new CodePrimitiveExpression(3);
			widget.Members.Add(count);
			CodeMemberField limit = new CodeMemberField(typeof(int), "Limit");
			limit.Attributes = MemberAttributes.Public | MemberAttributes.Const;
			widget.Members.Add(limit);
			CodeMemberProperty name = new CodeMemberProperty();
			name.Name = "Name";
			name.Type = new CodeTypeReference(typeof(string));
			widget.Members.Add(name);
			CodeMemberProperty item = new CodeMemberProperty();
			item.Name = "Item";
			item.Type = new CodeTypeReference(typeof(string));
			item.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
			widget.Members.Add(item);
			CodeMemberEvent changed = new CodeMemberEvent();
			changed.Name = "Changed";
			changed.Type = new CodeTypeReference(typeof(EventHandler));
			widget.Members.Add(changed);
			return widget;
		}

		[Fact]
		public void DescribesRuntimeType()
		{
			// A two-dimensional array gives rank 2, and its element type compares equal to a
			// separately built int TypeInfo.
			TypeInfo grid = new ReflectedTypeInfo(typeof(int[,]));
			Assert.Equal("System.Int32[,]", grid.FullName);
			Assert.True(grid.IsArray);
			Assert.Equal(2, grid.ArrayRank);
			Assert.Equal(IntInfo, grid.ElementTypeInfo);
			Assert.Equal(typeof(int).Assembly, grid.Assembly);
			Assert.True(new ReflectedTypeInfo(typeof(IDisposable)).IsInterface);
			Assert.True(new ReflectedTypeInfo(typeof(DayOfWeek)).IsEnum);
			Assert.True(IntInfo.IsValueType);
			Assert.True(new ReflectedTypeInfo(typeof(EventHandler)).IsDelegate);
			// The base of int is System.ValueType. Object and interfaces have no base, so the
			// result is null.
			Assert.Equal(new ReflectedTypeInfo(typeof(ValueType)), IntInfo.BaseTypeInfo);
			Assert.Null(new ReflectedTypeInfo(typeof(object)).BaseTypeInfo);
			Assert.Null(new ReflectedTypeInfo(typeof(IDisposable)).BaseTypeInfo);
			// A reflected type's base type is fixed by the runtime, so assigning one throws.
			Assert.Throws<InvalidOperationException>(() => IntInfo.BaseTypeInfo = StringInfo);

			CodeTypeParameterCollection closed = new ReflectedTypeInfo(typeof(Dictionary<string, int>)).GetTypeParameters();
			Assert.Equal("System.String", closed[0].Name);
			Assert.Equal("System.Int32", closed[1].Name);
			CodeTypeParameterCollection open = new ReflectedTypeInfo(typeof(Dictionary<,>)).GetTypeParameters();
			Assert.Equal("TKey", open[0].Name);
			Assert.Equal("TValue", open[1].Name);
		}

		[Fact]
		public void DescribesDeclaredType()
		{
			CodeTypeDeclaration list = new CodeTypeDeclaration("List");
			list.TypeParameters.Add("T");
			TypeInfo listInfo = new DeclaredTypeInfo(list, "");
			Assert.Equal("List", listInfo.FullName);
			Assert.Equal("T", listInfo.GetTypeParameters()[0].Name);
			// With no base types declared, a class reports object, an enum reports Enum, a struct
			// reports ValueType and an interface reports null.
			Assert.Equal(new ReflectedTypeInfo(typeof(object)), listInfo.BaseTypeInfo);
			// A declaration has not been compiled, so it has no assembly.
			Assert.Null(listInfo.Assembly);

			CodeTypeDeclaration color = new CodeTypeDeclaration("Color");
			color.IsEnum = true;
			TypeInfo colorInfo = new DeclaredTypeInfo(color, "Paint.Color");
			Assert.Equal("Paint.Color", colorInfo.FullName);
			Assert.True(colorInfo.IsEnum && colorInfo.IsValueType);
			Assert.Equal(new ReflectedTypeInfo(typeof(Enum)), colorInfo.BaseTypeInfo);

			CodeTypeDeclaration point = new CodeTypeDeclaration("Point");
			point.IsStruct = true;
			Assert.Equal(new ReflectedTypeInfo(typeof(ValueType)), new DeclaredTypeInfo(point, "Point").BaseTypeInfo);

			CodeTypeDeclaration shape = new CodeTypeDeclaration("IShape");
			shape.IsInterface = true;
			TypeInfo shapeInfo = new DeclaredTypeInfo(shape, "IShape");
			Assert.True(shapeInfo.IsInterface);
			Assert.Null(shapeInfo.BaseTypeInfo);

			// This overload builds an array type from the declaration, a full name, the base type,
			// the element TypeInfo and the rank. Both TypeInfo arguments must be non-null, as
			// NullArgumentsToConstructorsThrow checks.
			TypeInfo arrayInfo = new DeclaredTypeInfo(point, "Point[]", new ReflectedTypeInfo(typeof(Array)), new DeclaredTypeInfo(point, "Point"), 1);
			Assert.True(arrayInfo.IsArray);
			Assert.Equal(1, arrayInfo.ArrayRank);
			Assert.Equal("Point", arrayInfo.ElementTypeInfo.FullName);
			Assert.Equal(new ReflectedTypeInfo(typeof(Array)), arrayInfo.BaseTypeInfo);
		}

		[Fact]
		public void FindsMembersOnRuntimeType()
		{
			TypeInfo widget = new ReflectedTypeInfo(typeof(Widget));
			Assert.Equal("Scale", widget.GetMethod(Resolve, "Scale", new TypeInfo[] { StringInfo, IntInfo }).Name);
			// The name matches but the arity does not, so the result is null rather than a near
			// match.
			Assert.Null(widget.GetMethod(Resolve, "Scale", new TypeInfo[] { StringInfo }));
			Assert.True(widget.GetConstructor(Resolve, new TypeInfo[] { IntInfo }).IsConstructor);
			// Widget declares only an int constructor, so no parameterless one is found.
			Assert.Null(widget.GetConstructor(Resolve, null));
			// The static constructor is looked up apart from instance constructors.
			Assert.True(widget.GetTypeConstructor(Resolve, null).IsStatic);
			Assert.True(widget.GetField("Count").IsField);
			Assert.True(widget.GetProperty("Name").IsProperty);
			// The indexer is found by its argument types alone and has the single int parameter.
			Assert.Single(widget.GetIndexerProperty(Resolve, new TypeInfo[] { IntInfo }).GetParameterTypes());
			Assert.True(widget.GetEvent("Changed").IsEvent);
			Assert.Null(widget.GetIndexerProperty(Resolve, null));
			Assert.Null(widget.GetField("Missing"));
			Assert.Null(widget.GetProperty("Missing"));
			Assert.Null(widget.GetEvent("Missing"));
		}

		[Fact]
		public void FindsMembersOnDeclaredTypeThroughResolver()
		{
			TypeInfo widget = new DeclaredTypeInfo(DeclareWidget(), "Shop.Widget");
			Assert.Equal("Shop.Widget.Scale", widget.GetMethod(Resolve, "Scale", new TypeInfo[] { StringInfo, IntInfo }).FullName);
			// Scale takes (string, ref int). Passing int for the string parameter fails the match.
			Assert.Null(widget.GetMethod(Resolve, "Scale", new TypeInfo[] { IntInfo, IntInfo }));
			Assert.Single(widget.GetConstructor(Resolve, new TypeInfo[] { IntInfo }).GetParameterTypes());
			Assert.True(widget.GetTypeConstructor(Resolve, null).IsConstructor);
			Assert.True(widget.GetField("Count").IsField);
			Assert.True(widget.GetProperty("Name").IsProperty);
			Assert.Equal("Item", widget.GetIndexerProperty(Resolve, new TypeInfo[] { IntInfo }).Name);
			Assert.Null(widget.GetIndexerProperty(Resolve, new TypeInfo[] { StringInfo }));
			Assert.True(widget.GetEvent("Changed").IsEvent);
			Assert.Null(widget.GetMethod(Resolve, "Missing", null));
			// Lookups are limited to one member kind. A property name does not match a field, a
			// field name does not match a property, and so on.
			Assert.Null(widget.GetField("Name"));
			Assert.Null(widget.GetProperty("Count"));
			Assert.Null(widget.GetEvent("Name"));
		}

		[Fact]
		public void ReadsFoundMembers()
		{
			TypeInfo reflected = new ReflectedTypeInfo(typeof(Widget));
			TypeMemberInfo scale = reflected.GetMethod(Resolve, "Scale", new TypeInfo[] { StringInfo, IntInfo });
			// A reflected method's FullName uses the runtime's signature text. This differs from
			// the declared form "Shop.Widget.Scale" checked earlier.
			Assert.Equal("System.String Scale(System.String, Int32)", scale.FullName);
			Assert.Same(reflected, scale.DeclaringTypeInfo);
			Assert.True(scale.IsMethod && !scale.IsStatic && !scale.IsSpecialName);
			Assert.Equal("System.String", scale.ReturnType.BaseType);
			Assert.Equal("System.Int32", scale.GetParameterTypes()[1].BaseType);
			// The value is read from the live static field, so Count's initializer 3 is returned.
			Assert.Equal(3, reflected.GetField("Count").GetStaticFieldValue());
			Assert.True(reflected.GetField("Label").IsInitOnly);
			// The compiler-made property accessor can be found as a method and is flagged as a
			// special name.
			Assert.True(reflected.GetMethod(Resolve, "get_Name", null).IsSpecialName);
			Assert.True(reflected.GetEvent("Reset").IsStatic && !reflected.GetEvent("Changed").IsStatic);
			// A private static property is still found and reported as static.
			Assert.True(reflected.GetProperty("Serial").IsStatic);

			CodeTypeDeclaration declaration = DeclareWidget();
			CodeMemberMethod sort = new CodeMemberMethod();
			sort.Name = "Sort";
			sort.Parameters.Add(new CodeParameterDeclarationExpression(typeof(List<int>[]), "lists"));
			declaration.Members.Add(sort);
			TypeInfo declared = new DeclaredTypeInfo(declaration, "Shop.Widget");
			TypeMemberInfo declaredScale = declared.GetMethod(Resolve, "Scale", new TypeInfo[] { StringInfo, IntInfo });
			Assert.Equal("Scale", declaredScale.Name);
			Assert.Same(declared, declaredScale.DeclaringTypeInfo);
			Assert.Equal("System.String", declaredScale.ReturnType.BaseType);
			CodeTypeReference[] parameters = declaredScale.GetParameterTypes();
			// The parameter direction is carried in each copied reference's UserData under
			// "Direction". Plain parameters report In, and Scale's ref int reports Ref.
			Assert.Equal(FieldDirection.In, parameters[0].UserData["Direction"]);
			Assert.Equal(FieldDirection.Ref, parameters[1].UserData["Direction"]);
			TypeMemberInfo count = declared.GetField("Count");
			// A static field with an initializer is not init-only and yields 3. The Const field
			// Limit counts as init-only.
			Assert.True(count.IsStatic && !count.IsInitOnly);
			Assert.Equal(3, count.GetStaticFieldValue());
			Assert.True(declared.GetField("Limit").IsInitOnly);
			// Constructors report System.Void as their return type.
			Assert.Equal("System.Void", declared.GetConstructor(Resolve, new TypeInfo[] { IntInfo }).ReturnType.BaseType);
			// A generic array parameter keeps its one type argument, in the copy and the declaration.
			Assert.Single(declared.GetMethod(Resolve, "Sort", new TypeInfo[] { TypeInfo.NullTypeInfo }).GetParameterTypes()[0].TypeArguments);
			// The parameter in the declaration still has its one type argument after the lookup.
			Assert.Single(sort.Parameters[0].Type.TypeArguments);
		}

		[Fact]
		public void ReadsDelegateSignatures()
		{
			TypeInfo comparison = new ReflectedTypeInfo(typeof(Comparison<string>));
			// A delegate's signature is taken from its invoke shape: Comparison<string> gives two
			// string parameters and an int return.
			Assert.Equal(2, comparison.GetDelegateParameters().Length);
			Assert.Equal("System.String", comparison.GetDelegateParameters()[0].BaseType);
			Assert.Equal("System.Int32", comparison.GetDelegateReturnType().BaseType);
			// For a non-delegate type, the parameters come back as an empty array and the return
			// type as null.
			Assert.Empty(IntInfo.GetDelegateParameters());
			Assert.Null(IntInfo.GetDelegateReturnType());

			CodeTypeDelegate handler = new CodeTypeDelegate("Handler");
			handler.ReturnType = new CodeTypeReference(typeof(bool));
			handler.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "text"));
			// A CodeTypeDelegate is recognized as a delegate, and its Parameters and ReturnType
			// supply the signature.
			TypeInfo handlerInfo = new DeclaredTypeInfo(handler, "Handler");
			Assert.True(handlerInfo.IsDelegate);
			Assert.Equal("System.String", handlerInfo.GetDelegateParameters()[0].BaseType);
			Assert.Equal("System.Boolean", handlerInfo.GetDelegateReturnType().BaseType);
		}

		[Fact]
		public void MarksNullLiteralAndDirection()
		{
			// NullTypeInfo stands for the null literal as an argument. No ordinary type, not even
			// object, is marked this way.
			Assert.True(TypeInfo.NullTypeInfo.IsNullType);
			Assert.False(new ReflectedTypeInfo(typeof(object)).IsNullType);
			TypeInfo argument = new ReflectedTypeInfo(typeof(int));
			// Direction defaults to In and can be set, which allows an argument to be passed as
			// Out or Ref in a lookup.
			Assert.Equal(FieldDirection.In, argument.Direction);
			argument.Direction = FieldDirection.Out;
			Assert.Equal(FieldDirection.Out, argument.Direction);
		}

		[Fact]
		public void ComparesTypesAsHashKeys()
		{
			Hashtable reflected = new Hashtable();
			reflected[new ReflectedTypeInfo(typeof(string))] = "string";
			// Equality and hashing follow the described type, so two separate string TypeInfos
			// find the same Hashtable entry, while string and int differ.
			Assert.Equal("string", reflected[StringInfo]);
			Assert.NotEqual(StringInfo, IntInfo);

			// Two declarations of one partial class share a full name.
			Dictionary<TypeInfo, string> declared = new Dictionary<TypeInfo, string>();
			declared[new DeclaredTypeInfo(new CodeTypeDeclaration("Widget"), "Shop.Widget")] = "widget";
			Assert.True(declared.ContainsKey(new DeclaredTypeInfo(new CodeTypeDeclaration("Widget"), "Shop.Widget")));
			// Declared types compare by full name, so a different namespace gives a different key
			// even for the same declaration name.
			Assert.False(declared.ContainsKey(new DeclaredTypeInfo(new CodeTypeDeclaration("Widget"), "Shop.Other")));
		}

		[Fact]
		public void NullLiteralMatchesReferenceParametersOnly()
		{
			TypeInfo widget = new DeclaredTypeInfo(DeclareWidget(), "Shop.Widget");
			Assert.NotNull(widget.GetMethod(Resolve, "Scale", new TypeInfo[] { TypeInfo.NullTypeInfo, IntInfo }));
			Assert.Null(widget.GetMethod(Resolve, "Scale", new TypeInfo[] { StringInfo, TypeInfo.NullTypeInfo }));
			Assert.Null(widget.GetMethod(Resolve, "Scale", new TypeInfo[] { StringInfo, IntInfo, IntInfo }));
		}

		[Fact]
		public void DeclaredConstructorsKeepStaticAndInstanceApart()
		{
			CodeTypeDeclaration declaration = new CodeTypeDeclaration("Widget");
			CodeTypeConstructor cctor = new CodeTypeConstructor();
			declaration.Members.Add(cctor);
			TypeInfo widget = new DeclaredTypeInfo(declaration, "Shop.Widget");
			// Only a static constructor is declared, yet an instance constructor with no
			// parameters is still returned. It is a separate object from the declared static
			// constructor.
			TypeMemberInfo instance = widget.GetConstructor(Resolve, null);
			Assert.Equal("Shop.Widget..ctor", instance.FullName);
			Assert.NotSame(cctor, instance);
			Assert.Empty(instance.GetParameterTypes());
			Assert.Equal("Shop.Widget..cctor", widget.GetTypeConstructor(Resolve, null).FullName);
			// The type constructor is returned with no parameters even though an int argument is
			// passed.
			Assert.Empty(widget.GetTypeConstructor(Resolve, new TypeInfo[] { IntInfo }).GetParameterTypes());
		}

		[Fact]
		public void WrongKindOfMemberThrows()
		{
			TypeInfo reflected = new ReflectedTypeInfo(typeof(Widget));
			// A field has no parameters to report, and Label is not static, so both calls throw.
			Assert.Throws<InvalidOperationException>(() => reflected.GetField("Label").GetParameterTypes());
			Assert.Throws<InvalidOperationException>(() => reflected.GetField("Label").GetStaticFieldValue());
			TypeInfo declared = new DeclaredTypeInfo(DeclareWidget(), "Shop.Widget");
			// The declared facts throw in the same way for an event's parameters, for the Const
			// field Limit's value and for a property's value.
			Assert.Throws<InvalidOperationException>(() => declared.GetEvent("Changed").GetParameterTypes());
			Assert.Throws<InvalidOperationException>(() => declared.GetField("Limit").GetStaticFieldValue());
			Assert.Throws<InvalidOperationException>(() => declared.GetProperty("Name").GetStaticFieldValue());
		}

		[Fact]
		public void NullArgumentsToConstructorsThrow()
		{
			CodeTypeDeclaration declaration = new CodeTypeDeclaration("Widget");
			Assert.Throws<ArgumentNullException>(() => new ReflectedTypeInfo(null));
			Assert.Throws<ArgumentNullException>(() => new DeclaredTypeInfo(null, "Widget"));
			Assert.Throws<ArgumentNullException>(() => new DeclaredTypeInfo(declaration, "Widget[]", IntInfo, null, 1));
			Assert.Throws<ArgumentNullException>(() => new DeclaredTypeInfo(declaration, "Widget[]", null, IntInfo, 1));
			Assert.Throws<ArgumentNullException>(() => new ReflectedTypeMemberInfo(IntInfo, null));
			Assert.Throws<ArgumentNullException>(() => new DeclaredTypeMemberInfo(null, new CodeMemberField(), "Widget.Field"));
		}
	}
}
