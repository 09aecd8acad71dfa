// 代役 (stand-in): Xamarin.Forms.Platform.Android の Forms と FormsApplicationActivity、ExportRenderer。
// LoadApplication は Application.Current を設定する。Application の起動・休止・再開は Activity のライフサイクル
// (OnStart / OnPause / OnResume、ホストは Android.App.Instrumentation で呼ぶ) から送る。
// オプションメニューは最前面のページのツールバー項目から作り、戻るキーはアプリのナビゲーションへ渡す。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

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
			// Only the context is kept and the alert answers are wired up here, whereas
			// Xamarin.Forms also sets up its platform services and the renderer registry during
			// Init.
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
		Page _toolbarPage;
		IList<ToolbarItem> _menuItems = new ToolbarItem[0];

		protected void LoadApplication(Application application)
		{
			_application = application ?? throw new ArgumentNullException(nameof(application));
			Application.Current = application;
			application.PageAppearing += (sender, page) => TrackToolbar();
		}

		/// <summary>最上位のモーダルか、無ければメインのページ。</summary>
		Page RootPage => _application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? _application?.MainPage;

		/// <summary>いま最前面のページ (RootPage。ナビゲーションならその先頭)。</summary>
		Page TopPage
		{
			get
			{
				var page = RootPage;
				while (page is NavigationPage navigation) page = navigation.CurrentPage;
				return page;
			}
		}

		/// <summary>最前面のページが変わったら、そのツールバー項目の変化を見はじめ、メニューを作り直す。</summary>
		void TrackToolbar()
		{
			var page = TopPage;
			if (page == _toolbarPage) return;
			if (_toolbarPage != null)
			{
				((INotifyCollectionChanged)_toolbarPage.ToolbarItems).CollectionChanged -= OnToolbarItemsChanged;
				foreach (var item in _toolbarPage.ToolbarItems) item.PropertyChanged -= OnToolbarItemChanged;
			}
			_toolbarPage = page;
			if (page != null)
			{
				((INotifyCollectionChanged)page.ToolbarItems).CollectionChanged += OnToolbarItemsChanged;
				foreach (var item in page.ToolbarItems) item.PropertyChanged += OnToolbarItemChanged;
			}
			InvalidateOptionsMenu();
		}

		void OnToolbarItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (var item in e.OldItems?.Cast<ToolbarItem>() ?? Enumerable.Empty<ToolbarItem>()) item.PropertyChanged -= OnToolbarItemChanged;
			foreach (var item in e.NewItems?.Cast<ToolbarItem>() ?? Enumerable.Empty<ToolbarItem>()) item.PropertyChanged += OnToolbarItemChanged;
			InvalidateOptionsMenu();
		}

		void OnToolbarItemChanged(object sender, PropertyChangedEventArgs e) => InvalidateOptionsMenu();

		/// <summary>メニューを最前面のページのツールバー項目で作る: 項目ごとに、その文字と使えるかどうか。</summary>
		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			var items = _toolbarPage?.ToolbarItems.ToArray() ?? new ToolbarItem[0];
			menu.Clear();
			// Each item gets only its text and enabled state, at id i + 1, whereas Xamarin.Forms
			// also shows the item's icon.
			for (var i = 0; i < items.Length; i++) menu.Add(0, i + 1, i, items[i].Text).SetEnabled(items[i].IsEnabled);
			_menuItems = items;
			return base.OnPrepareOptionsMenu(menu);
		}

		/// <summary>
		/// メニューの項目が選ばれた: そのツールバー項目を実行する (使えない項目は Android と同じく選べない)。
		/// アクションバーの戻る矢印 (Home) なら、最前面のナビゲーションが前のページへ戻る。
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home) return (TopPage?.Parent as NavigationPage)?.Navigation.PopAsync().Result != null;
			var items = _menuItems;
			if (item.ItemId < 1 || item.ItemId > items.Count) return base.OnOptionsItemSelected(item);
			if (!item.IsEnabled) return false;
			items[item.ItemId - 1].Activate();
			return true;
		}

		/// <summary>戻るキーはアプリへ: 最前面のナビゲーションが前のページへ戻るか、モーダルを閉じる。どちらでもなければ Activity を離れる。</summary>
		public override void OnBackPressed()
		{
			if (RootPage?.SendBackButtonPressed() == true) return;
			base.OnBackPressed();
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
