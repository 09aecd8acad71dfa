// 代役 (stand-in): Xamarin.Forms の Application / Page / ContentPage / NavigationPage / INavigation
// (ページとモーダルの実際のスタック、OnAppearing/OnDisappearing、戻るキー、コンソールに書く DisplayAlert)。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class Application : Element
	{
		Page _mainPage;
		internal readonly List<Page> ModalPages = new List<Page>();

		public Application() { Current = this; }

		public static Application Current { get; set; }

		/// <summary>表示するページ。前のページは消え、新しいページが現れる。</summary>
		public Page MainPage
		{
			get => _mainPage;
			set
			{
				// Setting null is accepted here, while Xamarin.Forms throws ArgumentNullException
				// for a null MainPage.
				if (_mainPage == value) return;
				_mainPage?.SendDisappearing();
				ContentView.Reparent(this, _mainPage, value);
				_mainPage = value;
				value?.SendAppearing();
			}
		}

		internal override IEnumerable<Element> LogicalChildren => new Element[] { _mainPage };

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		/// <summary>ホスト (プラットフォームの代わり) が呼ぶ: 起動、休止、再開。</summary>
		public void SendStart() => OnStart();
		public void SendSleep() => OnSleep();
		public void SendResume() => OnResume();

		/// <summary>ページが現れた (プラットフォームはツールバーを作り直す)。</summary>
		public event EventHandler<Page> PageAppearing;

		internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);

		/// <summary>いま見えているページ (最上位のモーダル、無ければ MainPage)。</summary>
		internal Page TopPage => ModalPages.LastOrDefault() ?? _mainPage;
	}

	public class Page : VisualElement
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));

		readonly ElementCollection<ToolbarItem> _toolbarItems;

		public Page() { _toolbarItems = new ElementCollection<ToolbarItem>(this); }

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public IList<ToolbarItem> ToolbarItems => _toolbarItems;

		internal override IEnumerable<Element> LogicalChildren => _toolbarItems;

		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }

		/// <summary>表示中か (OnAppearing のあと、OnDisappearing の前)。</summary>
		internal bool Appeared { get; private set; }

		internal virtual void SendAppearing()
		{
			if (Appeared) return;
			Appeared = true;
			OnAppearing();
			Application.Current?.OnPageAppearing(this);
		}

		/// <summary>戻るキー (プラットフォームから): 処理したら true。</summary>
		public bool SendBackButtonPressed() => OnBackButtonPressed();

		/// <summary>既定: モーダルの根のページならそのモーダルを閉じる。メインのページは処理せず、Activity に任せる。</summary>
		protected virtual bool OnBackButtonPressed()
		{
			if (!(Parent is Application application) || this == application.MainPage) return false;
			Navigation.PopModalAsync();
			return true;
		}

		internal virtual void SendDisappearing()
		{
			if (!Appeared) return;
			Appeared = false;
			OnDisappearing();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			UpdateChildrenLayout();
		}

		/// <summary>大きさが決まっていれば、子をページいっぱいに配置し直す。</summary>
		protected void UpdateChildrenLayout()
		{
			if (Width < 0 || Height < 0) return;
			foreach (var child in LogicalChildren.OfType<VisualElement>()) child.Layout(new Rectangle(0, 0, Width, Height));
		}

		/// <summary>
		/// ホストやテストが設定する、アラートとアクションシートの答え: (タイトル, メッセージ, ボタンの文字) → 押すボタンの文字。
		/// 未設定、または null を返すとキャンセル。
		/// </summary>
		public static Func<string, string, string[], string> AlertAnswer { get; set; }

		static string Ask(string kind, string title, string message, string[] buttons)
		{
			var answer = AlertAnswer?.Invoke(title, message, buttons);
			Console.WriteLine($"[{kind}] {title}: {message} [{string.Join(" / ", buttons)}] -> {answer ?? "(cancel)"}");
			return answer;
		}

		/// <summary>
		/// Instead of showing a dialog and waiting for the user, this stub writes the alert to the
		/// console and takes the answer from AlertAnswer. The task is already complete when
		/// returned. With no AlertAnswer, the two-button form gives false.
		/// </summary>
		public Task DisplayAlert(string title, string message, string cancel)
		{
			Ask("DisplayAlert", title, message, new[] { cancel });
			return Task.CompletedTask;
		}

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
			=> Task.FromResult(Ask("DisplayAlert", title, message, new[] { accept, cancel }) == accept);
	}

	[ContentProperty("Content")]
	public class ContentPage : Page
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
			propertyChanged: ContentView.Reparent);

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(Content);
	}

	public class NavigationPage : Page
	{
		readonly List<Page> _stack = new List<Page>();

		public NavigationPage() { }
		public NavigationPage(Page root) { Push(root); }

		public Page CurrentPage => _stack.LastOrDefault();

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_stack);

		internal override void SendAppearing()
		{
			base.SendAppearing();
			CurrentPage?.SendAppearing();
		}

		internal override void SendDisappearing()
		{
			CurrentPage?.SendDisappearing();
			base.SendDisappearing();
		}

		internal void Push(Page page)
		{
			if (Appeared) CurrentPage?.SendDisappearing();
			_stack.Add(page);
			page.Parent = this;
			if (Appeared) page.SendAppearing();
		}

		/// <summary>戻るキー: 前のページがあれば戻る。無ければページの既定 (モーダルなら閉じる)。</summary>
		protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() == true || Pop() != null || base.OnBackButtonPressed();

		internal Page Pop()
		{
			if (_stack.Count <= 1) return null;
			var page = CurrentPage;
			_stack.RemoveAt(_stack.Count - 1);
			page.SendDisappearing();
			page.Parent = null;
			if (Appeared) CurrentPage.SendAppearing();
			return page;
		}
	}

	public interface INavigation
	{
		IReadOnlyList<Page> ModalStack { get; }
		Task PushAsync(Page page);
		Task PushAsync(Page page, bool animated);
		Task<Page> PopAsync();
		Task PushModalAsync(Page page);
		Task PushModalAsync(Page page, bool animated);
		Task<Page> PopModalAsync();
	}

	/// <summary>要素から見たナビゲーション: ページスタックは最寄りの NavigationPage、モーダルは Application が持つ。</summary>
	sealed class Navigator : INavigation
	{
		readonly Element _origin;

		public Navigator(Element origin) { _origin = origin; }

		NavigationPage NavigationPage
		{
			get
			{
				for (var e = _origin; e != null; e = e.Parent)
				{
					if (e is NavigationPage nav) return nav;
				}
				throw new InvalidOperationException("PushAsync/PopAsync には NavigationPage が必要です。");
			}
		}

		static Application App => Application.Current ?? throw new InvalidOperationException("Application がありません。");

		public IReadOnlyList<Page> ModalStack => App.ModalPages.ToList();

		public Task PushAsync(Page page) => PushAsync(page, true);

		/// <summary>
		/// animated is ignored in this stub. The page is pushed and its appearing events are raised
		/// before the task is returned, and that task is already complete.
		/// </summary>
		public Task PushAsync(Page page, bool animated)
		{
			NavigationPage.Push(page);
			return Task.CompletedTask;
		}

		public Task<Page> PopAsync() => Task.FromResult(NavigationPage.Pop());

		public Task PushModalAsync(Page page) => PushModalAsync(page, true);

		/// <summary>
		/// animated is ignored here as well, and the modal page appears synchronously.
		/// </summary>
		public Task PushModalAsync(Page page, bool animated)
		{
			var app = App;
			app.TopPage?.SendDisappearing();
			app.ModalPages.Add(page);
			page.Parent = app;
			page.SendAppearing();
			return Task.CompletedTask;
		}

		public Task<Page> PopModalAsync()
		{
			var app = App;
			if (app.ModalPages.Count == 0) throw new InvalidOperationException("モーダルのページがありません。");
			var page = app.ModalPages[^1];
			app.ModalPages.RemoveAt(app.ModalPages.Count - 1);
			page.SendDisappearing();
			page.Parent = null;
			app.TopPage?.SendAppearing();
			return Task.FromResult(page);
		}
	}
}
