/*
 * Converts sizes between Xamarin.Forms units and Android pixels using the system display density.
 * It also works out layout rectangles and colours, and turns attribute strings from drawing markup
 * into bindable property values. SetBindingExpression is the markup entry point: an attribute that
 * matches the binding pattern becomes a binding, and any other text is parsed by ParseValue
 * according to the property's return type. The Rect helpers change the Android Rect they are given
 * and return it, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace SharedUI.Drawing
{
	/// <summary>
	/// 描画の拡張メソッド (単位の変換、レイアウトの計算、マークアップの解釈)
	/// </summary>
	public static class DrawingExtentions
	{
		/// <summary>
		/// Matches "{Binding}", "{Binding Name}" and "{Binding Path=Name}", leaving the path group
		/// empty when no path is given. Anything after the path, such as ", Mode=...", makes the
		/// whole match fail.
		/// </summary>
		static readonly Regex s_BindingRegex = new Regex(@"^\{Binding(?:\s+(?:Path\s*=\s*)?(?<path>[^,}\s]+))?\s*\}$");

		/// <summary>
		/// 端末の密度 (Xamarin.Forms の 1 単位あたりのピクセル数)
		/// </summary>
		public static float Density
		{
			// Read from system resources on every call. At density 2, for example, 10 units become
			// 20 pixels and 20 pixels become 10 units.
			get { return Android.Content.Res.Resources.System.DisplayMetrics.Density; }
		}

		#region 単位の変換:

		public static float ToPlatform(this float value)
		{
			return value * Density;
		}

		public static float ToPlatform(this double value)
		{
			return (float)(value * Density);
		}

		public static Rectangle ToPlatform(this Rectangle r)
		{
			var d = Density;
			return new Rectangle(r.X * d, r.Y * d, r.Width * d, r.Height * d);
		}

		public static double ToXamarinForms(this float value)
		{
			return value / Density;
		}

		public static double ToXamarinForms(this double value)
		{
			return value / Density;
		}

		public static Size ToXamarinForms(this Size s)
		{
			return new Size(s.Width / Density, s.Height / Density);
		}

		/// <summary>
		/// rect にピクセル単位の矩形を整数に丸めて設定し、rect を返す
		/// </summary>
		public static Rect SetRect(this Rect rect, Rectangle r)
		{
			// Each edge is rounded on its own with Math.Round, which rounds halves to even, so 2.5
			// becomes 2 and 3.5 becomes 4.
			rect.Set((int)Math.Round(r.Left), (int)Math.Round(r.Top), (int)Math.Round(r.Right), (int)Math.Round(r.Bottom));
			return rect;
		}

		/// <summary>
		/// rect に左・上・右・下 (ピクセル) を設定し、rect を返す
		/// </summary>
		public static Rect SetRect(this Rect rect, int left, int top, int right, int bottom)
		{
			rect.Set(left, top, right, bottom);
			return rect;
		}

		/// <summary>
		/// rect の辺を左・上・右・下それぞれ内側へ寄せ (左の窓枠に隠れる分を除くなど)、rect を返す
		/// </summary>
		public static Rect Inflate(this Rect rect, int left, int top, int right, int bottom)
		{
			// Positive values shrink the rect and negative values grow it: a left of 4 on Left 10
			// gives 14.
			rect.Set(rect.Left + left, rect.Top + top, rect.Right - right, rect.Bottom - bottom);
			return rect;
		}

		#endregion

		#region レイアウトの計算:

		public static Rectangle Deflate(this Rectangle r, Thickness t)
		{
			// Width and height are clamped at zero, so a width of 10 with horizontal thickness 16
			// gives 0 rather than -6.
			return new Rectangle(r.X + t.Left, r.Y + t.Top, Math.Max(0, r.Width - t.HorizontalThickness), Math.Max(0, r.Height - t.VerticalThickness));
		}

		/// <summary>
		/// 幅・高さを少なくとも width・height にする
		/// </summary>
		public static Rectangle ExpandToMax(this Rectangle r, double width, double height)
		{
			return new Rectangle(r.X, r.Y, Math.Max(r.Width, width), Math.Max(r.Height, height));
		}

		/// <summary>
		/// color に other を割合 amount (0〜1) で混ぜた色
		/// </summary>
		public static Color AlphaBlend(this Color color, Color other, double amount)
		{
			// Each channel is interpolated linearly and the alpha of color is kept: R 0 blended
			// toward R 1 at 0.5 gives 0.5.
			return new Color(color.R + (other.R - color.R) * amount, color.G + (other.G - color.G) * amount, color.B + (other.B - color.B) * amount, color.A);
		}

		public static Size Size(this Thickness t)
		{
			return new Size(t.HorizontalThickness, t.VerticalThickness);
		}

		/// <summary>
		/// 幅・高さが指定なし (負または NaN) か
		/// </summary>
		public static bool IsAuto(this double value)
		{
			return double.IsNaN(value) || value < 0;
		}

		public static double MaxOrDefault(this IEnumerable<double> source)
		{
			// DefaultIfEmpty makes an empty sequence yield 0 instead of throwing.
			return source.DefaultIfEmpty().Max();
		}

		public static int MaxOrDefault(this IEnumerable<int> source)
		{
			return source.DefaultIfEmpty().Max();
		}

		/// <summary>
		/// 余白のうち前に置く割合 (Start:0, Center:0.5, End:1)
		/// </summary>
		public static double ToDouble(this LayoutAlignment alignment)
		{
			switch (alignment)
			{
				case LayoutAlignment.Center: return 0.5;
				case LayoutAlignment.End: return 1;
				default: return 0;
			}
		}

		#endregion

		#region マークアップの解釈:

		public static string GetAttrValue(this XElement ele, string name)
		{
			return ele.Attribute(name)?.Value;
		}

		/// <summary>
		/// 属性の値をプロパティに設定する。"{Binding パス}" ならバインディングコンテキストへのバインディングにする
		/// </summary>
		public static void SetBindingExpression(this BindableObject target, BindableProperty property, string expression, XElement ele)
		{
			// Trimming first keeps surrounding spaces from breaking both the regex match and
			// number parsing.
			expression = expression.Trim();

			var match = s_BindingRegex.Match(expression);
			if (match.Success)
			{
				var path = match.Groups["path"].Value;
				// An empty path becomes ".", which binds to the binding context itself.
				target.SetBinding(property, new Binding(path.Length == 0 ? "." : path));
				return;
			}

			object value;
			try
			{
				value = ParseValue(expression, property.ReturnType);
			}
			catch (Exception)
			{
				// Any exception from ParseValue, including NotSupportedException for an unlisted
				// type, is rethrown with the element, the text and the target property's name and
				// type.
				throw new DrawingMarkupException(ele, $"\"{expression}\" は {property.PropertyName} ({property.ReturnType.Name}) の値になりません。");
			}
			target.SetValue(property, value);
		}

		static object ParseValue(string value, Type type)
		{
			var inv = CultureInfo.InvariantCulture;

			if (type == typeof(string)) return value;
			if (type == typeof(double)) return double.Parse(value, inv);
			if (type == typeof(int)) return int.Parse(value, inv);
			if (type == typeof(bool)) return bool.Parse(value);
			if (type.IsEnum) return Enum.Parse(type, value);
			if (type == typeof(FontStyle)) return FontStyle.Parse(value);
			if (type == typeof(ImageSource)) return ImageSource.FromFile(value);
			if (type == typeof(Color))
			{
				// Text starting with "#" is read as hex. Anything else is looked up as a public
				// static field of Color by name, such as "Red". An unknown name gives a null
				// field, and the call on it throws.
				return value.StartsWith("#") ? Color.FromHex(value) : typeof(Color).GetField(value, BindingFlags.Public | BindingFlags.Static).GetValue(null);
			}
			if (type == typeof(GridLength))
			{
				if (value == "Auto") return GridLength.Auto;
				// "*" means one star, "2*" means two stars, and plain numbers are absolute
				// lengths.
				if (value.EndsWith("*")) return new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*'), inv), GridUnitType.Star);
				return new GridLength(double.Parse(value, inv));
			}
			if (type == typeof(Thickness))
			{
				var n = value.Split(',').Select(v => double.Parse(v, inv)).ToArray();
				// "8" sets all four sides, "4,8" sets horizontal 4 and vertical 8, and four
				// numbers set left, top, right and bottom.
				return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
			}
			// Any type not handled above ends here.
			throw new NotSupportedException(type.Name);
		}

		#endregion
	}
}
