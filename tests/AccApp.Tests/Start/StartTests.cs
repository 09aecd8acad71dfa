using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using AccApp.Tests.Server;
using AccLib;
using Android.App;
using Android.OS;
using Android.Views;
using PCA.CloudLib;
using SharedUI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace AccApp.Tests.Start
{
	/// <summary>
	/// ホスト (examples/Host) と同じくアプリを起動し、表示された画面の ViewModel を操作する。
	/// </summary>
	[Collection("Server")]
	public class StartTests : ServerDatabase
	{
		/// <summary>データ領域 (端末の永続 DB の名前に使える形)。</summary>
		private const string DataArea = "p01v01c001acc0001";

		private readonly List<string> m_Alerts = new List<string>();

		private readonly Instrumentation m_Android = new Instrumentation();

		private readonly AccApp.Droid.MainActivity m_Activity = new AccApp.Droid.MainActivity();

		public StartTests()
		{
			// サービスユーザー svc が会計 (Acc10SDO) のデータ領域を 1 つ使える。現金は出納帳に使える科目 (科目グループ 現金)
			this.Sql($@"UPDATE KmkAttribute SET GroupType = 4504699407499280 WHERE LinkNumber = 11110100;
ALTER SCHEMA area1 RENAME TO {DataArea};
INSERT INTO Common_Global_ServiceUser VALUES ('svc', 'svcpass', 'Acc10SDO', 'system');
INSERT INTO Common_Global_AppUnitMap VALUES ('Acc10', 'Acc10Unit');
INSERT INTO Common_Unit_DataAreaInfo VALUES ('{DataArea}', 'Acc10Unit', 0, '001', '会計商事', 'c1', 1, 20240401, 20250331, '3.8', 'i1');");
			// Alerts are recorded and answered with their first button, so flows continue and
			// tests can assert that no alert appeared.
			Xamarin.Forms.Page.AlertAnswer = (title, message, buttons) =>
			{
				this.m_Alerts.Add(message);
				return buttons[0];
			};
			// 新しいプロセスと同じく、アプリの状態は端末のデータフォルダから読み直す
			foreach (var type in new[] { typeof(PcaAppContext), typeof(AppLockSettings) })
			{
				// Clearing the cached singletons makes the activity read app state from storage,
				// as a new process would.
				type.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
			// OnCreate and then OnStart bring up the Forms app and its first screen.
			this.m_Android.CallActivityOnCreate(this.m_Activity, null);
			this.m_Android.CallActivityOnStart(this.m_Activity);
		}

		[Fact]
		public void ログインしていなければサービスログイン画面が出る()
		{
			Assert.Equal(ActivationViewType.ServiceLogin, this.Activation.CurrentViewType);
			Assert.IsType<ServiceLoginView>(this.Activation.FindByName<SlidableContentView>("BaseView").MainContent);
		}

		[Fact]
		public void 正しいパスワードならデータ領域の一覧がサーバーから届く()
		{
			this.ServiceLogin("svcpass");
			Assert.Equal(new[] { DataArea }, this.SelectDataArea().Groups.SelectMany(g => g).Select(a => a.DatabaseName));
		}

		[Fact]
		public void 開始するとマスターが端末に同期されてメニューが出る()
		{
			this.LoginToMenu();
			using (var scope = SqliteScope.NewForRead())
			{
				Assert.Equal(5L, scope.ExecuteScalar("SELECT COUNT(*) FROM Kmk"));
				// A term from 2024-04-01 to 2025-03-31 gives 12 month ranges.
				Assert.Equal(12L, scope.ExecuteScalar("SELECT COUNT(*) FROM MonthRange"));
				Assert.Equal("user1", scope.ExecuteScalar("SELECT UserId FROM AreaUser"));
			}
			Assert.Equal(new[] { "出納帳入力", "出張旅費精算" }, this.Menu.Select(i => i.Title));
			// No alert appeared anywhere on the way to the menu.
			Assert.Empty(this.m_Alerts);
		}

		[Fact]
		public void 出納帳入力の一覧から明細へ進み戻るキーで戻って開き直すとサーバーの変更が出る()
		{
			this.LoginToMenu();
			using (var scope = SqliteScope.NewForWrite())
			{
				new BCJournal().CreateFromTyobo(scope, PcaAppContext.Instance.Account, DataArea, new JournalBookEntry
				{
					Date = (IntDate)20240415, InputUserId = 1, MainDataDrCrMode = DrCrMode.Dr, Money = 1000m, Summary = "現金売上",
					MainBuId = 1, MainKmkId = 34, MainTaxClassId = 1, MatchBuId = 1, MatchKmkId = 80, MatchTaxClassId = 1,
				});
			}
			this.Open("出納帳入力");
			var main = (A010MainViewModel)this.Shown.BindingContext;
			// The list loads asynchronously, so the test waits for it before checking the single
			// entry.
			Until(() => main.ListViewModel.Items.Count > 0);
			Assert.Equal("現金売上", main.ListViewModel.Items.Single().Entity.Summary);
			Assert.StartsWith("現金", main.ListViewModel.ConditionText);
			// 未転送の仕訳がなければ、Activity のメニューの転送は使えない
			Until(() => !this.MenuItem("転送").IsEnabled);
			A010Tests.A010App.Enter(main, "1500", "売上高", "小口売上");
			Until(() => this.MenuItem("転送").IsEnabled);

			// 明細を開き、戻るキーで一覧へ戻る
			main.SelectedItem = main.ListViewModel.Items[0];
			Until(() => this.Shown is A010DetailPage);
			// Each key event gets its own time, 1000, 2000 and 3000, so the events are distinct.
			this.m_Activity.DispatchKeyEvent(new KeyEvent(1000, 1000, KeyEventActions.Up, Keycode.Back, 0));
			Until(() => this.Shown is A010MainPage);

			// 新規入力 (モーダル) は戻るキーで閉じ、Activity は終わらない
			this.m_Activity.OnOptionsItemSelected(this.MenuItem("新規"));
			Until(() => this.Shown is A010InputPage);
			this.m_Activity.DispatchKeyEvent(new KeyEvent(2000, 2000, KeyEventActions.Up, Keycode.Back, 0));
			Until(() => this.Shown is A010MainPage);

			// アクションバーの戻る矢印でも一覧へ戻り、メインスレッドが片付けば二度目も効く
			for (var i = 0; i < 2; i++)
			{
				main.SelectedItem = main.ListViewModel.Items[0];
				Until(() => this.Shown is A010DetailPage);
				// HomeItem stands in for the action-bar arrow, and WaitForIdleSync lets the main
				// thread finish before the second round.
				this.m_Activity.OnOptionsItemSelected(new HomeItem());
				this.m_Android.WaitForIdleSync();
				Until(() => this.Shown is A010MainPage);
			}

			// サーバーで科目名を変えると、戻るキーでメニューへ戻って開き直したときに差分が同期される
			this.Sql($@"SET search_path TO {DataArea}; UPDATE Kmk SET Name = '小口現金', UpdateTime = '2024-06-01 10:00:00' WHERE Id = 34;
INSERT INTO Common_Unit_SyncLocal VALUES ('Kmk', 1, 1, '2024-06-01 10:00:00');
INSERT INTO Common_Unit_SyncLocalLog VALUES ('Kmk', 2, 'Id = 34', '2024-06-01 10:00:00');");
			this.m_Activity.DispatchKeyEvent(new KeyEvent(3000, 3000, KeyEventActions.Up, Keycode.Back, 0));
			Until(() => this.Shown is MenuPage);
			this.Open("出納帳入力");
			main = (A010MainViewModel)this.Shown.BindingContext;
			// The condition text now starts with the renamed account, which shows the diff was
			// synced on reopening.
			Until(() => main.ListViewModel.ConditionText.StartsWith("小口現金"));
		}

		[Fact]
		public void メニューを続けて二度押しても出納帳入力の画面は一つだけ開く()
		{
			this.LoginToMenu();
			var menu = (MenuPageViewModel)this.Shown.BindingContext;
			var item = this.Menu.Single(i => i.Title == "出納帳入力");
			// Selecting the same item twice in a row simulates a fast double tap.
			this.MenuList.SelectedItem = item;
			this.MenuList.SelectedItem = item;
			Until(() => this.Shown is A010MainPage && !menu.IsNavigating);
			// 二度目の押下が画面を開くなら、一度目と同じ同期を終えてすぐに開く。戻るキー一回でメニューへ戻る
			Thread.Sleep(1000);
			this.m_Activity.DispatchKeyEvent(new KeyEvent(1000, 1000, KeyEventActions.Up, Keycode.Back, 0));
			Until(() => this.Shown is MenuPage);
		}

		[Fact]
		public void メニューの設定を選ぶと設定画面が開く()
		{
			this.LoginToMenu();
			this.m_Activity.OnOptionsItemSelected(this.MenuItem("設定"));
			Until(() => this.Shown is MenuSettingsPage);
		}

		[Fact]
		public void デモログインでデモのデータのメニューと出納帳まで進む()
		{
			// Demo login skips the password step, and the start button is awaited until it can
			// run.
			this.ViewModel<ServiceLoginViewModel>().DemoLoginCommand.Execute(null);
			var dataArea = this.ViewModel<DataAreaLoginViewModel>();
			Until(() => dataArea.StartCommand.CanExecute(null));
			dataArea.StartCommand.Execute(null);
			Until(() => this.Shown is MenuPage);
			using (var scope = SqliteScope.NewForRead())
			{
				Assert.Equal("現金", scope.ExecuteScalar("SELECT Name FROM Kmk WHERE Id = 34"));
			}
			this.Open("出納帳入力");
			var main = (A010MainViewModel)this.Shown.BindingContext;
			// The demo data gives three cash-book entries.
			Until(() => main.ListViewModel.Items.Count == 3);
			Assert.Empty(this.m_Alerts);
		}

		/// <summary>いま表示しているページ (最上位のモーダル、無ければメイン。ナビゲーションならその先頭)。</summary>
		private Xamarin.Forms.Page Shown
		{
			get
			{
				var app = Xamarin.Forms.Application.Current;
				// The top modal is used if there is one; otherwise the main page is used. A
				// NavigationPage is unwrapped to its current page.
				var page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
				return (page as NavigationPage)?.CurrentPage ?? page;
			}
		}

		/// <summary>
		/// This is null whenever the page shown is not an ActivationPage, which lets ViewModel keep
		/// polling.
		/// </summary>
		private ActivationPage Activation => this.Shown as ActivationPage;

		/// <summary>ログイン・ロックの画面が T の ViewModel の画面に変わるのを待つ。</summary>
		private T ViewModel<T>() where T : ViewModelBase
		{
			// The gate swaps view models in place, so the test waits until the one shown is of
			// type T.
			Until(() => this.Activation?.MainContentViewModel is T);
			return (T)this.Activation.MainContentViewModel;
		}

		/// <summary>
		/// This assumes the shown page is the menu, whose content is its ListView.
		/// </summary>
		private ListView MenuList => (ListView)((ContentPage)this.Shown).Content;

		private IEnumerable<MenuPageItem> Menu => this.MenuList.ItemsSource.Cast<MenuPageItem>();

		private void ServiceLogin(string password)
		{
			var login = this.ViewModel<ServiceLoginViewModel>();
			login.ServiceUserId = "svc";
			login.Password = password;
			login.LoginCommand.Execute(null);
		}

		/// <summary>データ領域の選択を開き、サーバーから一覧が届くのを待つ。</summary>
		private DataAreaSelectViewModel SelectDataArea()
		{
			// The data-area login view model is taken before the selection page covers it.
			var login = this.ViewModel<DataAreaLoginViewModel>();
			login.SystemUserId = "user1";
			login.Password = "pass1";
			login.SelectDataAreaCommand.Execute(null);
			// The selection page is read from the newly shown page's content, and its groups fill
			// in once the server answers.
			var select = (DataAreaSelectViewModel)((ContentPage)this.Shown).Content.BindingContext;
			Until(() => select.Groups.Count > 0);
			return select;
		}

		/// <summary>サービスログイン、データ領域の選択、開始を経てメニューまで進む。</summary>
		private void LoginToMenu()
		{
			this.ServiceLogin("svcpass");
			var login = this.ViewModel<DataAreaLoginViewModel>();
			var select = this.SelectDataArea();
			// The login view model is read before selecting, because after the choice the gate
			// returns with SelectedDataArea set.
			select.DataAreaList.SelectedItem = select.Groups[0][0];
			Until(() => login.SelectedDataArea != null && this.Shown is ActivationPage);
			login.StartCommand.Execute(null);
			Until(() => this.Shown is MenuPage);
		}

		/// <summary>Activity のオプションメニューにある、その文字の項目 (作られるまで待つ)。</summary>
		private IMenuItem MenuItem(string title)
		{
			IMenuItem item = null;
			Until(() =>
			{
				var menu = this.m_Activity.Menu;
				// Menu stays null until the activity builds its options menu, so items are matched
				// by title only after it exists.
				item = menu == null ? null : Enumerable.Range(0, menu.Size()).Select(menu.GetItem).FirstOrDefault(i => i.TitleFormatted.ToString() == title);
				return item != null;
			});
			return item;
		}

		/// <summary>メニューの項目を選ぶ。</summary>
		private void Open(string title)
		{
			this.MenuList.SelectedItem = this.Menu.Single(i => i.Title == title);
			// The wait ends once any page other than the menu is in front.
			Until(() => !(this.Shown is MenuPage));
		}

		/// <summary>アクションバーの戻る矢印 (Android では ActionBar が作る Home の項目)。</summary>
		private sealed class HomeItem : IMenuItem
		{
			public int ItemId => Android.Resource.Id.Home;
			public Java.Lang.ICharSequence TitleFormatted => null;
			public bool IsEnabled => true;
			public Android.Graphics.Drawables.Drawable Icon => null;
			public IMenuItem SetEnabled(bool enabled) => this;
			public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon) => this;
		}

		private static void Until(Func<bool> condition)
		{
			// Polls every 50 ms and fails after 30,000 ms of waiting, which is 600 sleeps. The
			// time spent checking the condition is not counted.
			for (var wait = 0; !condition(); wait += 50)
			{
				Assert.True(wait < 30000, "待ちきれませんでした。");
				Thread.Sleep(50);
			}
		}
	}
}
