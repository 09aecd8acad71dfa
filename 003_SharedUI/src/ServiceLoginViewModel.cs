/*
 * View model for the service sign-in screen. It holds the user ID, the password and the app chosen
 * from the AppInfo list, and runs either a normal or a demo login. ExecuteLogin_Internal sets
 * IsBusy, runs Login on a worker thread, then asks the owning ActivationPage for the next screen;
 * on failure it shows the error and may start the app lock. Login always logs out first. For a
 * normal login it signs in through TormetoServlet, stores an Account with blanked fields and the
 * SecurID info, and resets the failure counter; for a demo it builds a fixed Account. The chosen
 * app ID is kept in DeviceProfile under "SelectedAppId".
 */
using TORMETO.CloudLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// サービスログイン画面用 ViewModel。
    /// </summary>
    [DebuggerDisplay("ServiceUserId = {ServiceUserId}, Password = {Password}")]
    public class ServiceLoginViewModel : ViewModelBase
    {
        /// <summary>
        /// ビジー状態。
        /// </summary>
        private bool m_IsBusy;

        /// <summary>
        /// サービスユーザー ID。
        /// </summary>
        private string m_ServiceUserId;

        /// <summary>
        /// パスワード。
        /// </summary>
        private string m_Password;

        /// <summary>
        /// アプリ名 (combobox の ItemSource)。
        /// </summary>
        private SmartObservableCollection<string> m_AppNames;

        /// <summary>
        /// 選択されたアプリ名のインデックス。
        /// </summary>
        private int m_SelectedAppNameIndex;

        #region ----- コンストラクタ (ServiceLoginViewModel) -----

        /// <summary>
        /// ServiceLoginViewModel のインスタンスを初期化します。
        /// </summary>
        public ServiceLoginViewModel()
        {
            // Each command's CanExecute reads IsBusy, and some read more, so the setters below
            // refresh the commands they affect.
            this.LoginCommand = new Command(this.ExecuteLogin, this.CanExecuteLogin);
            this.DemoLoginCommand = new Command(this.ExecuteDemoLogin, this.CanExecuteDemoLogin);
            this.HelpCommand = new Command(this.ExecuteHelp, this.CanExecuteHelp);

            // Names are added in ApplicationDict order, so an index into AppNames follows that
            // order.
            this.AppNames.AddRange(AppInfo.ApplicationDict.Values.Select(app => app.ServiceAppName));

            var dp = new DeviceProfile();
            // With no saved app ID, the last dictionary entry becomes the default and is saved at
            // once.
            var savedAppId = dp.GetValueOrDefault<string>("SelectedAppId", (string)null);
            if (string.IsNullOrEmpty(savedAppId))
            {
                var lastOrDefault = AppInfo.ApplicationDict.Values.LastOrDefault();
                if (lastOrDefault == null)
                {
                    // An empty ApplicationDict leaves no default to pick, so construction fails.
                    throw new TormetoException("ApplicationDict が空です。");
                }
                else
                {
                    savedAppId = lastOrDefault.AppIdForDb;
                    dp.AddOrUpdateValue("SelectedAppId", savedAppId);
                    dp.Save();
                }
            }

            // 引き継いだ Tag 値が AppInfo で定義されているかをチェック
            if (!AppInfo.ApplicationDict.ContainsKey(savedAppId))
            {
                // A saved ID that is not in AppInfo fails construction, rather than falling back
                // to the default.
                throw new NotSupportedException("SelectedAppId に設定されている値が AppInfo.xml に定義されていません。");
            }

            // 選択されたアプリ名をセットする。
            this.SelectedAppNameIndex = this.AppNames.IndexOf(AppInfo.ApplicationDict[savedAppId].ServiceAppName);
        }

        #endregion ----- コンストラクタ (ServiceLoginViewModel) -----

        #region プロパティ (ServiceLoginViewModel)

        #region ビジー状態 (IsBusy)

        /// <summary>
        /// ビジー状態を取得または設定します。
        /// </summary>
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
                this.OnPropertyChanged(nameof(this.IsBusy));

                // Every command depends on IsBusy, so all three are refreshed. The keyboard is
                // closed both when busy starts and when it ends.
                DeviceHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.LoginCommand.ChangeCanExecute();
                    this.DemoLoginCommand.ChangeCanExecute();
                    this.HelpCommand.ChangeCanExecute();

                    // 処理が走っている場合はキーボードを閉じる。
                    this.View.CloseKeyboard();
                });
            }
        }

        #endregion ビジー状態 (IsBusy)

        /// <summary>
        /// 画面遷移中かどうかを取得または設定します。
        /// </summary>
        public bool IsNavigating { get; set; }

        #region 各種プロパティ (サーバー名/サービスユーザー ID/パスワード)

        /// <summary>
        /// サービスユーザー ID を取得または設定します。
        /// </summary>
        public string ServiceUserId
        {
            get
            {
                return this.m_ServiceUserId;
            }

            set
            {
                // Trailing whitespace is removed before comparing and storing, so "user " and
                // "user" count as the same ID.
                if (this.m_ServiceUserId == value.TrimEnd())
                {
                    return;
                }

                this.m_ServiceUserId = value.TrimEnd();
                this.OnPropertyChanged(nameof(this.ServiceUserId));
                // LoginCommand needs a non-empty ID, so it is refreshed whenever the ID changes.
                this.LoginCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// パスワードを取得または設定します。
        /// </summary>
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
                this.OnPropertyChanged(nameof(this.Password));
                // LoginCommand also needs a non-empty password.
                this.LoginCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// アプリ名 (combobox の ItemSource) を取得します。
        /// </summary>
        public SmartObservableCollection<string> AppNames
        {
            get
            {
                if (this.m_AppNames == null)
                {
                    this.m_AppNames = new SmartObservableCollection<string>();
                }

                return this.m_AppNames;
            }
        }

        /// <summary>
        /// アプリ名 (combobox の SelectedIndex) を取得または設定します。
        /// </summary>
        public int SelectedAppNameIndex
        {
            get
            {
                return this.m_SelectedAppNameIndex;
            }

            set
            {
                if (this.m_SelectedAppNameIndex == value)
                {
                    return;
                }

                this.m_SelectedAppNameIndex = value;
                this.OnPropertyChanged(nameof(this.SelectedAppNameIndex));
            }
        }

        #endregion 各種プロパティ (サーバー名/サービスユーザー ID/パスワード)

        #endregion プロパティ (ServiceLoginViewModel)

        #region ログイン コマンド

        #region LoginCommand

        /// <summary>
        /// ログイン コマンド。
        /// </summary>
        public Command LoginCommand { get; private set; }

        /// <summary>
        /// ログイン コマンドを実行します。
        /// </summary>
        private async void ExecuteLogin()
        {
            // Both commands share ExecuteLogin_Internal; this one passes false for a normal login.
            await this.ExecuteLogin_Internal(false);
        }

        /// <summary>
        /// ログイン コマンドが実行できるかを示す値を返します。
        /// </summary>
        /// <returns>ログイン コマンドが実行できる場合は true。それ以外の場合は false。</returns>
        private bool CanExecuteLogin()
        {
            // Both fields must be non-empty and no login may be running.
            return !string.IsNullOrEmpty(this.ServiceUserId) && !string.IsNullOrEmpty(this.Password) && !this.IsBusy;
        }

        #endregion LoginCommand

        #region DemoLoginCommand

        /// <summary>
        /// デモアプリログイン コマンド。
        /// </summary>
        public Command DemoLoginCommand { get; private set; }

        /// <summary>
        /// デモアプリログイン コマンドを実行します。
        /// </summary>
        private async void ExecuteDemoLogin()
        {
            await this.ExecuteLogin_Internal(true);
        }

        /// <summary>
        /// デモアプリログイン コマンドが実行できるかを示す値を返します。
        /// </summary>
        /// <returns>ログイン コマンドが実行できる場合は true。それ以外の場合は false。</returns>
        private bool CanExecuteDemoLogin()
        {
            // Demo login needs no credentials, only that no login is running.
            return !this.IsBusy;
        }

        #endregion DemoLoginCommand

        /// <summary>
        /// サービスログインを共通で実行します。
        /// </summary>
        /// <param name="isDemoMode">デモモードの場合は true。それ以外の場合は false。</param>
        /// <returns>非同期操作を表現するタスク。</returns>
        private async Task ExecuteLogin_Internal(bool isDemoMode)
        {
            // Stops a second login from starting while the first is still running.
            if (this.IsBusy)
            {
                return;
            }

            this.IsBusy = true;

            // Also blocks the help command until the login finishes.
            this.IsNavigating = true;

            string selectedAppId;
            if (!isDemoMode)
            {
                // Maps the selected index back to an app by its display name.
                var selectedAppName = this.AppNames[this.SelectedAppNameIndex];
                var selectedApp = AppInfo.ApplicationDict.Values.FirstOrDefault(app => app.ServiceAppName == selectedAppName);
                if (selectedApp == null)
                {
                    throw new TormetoException("選択されたサービスアプリ名が AppInfo.xml に定義されていません。");
                }

                selectedAppId = selectedApp.AppIdForDb;
            }
            else
            {
                // Demo mode uses the last dictionary entry, the same app the constructor picks by
                // default.
                var demoApp = AppInfo.ApplicationDict.Values.LastOrDefault();
                if (demoApp == null)
                {
                    throw new TormetoException("ApplicationDict が空です。");
                }

                selectedAppId = demoApp.AppIdForDb;
            }

            var appContext = PcaAppContext.Instance;
            var appLockSettings = AppLockSettings.Instance;

            var view = this.View as ActivationContentView;

            Exception error = null;
            try
            {
                // Login makes blocking calls, so it runs on a worker thread rather than on the
                // calling thread.
                await Task.Run(() =>
                {
                    this.Login(this.ServiceUserId, this.Password, selectedAppId, isDemoMode);
                });

                // メニュー画面のタイトルを更新する。
                appContext.UpdateMenuPageTitle(AppInfo.CurrentTitle);

                // 次の画面へ遷移する。
                if (view.ActivationPage != null)
                {
                    // With no arguments, GetNextViewType skips the passcode checks, so this leads
                    // to AppLock, DataAreaLogin, ServiceLogin, or None (which closes the modal).
                    await view.ActivationPage.NextAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
                // A failed login drops any SecurID info, even info from an earlier success.
                appContext.RSASecurIdInfo = null;
            }
            finally
            {
                // Cleared in finally so the commands come back even when the login or the
                // navigation throws.
                this.IsBusy = false;
                this.IsNavigating = false;
            }

            if (error != null && view.ActivationPage != null)
            {
                // The alert is shown only after IsBusy is cleared, and only while the page is
                // still alive.
                await view.ActivationPage.DisplayAlertExt(string.Empty, error.Message, "OK");

                // 証明書の認証に続けて失敗し、失敗回数が上限に達した場合はアプリロックを開始する。
                if (appLockSettings.ServiceLogonFailedAttempts % AppLockSettings.ServiceMaxFailedAttempts == 0
                    && appLockSettings.ServiceLoginJustBeforeCertFailed)
                {
                    // The lock starts when the failure count is a multiple of
                    // ServiceMaxFailedAttempts and the last attempt failed user validation. If the
                    // maximum were 5, the 5th and 10th such failures would lock. Setting
                    // LockStartTime to now makes GetNextViewType return AppLock in the NextAsync
                    // call below.
                    appLockSettings.LockStartTime = DateTime.Now;
                    appLockSettings.Save();
                    await view.ActivationPage.NextAsync();
                }
            }
        }

        #endregion ログイン コマンド

        #region ヘルプ コマンド

        /// <summary>
        /// ヘルプ コマンド。
        /// </summary>
        public Command HelpCommand { get; private set; }

        /// <summary>
        /// ヘルプ コマンドを実行します。
        /// </summary>
        private async void ExecuteHelp()
        {
            // Ignores taps during a login or while help is already being opened.
            if (this.IsNavigating || this.IsBusy)
            {
                return;
            }

            this.IsNavigating = true;
            try
            {
                // The early return still runs the finally block, so IsNavigating is cleared.
                var view = this.View as ActivationContentView;
                if (view == null)
                {
                    return;
                }

                // Pushes the help page onto the ActivationPage's navigation stack, tagged as
                // coming from ServiceLogin.
                await view.ActivationPage.Navigation.PushAsync(new EmbeddedWebPage("manual/gaiyou.html", "ヘルプ")
                {
                    ActivationViewType = ActivationViewType.ServiceLogin
                });
            }
            finally
            {
                this.IsNavigating = false;
            }
        }

        /// <summary>
        /// ヘルプ コマンドが実行できるかを示す値を返します。
        /// </summary>
        /// <returns>ヘルプ コマンドが実行できる場合は true。それ以外の場合は false。</returns>
        private bool CanExecuteHelp()
        {
            return !this.IsBusy && !this.IsNavigating;
        }

        #endregion ヘルプ コマンド

        #region メソッド (ServiceLoginViewModel)

        /// <summary>
        /// ログインを実行します。
        /// </summary>
        /// <param name="userId">サービスユーザー ID。</param>
        /// <param name="password">パスワード。</param>
        /// <param name="appId">選択されたアプリの ID。</param>
        /// <param name="isDemoMode">デモモードかどうかを指定する値。</param>
        private void Login(string userId, string password, string appId, bool isDemoMode)
        {
            // Runs on a worker thread via ExecuteLogin_Internal, and each failure is rethrown for
            // it to show.
            var appContext = PcaAppContext.Instance;
            var appLockSettings = AppLockSettings.Instance;

            // ログイン開始時にフラグを下ろす
            appLockSettings.ServiceLoginJustBeforeCertFailed = false;

            // The flag was cleared just before, so only a failure in this call can leave it set.
            try
            {
                var servlet = TormetoServlet.Instance;

                // ログインする前に、一度必ずログアウト状態にする。
                servlet.IsDemoMode = isDemoMode;
                appContext.IsDemoMode = isDemoMode;
                // Demo mode is set on both the servlet and the app context before logging out, so
                // the new session starts from a logged-out state in the right mode.
                servlet.Logout();

                if (!isDemoMode)
                {
                    if (!AppInfo.ApplicationDict.ContainsKey(appId))
                    {
                        throw new NotSupportedException("選択された appId が AppInfo.xml に定義されていません。");
                    }

                    // The certificate service uses its own app ID, which is separate from the one
                    // sent to LoginFirst.
                    var appIdForCert = AppInfo.ApplicationDict[appId].AppIdForCert;

                    // サービスログインを実行する。
                    servlet.LoginFirst(userId, password, appId, appIdForCert);

                    // Account テーブルをローカル DB にバックアップ
                    // ※ 過去データ検索時に ローカルのSystemUserId,SystemUserPassword, CurrentDataAreaName の値を見ているため初期化
                    Account account;
                    // Reads the stored Account and blanks the system user ID, password and data
                    // area name before placing it on the app context.
                    using (var scope = SqliteScope.NewForRead())
                    {
                        account = new DAAccount().Get(scope);
                        account.SystemUserId = string.Empty;
                        account.SystemUserPassword = string.Empty;
                        account.CurrentDataAreaName = string.Empty;
                        appContext.Account = account;
                    }

                    // 証明書の有効性チェック
                    var rsaSecurIdInfo = TormetoServlet.Instance.GetRSASecurIdInfo(appIdForCert);
                    // Stored so GetNextViewType and CreateContentView can decide on the SecurID
                    // passcode screen.
                    appContext.RSASecurIdInfo = rsaSecurIdInfo;

                    // サービスログイン失敗回数をリセット
                    appLockSettings.ServiceLogonFailedAttempts = 0;
                    // A successful login resets the failure count to 0, so the lock rule counts
                    // failures again from the start.
                    appLockSettings.Save();

                    var dp = new DeviceProfile();
                    // Remembered so the constructor selects this app next time.
                    dp.AddOrUpdateValue("SelectedAppId", appId);
                    dp.Save();
                }
                else
                {
                    // Demo login makes no server call and builds a fixed "DEMO" account.
                    var account = new Account();
                    account.ServiceUserId = "DEMO";
                    account.SystemUserId = string.Empty;
                    account.SystemUserPassword = string.Empty;
                    account.CertTokenId = "DEMO";
                    account.CertCookie = "DEMO";
                    account.CurrentDataAreaName = string.Empty;
                    account.CurrentAppId = appId;
                    appContext.Account = account;
                    // Demo sessions get RSASecurIdInfo.Invalid instead of info from the server.
                    appContext.RSASecurIdInfo = RSASecurIdInfo.Invalid;
                }

                // アプリケーション設定情報から補正用のプロパティ値を取り込む。
                appContext.CorrectProperty();
                // Saves the app context after the correction values are applied.
                appContext.Save();
            }
            catch (TormetoCertServiceException ex)
            {
                // Only user validation errors count toward the lock; other certificate errors are
                // rethrown without counting.
                if (ex.Error == CertServiceError.UserValidError)
                {
                    appLockSettings.ServiceLogonFailedAttempts++;
                    appLockSettings.ServiceLoginJustBeforeCertFailed = true;
                    appLockSettings.Save();
                }

                // Rethrown so ExecuteLogin_Internal shows the message and checks the lock rule.
                throw;
            }
            catch (TormetoDAException)
            {
                // Account テーブルを読み込んでいるときにエラーになる可能性が有る
                appContext.ResetLocalData(false);

                // Local data is reset without marking a lockout, and the error still reaches the
                // caller.
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion メソッド (ServiceLoginViewModel)
    }
}
