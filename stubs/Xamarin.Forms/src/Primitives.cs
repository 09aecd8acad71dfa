// 代役 (stand-in): Xamarin.Forms の値型と列挙 (Color, Thickness, Rectangle, Size, GridLength, LayoutOptions, Font …)。
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
	public enum TargetIdiom { Phone, Tablet }
	public enum Aspect { AspectFit, AspectFill }
	public enum GridUnitType { Absolute, Star, Auto }
	public enum LayoutAlignment { Start, Center, End, Fill }
	public enum StackOrientation { Vertical, Horizontal }
	public enum TextAlignment { Start, Center, End }
	public enum ListViewCachingStrategy { RecycleElement }
	public enum ToolbarItemOrder { Default }
	public enum DependencyFetchTarget { GlobalInstance, NewInstance }
	public enum NamedSize { Default, Micro, Small, Medium, Large }
	[Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

	/// <summary>色 (各成分 0〜1)。</summary>
	public struct Color
	{
		/// <summary>
		/// Components are stored as given here, whereas Xamarin.Forms clamps each one to the range
		/// 0 to 1.
		/// </summary>
		public Color(double r, double g, double b, double a = 1)
		{
			R = r; G = g; B = b; A = a;
		}

		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }

		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color White = new Color(1, 1, 1);
		public static readonly Color Gray = FromRgb(128, 128, 128);
		public static readonly Color Red = new Color(1, 0, 0);
		public static readonly Color Transparent = new Color(1, 1, 1, 0);
		/// <summary>端末のアクセント色 (Android の Holo の青)。</summary>
		public static Color Accent => FromRgb(51, 181, 229);

		public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

		public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

		static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

		/// <summary>#RGB, #ARGB, #RRGGBB, #AARRGGBB。</summary>
		public static Color FromHex(string hex)
		{
			var h = hex.TrimStart('#');
			if (h.Length <= 4) h = string.Concat(Array.ConvertAll(h.ToCharArray(), c => new string(c, 2)));
			var v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			var a = h.Length == 8 ? (int)(v >> 24) : 255;
			return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, a);
		}

		public override string ToString() => FormattableString.Invariant($"[Color: A={A}, R={R}, G={G}, B={B}]");
	}

	public struct Thickness
	{
		public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
		public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public double HorizontalThickness => Left + Right;
		public double VerticalThickness => Top + Bottom;
	}

	public struct Size
	{
		public Size(double width, double height) { Width = width; Height = height; }
		public double Width { get; set; }
		public double Height { get; set; }
		public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Size a, Size b) => !(a == b);
		public override bool Equals(object obj) => obj is Size s && s == this;
		public override int GetHashCode() => HashCode.Combine(Width, Height);
	}

	public record struct Point(double X, double Y);

	public struct SizeRequest
	{
		public SizeRequest(Size request) { Request = request; }
		public Size Request { get; set; }
	}

	public struct Rectangle
	{
		public Rectangle(double x, double y, double width, double height)
		{
			X = x; Y = y; Width = width; Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public double Left => X;
		public double Top => Y;
		public double Right => X + Width;
		public double Bottom => Y + Height;
		public static Rectangle Zero => new Rectangle();
		public bool IsEmpty => Width <= 0 || Height <= 0;

		public Rectangle Offset(double dx, double dy) => new Rectangle(X + dx, Y + dy, Width, Height);
		public bool Contains(double x, double y) => x >= X && x < Right && y >= Y && y < Bottom;

		public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
		public override bool Equals(object obj) => obj is Rectangle r && r == this;
		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
	}

	public struct GridLength
	{
		public GridLength(double value) : this(value, GridUnitType.Absolute) { }
		/// <summary>
		/// A negative or NaN value, or an undefined unit, is kept as is here, whereas Xamarin.Forms
		/// throws ArgumentException for them.
		/// </summary>
		public GridLength(double value, GridUnitType type)
		{
			Value = value; GridUnitType = type;
		}

		public double Value { get; }
		public GridUnitType GridUnitType { get; }
		public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
		public bool IsAuto => GridUnitType == GridUnitType.Auto;
		public bool IsStar => GridUnitType == GridUnitType.Star;
		public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
		public static GridLength Star => new GridLength(1, GridUnitType.Star);
	}

	public struct LayoutOptions
	{
		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			Alignment = alignment; Expands = expands;
		}

		public LayoutAlignment Alignment { get; }
		public bool Expands { get; }

		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
	}

	/// <summary>フォント (大きさだけを持つ)。</summary>
	public struct Font
	{
		public double FontSize { get; private set; }

		public static Font SystemFontOfSize(double size) => new Font { FontSize = size };

		/// <summary>名前付きの大きさ (Android の値)。</summary>
		public static Font SystemFontOfSize(NamedSize size) => SystemFontOfSize(new[] { 14.0, 10, 14, 17, 22 }[(int)size]);
	}
}
