/*
 * Draws one line of text from the top-left of Bounds, clipped to Bounds. Text, TextColor and Font
 * are bindable, and Font falls back to Small regular when set to null. Measuring rounds the
 * FontStyle measurement up to whole units. Drawing sets the style, color and font on s_Paint
 * before each call.
 */
using System;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace SharedUI.Drawing
{
	/// <summary>
	/// 1 行の文字列。Bounds の左上から描き、はみ出た所は切る
	/// </summary>
	public class TextElement : ElementBase
	{
		static readonly FontStyle s_DefaultFont = FontStyle.SystemFontOfSize(TormetoNamedSize.Small);

		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextElement), string.Empty);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TextElement), Color.Black);
		/// <summary>
		/// coerceValue turns a null assignment into s_DefaultFont, so MeasureContent and
		/// DrawForeground never get a null Font.
		/// </summary>
		public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(FontStyle), typeof(TextElement), s_DefaultFont, coerceValue: (b, v) => v ?? s_DefaultFont);

		public TextElement(DesignPaint design, GridElement parent)
			: base(design, parent)
		{
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public Color TextColor
		{
			get { return (Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}

		public FontStyle Font
		{
			get { return (FontStyle)GetValue(FontProperty); }
			set { SetValue(FontProperty, value); }
		}

		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			var size = Font.MeasureString(Text);
			// Rounding up means the clip in DrawForeground does not cut a fractional edge: 37.2 x
			// 16.4 becomes 38 x 17.
			return new Size(Math.Ceiling(size.Width), Math.Ceiling(size.Height));
		}

		protected override void DrawForeground(Canvas c)
		{
			if (string.IsNullOrEmpty(Text))
			{
				return;
			}
			var bounds = Bounds.ToPlatform();

			s_Paint.SetStyle(Paint.Style.Fill);
			s_Paint.Color = TextColor.ToAndroid();
			Font.Apply(s_Paint);

			// Save and Restore limit the clip to this element, so later drawing on the same canvas
			// is not clipped.
			c.Save();
			c.ClipRect(s_Rect.SetRect(bounds));
			// DrawText takes a baseline y. Subtracting the negative Ascent moves the baseline down
			// so the tops of the glyphs sit on bounds.Top.
			c.DrawText(Text, (float)bounds.Left, (float)bounds.Top - s_Paint.GetFontMetrics().Ascent, s_Paint);
			c.Restore();
		}
	}
}
