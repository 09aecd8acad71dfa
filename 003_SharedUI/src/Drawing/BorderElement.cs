/*
 * A drawing element that fills its background through ElementBase and then paints four edge strips
 * whose widths come from BorderThickness. Its automatic content size is only its Padding.
 */
using Android.Graphics;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace SharedUI.Drawing
{
	/// <summary>
	/// 背景と枠線 (辺ごとの太さ) を持つ要素。Padding は内側の余白
	/// </summary>
	public class BorderElement : ElementBase
	{
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(BorderElement), default(Thickness));
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(BorderElement), Color.Black);
		public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create("BorderThickness", typeof(Thickness), typeof(BorderElement), default(Thickness));

		public BorderElement(DesignPaint design, GridElement parent)
			: base(design, parent)
		{
		}

		public Thickness Padding
		{
			get { return (Thickness)GetValue(PaddingProperty); }
			set { SetValue(PaddingProperty, value); }
		}

		public Color BorderColor
		{
			get { return (Color)GetValue(BorderColorProperty); }
			set { SetValue(BorderColorProperty, value); }
		}

		public Thickness BorderThickness
		{
			get { return (Thickness)GetValue(BorderThicknessProperty); }
			set { SetValue(BorderThicknessProperty, value); }
		}

		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			// Padding insets nothing else here; it only sets the automatic size, and
			// GetSizeRequest adds Margin on top of it.
			return Padding.Size();
		}

		protected override void DrawForeground(Canvas c)
		{
			// Bounds already excludes Margin, so the border is drawn inside the margin.
			var b = Bounds;
			var t = BorderThickness;

			// The strips lie inside Bounds and overlap at the corners, and a zero side gives an
			// empty strip. Example: Bounds 100x40 with thickness 1 on every side paints x 0–1, y
			// 0–1, x 99–100 and y 39–40. A transparent BorderColor draws nothing.
			FillRect(c, new Rectangle(b.Left, b.Top, t.Left, b.Height), BorderColor);
			FillRect(c, new Rectangle(b.Left, b.Top, b.Width, t.Top), BorderColor);
			FillRect(c, new Rectangle(b.Right - t.Right, b.Top, t.Right, b.Height), BorderColor);
			FillRect(c, new Rectangle(b.Left, b.Bottom - t.Bottom, b.Width, t.Bottom), BorderColor);
		}
	}
}
