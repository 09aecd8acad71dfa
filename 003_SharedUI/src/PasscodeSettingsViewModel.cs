/*
 * Backs a passcode settings screen. Three toggles read and write the AppLockSettings singleton
 * directly and save after every real change, and three commands open a modal
 * ChangePasscodeLockPage in Disable, Enable or UnLockWithChange mode. The passcode flow writes
 * PasscodeEnabled itself, so the enable and disable commands pass a callback that re-raises
 * IsPasscodeEnabled to refresh the binding. The change command passes none, since it leaves that
 * flag alone.
 */
using PCA.CloudLib;
using Xamarin.Forms;

namespace SharedUI
{
	public class PasscodeSettingsViewModel : ViewModelBase
	{
		public PasscodeSettingsViewModel()
		{
			DisablePasscodeLockCommand = new Command(ExecuteDisablePasscodeLock, CanExecuteDisablePasscodeLock);
			ChangePasscodeLockCommand = new Command(ExecuteChangePasscodeLock, CanExecuteChangePasscodeLock);
			EnablePasscodeSettingCommand = new Command(ExecuteEnablePasscodeSetting, CanExecuteEnablePasscodeSetting);
		}

		#region properties

		/// <summary>
		/// Has no backing field, so the getter always reflects the current setting; that is why a
		/// property-changed notification alone refreshes it.
		/// </summary>
		public bool IsPasscodeEnabled
		{
			get { return AppLockSettings.Instance.PasscodeEnabled; }
			set
			{
				if (AppLockSettings.Instance.PasscodeEnabled != value)
				{
					AppLockSettings.Instance.PasscodeEnabled = value;
					AppLockSettings.Instance.Save();
					OnPropertyChanged(nameof(IsPasscodeEnabled));
				}
			}
		}

		public bool IsPasscodeOnActivate
		{
			get { return AppLockSettings.Instance.PasscodeOnActivate; }
			set
			{
				if (AppLockSettings.Instance.PasscodeOnActivate != value)
				{
					AppLockSettings.Instance.PasscodeOnActivate = value;
					AppLockSettings.Instance.Save();
					OnPropertyChanged(nameof(IsPasscodeOnActivate));
				}
			}
		}

		public bool IsClearServiceDataOnPasscodeFailed
		{
			get { return AppLockSettings.Instance.ClearServiceDataOnPasscodeFailed; }
			set
			{
				if (AppLockSettings.Instance.ClearServiceDataOnPasscodeFailed != value)
				{
					AppLockSettings.Instance.ClearServiceDataOnPasscodeFailed = value;
					AppLockSettings.Instance.Save();
					OnPropertyChanged(nameof(IsClearServiceDataOnPasscodeFailed));
				}
			}
		}

		#endregion

		#region commands

		public Command ChangePasscodeLockCommand { get; private set; }
		private void ExecuteChangePasscodeLock()
		{
			var page = new ChangePasscodeLockPage(PasscodeLockViewMode.UnLockWithChange);
			// Pushed without animation inside a NavigationPage; the change flow starts by asking
			// for the old code.
			View.Navigation.PushModalAsync(new NavigationPage(page), false);
		}
		private bool CanExecuteChangePasscodeLock()
		{
			// Always true, so this command never disables itself; the other two CanExecute methods
			// behave the same.
			return true;
		}

		public Command DisablePasscodeLockCommand { get; private set; }

		private void ExecuteDisablePasscodeLock()
		{
			var page = new ChangePasscodeLockPage(PasscodeLockViewMode.Disable, () =>
			{
				OnPropertyChanged(nameof(IsPasscodeEnabled));
			});
			View.Navigation.PushModalAsync(new NavigationPage(page), false);
		}
		private bool CanExecuteDisablePasscodeLock()
		{
			return true;
		}

		public Command EnablePasscodeSettingCommand { get; private set; }

		private void ExecuteEnablePasscodeSetting()
		{
			var page = new ChangePasscodeLockPage(PasscodeLockViewMode.Enable, () =>
			{
				OnPropertyChanged(nameof(IsPasscodeEnabled));
			});
			View.Navigation.PushModalAsync(new NavigationPage(page), false);
		}
		private bool CanExecuteEnablePasscodeSetting()
		{
			return true;
		}
		#endregion
	}
}
