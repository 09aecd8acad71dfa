// 代役 (stand-in): Xamarin.Forms.Platform.Android の Forms と FormsApplicationActivity、ExportRenderer。
// LoadApplication は Application.Current を設定する。Application の起動・休止・再開は Activity のライフサイクル
// (OnStart / OnPause / OnResume、ホストは Android.App.Instrumentation で呼ぶ) から送る。
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
	public static class Forms
	{
		/// <summary>Forms.Init に渡された Activity。</summary>
		public static Context Context { get; private set; }

		/// <summary>
		/// 初期化する。Android のアラート (AlertDialog) の答えも、Page.AlertAnswer (ホストやテストが設定する) に任せる。
		/// </summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			AlertDialog.AlertAnswer = (title, message, choices) => Page.AlertAnswer?.Invoke(title, message, choices);
		}
	}

	/// <summary>要素の型 (handler) を描くレンダラーの型 (target) を登録する。</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : Attribute
	{
		public ExportRendererAttribute(Type handler, Type target)
		{
			ElementType = handler;
			RendererType = target;
		}

		internal Type ElementType { get; }
		internal Type RendererType { get; }
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : Activity
	{
		Application _application;
		bool _started;
		bool _paused;

		protected void LoadApplication(Application application)
		{
			_application = application ?? throw new ArgumentNullException(nameof(application));
			Application.Current = application;
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (_started) return;
			_started = true;
			_application?.SendStart();
		}

		protected override void OnPause()
		{
			_paused = true;
			_application?.SendSleep();
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (!_paused) return;
			_paused = false;
			_application?.SendResume();
		}
	}
}
