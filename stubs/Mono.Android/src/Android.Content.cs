// 代役 (stand-in): Mono.Android の Android.Content (Context, Intent, PM, Res)。
// アプリの外へ出る Intent は記録するだけ (Intent.Started)。アプリのファイルは ACCAPP_DATA_DIR の下。
// Resources は ID をアプリの Resource クラス (Resource.designer.cs) で名前に直し、アセンブリに埋め込んだ Resources/ のファイルを読む。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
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
			// Only appends the intent to Intent.Started; Android would open the matching activity,
			// or throw ActivityNotFoundException when none handles it.
			Intent.Started.Add(intent);
		}

		/// <summary>
		/// Only "input_method" yields a service; other names give null here, though Android also
		/// serves others, such as "clipboard".
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;

		/// <summary>
		/// Ignores attrs and returns an empty array; Android fills it from the theme for each
		/// attribute asked for.
		/// </summary>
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
		/// <summary>
		/// Fixed to telephony alone; on Android the answer depends on the device, so every other
		/// feature is false here.
		/// </summary>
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
	/// <summary>
	/// リソース。aapt の代わりに、ID は [assembly: ResourceDesigner] が名指す Resource クラスの定数から
	/// "drawable/名前" に直し、同じアセンブリに "Resources/drawable/名前.xml" として埋め込んだファイルを読む。
	/// </summary>
	public sealed class Resources : Java.Lang.Object
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";

		public static Resources System { get; } = new Resources();

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		/// <summary>XML の shape / selector / layer-list から Drawable を作る。</summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme)
		{
			var (resource, name) = Find(id);
			using (var stream = resource.Assembly.GetManifestResourceStream("Resources/" + name + ".xml") ?? throw new NotFoundException(id))
			{
				return Inflate(XElement.Load(stream), resource);
			}
		}

		/// <summary>API 23 より前の形。</summary>
		public Android.Graphics.Color GetColor(int id) => GetColor(id, null);

		/// <summary>values/*.xml の &lt;color name="名前"&gt;#RRGGBB または #AARRGGBB&lt;/color&gt;。</summary>
		public Android.Graphics.Color GetColor(int id, Theme theme)
		{
			var (resource, name) = Find(id);
			var color = resource.Assembly.GetManifestResourceNames()
				.Where(n => n.StartsWith("Resources/values/"))
				.SelectMany(n => XElement.Load(resource.Assembly.GetManifestResourceStream(n)).Elements("color"))
				.FirstOrDefault(c => "color/" + (string)c.Attribute("name") == name) ?? throw new NotFoundException(id);
			var hex = color.Value.Trim().TrimStart('#');
			return new Android.Graphics.Color(Convert.ToInt32(hex.Length == 6 ? "FF" + hex : hex, 16));
		}

		/// <summary>読み込まれたアセンブリの Resource クラスから ID を探す: (Resource クラス, "drawable/名前")。</summary>
		static (Type, string) Find(int id)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var designer = assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
				var resource = designer == null ? null : assembly.GetType(designer.FullName);
				var field = resource?.GetNestedTypes().SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
					.FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
				if (field != null)
				{
					return (resource, field.DeclaringType.Name.ToLowerInvariant() + "/" + field.Name);
				}
			}
			throw new NotFoundException(id);
		}

		/// <summary>"@id/名前" (または "@+id/名前") の ID。無ければ -1 (View.NO_ID)。</summary>
		static int IdOf(Type resource, string reference)
		{
			var name = reference?.Split('/');
			var field = name == null ? null : resource.GetNestedTypes().FirstOrDefault(t => t.Name.ToLowerInvariant() == name[0].TrimStart('@', '+'))?.GetField(name[1]);
			return field == null ? -1 : (int)field.GetValue(null);
		}

		static Android.Graphics.Drawables.Drawable Inflate(XElement element, Type resource)
		{
			var items = element.Elements("item").ToArray();
			switch (element.Name.LocalName)
			{
				case "selector":
					// The items' android:state_* attributes are dropped, so unlike an Android
					// selector no child is ever picked by view state.
					return new Android.Graphics.Drawables.StateListDrawable(items.Select(i => Inflate(i.Elements().First(), resource)).ToArray());
				case "layer-list":
					return new Android.Graphics.Drawables.LayerDrawable(
						items.Select(i => Inflate(i.Elements().First(), resource)).ToArray(),
						items.Select(i => IdOf(resource, (string)i.Attribute(XName.Get("id", AndroidNs)))).ToArray());
				default:
					// Any other element, shape included, becomes a blank GradientDrawable; Android
					// would read the shape's fill and stroke or inflate other drawable types.
					return new Android.Graphics.Drawables.GradientDrawable();
			}
		}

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
