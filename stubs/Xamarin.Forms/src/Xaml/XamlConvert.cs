// 代役 (stand-in): Xamarin.Forms の型変換 (XAML の属性の文字列、バインディングの値を、プロパティの型へ)。
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
	static class XamlConvert
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>
		/// Conversions come from a fixed list in FromString, not from the [TypeConverter] that
		/// Xamarin.Forms types declare. A string for an unlisted type is tried as a static member
		/// of that type, then Convert.ChangeType.
		/// </summary>
		public static object To(object value, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			if (value is string s) return FromString(s, type);
			if (type == typeof(string)) return Convert.ToString(value, Inv);
			if (type.IsEnum) return Enum.ToObject(type, value);
			return Convert.ChangeType(value, type, Inv);
		}

		/// <summary>enum、数値、bool、Thickness、Color、LayoutOptions、GridLength、ImageSource、同じ型の静的メンバー名。</summary>
		public static object FromString(string s, Type type)
		{
			if (type == typeof(string) || type == typeof(object)) return s;
			s = s.Trim();
			if (type.IsEnum) return Enum.Parse(type, s, true);
			if (type == typeof(Thickness))
			{
				var n = s.Split(',').Select(p => double.Parse(p, Inv)).ToArray();
				return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
			}
			if (type == typeof(Color) && s.StartsWith("#")) return Color.FromHex(s);
			if (type == typeof(GridLength))
			{
				if (s == "Auto") return GridLength.Auto;
				if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], Inv), GridUnitType.Star);
				return new GridLength(double.Parse(s, Inv));
			}
			if (type == typeof(ImageSource)) return ImageSource.FromFile(s);
			var member = (MemberInfo)type.GetField(s, BindingFlags.Public | BindingFlags.Static) ?? type.GetProperty(s, BindingFlags.Public | BindingFlags.Static);
			if (member != null) return StaticValue(member);
			return Convert.ChangeType(s, type, Inv);
		}

		public static object StaticValue(MemberInfo member) => member is FieldInfo f ? f.GetValue(null) : ((PropertyInfo)member).GetValue(null);

		/// <summary>派生側から探す公開インスタンスプロパティ (new で隠したものは派生側)。</summary>
		public static PropertyInfo Property(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (p != null && p.GetIndexParameters().Length == 0) return p;
			}
			return null;
		}
	}
}
