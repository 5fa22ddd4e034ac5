// Stand-in for Xamarin's Java binding types (Java.Lang, Java.Lang.Reflect): plain .NET objects, reflection through .NET.
using System;
using System.Reflection;

namespace Java.Lang
{
	public interface ICharSequence { }

	public class Object
	{
		internal string str;
		public Class Class => new Class(GetType());
		public static implicit operator Object(string s) => new Object { str = s };
		public override string ToString() => str ?? base.ToString();
	}

	public sealed class Class : Object
	{
		readonly Type type;
		internal Class(Type type) { this.type = type; }

		// As in Java, only the fields the class itself declares.
		public Reflect.Field GetDeclaredField(string name)
		{
			var f = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f == null)
				throw new MissingFieldException("java.lang.NoSuchFieldException: " + name);
			return new Reflect.Field(f);
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		readonly FieldInfo field;
		internal Field(FieldInfo field) { this.field = field; }
		public bool Accessible { get; set; }

		public Java.Lang.Object Get(Java.Lang.Object obj)
		{
			if (!Accessible && !field.IsPublic)
				throw new FieldAccessException("java.lang.IllegalAccessException: " + field.Name);
			// A primitive field's value fails this cast with an InvalidCastException, whereas
			// Java's Field.get returns it boxed.
			return (Java.Lang.Object)field.GetValue(obj);
		}
	}
}
