// 代役 (stand-in): Mono.Android の Android.OS / Android.Net / Android.Runtime / Android.Util と Android.Resource。
using System;
using System.Collections.Generic;

namespace Android.OS
{
	/// <summary>キーと値の組。Intent の Extra もここに入る。</summary>
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public object Get(string key) => m_Values.TryGetValue(key, out var value) ? value : null;

		internal void Put(string key, object value) => m_Values[key] = value;
	}

	public interface IParcelable
	{
	}

	public interface IBinder
	{
	}

	/// <summary>端末の OS 版 (この代役の端末は Android 10)。</summary>
	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Fixed for every caller; on Android this reports the SDK level of the device the app
			/// runs on.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
		}
	}

	public enum BuildVersionCodes
	{
		Q = 29,
	}

	public sealed class Looper : Java.Lang.Object
	{
		/// <summary>
		/// One queue shared by all threads; Android gives each thread with a Looper its own queue.
		/// </summary>
		static readonly MessageQueue s_Queue = new MessageQueue();

		public static MessageQueue MyQueue() => s_Queue;
	}

	/// <summary>
	/// メッセージキュー。登録した IIdleHandler は、ホストの出来事が片付いたとき (Instrumentation.WaitForIdleSync) に呼ばれ、
	/// false を返したものは外れる。
	/// </summary>
	public sealed class MessageQueue : Java.Lang.Object
	{
		readonly List<IIdleHandler> m_IdleHandlers = new List<IIdleHandler>();

		public interface IIdleHandler
		{
			bool QueueIdle();
		}

		public void AddIdleHandler(IIdleHandler handler)
		{
			lock (m_IdleHandlers) m_IdleHandlers.Add(handler);
		}

		public void RemoveIdleHandler(IIdleHandler handler)
		{
			lock (m_IdleHandlers) m_IdleHandlers.Remove(handler);
		}

		/// <summary>キューが空いた: 登録された IIdleHandler を呼ぶ。</summary>
		internal void Idle()
		{
			IIdleHandler[] handlers;
			lock (m_IdleHandlers) handlers = m_IdleHandlers.ToArray();
			foreach (var handler in handlers)
			{
				if (!handler.QueueIdle()) RemoveIdleHandler(handler);
			}
		}
	}

	/// <summary>外部ストレージ。呼ぶ所はない (using の別名だけ)。</summary>
	public static class Environment
	{
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string m_Text;

		Uri(string text)
		{
			m_Text = text;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public override string ToString() => m_Text;
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		/// <summary>アプリの Resource クラスの名前 (Resources が ID を名前に直すのに使う)。</summary>
		public string FullName { get; }

		public bool IsApplication { get; set; }
	}

	/// <summary>リソース ID の更新。ID は生成時の値のままで、更新するものはない。</summary>
	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Android.Util
{
	/// <summary>画面の大きさ (この代役の端末は 1080x1920 ピクセル、密度 3)。</summary>
	public sealed class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Fixed values; on Android they come from the real screen and its density settings.
		/// </summary>
		public int WidthPixels { get; } = 1080;
		public int HeightPixels { get; } = 1920;
		public float Density { get; } = 3f;
		public float ScaledDensity { get; } = 3f;
	}

	public enum ComplexUnitType
	{
		Px = 0,
	}
}

namespace Android
{
	public sealed class Resource
	{
		public sealed class Id
		{
			public const int Home = 16908332;
		}

		public sealed class Attribute
		{
			public const int StateEnabled = 16842910;
			public const int StatePressed = 16842919;
		}
	}
}
