// 代役 (stand-in): Xamarin.Forms.Platform.Android の拡張 (色、フォント、リソース) と画像の読み込み。
// 画像は Android.Graphics.BitmapFactory (SkiaSharp) で本当に読む。
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms.Platform.Android
{
	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self)
			=> AColor.Argb((int)(255 * self.A), (int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B));
	}

	public static class FontExtensions
	{
		/// <summary>フォントの大きさ (Android のスケールされたピクセル = Xamarin.Forms の大きさ)。</summary>
		public static float ToScaledPixel(this Font self) => (float)self.FontSize;
	}

	public static class ResourceManager
	{
		/// <summary>名前でドローアブルを引く: [assembly: ResourceDesigner] の Resource.Drawable の ID で Resources.GetDrawable。その名前が無ければ null。</summary>
		public static Drawable GetDrawable(this Resources resource, string name)
		{
			var field = AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetCustomAttribute<ResourceDesignerAttribute>() is { } d ? a.GetType(d.FullName)?.GetNestedType("Drawable")?.GetField(name) : null)
				.FirstOrDefault(f => f != null);
			return field == null ? null : resource.GetDrawable((int)field.GetValue(null), null);
		}
	}

	public interface IImageSourceHandler
	{
		Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
	}

	public sealed class FileImageSourceHandler : IImageSourceHandler
	{
		public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
		{
			var file = ((FileImageSource)imagesource).File;
			// A name that is not an existing file returns null here, whereas Xamarin.Forms then
			// tries to load a drawable resource of that name.
			return Task.FromResult(File.Exists(file) ? BitmapFactory.DecodeFile(file) : null);
		}
	}

	public sealed class StreamImagesourceHandler : IImageSourceHandler
	{
		public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
		{
			using (var stream = await ((StreamImageSource)imagesource).Stream(cancelationToken))
			{
				return stream == null ? null : BitmapFactory.DecodeStream(stream, null, null);
			}
		}
	}

	public sealed class ImageLoaderSourceHandler : IImageSourceHandler
	{
		public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
		{
			// Each call downloads afresh with a new HttpClient, whereas Xamarin.Forms reads
			// through the UriImageSource cache.
			using (var client = new HttpClient())
			using (var stream = await client.GetStreamAsync(((UriImageSource)imagesource).Uri, cancelationToken))
			{
				return BitmapFactory.DecodeStream(stream, null, null);
			}
		}
	}
}
