/*
 * Drives a keypad screen for a numeric passcode or a one-time password. Digits arrive through
 * InputCodeCommand and collect in Passcode, which shows them as filled or empty dots in up to six
 * bound labels. When the entry reaches PasscodeLength, ViewMode decides what happens: unlock-style
 * modes validate the code and count failures, Enable and Change open a Confirm view model that
 * carries the first entry, and UnLockWithChange opens a Change view. Each mode's constructor
 * branch builds the completion callback that writes AppLockSettings, so a Confirm step runs the
 * callback built by the step before it. Failure counts and certification data live in the shared
 * AppLockSettings singleton and are saved on every change.
 */
using System;
using PCA.CloudLib;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace SharedUI
{
	public class PasscodeLockViewModel : ViewModelBase
	{
		private const string InputCodeText = "●";
		private const string EmptyCodeText = "○";

		#region fields
		private string _FailedCaption = string.Empty;
		private string _CodeLabel1 = EmptyCodeText;
		private string _CodeLabel2 = EmptyCodeText;
		private string _CodeLabel3 = EmptyCodeText;
		private string _CodeLabel4 = EmptyCodeText;
		private string _CodeLabel5 = EmptyCodeText;
		private string _CodeLabel6 = EmptyCodeText;
		/// <summary>
		/// Set only by the private Confirm constructor; after a mismatch, a new view model is built
		/// in this mode so the user repeats that step.
		/// </summary>
		private PasscodeLockViewMode _beforeViewMode;
		#endregion

		#region constructors
		public PasscodeLockViewModel(
			PasscodeLockViewMode viewMode,
			bool isOnetimePassword,
			System.Action closedAfterAction = null,
			string labelCaption = null)
		{
			// Set first because PasscodeName, PasscodeLength and the choice of stored failure
			// counter below all read it.
			IsOneTimePassword = isOnetimePassword;
			// Moves m_Passcode from null to empty, which also resets the dot labels; later code
			// reads Passcode.Length and needs it non-null.
			Passcode = string.Empty;

			InputCodeCommand = new Command<object>(ExecuteInputCode);
			RemoveCodeCommand = new Command(ExecuteRemoveCode);

			DataAreaLogoffCommand = new Command(ExecuteDataAreaLogoff, CanExecuteDataAreaLogoff);
			ViewMode = viewMode;
			var settings = AppLockSettings.Instance;
			// The setter saves the value back and writes FailedCaption whenever the stored count
			// is nonzero, so a reopened lock screen shows the earlier failures.
			FailedAttempts = IsOneTimePassword ? settings.RSASecurIDCertifyFailedAttempts : settings.PasscodeFailedAttempts;
			ClosedAfterAction = closedAfterAction;
			switch (ViewMode)
			{
				case PasscodeLockViewMode.Disable:

					LabelCaption = string.IsNullOrEmpty(labelCaption) ? PasscodeName + "を入力" : labelCaption;
					CompletedAction = () =>
					{
						settings.PasscodeEnabled = false;
						settings.PasscodeFailedAttempts = 0;
						settings.Save();
						Fire_ClosedAfterAction();
					};
					break;

				case PasscodeLockViewMode.UnLock:

					LabelCaption = string.IsNullOrEmpty(labelCaption) ? PasscodeName + "を入力" : labelCaption;
					CompletedAction = () =>
					{
						Fire_ClosedAfterAction();
					};
					break;

				case PasscodeLockViewMode.Enable:

					LabelCaption = string.IsNullOrEmpty(labelCaption) ? PasscodeName + "を入力" : labelCaption;
					// The lambda reads this instance's Passcode when it runs; the Enable step
					// never clears its entry, so when the Confirm step invokes this callback, the
					// first entry is what gets saved.
					CompletedAction = () =>
					{
						settings.PasscodeEnabled = true;
						settings.Passcode = Passcode;
						settings.PasscodeFailedAttempts = 0;
						settings.Save();
						Fire_ClosedAfterAction();
					};
					break;


				// No CompletedAction here: a correct old code only swaps in a Change view, whose
				// own callback saves the new code.
				case PasscodeLockViewMode.UnLockWithChange:

					LabelCaption = string.IsNullOrEmpty(labelCaption) ? "古い" + PasscodeName + "を入力" : labelCaption;
					break;

				case PasscodeLockViewMode.Change:

					LabelCaption = string.IsNullOrEmpty(labelCaption) ? "新しい" + PasscodeName + "を入力" : labelCaption;
					CompletedAction = () =>
					{
						settings.Passcode = Passcode;
						settings.PasscodeFailedAttempts = 0;
						settings.Save();
						Fire_ClosedAfterAction();
					};
					break;

				// CompletedAction stays null in this branch; the private constructor below
				// supplies it.
				case PasscodeLockViewMode.Confirm:
					LabelCaption = string.IsNullOrEmpty(labelCaption) ? PasscodeName + "の再入力" : labelCaption;
					break;
			}


		}

		/// <summary>
		/// Builds the confirmation step: chains to the public constructor in Confirm mode, then
		/// replaces the null CompletedAction with the previous step's callback and records that
		/// step's mode for a retry.
		/// </summary>
		private PasscodeLockViewModel(
			PasscodeLockViewMode beforeViewMode,
			bool isOnetimePassword,
			System.Action closedAfterAction,
			System.Action closedWithCompletedAction,
			string labelCaption = null
		) : this(PasscodeLockViewMode.Confirm, isOnetimePassword, closedAfterAction, labelCaption)
		{
			CompletedAction = closedWithCompletedAction;
			_beforeViewMode = beforeViewMode;
		}

		#endregion

		#region public fun

		System.Action ClosedAfterAction { get; set; }
		System.Action CompletedAction { get; set; }

		void Fire_ClosedAfterAction()
		{
			if (ClosedAfterAction != null)
				ClosedAfterAction();
		}

		void Fire_CompletedAction()
		{
			if (CompletedAction != null)
			{
				CompletedAction();
			}
		}
		#endregion

		bool m_IsBusy = false;
		public bool IsBusy
		{
			get { return m_IsBusy; }
			set
			{
				if (m_IsBusy == value)
				{
					return;
				}

				m_IsBusy = value;
				OnPropertyChanged("IsBusy");
				// Makes the logoff command re-query CanExecuteDataAreaLogoff, so it is disabled
				// while a one-time password is being certified.
				DataAreaLogoffCommand.ChangeCanExecute();
			}
		}
		#region properties

		public PasscodeLockViewMode ViewMode { get; private set; }
		public string CorrectCode { get { return AppLockSettings.Instance.Passcode; } }

		int _FailedAttempts = 0;
		/// <summary>
		/// Each change is saved at once to the counter that matches the mode, and the failure
		/// caption is rewritten with the new count.
		/// </summary>
		int FailedAttempts
		{
			get { return _FailedAttempts; }
			set
			{
				if (_FailedAttempts == value)
				{
					return;
				}

				_FailedAttempts = value;
				var settings = AppLockSettings.Instance;
				if (IsOneTimePassword)
				{
					settings.RSASecurIDCertifyFailedAttempts = value;
				}
				else
				{
					settings.PasscodeFailedAttempts = value;
				}
				settings.Save();
				FailedCaption = string.Format("{0}入力{1}回失敗", PasscodeName, value);
			}
		}

		public string FailedCaption
		{
			get
			{
				// Returns and stores a single space instead of an empty string, so the bound label
				// always has text; the setter's equality check then compares against that space.
				if (string.IsNullOrEmpty(_FailedCaption))
					_FailedCaption = " ";
				return _FailedCaption;
			}
			set
			{
				if (_FailedCaption == value)
				{
					return;
				}

				_FailedCaption = value;
				OnPropertyChanged("FailedCaption");
			}
		}

		string ConfirmTargetCode { get; set; }

		string _LabelCaption;
		public string LabelCaption
		{
			get { return _LabelCaption; }
			set
			{
				if (_LabelCaption == value)
				{
					return;
				}

				_LabelCaption = value;
				OnPropertyChanged("LabelCaption");
			}
		}

		bool _IsOneTimePassword = false;
		public bool IsOneTimePassword
		{
			get { return _IsOneTimePassword; }
			private set
			{
				if (_IsOneTimePassword == value)
				{
					return;
				}

				_IsOneTimePassword = value;
				OnPropertyChanged("IsOneTimePassword");
				var settings = AppLockSettings.Instance;
				// Runs only when the flag actually changes, that is when the constructor passes
				// true; the constructor's later assignment of the same count is then a no-op.
				FailedAttempts = value ? settings.RSASecurIDCertifyFailedAttempts : settings.PasscodeFailedAttempts;
			}
		}
		public int PasscodeLength
		{
			get
			{
				// Six digits for one-time passwords, four for passcodes; this decides both when
				// input is evaluated and how many dot labels are updated.
				if (IsOneTimePassword)
					return 6;
				return 4;
			}
		}

		public string PasscodeName
		{
			get
			{
				if (IsOneTimePassword)
					return "ワンタイムパスワード";
				return "パスコード";
			}
		}

		public string CodeLabel1
		{
			get { return _CodeLabel1; }
			set
			{
				if (_CodeLabel1 == value)
				{
					return;
				}

				_CodeLabel1 = value;
				OnPropertyChanged("CodeLabel1");
			}
		}

		public string CodeLabel2
		{
			get { return _CodeLabel2; }
			set
			{
				if (_CodeLabel2 == value)
				{
					return;
				}

				_CodeLabel2 = value;
				OnPropertyChanged("CodeLabel2");
			}
		}

		public string CodeLabel3
		{
			get { return _CodeLabel3; }
			set
			{
				if (_CodeLabel3 == value)
				{
					return;
				}

				_CodeLabel3 = value;
				OnPropertyChanged("CodeLabel3");
			}
		}

		public string CodeLabel4
		{
			get { return _CodeLabel4; }
			set
			{
				if (_CodeLabel4 == value)
				{
					return;
				}

				_CodeLabel4 = value;
				OnPropertyChanged("CodeLabel4");
			}
		}

		public string CodeLabel5
		{
			get { return _CodeLabel5; }
			set
			{
				if (_CodeLabel5 == value)
				{
					return;
				}

				_CodeLabel5 = value;
				OnPropertyChanged("CodeLabel5");
			}
		}

		public string CodeLabel6
		{
			get { return _CodeLabel6; }
			set
			{
				if (_CodeLabel6 == value)
				{
					return;
				}

				_CodeLabel6 = value;
				OnPropertyChanged("CodeLabel6");
			}
		}

		private string m_Passcode = null;

		public string Passcode
		{
			get { return m_Passcode; }
			set
			{
				if (m_Passcode == value)
				{
					return;
				}

				// The equality check runs before null is turned into empty, so assigning null
				// while the value is already null changes nothing.
				m_Passcode = value ?? string.Empty;
				OnPropertyChanged("Passcode");

				// Refreshes only the first PasscodeLength labels: with length 4 and entry 12,
				// labels 1–2 become filled and 3–4 empty, while labels 5–6 are left untouched.
				for (int i = 0; i < PasscodeLength; i++)
				{
					var v = i < m_Passcode.Length ? InputCodeText : EmptyCodeText;

					switch (i)
					{
						case 0:
							CodeLabel1 = v;
							break;
						case 1:
							CodeLabel2 = v;
							break;
						case 2:
							CodeLabel3 = v;
							break;
						case 3:
							CodeLabel4 = v;
							break;
						case 4:
							CodeLabel5 = v;
							break;
						case 5:
							CodeLabel6 = v;
							break;
					}
				}
			}
		}



		private async Task<bool> ValidatePasscodeAsync(string passcode)
		{
			var result = false;
			if (!this.IsOneTimePassword)
			{
				// An empty stored passcode never matches, so no entry unlocks when no passcode is
				// set.
				result = !string.IsNullOrEmpty(this.CorrectCode) && this.CorrectCode == passcode;
			}
			else
			{
				Exception exception = null;
				try
				{
					// Keeps the logoff command disabled during the server round trip; the finally
					// block clears it even if certification throws.
					this.IsBusy = true;
					var serlver = PcaServlet.Instance;
					var appContext = PcaAppContext.Instance;
					var rsaSecurIdInfo = appContext.RSASecurIdInfo;
					var settings = AppLockSettings.Instance;
					await Task.Run(() =>
					{
						// A code already recorded as certified for this token user skips the
						// server call. Otherwise only a PcaException from CertifyRSASecurId makes
						// the result false, because reaching the next line counts as success.
						if (!settings.IsCertifiedOneTimePassword(rsaSecurIdInfo.RSATokenUserId, passcode))
						{
							serlver.CertifyRSASecurId(AppInfo.CurrentAppIdForCert, rsaSecurIdInfo.RSATokenUserId, passcode);
						}
					});
					result = true;
				}
				catch (PcaException exc)
				{
					exception = exc;
				}
				finally
				{
					this.IsBusy = false;
				}
				if (exception != null)
				{
					// The alert appears only when the view is hosted under an activation page;
					// elsewhere a failed certification just returns false.
					var pclView = this.View as PasscodeLockView;
					if (pclView != null && pclView.ActivationPage != null)
					{
						await pclView.ActivationPage.DisplayAlertExt("RSASecurID認証エラー", exception.Message, "OK");
					}
				}
			}
			return result;
		}

		#endregion
		#region commands

		public Command InputCodeCommand { get; private set; }
		/// <summary>
		/// Ignores non-string or empty parameters. Input is appended only while the entry is
		/// shorter than PasscodeLength, and it is evaluated once it reaches exactly that length.
		/// After a success the entry stays full until RemoveCodeCommand trims it.
		/// </summary>
		private async void ExecuteInputCode(object obj)
		{
			var input = obj as string;
			if (string.IsNullOrEmpty(input))
				return;

			var appContext = PcaAppContext.Instance;
			var settings = AppLockSettings.Instance;
			var view = View as PasscodeLockView;
			PasscodeLockView newView = null;

			if (Passcode.Length < PasscodeLength)
			{
				Passcode += input;
				if (Passcode.Length == PasscodeLength)
				{
					switch (ViewMode)
					{
						case PasscodeLockViewMode.UnLock:
						case PasscodeLockViewMode.Disable:
							if (!await ValidatePasscodeAsync(Passcode))
							{
								FailedAttempts += 1;
								Passcode = string.Empty;

								// Lockout applies only to ordinary passcodes here. With data
								// wiping on, every failure from the maximum onward resets local
								// data. Otherwise only exact multiples lock: with a maximum of 5,
								// the 5th and 10th failures lock and the 6th through 9th do not.
								if (FailedAttempts >= AppLockSettings.PasscodeMaxFailedAttempts && !IsOneTimePassword)
								{
									if (settings.ClearServiceDataOnPasscodeFailed)
									{
										await appContext.ResetLocalData(true);
									}
									else if (FailedAttempts % AppLockSettings.PasscodeMaxFailedAttempts == 0)
									{
										settings.LockStartTime = DateTime.Now;
										settings.Save();
										if (view.ActivationPage != null)
										{
											await view.ActivationPage.NextAsync();
										}
										else
										{
											await appContext.ShowAppLock();
										}
									}
								}
							}
							else
							{
								FailedAttempts = 0;
								// Stores the certification time, token user and code in settings
								// and zeroes the one-time-password failure counter.
								if (this.IsOneTimePassword)
								{
									settings.RSASecurIDCertifiedTime = DateTime.Now;
									settings.RSASecurIDCertifiedTokenUserId = appContext.RSASecurIdInfo.RSATokenUserId;
									settings.RSASecurIDCertifiedPassword = this.Passcode;
									settings.RSASecurIDCertifyFailedAttempts = 0;
									settings.Save();
								}
								// Under an activation page the flow advances; otherwise the modal
								// closes before CompletedAction runs, so Disable's settings update
								// happens after the dialog is gone.
								if (view.ActivationPage != null)
								{
									await view.ActivationPage.NextAsync();
								}
								else if (view.HostView != null)
								{
									await view.HostView.Navigation.PopModalAsync();
									Fire_CompletedAction();
								}
							}

							break;
						case PasscodeLockViewMode.Enable:
							{
								newView = new PasscodeLockView(view.Title);
								// The first entry in Enable mode is not validated; it becomes the
								// ConfirmTargetCode of a Confirm view model that inherits this
								// step's callbacks and replaces the host's content.
								var vm = new PasscodeLockViewModel(PasscodeLockViewMode.Enable, IsOneTimePassword, ClosedAfterAction, CompletedAction, "パスコードの再入力") { View = newView };
								vm.ConfirmTargetCode = this.Passcode;
								newView.BindingContext = vm;
								await view.HostView.SetContent(newView);
							}
							break;
						case PasscodeLockViewMode.UnLockWithChange:
							if (!await ValidatePasscodeAsync(Passcode))
							{
								FailedAttempts += 1;
								Passcode = string.Empty;

								// Unlike the unlock branch, this check does not exclude one-time
								// passwords; on lock it closes the modal before showing the app
								// lock.
								if (FailedAttempts >= AppLockSettings.PasscodeMaxFailedAttempts)
								{
									if (settings.ClearServiceDataOnPasscodeFailed)
									{
										await appContext.ResetLocalData(true);
									}
									else if (FailedAttempts % AppLockSettings.PasscodeMaxFailedAttempts == 0)
									{
										settings.LockStartTime = DateTime.Now;
										settings.Save();
										await view.HostView.Navigation.PopModalAsync();
										await appContext.ShowAppLock();
									}
								}
							}
							else
							{
								FailedAttempts = 0;
								// Only ClosedAfterAction is passed on; the Change view model's own
								// constructor builds the callback that saves the new code.
								newView = new PasscodeLockView(PasscodeLockViewMode.Change, IsOneTimePassword, ClosedAfterAction, "新しいパスコードを入力");
								await view.HostView.SetContent(newView);

							}
							break;
						case PasscodeLockViewMode.Change:
							{
								newView = new PasscodeLockView(view.Title);
								var vm = new PasscodeLockViewModel(PasscodeLockViewMode.Change, IsOneTimePassword, ClosedAfterAction, CompletedAction, "パスコードの再入力") { View = newView };
								vm.ConfirmTargetCode = this.Passcode;
								newView.BindingContext = vm;
								await view.HostView.SetContent(newView);
							}
							break;
						case PasscodeLockViewMode.Confirm:
							// An empty ConfirmTargetCode counts as a match. On a mismatch, a new
							// view model in the previous mode restarts that step with the mismatch
							// caption and slides in from left to right.
							if (!string.IsNullOrEmpty(ConfirmTargetCode) && Passcode != ConfirmTargetCode)
							{
								newView = new PasscodeLockView(view.Title);
								var vm = new PasscodeLockViewModel(_beforeViewMode, IsOneTimePassword, ClosedAfterAction) { View = newView };
								vm.FailedCaption = PasscodeName + "が一致しません。もう一度入力して下さい。";
								newView.BindingContext = vm;
								await view.HostView.SetContent(newView, SlideDirection.LeftToRight);
							}
							else
							{
								await view.HostView.Navigation.PopModalAsync();
								CompletedAction?.Invoke();
							}
							break;
					}
				}
			}
		}

		public Command RemoveCodeCommand { get; private set; }
		private void ExecuteRemoveCode()
		{
			// Drops the last digit; an empty entry is left as it is.
			if (Passcode.Length <= 0)
			{
				return;
			}

			Passcode = Passcode.Substring(0, Passcode.Length - 1);
		}

		public Command DataAreaLogoffCommand { get; private set; }
		/// <summary>
		/// Available only in one-time-password mode and only while not busy. After the user
		/// confirms, it clears the current data area name and the RSA system user value, saves the
		/// context and advances the activation page.
		/// </summary>
		private async void ExecuteDataAreaLogoff()
		{
			if (this.IsBusy)
			{
				return;
			}
			var view = View as PasscodeLockView;

			if (await view.ActivationPage.DisplayAlertExt(string.Empty, "データ領域からログオフしますか？", "ログオフ", "キャンセル"))
			{
				var appContext = PcaAppContext.Instance;
				appContext.Account.CurrentDataAreaName = string.Empty;
				appContext.RSASecurIdInfo.ClearSystemUserValue();
				appContext.Save();
				await view.ActivationPage.NextAsync();
			}

		}
		private bool CanExecuteDataAreaLogoff()
		{
			return IsOneTimePassword && !IsBusy;
		}
		#endregion


	}
}
