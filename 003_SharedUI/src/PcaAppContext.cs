/*
 * Keeps app-wide session state in one lazily created instance. The logged-in account comes from
 * the device's SQLite database; the data area, SecurID status and the four flags come from
 * DeviceProfile, under keys equal to the property names. The constructor reads all of them and
 * Save writes all of them back, so a new persisted property must be added to both. Apps plug in
 * their own work through ContextByApp and the list delegates. InitializeMastersIfNeedAsync and
 * ResetLocalData drive that work, and ShowActivationPageAsync moves the login and lock flow
 * forward on the modal stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// アプリの状態 (ログインしている利用者とデータ領域、マスターの初期化、アプリごとの処理) を持つコンテキスト。
    /// 利用者は端末の既定のデータベースの Account に、そのほかは DeviceProfile に保存します。
    /// </summary>
    public class PcaAppContext
    {
        /// <summary>
        /// Created on first access to Instance and not reassigned anywhere in this class.
        /// </summary>
        private static PcaAppContext s_Instance;

        /// <summary>
        /// セッション単位 (ProfileUnit.Session) のプロファイルの値。保存せず、アプリの実行中だけ持ちます。
        /// </summary>
        private static readonly Dictionary<string, string> s_SessionProfile = new Dictionary<string, string>();

        /// <summary>
        /// Backing field that may hold null, for example after reading a missing profile entry; the
        /// property getter turns null into RSASecurIdInfo.Invalid.
        /// </summary>
        private RSASecurIdInfo m_RSASecurIdInfo;

        /// <summary>
        /// 保存された状態を読み込みます。
        /// </summary>
        private PcaAppContext()
        {
            using (var scope = SqliteScope.NewForRead())
            {
                this.Account = new DAAccount().Get(scope);
            }
            var profile = new DeviceProfile();
            // A missing or empty entry leaves DataAreaInfo null, which makes IsDataAreaLoggedIn
            // false.
            this.DataAreaInfo = ReadXml<DataAreaInfo>(profile, nameof(this.DataAreaInfo));
            this.m_RSASecurIdInfo = ReadXml<RSASecurIdInfo>(profile, nameof(this.RSASecurIdInfo));
            this.IsDemoMode = profile.GetValueOrDefault(nameof(this.IsDemoMode), false);
            this.IsMastersInitialized = profile.GetValueOrDefault(nameof(this.IsMastersInitialized), false);
            this.m_CrashReportEnabled = profile.GetValueOrDefault(nameof(this.CrashReportEnabled), false);
            this.m_OneTimePasswordTestEnabled = profile.GetValueOrDefault(nameof(this.OneTimePasswordTestEnabled), false);
            PcaServlet.Instance.IsDemoMode = this.IsDemoMode;
        }

        /// <summary>
        /// コンテキストを取得します。
        /// </summary>
        public static PcaAppContext Instance
        {
            get
            {
                // The first access runs the constructor, which reads the database and the profile;
                // later accesses return the same object.
                if (s_Instance == null)
                {
                    s_Instance = new PcaAppContext();
                }
                return s_Instance;
            }
        }

        #region アプリごとの設定

        /// <summary>
        /// アプリごとの処理 (マスターの初期化など) を取得または設定します。
        /// </summary>
        public IContextByApp ContextByApp { get; set; }

        /// <summary>
        /// データ領域の一覧の並び順を取得または設定します。
        /// </summary>
        public Comparison<DataAreaInfo> DataAreaInfoComparison { get; set; }

        /// <summary>
        /// データ領域の一覧に出す詳細の文字列を作る関数を取得または設定します。
        /// </summary>
        public Func<DataAreaInfo, string> DataAreaInfoDetailConverter { get; set; }

        /// <summary>
        /// 設定画面に出すデータ領域の情報 (見出しと値) を作る関数を取得または設定します。
        /// </summary>
        public Func<DataAreaInfo, IEnumerable<CaptionValue>> DataAreaInfoCaptionValueConverter { get; set; }

        #endregion アプリごとの設定

        #region 状態

        /// <summary>
        /// ログインしている利用者を取得または設定します。
        /// </summary>
        public Account Account { get; set; }

        /// <summary>
        /// ログインしているデータ領域を取得または設定します。
        /// </summary>
        public DataAreaInfo DataAreaInfo { get; set; }

        /// <summary>
        /// RSA SecurID の利用状況を取得または設定します (null を設定すると利用なし)。
        /// </summary>
        public RSASecurIdInfo RSASecurIdInfo
        {
            // Assigning null stores null, but the next read replaces it with Invalid, so Save and
            // other callers always get a non-null value.
            get { return this.m_RSASecurIdInfo ?? (this.m_RSASecurIdInfo = RSASecurIdInfo.Invalid); }
            set { this.m_RSASecurIdInfo = value; }
        }

        public bool IsDemoMode { get; set; }

        /// <summary>
        /// ローカルのマスターがサーバーと同期済みかを取得または設定します。
        /// </summary>
        public bool IsMastersInitialized { get; set; }

        /// <summary>
        /// サービスにログインしているかを取得します。
        /// </summary>
        public bool IsServiceLoggedIn
        {
            // Only a non-empty certificate token counts as logged in. Account must not be null
            // here.
            get { return !string.IsNullOrEmpty(this.Account.CertTokenId); }
        }

        /// <summary>
        /// データ領域にログインしているかを取得します。
        /// </summary>
        public bool IsDataAreaLoggedIn
        {
            // All three are required: a service login, a current data area name on the account,
            // and a loaded DataAreaInfo.
            get { return this.IsServiceLoggedIn && !string.IsNullOrEmpty(this.Account.CurrentDataAreaName) && this.DataAreaInfo != null; }
        }

        /// <summary>
        /// 起動してからまだ一度も再開していないかを取得します。
        /// </summary>
        public bool OnStarting { get; internal set; }

        private bool m_CrashReportEnabled;

        /// <summary>
        /// クラッシュレポートを送るかを取得または設定します (設定すると保存します)。
        /// </summary>
        public bool CrashReportEnabled
        {
            get { return this.m_CrashReportEnabled; }
            set
            {
                // Every assignment saves the whole state, including the account row, even when the
                // value is unchanged.
                this.m_CrashReportEnabled = value;
                this.Save();
            }
        }

        private bool m_OneTimePasswordTestEnabled;

        /// <summary>
        /// ワンタイムパスワードの認証をテストするかを取得または設定します (設定すると保存します)。
        /// </summary>
        public bool OneTimePasswordTestEnabled
        {
            get { return this.m_OneTimePasswordTestEnabled; }
            set
            {
                this.m_OneTimePasswordTestEnabled = value;
                this.Save();
            }
        }

        #endregion 状態

        #region メソッド

        /// <summary>
        /// 状態を保存します。
        /// </summary>
        public void Save()
        {
            using (var scope = SqliteScope.NewForWrite())
            {
                // The account is written to SQLite and committed before the profile values are
                // written.
                new DAAccount().Save(scope, this.Account);
                scope.CommitIfNeed();
            }
            var profile = new DeviceProfile();
            profile.AddOrUpdateValue(nameof(this.DataAreaInfo), this.DataAreaInfo == null ? null : Extentions.XmlSerialize(this.DataAreaInfo));
            profile.AddOrUpdateValue(nameof(this.RSASecurIdInfo), Extentions.XmlSerialize(this.RSASecurIdInfo));
            profile.AddOrUpdateValue(nameof(this.IsDemoMode), this.IsDemoMode);
            profile.AddOrUpdateValue(nameof(this.IsMastersInitialized), this.IsMastersInitialized);
            profile.AddOrUpdateValue(nameof(this.CrashReportEnabled), this.CrashReportEnabled);
            profile.AddOrUpdateValue(nameof(this.OneTimePasswordTestEnabled), this.OneTimePasswordTestEnabled);
            profile.Save();
        }

        /// <summary>
        /// 利用者が空のアプリの ID を、サービスログイン画面で最後に選んだアプリで補います。
        /// </summary>
        public void CorrectProperty()
        {
            if (string.IsNullOrEmpty(this.Account.CurrentAppId))
            {
                // Only a blank app ID is filled in; an existing one is kept, and a missing
                // SelectedAppId leaves it empty.
                this.Account.CurrentAppId = new DeviceProfile().GetValueOrDefault("SelectedAppId", string.Empty);
            }
        }

        /// <summary>
        /// アプリごとの処理でデータ領域のマスターをローカルに同期します。
        /// 初期化済みで needClear でなければ、サーバーで変わった分だけを取り込みます。
        /// </summary>
        /// <param name="needClear">同期の前にデータ領域のキャッシュを消す場合は true。</param>
        public async Task InitializeMastersIfNeedAsync(bool needClear)
        {
            // Read before Task.Run so the background work uses the data area that is current at
            // call time.
            var dataAreaName = this.Account.CurrentDataAreaName;
            // Already synced and no clear requested: only server-side changes are pulled, and the
            // method returns without touching the flag or saving. For example,
            // IsMastersInitialized true with needClear false takes this branch, while needClear
            // true takes the full path even when already initialized.
            if (this.IsMastersInitialized && !needClear)
            {
                await Task.Run(() => this.ContextByApp.InitializeMastersPartial(ExecuteTargetSpecify.DataArea, dataAreaName, false));
                return;
            }
            await Task.Run(() => this.ContextByApp.InitializeMastersPartial(ExecuteTargetSpecify.DataArea, dataAreaName, needClear));
            // The flag is set and saved only after the sync task finishes; if the task throws, the
            // flag stays unchanged.
            this.IsMastersInitialized = true;
            this.Save();
        }

        /// <summary>
        /// ローカルのデータベースを消します。clearServiceData なら、ログインとパスコードも消してログイン画面を出します。
        /// </summary>
        public async Task ResetLocalData(bool clearServiceData)
        {
            // Per-app cleanup runs first and is skipped when no ContextByApp is set.
            this.ContextByApp?.ClearAppDataPartial();
            // Only the folder part of this path is used. Every file in it matching *.db* is
            // deleted, including files whose names continue after .db.
            var folder = Path.GetDirectoryName(new SqliteFileInfo(SqliteFilePlace.PermanentFolder, "_").FullPath);
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.db*"))
                {
                    File.Delete(file);
                }
            }
            // Deleting the databases also removes the synced masters, so this flag is cleared in
            // both modes.
            this.IsMastersInitialized = false;
            if (clearServiceData)
            {
                this.Account = new Account();
                this.DataAreaInfo = null;
                this.RSASecurIdInfo = null;
                this.IsDemoMode = false;
                // The passcode lock is turned off, and its failure counter reset, together with
                // the login.
                var settings = AppLockSettings.Instance;
                settings.PasscodeEnabled = false;
                settings.Passcode = string.Empty;
                settings.PasscodeFailedAttempts = 0;
                settings.Save();
            }
            // Saved before the login screen is shown, so the reset state is already stored while
            // the user works through that screen.
            this.Save();
            if (clearServiceData)
            {
                // Passing false and 0 requests the next view as if not coming from a start or
                // resume.
                await this.ShowActivationPageAsync(false, 0);
            }
        }

        /// <summary>
        /// アプリのロックアウト画面を出します。
        /// </summary>
        public Task ShowAppLock()
        {
            return this.ShowActivationPageAsync(false, 0);
        }

        /// <summary>
        /// メニュー画面のタイトルを変えます。
        /// </summary>
        public void UpdateMenuPageTitle(string title)
        {
            // Does nothing when there is no main page or it is not a RootNavigationPage.
            if (Application.Current?.MainPage is RootNavigationPage navigation)
            {
                navigation.RootPage.Title = title;
            }
        }

        /// <summary>
        /// プログラムのプロファイル (利用者ごとなどの保存値) を開きます。
        /// </summary>
        /// <param name="programId">プログラム ID。</param>
        /// <param name="unit">値を分ける単位。</param>
        public ProfileStore OpenProfile(string programId, ProfileUnit unit)
        {
            // Builds a key prefix from the program ID plus one segment per selected unit, in a
            // fixed order. For example, programId P01 with ServiceUser and DataArea, user u1 and
            // data area A, gives P01/u1/A/. A null segment, such as when there is no DataAreaInfo,
            // becomes empty, giving P01//.
            var parts = new List<string> { programId };
            if (unit.HasFlag(ProfileUnit.ServiceUser))
            {
                parts.Add(this.Account.ServiceUserId);
            }
            if (unit.HasFlag(ProfileUnit.DataArea))
            {
                parts.Add(this.DataAreaInfo?.Name);
            }
            if (unit.HasFlag(ProfileUnit.Company))
            {
                parts.Add(this.DataAreaInfo?.CompanyChainId);
            }
            if (unit.HasFlag(ProfileUnit.SystemUser))
            {
                parts.Add(this.Account.SystemUserId);
            }
            // With the Session flag, the store uses the shared in-memory dictionary instead of
            // DeviceProfile, so those values are lost when the process ends.
            return new ProfileStore(string.Join("/", parts) + "/", unit.HasFlag(ProfileUnit.Session) ? s_SessionProfile : null);
        }

        /// <summary>
        /// ログイン・ロックの画面 (ActivationPage) を次の画面に進めます。表示していなければ、必要なときだけモーダルで出します。
        /// </summary>
        /// <param name="fromOnActivated">起動・再開のときは true。</param>
        /// <param name="activatedCount">再開した回数 (起動時は 0)。</param>
        internal async Task ShowActivationPageAsync(bool fromOnActivated, int activatedCount)
        {
            var navigation = Application.Current.MainPage.Navigation;
            // Modals wrapped in a NavigationPage are unwrapped to their current page, and the
            // topmost ActivationPage found is used.
            var page = navigation.ModalStack.Select(modal => (modal as NavigationPage)?.CurrentPage ?? modal).OfType<ActivationPage>().LastOrDefault();
            if (page != null)
            {
                // An ActivationPage already on screen is advanced in place instead of pushing a
                // second one.
                await page.NextAsync(fromOnActivated, activatedCount, page.CurrentViewType);
                return;
            }
            var viewType = ActivationPage.GetNextViewType(fromOnActivated, activatedCount);
            // None means no login or lock step is needed, so nothing is shown.
            if (viewType != ActivationViewType.None)
            {
                await navigation.PushModalAsync(new NavigationPage(new ActivationPage(viewType)));
            }
        }

        private static T ReadXml<T>(DeviceProfile profile, string key)
        {
            // A missing key yields an empty string and therefore default(T), which is null for the
            // class types read here.
            var xml = profile.GetValueOrDefault(key, string.Empty);
            return string.IsNullOrEmpty(xml) ? default(T) : Extentions.XmlDeserialize<T>(xml);
        }

        #endregion メソッド
    }
}
