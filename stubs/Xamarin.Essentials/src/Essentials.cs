// 代役 (stand-in): Xamarin.Essentials (Platform, DeviceDisplay, FileSystem, Launcher, PhoneDialer, MediaPicker)。
// 端末の外へ出る依頼 (地図、メール、電話) は記録するだけ。カメラとライブラリは環境変数 ACCAPP_PHOTO_FILE の画像の写しを返す。
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		public static Activity CurrentActivity { get; private set; }

		public static void Init(Activity activity, Android.OS.Bundle bundle)
		{
			CurrentActivity = activity;
		}
	}

	public readonly struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density)
		{
			Width = width;
			Height = height;
			Density = density;
		}

		/// <summary>幅 (ピクセル)</summary>
		public double Width { get; }
		/// <summary>高さ (ピクセル)</summary>
		public double Height { get; }
		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo
		{
			get
			{
				var metrics = Android.Content.Res.Resources.System.DisplayMetrics;
				return new DisplayInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
			}
		}
	}

	/// <summary>アプリのキャッシュフォルダ (ACCAPP_DATA_DIR の下、Android の CacheDir と同じ)。</summary>
	public static class FileSystem
	{
		public static string CacheDirectory => Application.Context.CacheDir.Path;
	}

	public static class Launcher
	{
		/// <summary>代役だけのもの: 開くよう頼まれた URI (古い順)。端末はそれ以上何もしない。</summary>
		public static readonly List<Uri> Opened = new List<Uri>();

		public static Task OpenAsync(Uri uri)
		{
			Opened.Add(uri);
			return Task.CompletedTask;
		}
	}

	public static class PhoneDialer
	{
		/// <summary>代役だけのもの: ダイヤルするよう頼まれた番号 (古い順)。端末はそれ以上何もしない。</summary>
		public static readonly List<string> Dialed = new List<string>();

		public static void Open(string number) => Dialed.Add(number);
	}

	public class FileResult
	{
		public FileResult(string fullPath)
		{
			FullPath = fullPath;
		}

		public string FullPath { get; }
	}

	/// <summary>
	/// カメラと写真ライブラリ。撮っても選んでも、環境変数 ACCAPP_PHOTO_FILE の画像の写しを
	/// キャッシュフォルダに作って返す。未設定ならカメラは使えず、撮影も選択も取り消し (null) になる。
	/// </summary>
	public static class MediaPicker
	{
		static string PhotoFile => Environment.GetEnvironmentVariable("ACCAPP_PHOTO_FILE");

		public static bool IsCaptureSupported => !string.IsNullOrEmpty(PhotoFile);

		/// <summary>
		/// With ACCAPP_PHOTO_FILE unset this returns null rather than throwing
		/// FeatureNotSupportedException as Xamarin.Essentials does, and no permission is requested.
		/// </summary>
		public static Task<FileResult> CapturePhotoAsync() => Task.FromResult(CopyPhoto());

		public static Task<FileResult> PickPhotoAsync() => Task.FromResult(CopyPhoto());

		static FileResult CopyPhoto()
		{
			var source = PhotoFile;
			if (string.IsNullOrEmpty(source)) return null;
			var copy = Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString("N") + Path.GetExtension(source));
			File.Copy(source, copy);
			return new FileResult(copy);
		}
	}
}
