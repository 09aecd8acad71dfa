// 代役 (stand-in): Mono.Android の Android.Graphics と Android.Media.ThumbnailUtils。
// Bitmap / BitmapFactory / Canvas / Paint / Path は SkiaSharp に渡すので、描いた画像や保存したファイルは本物。
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int argb)
		{
			A = (byte)(argb >> 24);
			R = (byte)(argb >> 16);
			G = (byte)(argb >> 8);
			B = (byte)argb;
		}

		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color White => new Color(-1);
		public static Color Transparent => new Color(0);

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);

		public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

		public static implicit operator int(Color color) => color.A << 24 | color.R << 16 | color.G << 8 | color.B;

		internal SKColor ToSKColor() => new SKColor(R, G, B, A);
	}

	public class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Native { get; private set; }

		internal Bitmap(SKBitmap native)
		{
			Native = native;
		}

		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get; } = new Config();
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			internal readonly SKEncodedImageFormat Format;

			CompressFormat(SKEncodedImageFormat format)
			{
				Format = format;
			}

			public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
		}

		public int Width => Native.Width;
		public int Height => Native.Height;
		public bool IsRecycled => Native == null;

		/// <summary>透明で埋めた ARGB_8888 の画像を作る。</summary>
		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			// The config argument is ignored; the bitmap always uses SkiaSharp's default 32-bit
			// color type.
			var native = new SKBitmap(width, height);
			native.Erase(SKColors.Transparent);
			return new Bitmap(native);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
			=> new Bitmap(src.Native.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default));

		public bool Compress(CompressFormat format, int quality, Stream stream) => Native.Encode(stream, format.Format, quality);

		public void Recycle()
		{
			Native?.Dispose();
			Native = null;
		}

		protected override void Dispose(bool disposing)
		{
			Recycle();
			base.Dispose(disposing);
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		public static Bitmap DecodeFile(string pathName)
		{
			using (var stream = File.OpenRead(pathName))
			{
				return DecodeStream(stream, null, null);
			}
		}

		/// <summary>
		/// 画像を読む。InJustDecodeBounds なら大きさ (OutWidth/OutHeight) だけを入れて null を返す。
		/// InSampleSize が 2 以上なら縦横をその分の 1 にする。読めない画像は null。
		/// </summary>
		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			// outPadding is never written, unlike Android, which writes padding into it.
			using (var data = SKData.Create(stream))
			using (var codec = data == null ? null : SKCodec.Create(data))
			{
				if (codec == null) return null;
				if (opts != null)
				{
					opts.OutWidth = codec.Info.Width;
					opts.OutHeight = codec.Info.Height;
					if (opts.InJustDecodeBounds) return null;
				}
				var bitmap = SKBitmap.Decode(codec);
				// The whole image is decoded and then divided exactly by the sample, so 3 turns
				// 300x300 into 100x100, floored at 1 pixel. Android instead rounds the sample down
				// to a power of two, so there 3 would act as 2.
				var sample = Math.Max(1, opts?.InSampleSize ?? 1);
				if (bitmap == null || sample == 1) return bitmap == null ? null : new Bitmap(bitmap);
				using (bitmap)
				{
					var info = new SKImageInfo(Math.Max(1, bitmap.Width / sample), Math.Max(1, bitmap.Height / sample));
					if (opts != null)
					{
						opts.OutWidth = info.Width;
						opts.OutHeight = info.Height;
					}
					return new Bitmap(bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear)));
				}
			}
		}
	}

	public class Canvas : Java.Lang.Object
	{
		readonly SKCanvas m_Native;

		public Canvas(Bitmap bitmap)
		{
			m_Native = new SKCanvas(bitmap.Native);
			Width = bitmap.Width;
			Height = bitmap.Height;
		}

		public int Width { get; }
		public int Height { get; }

		public Rect ClipBounds
		{
			get
			{
				var b = m_Native.DeviceClipBounds;
				return new Rect(b.Left, b.Top, b.Right, b.Bottom);
			}
		}

		public int Save() => m_Native.Save();

		public void Restore() => m_Native.Restore();

		public bool ClipRect(Rect rect)
		{
			m_Native.ClipRect(rect.ToSKRect());
			return !m_Native.DeviceClipBounds.IsEmpty;
		}

		public void DrawColor(Color color, PorterDuff.Mode mode) => m_Native.DrawColor(color.ToSKColor(), mode.BlendMode);

		public void DrawRect(Rect rect, Paint paint) => m_Native.DrawRect(rect.ToSKRect(), paint.Native);

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => m_Native.DrawLine(startX, startY, stopX, stopY, paint.Native);

		public void DrawPath(Path path, Paint paint) => m_Native.DrawPath(path.Native, paint.Native);

		public void DrawText(string text, float x, float y, Paint paint)
		{
			using (var font = paint.CreateFont())
			{
				m_Native.DrawText(text, x, y, SKTextAlign.Left, font, paint.Native);
			}
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
		{
			var sampling = paint != null && paint.FilterBitmap ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default;
			using (var image = SKImage.FromBitmap(bitmap.Native))
			{
				m_Native.DrawImage(image, src?.ToSKRect() ?? SKRect.Create(bitmap.Width, bitmap.Height), dst.ToSKRect(), sampling, paint?.Native);
			}
		}

		protected override void Dispose(bool disposing)
		{
			m_Native.Dispose();
			base.Dispose(disposing);
		}
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
	}

	public class Paint : Java.Lang.Object
	{
		/// <summary>日本語の字形を持つ書体 (無ければ既定の書体)。</summary>
		static readonly SKTypeface s_Typeface = SKFontManager.Default.MatchCharacter('あ') ?? SKTypeface.Default;

		internal SKPaint Native { get; } = new SKPaint();

		public sealed class Style : Java.Lang.Object
		{
			internal readonly SKPaintStyle Native;

			Style(SKPaintStyle native)
			{
				Native = native;
			}

			public static Style Fill { get; } = new Style(SKPaintStyle.Fill);
			public static Style Stroke { get; } = new Style(SKPaintStyle.Stroke);
			public static Style FillAndStroke { get; } = new Style(SKPaintStyle.StrokeAndFill);
		}

		public class FontMetrics : Java.Lang.Object
		{
			public float Ascent { get; set; }
			public float Descent { get; set; }
		}

		public Color Color
		{
			get => new Color(unchecked((int)(uint)Native.Color));
			set => Native.Color = value.ToSKColor();
		}

		public bool AntiAlias
		{
			get => Native.IsAntialias;
			set => Native.IsAntialias = value;
		}

		public PaintFlags Flags
		{
			get => AntiAlias ? PaintFlags.AntiAlias : 0;
			set => AntiAlias = (value & PaintFlags.AntiAlias) != 0;
		}

		public bool FilterBitmap { get; set; }

		public float StrokeWidth
		{
			get => Native.StrokeWidth;
			set => Native.StrokeWidth = value;
		}

		/// <summary>文字の大きさ (ピクセル)。Android の既定は 12。</summary>
		public float TextSize { get; set; } = 12f;

		public void SetStyle(Style style) => Native.Style = style.Native;

		public bool FakeBoldText { get; set; }

		internal SKFont CreateFont() => new SKFont(s_Typeface, TextSize) { Embolden = FakeBoldText };

		public float MeasureText(string text)
		{
			using (var font = CreateFont())
			{
				return font.MeasureText(text, Native);
			}
		}

		public FontMetrics GetFontMetrics()
		{
			using (var font = CreateFont())
			{
				font.GetFontMetrics(out var metrics);
				return new FontMetrics { Ascent = metrics.Ascent, Descent = metrics.Descent };
			}
		}
	}

	public class Path : Java.Lang.Object
	{
		internal SKPath Native { get; } = new SKPath();

		public void MoveTo(float x, float y) => Native.MoveTo(x, y);

		public void LineTo(float x, float y) => Native.LineTo(x, y);

		public void Close() => Native.Close();
	}

	public sealed class Rect : Java.Lang.Object
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public Rect() { }

		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		internal SKRect ToSKRect() => new SKRect(Left, Top, Right, Bottom);
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			internal readonly SKBlendMode BlendMode;

			Mode(SKBlendMode blendMode)
			{
				BlendMode = blendMode;
			}

			public static Mode Clear { get; } = new Mode(SKBlendMode.Clear);
			public static Mode Multiply { get; } = new Mode(SKBlendMode.Multiply);
		}
	}

	public sealed class BlendMode : Java.Lang.Object
	{
		public static BlendMode Modulate { get; } = new BlendMode();
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public sealed class BlendModeColorFilter : ColorFilter
	{
		/// <summary>
		/// The color and mode are dropped and nothing applies this filter, so it has no effect,
		/// unlike Android, where it tints what it is set on.
		/// </summary>
		public BlendModeColorFilter(Color color, BlendMode mode) { }
	}

	/// <summary>書体。部品は型の名前だけを使う (ITypefaceCache)。</summary>
	public class Typeface : Java.Lang.Object
	{
	}
}

namespace Android.Media
{
	public enum ThumnailExtractOptions
	{
		None = 0,
		RecycleInput = 2,
	}

	public class ThumbnailUtils : Java.Lang.Object
	{
		/// <summary>画像を width x height いっぱいに拡大縮小し、はみ出た所を中央で切り取る。</summary>
		public static Android.Graphics.Bitmap ExtractThumbnail(Android.Graphics.Bitmap source, int width, int height, ThumnailExtractOptions options)
		{
			var scale = Math.Max((float)width / source.Width, (float)height / source.Height);
			var w = source.Width * scale;
			var h = source.Height * scale;
			var thumbnail = new SKBitmap(width, height);
			using (var canvas = new SKCanvas(thumbnail))
			using (var image = SKImage.FromBitmap(source.Native))
			{
				canvas.Clear(SKColors.Transparent);
				canvas.DrawImage(image, SKRect.Create((width - w) / 2, (height - h) / 2, w, h), new SKSamplingOptions(SKFilterMode.Linear));
			}
			if (options == ThumnailExtractOptions.RecycleInput) source.Recycle();
			return new Android.Graphics.Bitmap(thumbnail);
		}
	}
}
