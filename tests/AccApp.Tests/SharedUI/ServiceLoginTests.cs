using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AccApp.Tests.Server;
using SharedUI;
using Xamarin.Forms;
using Xunit;
using static AccApp.Tests.SharedUITests.SharedUIState;

namespace AccApp.Tests.SharedUITests
{
	/// <summary>
	/// サービスログイン画面: 空の欄があれば押せず、パスワードが違えばアラートを出して失敗を数える。ヘルプは概要のページを出す。
	/// </summary>
	[Collection("Server")]
	public class ServiceLoginTests : ServerDatabase
	{
		private readonly ConcurrentQueue<string> m_Alerts = new ConcurrentQueue<string>();

		public ServiceLoginTests()
		{
			// This class derives from ServerDatabase, not SharedUIState, so it calls the static
			// Reset itself to rebuild the app singletons and capture alerts.
			Reset(this.m_Alerts);
			this.Sql("INSERT INTO public.Common_Global_ServiceUser VALUES ('svc1', 'right', 'Acc10SDO', 'sys1')");
		}

		private static View Fill(ActivationPage page, string userId, string password)
		{
			var view = Content(page);
			var entries = view.GetChildren().OfType<Entry>().ToArray();
			// The view's first Entry is the user ID and the second is the password.
			entries[0].Text = userId;
			entries[1].Text = password;
			return view;
		}

		[Theory]
		[InlineData("svc1", "", false)]
		[InlineData("  ", "right", false)] // 末尾の空白は除く
		[InlineData("svc1", "right", true)]
		public void 空の欄があるとログインボタンは押せない(string userId, string password, bool enabled)
		{
			var view = Fill(ShowActivation(ActivationViewType.ServiceLogin), userId, password);

			Assert.Equal(enabled, ButtonOf(view, "ログイン").IsEnabled);
		}

		[Theory]
		[InlineData(0, ActivationViewType.ServiceLogin)]
		[InlineData(4, ActivationViewType.AppLock)] // 5 回目の失敗でロックアウト
		public void パスワードが違うとアラートが出て失敗が数えられる(int failedBefore, ActivationViewType expected)
		{
			AppLockSettings.Instance.ServiceLogonFailedAttempts = failedBefore;
			var page = ShowActivation(ActivationViewType.ServiceLogin);

			// Login runs asynchronously, so the result is awaited below rather than read right
			// after the click.
			ButtonOf(Fill(page, "svc1", "wrong"), "ログイン").SendClicked();

			// Waits up to 10 seconds for both the alert and the expected view, since the two can
			// arrive in either order.
			Assert.True(SpinWait.SpinUntil(() => !this.m_Alerts.IsEmpty && page.CurrentViewType == expected, 10000));
			Assert.Equal("サービスユーザーIDまたはパスワードが間違っています。", Assert.Single(this.m_Alerts));
			var saved = SavedLockSettings();
			// Each failed attempt adds one to the saved count. Starting at 4 gives 5, which is the
			// count that triggers AppLock.
			Assert.Equal(failedBefore + 1, saved.ServiceLogonFailedAttempts);
			Assert.True(saved.ServiceLoginJustBeforeCertFailed);
			Assert.False(PcaAppContext.Instance.IsServiceLoggedIn);
		}

		[Fact]
		public void ヘルプを押すと概要のページが表示される()
		{
			var page = ShowActivation(ActivationViewType.ServiceLogin);

			ButtonOf(Content(page), "ヘルプ").SendClicked();

			// Help pushes an EmbeddedWebPage onto the NavigationPage that hosts the activation
			// page.
			var help = Assert.IsType<EmbeddedWebPage>(((NavigationPage)page.Parent).CurrentPage);
			Assert.Contains("サービスユーザーIDとパスワードでサービスにログインし", help.FindByName<WebView>("WebView").Html);
		}
	}
}
