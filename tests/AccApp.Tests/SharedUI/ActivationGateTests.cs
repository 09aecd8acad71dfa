/*
 * Tests how the activation gate chooses the first screen on launch or resume. One test resumes an
 * app with a passcode set, enters a wrong code and then the right one. It checks the failure
 * counter and that the modal closes. The other tests call ActivationPage.GetNextViewType directly,
 * with login, passcode and lockout state set up through the SharedUIState helpers.
 */
using System;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.SharedUITests
{
	/// <summary>
	/// 起動・再開の関門: ActivationPage.GetNextViewType がロックの設定とログインの状態から次の画面を選ぶ。
	/// </summary>
	public class ActivationGateTests : SharedUIState
	{
		[Fact]
		public void 再開するとパスコード画面が出て正しいパスコードで閉じる()
		{
			LogIn(true, true);
			SetPasscode("1234");
			var app = new ApplicationBase { MainPage = new ContentPage() };

			// Resuming has to push the gate as a single modal that wraps a NavigationPage around
			// the ActivationPage.
			app.SendResume();
			var page = Assert.IsType<ActivationPage>(((NavigationPage)Assert.Single(app.MainPage.Navigation.ModalStack)).CurrentPage);
			Assert.Equal(ActivationViewType.PasscodeEnter, page.CurrentViewType);

			// 1 回間違えてから正しく入れると、失敗回数は戻り、関門は閉じる
			Type(page, "0000");
			// SavedLockSettings reloads from storage, so this proves the failure count was saved,
			// not just held in memory.
			Assert.Equal(1, SavedLockSettings().PasscodeFailedAttempts);
			Type(page, "1234");
			Assert.Equal(0, ModalCount);
			// A correct entry resets the failure counter to zero.
			Assert.Equal(0, SavedLockSettings().PasscodeFailedAttempts);
		}

		/// <summary>
		/// Column order is: service login, data-area login, passcode enabled, PasscodeOnActivate,
		/// fromOnActivated, activatedCount, expected view. For example, in row three both logins
		/// are present and the passcode is off, so nothing is shown.
		/// </summary>
		[Theory]
		[InlineData(false, false, false, true, true, 0, ActivationViewType.ServiceLogin)]
		[InlineData(true, false, false, true, true, 0, ActivationViewType.DataAreaLogin)]
		[InlineData(true, true, false, true, true, 1, ActivationViewType.None)]
		[InlineData(false, false, true, true, true, 0, ActivationViewType.PasscodeEnter)] // パスコードはログインより先
		[InlineData(true, true, true, false, true, 0, ActivationViewType.PasscodeEnter)]  // 起動時は毎回
		[InlineData(true, true, true, false, true, 2, ActivationViewType.None)]           // 再開時は求めない設定
		[InlineData(true, true, true, true, false, 0, ActivationViewType.None)]           // 起動・再開でなければ求めない
		public void 次の画面はパスコードとログインの状態で決まる(bool service, bool dataArea, bool passcode, bool onActivate, bool fromOnActivated, int activatedCount, ActivationViewType expected)
		{
			LogIn(service, dataArea);
			AppLockSettings.Instance.PasscodeEnabled = passcode;
			AppLockSettings.Instance.PasscodeOnActivate = onActivate;

			Assert.Equal(expected, ActivationPage.GetNextViewType(fromOnActivated, activatedCount));
		}

		[Theory]
		[InlineData(4, ActivationViewType.AppLock)]
		[InlineData(5, ActivationViewType.None)]  // ロックアウトの 5 分が過ぎた
		[InlineData(-1, ActivationViewType.None)] // 開始時刻が未来 (端末の時計が戻った)
		public void ロックアウト中はログインしていてもアプリロック画面(double minutesAgo, ActivationViewType expected)
		{
			LogIn(true, true);
			AppLockSettings.Instance.LockStartTime = DateTime.Now.AddMinutes(-minutesAgo);

			Assert.Equal(expected, ActivationPage.GetNextViewType(true, 1));
		}
	}
}
