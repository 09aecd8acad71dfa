// 代役 (stand-in): Mono.Android の Android.Content (Context, Intent, PM, Res)。
// アプリの外へ出る Intent は記録するだけ (Intent.Started)。アプリのファイルは ACCAPP_DATA_DIR の下。
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";

		/// <summary>アプリのデータフォルダ: 環境変数 ACCAPP_DATA_DIR、無ければ ~/.accapp</summary>
		static string DataFolder
		{
			get
			{
				var dir = System.Environment.GetEnvironmentVariable("ACCAPP_DATA_DIR");
				return string.IsNullOrEmpty(dir)
					? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".accapp")
					: dir;
			}
		}

		public Resources Resources => Resources.System;

		public PackageManager PackageManager { get; } = new PackageManager();

		public Java.IO.File FilesDir => AppFolder("files");

		public Java.IO.File CacheDir => AppFolder("cache");

		static Java.IO.File AppFolder(string name) => new Java.IO.File(Directory.CreateDirectory(Path.Combine(DataFolder, name)).FullName);

		/// <summary>アプリの外の Activity を起こす: 記録だけする。</summary>
		public virtual void StartActivity(Intent intent)
		{
			Intent.Started.Add(intent);
		}

		public Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;

		public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray();
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string ExtraBcc = "android.intent.extra.BCC";
		public const string ExtraCc = "android.intent.extra.CC";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";

		/// <summary>代役だけのもの: 起こされた Intent (古い順)。端末はそれ以上何もしない。</summary>
		public static readonly List<Intent> Started = new List<Intent>();

		public Intent(string action)
		{
			Action = action;
		}

		public string Action { get; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public ICollection<string> Categories { get; } = new List<string>();
		public Bundle Extras { get; } = new Bundle();

		public Intent AddCategory(string category)
		{
			Categories.Add(category);
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			Extras.Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, IParcelable value)
		{
			Extras.Put(name, value);
			return this;
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 0x10000000,
	}

	public class ActivityNotFoundException : Exception
	{
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public enum DialogButtonType
	{
		Negative = -2,
		Positive = -1,
	}
}

namespace Android.Content.PM
{
	/// <summary>端末の機能。この代役の端末は電話がかけられる。</summary>
	public class PackageManager : Java.Lang.Object
	{
		static readonly HashSet<string> s_Features = new HashSet<string> { "android.hardware.telephony" };

		public bool HasSystemFeature(string name) => s_Features.Contains(name);
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024,
	}
}

namespace Android.Content.Res
{
	/// <summary>リソース。この代役には ID で引くリソース表がないので、ID で引くと NotFoundException になる。</summary>
	public sealed class Resources : Java.Lang.Object
	{
		public static Resources System { get; } = new Resources();

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => throw new NotFoundException(id);

		public Android.Graphics.Color GetColor(int id, Theme theme) => throw new NotFoundException(id);

		public sealed class Theme : Java.Lang.Object
		{
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(int id) : base($"Resource ID #0x{id:x}") { }
		}
	}

	public sealed class TypedArray : Java.Lang.Object
	{
		public void Recycle() { }
	}

	public class ColorStateList : Java.Lang.Object
	{
		readonly int[][] m_States;
		readonly int[] m_Colors;

		public ColorStateList(int[][] states, int[] colors)
		{
			m_States = states;
			m_Colors = colors;
		}

		/// <summary>状態の組に最初に合う色 (負の値は「その状態でない」)。</summary>
		public int GetColorForState(int[] stateSet, int defaultColor)
		{
			for (int i = 0; i < m_States.Length; i++)
			{
				if (Array.TrueForAll(m_States[i], s => s > 0 ? Array.IndexOf(stateSet, s) >= 0 : Array.IndexOf(stateSet, -s) < 0))
				{
					return m_Colors[i];
				}
			}
			return defaultColor;
		}
	}
}
