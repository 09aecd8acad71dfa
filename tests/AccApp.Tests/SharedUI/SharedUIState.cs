/*
 * Rebuilds SharedUI's global state before each test and cleans it up afterwards. The constructor
 * points ACCAPP_DATA_DIR at a fresh temp folder, clears the cached PcaAppContext and
 * AppLockSettings singletons and creates a new Application. It also routes every alert into a
 * queue. Dispose closes all pages and deletes the folder. The static helpers log in by setting
 * token and area fields, reload saved settings, push pages as modals and press buttons by their
 * text.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using PCA.CloudLib;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.SharedUITests
{
	/// <summary>
	/// SharedUI の大域の状態 (PcaAppContext、AppLockSettings、Application.Current、アラートの答え) を
	/// テストごとに作り直す。ACCAPP_DATA_DIR を使うので、サーバーのテストと同じコレクションで順に動かす。
	/// </summary>
	[Collection("Server")]
	public abstract class SharedUIState : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own folder, so saved settings never carry over between
		/// tests.
		/// </summary>
		private readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "accapp-ui-" + Guid.NewGuid().ToString("N"));

		/// <summary>出たアラートのメッセージ (どれも閉じるボタンで答える)。</summary>
		protected readonly ConcurrentQueue<string> Alerts = new ConcurrentQueue<string>();

		protected SharedUIState()
		{
			// The variable must be set before Reset, so the reloaded singletons read from this
			// empty folder.
			Environment.SetEnvironmentVariable("ACCAPP_DATA_DIR", this.m_DataDir);
			Reset(this.Alerts);
		}

		public void Dispose()
		{
			// Pages are closed before the folder is deleted, so nothing still reads from it.
			CloseApp();
			if (Directory.Exists(this.m_DataDir))
			{
				Directory.Delete(this.m_DataDir, true);
			}
		}

		/// <summary>
		/// 画面をすべて閉じる。OnDisappearing でメッセージ (MenuUpdated、BackPreview) の購読が解かれ、
		/// 前のテストの画面が次のテストのメッセージを受けない。
		/// </summary>
		internal static void CloseApp()
		{
			var app = Xamarin.Forms.Application.Current;
			if (app?.MainPage == null) return;
			// The navigation is captured before MainPage is cleared, so the remaining modals can
			// still be popped.
			var navigation = app.MainPage.Navigation;
			app.MainPage = null;
			while (navigation.ModalStack.Count > 0) navigation.PopModalAsync().Wait();
		}

		/// <summary>アプリを新しく起動したときと同じく、保存された状態を ACCAPP_DATA_DIR から読み直させる。</summary>
		internal static void Reset(ConcurrentQueue<string> alerts)
		{
			DropInstance(typeof(PcaAppContext));
			DropInstance(typeof(AppLockSettings));
			Xamarin.Essentials.Platform.Init(new Activity(), null);
			// Constructing the Application makes it Application.Current with a blank main page for
			// modals to be pushed onto.
			new Xamarin.Forms.Application { MainPage = new ContentPage() };
			// Both alert hooks record the message and return null, so no dialog waits for input.
			Page.AlertAnswer = AlertDialog.AlertAnswer = (title, message, buttons) =>
			{
				alerts.Enqueue(message);
				return null;
			};
		}

		private static void DropInstance(Type type)
		{
			// Clearing the private static s_Instance field makes the next Instance access build a
			// new object.
			type.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>端末に保存されたロックの設定を読み直す。</summary>
		internal static AppLockSettings SavedLockSettings()
		{
			DropInstance(typeof(AppLockSettings));
			return AppLockSettings.Instance;
		}

		internal static void LogIn(bool service, bool dataArea)
		{
			var context = PcaAppContext.Instance;
			// An empty CertTokenId means no service login, and an empty area name with null
			// DataAreaInfo means no data-area login.
			context.Account.CertTokenId = service ? "token" : string.Empty;
			context.Account.CurrentDataAreaName = dataArea ? "area1" : string.Empty;
			context.DataAreaInfo = dataArea ? new DataAreaInfo { Name = "area1" } : null;
		}

		internal static void SetPasscode(string passcode)
		{
			AppLockSettings.Instance.PasscodeEnabled = true;
			AppLockSettings.Instance.Passcode = passcode;
		}

		internal static ActivationPage ShowActivation(ActivationViewType viewType)
		{
			var page = new ActivationPage(viewType);
			// The push is not awaited, and the page is returned at once for the test to drive.
			Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(page));
			return page;
		}

		internal static int ModalCount => Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count;

		/// <summary>ActivationPage や ChangePasscodeLockPage がいま出している中身。</summary>
		internal static View Content(Page page) => page.FindByName<SlidableContentView>("BaseView").MainContent;

		/// <summary>
		/// Single throws unless exactly one button carries the text.
		/// </summary>
		internal static Button ButtonOf(View view, string text) => view.GetChildren().OfType<Button>().Single(b => b.Text == text);

		/// <summary>数字のボタンを順に押す (押すたびに、そのとき出ている画面のボタンを押す)。</summary>
		internal static void Type(Page page, string digits)
		{
			foreach (var digit in digits)
			{
				// Content is looked up again for every digit, because a digit can swap in a new
				// view, such as the re-entry view after the fourth digit.
				ButtonOf(Content(page), digit.ToString()).SendClicked();
			}
		}
	}
}
