/*
 * Drives the login screen where a system user enters an ID, a password and an optional one-time
 * password, picks a data area and starts the session. Four commands share the IsBusy and
 * IsNavigating flags: select data area, start, logoff and help. Each flag's setter re-queries
 * every command's CanExecute, so only one operation runs at a time. Selecting a data area pushes a
 * DataAreaSelectView dialog, and its Popped event copies the chosen area back. Start validates the
 * credentials on the server through StartAsync, stores the account and advances the activation
 * page. Certification failures counted in AppLockSettings can lock the app after either flow.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedUI
{
    using PCA.CloudLib;
    using SharedUI.Drawing;

    public class DataAreaLoginViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Set while a server call runs. Its setter also refreshes all four commands and closes the
        /// keyboard, on the UI thread.
        /// </summary>
        private bool m_IsBusy;

        /// <summary>
        /// Set while a page or dialog is being pushed. It disables the commands the same way
        /// m_IsBusy does.
        /// </summary>
        private bool m_IsNavigating;

        /// <summary>
        /// False in demo mode. Its setter re-queries SelectDataAreaCommand.
        /// </summary>
        private bool m_IsServerMode;

        private string m_SystemUserId;

        private string m_Password;

        private bool m_IsVisibleOneTimePassword;

        private string m_OneTimePassword;

        private DataAreaInfo m_SelectedDataArea;

        /// <summary>
        /// Cached row view model for m_SelectedDataArea. It is cleared whenever the selected area
        /// changes and is rebuilt lazily by SelectedDataAreaViewModel.
        /// </summary>
        private DataAreaViewModel m_SelectedDataAreaViewModel;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// <see cref="DataAreaLoginViewModel" /> のインスタンスを初期化します。
        /// </summary>
        public DataAreaLoginViewModel()
            : base()
        {
            // Each CanExecute reads the busy and navigation flags, so the property setters below
            // call ChangeCanExecute to keep the buttons in step.
            this.StartCommand = new Command(this.ExecuteStart, this.CanExecuteStart);
            this.LogoffCommand = new Command(this.ExecuteLogoff, this.CanExecuteLogoff);
            this.SelectDataAreaCommand = new Command(this.ExecuteSelectDataArea, this.CanExecuteSelectDataArea);
            this.HelpCommand = new Command(this.ExecuteHelp, this.CanExecuteHelp);

            var systemUserId = string.Empty;
            var password = string.Empty;

            // Outside demo mode the stored account's user ID is prefilled and the password left
            // blank. Demo mode fills fixed built-in credentials and marks them, so that a data
            // area can be chosen automatically below.
            var appContext = PcaAppContext.Instance;
            var isBuildin = false;
            if (!appContext.IsDemoMode)
            {
                systemUserId = appContext.Account.SystemUserId;
                password = string.Empty;
            }
            else
            {
                systemUserId = "DEMO";
                password = "DEMO";
                isBuildin = true;
            }
            var rsaInfo = appContext.RSASecurIdInfo;
            this.SystemUserId = systemUserId;
            this.Password = password;
            this.OneTimePassword = string.Empty;
            // The one-time password field is shown only when the RSA SecurID service is available
            // and is the configured multi-factor method.
            this.IsVisibleOneTimePassword = rsaInfo.IsServiceAvailable && (rsaInfo.MultiFactorAuth == MultiFactorAuthService.RSASecurID);
            this.SelectedDataArea = appContext.DataAreaInfo;
            this.IsServerMode = !appContext.IsDemoMode;

            // With demo credentials and no stored data area, the first accessible area is fetched
            // and selected without user input. The work is queued on the main thread, so it runs
            // after the constructor returns, when View may already be assigned; this is why the
            // view is looked up a second time inside.
            if (isBuildin && appContext.DataAreaInfo == null)
            {
                var view = View as ActivationContentView;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Exception ex = null;
                    try
                    {
                        this.IsBusy = true;
                        var infos = DataAreaSelectViewModel.GetDataAreaInfosCanAccess(systemUserId, password, string.Empty);
                        // DataAreaInfo is checked again because it may have been set between
                        // queuing and running. An empty result leaves the selection unchanged.
                        if (appContext.DataAreaInfo == null && infos.Any())
                        {
                            appContext.DataAreaInfo = infos.First();
                            this.SelectedDataArea = appContext.DataAreaInfo;
                        }
                        this.IsBusy = false;
                    }
                    catch (Exception exception)
                    {
                        ex = exception;
                        this.IsBusy = false;
                    }
                    view = view ?? View as ActivationContentView;
                    // Errors are shown only when a hosting page exists. IsBusy has already been
                    // reset in the catch either way.
                    if (ex != null && view != null && view.ActivationPage != null)
                    {
                        await view.ActivationPage.DisplayAlertExt(string.Empty, ex.Message, "OK");
                        this.IsBusy = false;
                    }
                });
            }
            return;
        }

        #endregion Constructors

        #region Properties

        public bool IsBusy
        {
            get
            {
                return this.m_IsBusy;
            }
            set
            {
                if (this.m_IsBusy == value)
                {
                    return;
                }
                this.m_IsBusy = value;
                // Notification and command refresh go through DeviceHelper so that bindings and
                // command states are updated on the UI thread wherever IsBusy is set from.
                DeviceHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.OnPropertyChanged("IsBusy");
                    this.SelectDataAreaCommand.ChangeCanExecute();
                    this.StartCommand.ChangeCanExecute();
                    this.LogoffCommand.ChangeCanExecute();
                    this.HelpCommand.ChangeCanExecute();
                    SharedExtentions.CloseKeyboard(View);
                });
                return;
            }
        }

        public bool IsNavigating
        {
            get
            {
                return this.m_IsNavigating;
            }
            set
            {
                if (this.m_IsNavigating == value)
                {
                    return;
                }
                this.m_IsNavigating = value;
                this.OnPropertyChanged("IsNavigating");
                this.SelectDataAreaCommand.ChangeCanExecute();
                this.StartCommand.ChangeCanExecute();
                this.LogoffCommand.ChangeCanExecute();
                this.HelpCommand.ChangeCanExecute();
                return;
            }
        }

        public bool IsServerMode
        {
            get
            {
                return this.m_IsServerMode;
            }
            set
            {
                if (this.m_IsServerMode == value)
                {
                    return;
                }
                this.m_IsServerMode = value;
                this.OnPropertyChanged("IsServerMode");
                this.SelectDataAreaCommand.ChangeCanExecute();
                return;
            }
        }

        public string SystemUserId
        {
            get
            {
                return this.m_SystemUserId;
            }
            set
            {
                // Trailing whitespace is removed before both the comparison and the store. Typing
                // trailing spaces therefore raises no change.
                if (this.m_SystemUserId == value.TrimEnd())
                {
                    return;
                }
                this.m_SystemUserId = value.TrimEnd();
                OnPropertyChanged("SystemUserId");
                // The user ID gates both selecting and starting, so both commands are refreshed.
                this.SelectDataAreaCommand.ChangeCanExecute();
                this.StartCommand.ChangeCanExecute();
            }
        }

        public string Password
        {
            get
            {
                return this.m_Password;
            }
            set
            {
                if (this.m_Password == value)
                {
                    return;
                }
                this.m_Password = value;
                OnPropertyChanged("Password");
                return;
            }
        }

        public bool IsVisibleOneTimePassword
        {
            get
            {
                return this.m_IsVisibleOneTimePassword;
            }
            set
            {
                if (this.m_IsVisibleOneTimePassword == value)
                {
                    return;
                }
                this.m_IsVisibleOneTimePassword = value;
                OnPropertyChanged("IsVisibleOneTimePassword");
                return;
            }
        }

        public string OneTimePassword
        {
            get
            {
                return this.m_OneTimePassword;
            }
            set
            {
                if (this.m_OneTimePassword == value)
                {
                    return;
                }
                this.m_OneTimePassword = value;
                OnPropertyChanged("OneTimePassword");
                return;
            }
        }

        public DataAreaInfo SelectedDataArea
        {
            get
            {
                return m_SelectedDataArea;
            }
            set
            {
                // Changing the area discards the cached row view model and notifies that property
                // so bindings rebuild it. StartCommand is refreshed because it needs an area with
                // a name.
                if (this.m_SelectedDataArea == value)
                {
                    return;
                }
                this.m_SelectedDataArea = value;
                OnPropertyChanged("SelectedDataArea");
                this.m_SelectedDataAreaViewModel = null;
                OnPropertyChanged("SelectedDataAreaViewModel");
                this.StartCommand.ChangeCanExecute();
                return;
            }
        }

        /// <summary>
        /// Built on first read after each change of SelectedDataArea, with a fixed next-item icon.
        /// It wraps whatever SelectedDataArea holds, including null.
        /// </summary>
        public DataAreaViewModel SelectedDataAreaViewModel
        {
            get
            {
                if (m_SelectedDataAreaViewModel == null)
                {
                    m_SelectedDataAreaViewModel = new DataAreaViewModel(this.SelectedDataArea) { IconSource = "ic_action_next_item.png" };
                }
                return m_SelectedDataAreaViewModel;
            }
        }

        /// <summary>
        /// True from the push of the selection dialog until its Popped handler runs.
        /// </summary>
        public bool IsDataAreaSelecting { get; private set; } = false;

        /// <summary>
        /// Held through a WeakReference so this view model does not keep a closed dialog alive. It
        /// reads null once cleared or collected.
        /// </summary>
        private DataAreaSelectView SelectView
        {
            get
            {
                if (this._SelectView == null)
                {
                    return null;
                }
                return this._SelectView.Target as DataAreaSelectView;
            }
            set
            {
                this._SelectView = value == null ? null : new WeakReference(value);
            }
        }

        private WeakReference _SelectView;

        /// <summary>
        /// Cached row height; zero or less means it has not been measured yet.
        /// </summary>
        private static double _SelectDataAreaButtonHeight = 0;

        /// <summary>
        /// Measures a "W" in three system font sizes and adds fixed margins. Example: small 14,
        /// medium 17 and large 20 give nameHeight = max(17, 14+6) = 20 and codeCompanyHeight =
        /// max(20+8, 24) = 28. The total is then 8 + 20 + 28 + 14 = 70. It is computed once per
        /// process, after which the cached value is returned.
        /// </summary>
        public static double SelectDataAreaButtonHeight
        {
            get
            {
                if (_SelectDataAreaButtonHeight <= 0)
                {
                    var normalHeight = FontStyle.SystemFontOfSize(TormetoNamedSize.Small).MeasureString("W", GraphicsUnit.Forms).Height;
                    var largeHeight = FontStyle.SystemFontOfSize(TormetoNamedSize.Medium).MeasureString("W", GraphicsUnit.Forms).Height;
                    var veryLargeHeight = FontStyle.SystemFontOfSize(TormetoNamedSize.Large).MeasureString("W", GraphicsUnit.Forms).Height;

                    var nameSubMargin = 6;
                    var nameHeight = Math.Max(largeHeight, normalHeight + nameSubMargin);
                    var nameMargin = 8;
                    var codeCompanyHeight = Math.Max(veryLargeHeight + nameMargin, 24);
                    var codeCompanyMargin = normalHeight;

                    _SelectDataAreaButtonHeight = 0
                      + nameMargin
                      + nameHeight
                      + codeCompanyHeight
                      + codeCompanyMargin;
                }
                return _SelectDataAreaButtonHeight;
            }
        }
        #endregion Properties

        #region Commands

        public Command SelectDataAreaCommand { get; private set; }

        /// <summary>
        /// Pushes the selection dialog first and then loads the accessible areas into it, so the
        /// dialog is already visible during the server call. The dialog is remembered in SelectView
        /// only when loading succeeds; on failure, Initialize shows the error, pops the dialog and
        /// returns false.
        /// </summary>
        private async void ExecuteSelectDataArea()
        {
            if (this.IsNavigating)
            {
                return;
            }
            var view = View as ActivationContentView;
            Exception exception = null;
            try
            {
                this.IsNavigating = true;
                var page = view.ActivationPage;
                if (page == null)
                {
                    this.IsNavigating = false;
                    return;
                }
                var selectView = new DataAreaSelectView(this.SelectedDataAreaViewModel) { ActivationPage = page };
                // Subscribed before the push, so the result is read however the dialog closes. The
                // handler unsubscribes itself.
                selectView.Popped += DataAreaSelectView_Popped;
                await page.PushDialogAsync(selectView);
                this.IsDataAreaSelecting = true;
                if (await selectView.Initialize(this.SystemUserId, this.Password, this.OneTimePassword))
                {
                    this.SelectView = selectView;
                }
                this.IsNavigating = false;
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            // Only an exception thrown here reaches this branch; failures inside Initialize are
            // handled there.
            if (exception != null && view.ActivationPage != null)
            {
                await view.ActivationPage.DisplayAlertExt(string.Empty, exception.Message, "OK");
                this.IsNavigating = false;
            }

            return;
        }

        /// <summary>
        /// Requires a non-empty user ID. The password is not checked here.
        /// </summary>
        private bool CanExecuteSelectDataArea()
        {
            return (!this.IsBusy && !this.IsNavigating && !string.IsNullOrEmpty(this.SystemUserId));
        }

        /// <summary>
        /// Runs when the selection dialog closes, whether or not an area was picked, and only a
        /// pick replaces SelectedDataArea. The one-time password field is re-evaluated because
        /// loading the areas stored fresh RSA SecurID info in the app context.
        /// </summary>
        private async void DataAreaSelectView_Popped(object sender, EventArgs e)
        {
            var view = sender as DataAreaSelectView;
            view.Popped -= DataAreaSelectView_Popped;
            this.SelectView = null;
            var model = (view.BindingContext as DataAreaSelectViewModel);
            if (model.SelectedItem != null)
            {
                this.SelectedDataArea = model.SelectedItem.Model;
            }
            this.IsDataAreaSelecting = false;
            var rsaInfo = PcaAppContext.Instance.RSASecurIdInfo;
            this.IsVisibleOneTimePassword = rsaInfo.IsServiceAvailable && (rsaInfo.MultiFactorAuth == MultiFactorAuthService.RSASecurID);

            var appLockSettings = AppLockSettings.Instance;
            // Locks when the failure count is a multiple of the maximum and the latest attempt
            // failed certification. For example, with a maximum of 3, the 3rd, 6th and 9th
            // failures lock. LockStartTime is recorded and saved before the activation page moves
            // on.
            if (appLockSettings.SystemLogonFailedAttempts % AppLockSettings.SystemMaxFailedAttempts == 0 && appLockSettings.SystemLoginJustBeforeCertFailed)
            {
                appLockSettings.LockStartTime = DateTime.Now;
                appLockSettings.Save();
                var view2 = View as ActivationContentView;
                await view2.ActivationPage.NextAsync(false);
            }
        }

        #endregion Commands

        #region Commands

        public Command StartCommand { get; private set; }

        /// <summary>
        /// Runs StartAsync, then advances the activation page. On failure the message is shown, and
        /// the same lock check as after data-area selection is applied.
        /// </summary>
        private async void ExecuteStart()
        {
            if (this.IsBusy || this.IsNavigating)
            {
                return;
            }
            var appContext = PcaAppContext.Instance;
            var appLockSettings = AppLockSettings.Instance;
            var view = View as ActivationContentView;
            Exception exception = null;
            try
            {
                this.IsBusy = true;
                await this.StartAsync(this.SystemUserId, this.Password, this.OneTimePassword, this.SelectedDataArea);
                if (view.ActivationPage != null)
                {
                    await view.ActivationPage.NextAsync(false);
                }
                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            if (exception != null && view.ActivationPage != null)
            {
                await view.ActivationPage.DisplayAlertExt(string.Empty, exception.Message, "OK");
                this.IsBusy = false;
                if (appLockSettings.SystemLogonFailedAttempts % AppLockSettings.SystemMaxFailedAttempts == 0 && appLockSettings.SystemLoginJustBeforeCertFailed)
                {
                    appLockSettings.LockStartTime = DateTime.Now;
                    appLockSettings.Save();
                    await view.ActivationPage.NextAsync(false);
                }
            }
            return;
        }

        /// <summary>
        /// A selected area with an empty name counts as no selection. Otherwise the busy,
        /// navigation and user-ID checks decide.
        /// </summary>
        private bool CanExecuteStart()
        {
            var selectedArea = this.SelectedDataArea;
            if (selectedArea == null || string.IsNullOrEmpty(selectedArea.Name))
            {
                return false;
            }
            return (!this.IsBusy && !this.IsNavigating && !string.IsNullOrEmpty(this.SystemUserId) && (this.SelectedDataArea != null));
        }

        public Command LogoffCommand { get; private set; }

        /// <summary>
        /// Asks for confirmation, then logs out on the server. It clears the stored credentials,
        /// certificate cookie and token and the current area name from the local account, clears
        /// the RSA info, saves, and advances the activation page.
        /// </summary>
        private async void ExecuteLogoff()
        {
            if (this.IsBusy || this.IsNavigating)
            {
                return;
            }
            var view = this.View as ActivationContentView;
            Exception exception = null;
            try
            {
                if (!await view.ActivationPage.DisplayAlertExt(string.Empty, "ログオフしますか？", "ログオフ", "キャンセル"))
                {
                    return;
                }
                this.IsNavigating = true;

                // A PcaException from the server logout is ignored, so the local logoff still
                // proceeds.
                try
                {
                    PcaServlet.Instance.Logout();
                }
                catch (PcaException)
                {
                }
                var appContext = PcaAppContext.Instance;
                // The account is read inside a read scope and placed in the app context. It is
                // persisted by appContext.Save after the scope is disposed.
                using (var scope = SqliteScope.NewForRead())
                {
                    var account = new DAAccount().Get(scope);
                    account.CertCookie = string.Empty;
                    account.CertTokenId = string.Empty;
                    account.SystemUserId = string.Empty;
                    account.SystemUserPassword = string.Empty;
                    account.CurrentDataAreaName = string.Empty;
                    appContext.Account = account;
                    appContext.RSASecurIdInfo.Clear();
                    appContext.CorrectProperty();
                }
                appContext.Save();
                if (view.ActivationPage != null)
                {
                    await view.ActivationPage.NextAsync(false);
                }
                this.IsNavigating = false;
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            if (exception != null && view.ActivationPage != null)
            {
                await view.ActivationPage.DisplayAlertExt(string.Empty, exception.Message, "OK");
                this.IsNavigating = false;
            }
            return;
        }

        private bool CanExecuteLogoff()
        {
            return (!this.IsBusy && !this.IsNavigating);
        }

        public Command HelpCommand { get; private set; }

        /// <summary>
        /// The finally block resets IsNavigating whether the push succeeds, fails or is skipped
        /// because the view is not an ActivationContentView.
        /// </summary>
        private async void ExecuteHelp()
        {
            if (IsNavigating || IsBusy)
            {
                return;
            }
            IsNavigating = true;
            try
            {
                var host = View as ActivationContentView;
                if (host == null)
                {
                    return;
                }
                await host.ActivationPage.Navigation.PushAsync(new EmbeddedWebPage("manual/gaiyou.html", "ヘルプ")
                {
                    ActivationViewType = ActivationViewType.DataAreaLogin
                });
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private bool CanExecuteHelp()
        {
            return (!this.IsBusy && !this.IsNavigating);
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Validates the credentials against the chosen data area and refreshes the RSA SecurID
        /// info. When SecurID is active, it certifies the one-time password unless AppLockSettings
        /// already records it as certified for this token user. Only after every check passes are
        /// the user ID, the TripleDES-encoded password and the area saved, the failure count reset
        /// and the masters reloaded.
        /// </summary>
        private async Task StartAsync(string systemUserId, string planePassword, string oneTimePassword, DataAreaInfo dataAreaInfo)
        {
            var appContext = PcaAppContext.Instance;
            var appLockSettings = AppLockSettings.Instance;
            // Cleared first, so the callers' lock check fires only when this attempt fails
            // certification.
            appLockSettings.SystemLoginJustBeforeCertFailed = false;
            try
            {
                await Task.Delay(0);
                var servlet = PcaServlet.Instance;
                servlet.ValidateUser(AppInfo.CurrentAppIdForCert, systemUserId, planePassword, dataAreaInfo.Name);
                var rsaInfo = servlet.GetRSASecurIdInfo(AppInfo.CurrentAppIdForCert, systemUserId);
                appContext.RSASecurIdInfo = rsaInfo;
                this.IsVisibleOneTimePassword = rsaInfo.IsServiceAvailable && (rsaInfo.MultiFactorAuth == MultiFactorAuthService.RSASecurID);
                if (rsaInfo.IsServiceAvailable && rsaInfo.IsSystemAvailable)
                {
                    if (!appLockSettings.IsCertifiedOneTimePassword(rsaInfo.RSATokenUserId, oneTimePassword))
                    {
                        servlet.CertifyRSASecurId(AppInfo.CurrentAppIdForCert, rsaInfo.RSATokenUserId, oneTimePassword);
                        appLockSettings.RSASecurIDCertifiedTime = DateTime.Now;
                        appLockSettings.RSASecurIDCertifiedTokenUserId = rsaInfo.RSATokenUserId;
                        appLockSettings.RSASecurIDCertifiedPassword = oneTimePassword;
                        appLockSettings.RSASecurIDCertifyFailedAttempts = 0;
                    }

                }
                else if (!string.IsNullOrEmpty(oneTimePassword))
                {
                    // A one-time password entered while SecurID is inactive is rejected with the
                    // unknown-user result. The catch below then maps that result to the fixed
                    // credentials message when CertFailed is set.
                    throw new PcaRSASecurIDException(SecurIdCertResult.SystemUserNotExist);
                }
                appContext.Account.SystemUserId = systemUserId;
                appContext.Account.SystemUserPassword = StringTool.EncodeByTripleDES(planePassword);
                appContext.Account.CurrentDataAreaName = dataAreaInfo.Name;
                appContext.DataAreaInfo = dataAreaInfo;
                // The initialised flag is cleared and saved before
                // InitializeMastersIfNeedAsync(true) runs.
                appContext.IsMastersInitialized = false;

                appContext.Save();
                appLockSettings.SystemLogonFailedAttempts = 0;
                appLockSettings.Save();

                await appContext.InitializeMastersIfNeedAsync(true);
            }
            catch (PcaSecurityException exception)
            {
                // Only certification failures are counted toward the lock. SecurID unknown-user
                // results are replaced by one fixed credentials message, and every other exception
                // is rethrown unchanged.
                if (exception.CertFailed)
                {
                    appLockSettings.SystemLogonFailedAttempts++;
                    appLockSettings.SystemLoginJustBeforeCertFailed = true;
                    appLockSettings.Save();
                    if (exception is PcaRSASecurIDException)
                    {
                        switch ((exception as PcaRSASecurIDException).CertResult)
                        {
                            case SecurIdCertResult.SystemUserNotExist:
                            case SecurIdCertResult.SystemLoginUserNotExist:
                                throw new PcaSecurityException("システムユーザーIDまたはパスワードが間違っています。", true);
                        }
                    }
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Closes the selection dialog if it is still referenced and alive; otherwise does nothing.
        /// </summary>
        public async void PopChildrenAcync()
        {
            var selectView = SelectView;
            if (selectView != null)
            {
                await selectView.PopAsync();
            }
        }

        #endregion Methods
    }
}
