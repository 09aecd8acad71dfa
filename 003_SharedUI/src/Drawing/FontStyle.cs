/*
 * Describes a drawing font as a size plus a fake-bold flag, fixed once built. Instances come from
 * the static factories, from ScaledTo, or from Parse reading a markup Font attribute; named sizes
 * are looked up in s_NamedSizes by the enum's integer value. Apply writes the size, converted with
 * ToPlatform, and the bold flag into an Android Paint, and MeasureString runs Apply on one shared
 * Paint under a lock.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Xamarin.Forms;

namespace SharedUI.Drawing
{
	/// <summary>
	/// 描画に使うフォント (システムフォントの大きさと太字)
	/// </summary>
	public class FontStyle
	{
		/// <summary>
		/// 名前付きの大きさ (Xamarin.Forms の Android と同じ値)。TormetoNamedSize の並び順 (Micro, Small, Medium, Large, Xlarge)
		/// </summary>
		static readonly double[] s_NamedSizes = { 10, 14, 17, 22, 26 };

		/// <summary>
		/// Shared by all instances, so MeasureString locks it while Apply changes its size and bold
		/// state.
		/// </summary>
		static readonly Paint s_MeasurePaint = new Paint { AntiAlias = true };

		FontStyle(double fontSize, bool isBold)
		{
			FontSize = fontSize;
			IsBold = isBold;
		}

		public double FontSize { get; }

		public bool IsBold { get; }

		public static FontStyle SystemFontOfSize(double size)
		{
			return new FontStyle(size, false);
		}

		public static FontStyle SystemFontOfSize(TormetoNamedSize size)
		{
			// The enum value is used directly as the array index; a value outside 0 to 4 throws
			// IndexOutOfRangeException.
			return new FontStyle(s_NamedSizes[(int)size], false);
		}

		public static FontStyle BoldSystemFontOfSize(TormetoNamedSize size)
		{
			return new FontStyle(s_NamedSizes[(int)size], true);
		}

		public FontStyle ScaledTo(double scale)
		{
			return new FontStyle(FontSize * scale, IsBold);
		}

		/// <summary>
		/// 1 行の文字列の大きさ (高さはフォントの上端から下端まで)
		/// </summary>
		public Size MeasureString(string text, GraphicsUnit unit = GraphicsUnit.Forms)
		{
			lock (s_MeasurePaint)
			{
				Apply(s_MeasurePaint);
				var metrics = s_MeasurePaint.GetFontMetrics();
				// Ascent is negative in Android font metrics, so Descent minus Ascent is the full
				// line height. A null text measures as empty: width 0 with the normal height.
				var size = new Size(s_MeasurePaint.MeasureText(text ?? string.Empty), metrics.Descent - metrics.Ascent);
				// Platform returns raw paint units; any other unit is converted with
				// ToXamarinForms.
				return unit == GraphicsUnit.Platform ? size : size.ToXamarinForms();
			}
		}

		internal void Apply(Paint paint)
		{
			paint.TextSize = FontSize.ToPlatform();
			paint.FakeBoldText = IsBold;
		}

		/// <summary>
		/// マークアップの Font 属性 ("Large", "Bold,Medium", "12" など) を解釈する
		/// </summary>
		internal static FontStyle Parse(string value)
		{
			bool isBold = false;
			// Stays Small (14) when the attribute holds only Bold or nothing at all.
			double size = s_NamedSizes[(int)TormetoNamedSize.Small];

			// Parts are trimmed and empty ones dropped, so " Bold , Large" and a trailing comma
			// both parse.
			foreach (var part in value.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
			{
				if (part == "Bold")
				{
					isBold = true;
				}
				else if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
				{
					// A part that is neither Bold nor a number must be an enum name, or Enum.Parse
					// throws. Later sizes overwrite earlier ones: "Bold,Large" gives 22 bold, and
					// "12,Micro" gives 10.
					size = s_NamedSizes[(int)Enum.Parse<TormetoNamedSize>(part)];
				}
			}
			return new FontStyle(size, isBold);
		}
	}
}
