/*
 * Tests the passcode rules of PasscodeLockViewModel through ChangePasscodeLockPage and
 * ActivationPage. It covers setting a passcode by typing it twice, restarting from the first entry
 * when the two differ, and locking out after five wrong entries. Settings are read back with
 * SavedLockSettings, so each assertion checks the saved state.
 */
using System;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.SharedUITests
{
	/// <summary>
	/// PasscodeLockViewModel のパスコードの決まり: 設定は再入力で確かめ、続けて間違えるとロックアウトする。
	/// </summary>
	public class PasscodeLockTests : SharedUIState
	{
		private static ChangePasscodeLockPage ShowEnable(Action closed)
		{
			// Opening in Enable mode starts the enter-then-confirm sequence; closed runs once the
			// passcode is saved.
			var page = new ChangePasscodeLockPage(PasscodeLockViewMode.Enable, closed);
			// The page is pushed as a modal without awaiting, and tests check ModalCount right
			// after typing.
			Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(page));
			return page;
		}

		[Fact]
		public void パスコードは再入力が一致すると有効になる()
		{
			var closed = 0;
			var page = ShowEnable(() => closed++);

			Type(page, "1234");
			// After four digits, the same page switches to the re-entry caption.
			Assert.Equal("パスコードの再入力", ((PasscodeLockViewModel)page.MainContentViewModel).LabelCaption);
			Type(page, "1234");

			Assert.Equal(0, ModalCount);
			Assert.Equal(1, closed);
			var saved = SavedLockSettings();
			Assert.True(saved.PasscodeEnabled);
			Assert.Equal("1234", saved.Passcode);
		}

		[Fact]
		public void 再入力が違うと最初の入力からやり直す()
		{
			var page = ShowEnable(null);

			Type(page, "1234");
			Type(page, "5678");

			var vm = (PasscodeLockViewModel)page.MainContentViewModel;
			Assert.Equal(PasscodeLockViewMode.Enable, vm.ViewMode);
			Assert.Equal("パスコードが一致しません。もう一度入力して下さい。", vm.FailedCaption);
			// A mismatch keeps the modal open and saves nothing.
			Assert.Equal(1, ModalCount);
			Assert.False(SavedLockSettings().PasscodeEnabled);

			// After a mismatch, the next two entries form a fresh enter-and-confirm pair.
			Type(page, "5678");
			Type(page, "5678");
			Assert.Equal("5678", SavedLockSettings().Passcode);
		}

		[Theory]
		[InlineData(false, ActivationViewType.AppLock)]
		[InlineData(true, ActivationViewType.ServiceLogin)] // 失敗したらデータを消す設定: ログインからやり直し
		public void パスコードを5回間違えるとロックアウトされる(bool clearServiceData, ActivationViewType expected)
		{
			LogIn(true, true);
			SetPasscode("1234");
			AppLockSettings.Instance.ClearServiceDataOnPasscodeFailed = clearServiceData;
			var page = ShowActivation(ActivationViewType.PasscodeEnter);

			// Four wrong entries raise the counter to 4 but leave the passcode screen in place.
			for (var i = 0; i < 4; i++)
			{
				Type(page, "0000");
			}
			Assert.Equal("パスコード入力4回失敗", ((PasscodeLockViewModel)page.MainContentViewModel).FailedCaption);
			Assert.Equal(4, SavedLockSettings().PasscodeFailedAttempts);
			Assert.Equal(ActivationViewType.PasscodeEnter, page.CurrentViewType);

			// The fifth failure either locks the app or, with ClearServiceDataOnPasscodeFailed,
			// logs out and disables the passcode.
			Type(page, "0000");
			Assert.Equal(expected, page.CurrentViewType);
			var saved = SavedLockSettings();
			Assert.Equal(!clearServiceData, saved.PasscodeEnabled);
			// A LockStartTime within the last minute means the lockout was just started.
			Assert.Equal(!clearServiceData, saved.LockStartTime > DateTime.Now.AddMinutes(-1));
			Assert.Equal(!clearServiceData, PcaAppContext.Instance.IsServiceLoggedIn);
		}
	}
}
