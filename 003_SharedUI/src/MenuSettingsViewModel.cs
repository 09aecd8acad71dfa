/*
 * Backs the settings menu: read-only app, device and account details, two toggles that write
 * straight through to the shared PcaAppContext instance, and up to ten caption/value rows
 * describing the current data area. Five commands open the passcode settings, help, privacy policy
 * and licence pages, or reset local data after confirmation. Two flags, IsBusy and IsNavigating,
 * are shared by all commands, and changing either re-queries every command's CanExecute through
 * ChangeCanExecuteAll. Each navigation handler sets IsNavigating before awaiting and clears it in
 * finally, so a second tap while a push is pending returns early.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using TORMETO.CloudLib;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 設定メニューの ViewModel クラスです。
    /// </summary>
    public class MenuSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public MenuSettingsViewModel()
        {
            // コマンドを作成します。
            ClearDataCommand = new Command(
                execute: ExecuteClearData,
                canExecute: CanExecuteClearData);
            PasscodeSettingCommand = new Command(
                execute: ExecutePasscodeSetting,
                canExecute: CanExecutePasscodeSetting);
            HelpCommand = new Command(
                execute: ExecuteHelp,
                canExecute: CanExecuteHelp);
            PrivacyPolicyCommand = new Command(
                execute: ExecutePrivacyPolicy,
                canExecute: CanExecutePrivacyPolicy);
            OssCommand = new Command(
                execute: ExecuteOss,
                canExecute: CanExecuteOss);

            // プロパティを初期化します。
            var ds = PcaAppContext.Instance;
            // The data-area rows are filled only here, and their properties have private setters
            // with no change notification, so they show the context as it was when this view model
            // was built.
            if (ds.DataAreaInfo != null)
            {
                // The result is read with LINQ Count() and ElementAt, so if it is not an indexed
                // list the sequence is walked again for each call.
                var items = ds.DataAreaInfoCaptionValueConverter(ds.DataAreaInfo);
                // With 14 items the loop runs i = 0 to 9 and fills slots 0 to 9; with 3 items only
                // slots 0 to 2 become visible and the rest keep false and null.
                for (int i = 0; i < Math.Min(items.Count(), 10); i++)
                {
                    var item = items.ElementAt(i);
                    // Each index has its own trio of numbered properties; the label is the caption
                    // plus a full-width colon, so caption "A" becomes "A：".
                    switch (i)
                    {
                        case 0:
                            DataAreaInfoIsVisible0 = true;
                            DataAreaInfoLabel0 = item.Caption + "：";
                            DataAreaInfoValue0 = item.Value;
                            break;
                        case 1:
                            DataAreaInfoIsVisible1 = true;
                            DataAreaInfoLabel1 = item.Caption + "：";
                            DataAreaInfoValue1 = item.Value;
                            break;
                        case 2:
                            DataAreaInfoIsVisible2 = true;
                            DataAreaInfoLabel2 = item.Caption + "：";
                            DataAreaInfoValue2 = item.Value;
                            break;
                        case 3:
                            DataAreaInfoIsVisible3 = true;
                            DataAreaInfoLabel3 = item.Caption + "：";
                            DataAreaInfoValue3 = item.Value;
                            break;
                        case 4:
                            DataAreaInfoIsVisible4 = true;
                            DataAreaInfoLabel4 = item.Caption + "：";
                            DataAreaInfoValue4 = item.Value;
                            break;
                        case 5:
                            DataAreaInfoIsVisible5 = true;
                            DataAreaInfoLabel5 = item.Caption + "：";
                            DataAreaInfoValue5 = item.Value;
                            break;
                        case 6:
                            DataAreaInfoIsVisible6 = true;
                            DataAreaInfoLabel6 = item.Caption + "：";
                            DataAreaInfoValue6 = item.Value;
                            break;
                        case 7:
                            DataAreaInfoIsVisible7 = true;
                            DataAreaInfoLabel7 = item.Caption + "：";
                            DataAreaInfoValue7 = item.Value;
                            break;
                        case 8:
                            DataAreaInfoIsVisible8 = true;
                            DataAreaInfoLabel8 = item.Caption + "：";
                            DataAreaInfoValue8 = item.Value;
                            break;
                        case 9:
                            DataAreaInfoIsVisible9 = true;
                            DataAreaInfoLabel9 = item.Caption + "：";
                            DataAreaInfoValue9 = item.Value;
                            break;
                        case 10:
                            DataAreaInfoIsVisible10 = true;
                            DataAreaInfoLabel10 = item.Caption + "：";
                            DataAreaInfoValue10 = item.Value;
                            break;
                    }
                }
            }
        }

        private bool m_IsBusy;
        /// <summary>
        /// 処理中を取得または設定します。
        /// </summary>
        public bool IsBusy
        {
            get { return m_IsBusy; }
            set
            {
                if (m_IsBusy == value)
                { return; }
                m_IsBusy = value;

                OnPropertyChanged();
                // The CanExecute methods read IsBusy, so every command is re-queried after it
                // changes.
                ChangeCanExecuteAll();
            }
        }

        private bool m_IsNavigating;
        /// <summary>
        /// 画面遷移中を取得または設定します。
        /// </summary>
        public bool IsNavigating
        {
            get { return m_IsNavigating; }
            set
            {
                if (m_IsNavigating == value)
                { return; }
                m_IsNavigating = value;

                OnPropertyChanged();
                // The CanExecute methods shown read only IsBusy, so a pending navigation is
                // blocked by the early return inside each Execute method rather than by disabling
                // the commands.
                ChangeCanExecuteAll();
            }
        }

        /// <summary>
        /// バージョン情報を取得します。
        /// </summary>
        public string Version => $"{AppInfo.Version} (build.{AppInfo.BuildNo})";

        /// <summary>
        /// 端末識別 ID を取得します。
        /// </summary>
        public string UniqueInstallId => TormetoSecurityScope.UniqueInstallId;

        /// <summary>
        /// BtoBクラウドサービスのユーザーIDを取得します。
        /// </summary>
        public string ServiceUserId => PcaAppContext.Instance.Account.ServiceUserId;

        /// <summary>
        /// BtoBクラウドサービスにログインの際に使用するアプリケーション名を取得します。
        /// </summary>
        public string ServiceAppName => AppInfo.CurrentServiceAppName;

        /// <summary>
        /// システムのユーザーIDを取得します。
        /// </summary>
        public string SystemUserId => PcaAppContext.Instance.Account.SystemUserId;

        /// <summary>
        /// パスコードの状態を取得します。
        /// </summary>
        public string PasscodeState
        {
            get
            {
                var s = PcaAppContext.Instance.RSASecurIdInfo;
                // With both RSASecurIdInfo flags available the state text is empty;
                // ExecutePasscodeSetting refuses to open passcode settings in that same case.
                if (s.IsServiceAvailable && s.IsSystemAvailable)
                { return string.Empty; }

                // Otherwise the text follows AppLockSettings: "オン" when the passcode is enabled,
                // "オフ" when not.
                return AppLockSettings.Instance.PasscodeEnabled ?
                    "オン" :
                    "オフ";
            }
        }

        /// <summary>
        /// ワンタイムパスワード認証テスト有無を取得または設定します。
        /// </summary>
        public bool OneTimePasswordTestEnabled
        {
            get { return PcaAppContext.Instance.OneTimePasswordTestEnabled; }
            set
            {
                var ds = PcaAppContext.Instance;
                // The equality check skips a redundant write to the shared context and an extra
                // PropertyChanged when the binding echoes the current value.
                if (ds.OneTimePasswordTestEnabled == value)
                { return; }
                ds.OneTimePasswordTestEnabled = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// クラッシュレポート送信を取得または設定します。
        /// </summary>
        public bool CrashReportEnabled
        {
            get { return PcaAppContext.Instance.CrashReportEnabled; }
            set
            {
                var ds = PcaAppContext.Instance;
                // Same write-through pattern as OneTimePasswordTestEnabled, with the context as
                // the only backing store.
                if (ds.CrashReportEnabled == value)
                { return; }
                ds.CrashReportEnabled = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible0 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel0 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue0 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible1 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel1 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue1 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible2 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel2 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue2 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible3 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel3 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue3 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible4 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel4 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue4 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible5 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel5 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue5 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible6 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel6 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue6 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible7 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel7 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue7 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible8 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel8 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue8 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible9 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel9 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue9 { get; private set; }

        /// <summary>
        /// 事業所情報表示有無を取得します。
        /// </summary>
        public bool DataAreaInfoIsVisible10 { get; private set; }
        /// <summary>
        /// 事業所情報ラベル1を取得します。
        /// </summary>
        public string DataAreaInfoLabel10 { get; private set; }
        /// <summary>
        /// 事業所情報値1を取得します。
        /// </summary>
        public string DataAreaInfoValue10 { get; private set; }

        /// <summary>
        /// パスコード設定ページ遷移のコマンドを取得します。
        /// </summary>
        public Command PasscodeSettingCommand { get; private set; }
        /// <summary>
        /// Blocks re-entry with IsNavigating and shows an alert instead of navigating when both
        /// RSASecurIdInfo flags are available; otherwise it pushes PasscodeSettingsPage with a
        /// callback that, when that page invokes it, raises PropertyChanged for PasscodeState so
        /// the menu text is read again.
        /// </summary>
        private async void ExecutePasscodeSetting()
        {
            var view = View as Page;
            if (IsNavigating)
            { return; }
            try
            {
                // Set before the first await, so a second tap during the alert or the push returns
                // at the check above; finally clears it on the early return and on exceptions too.
                IsNavigating = true;

                var rsaConfiguration = PcaAppContext.Instance.RSASecurIdInfo;
                if (rsaConfiguration.IsServiceAvailable && rsaConfiguration.IsSystemAvailable)
                {
                    // RSA SecurID 設定有の場合

                    await view.DisplayAlertExt("パスコード設定", "RSA SecurID 設定が有効なため、パスコードは設定できません。", "OK");
                    return;
                }

                // IsNavigating stays set until PushAsync completes, not until the pushed page is
                // closed.
                await view.Navigation.PushAsync(new PasscodeSettingsPage(
                    () => OnPropertyChanged(nameof(PasscodeState))));
            }
            finally { IsNavigating = false; }
        }
        /// <summary>
        /// Always enabled, whatever IsBusy is, unlike the other four commands.
        /// </summary>
        private bool CanExecutePasscodeSetting()
        {
            return true;
        }

        /// <summary>
        /// ヘルプ表示のコマンドを取得します。
        /// </summary>
        public Command HelpCommand { get; private set; }
        /// <summary>
        /// Returns without navigating when View is not a Page, before the navigation flag is
        /// touched.
        /// </summary>
        private async void ExecuteHelp()
        {
            var view = View as Page;
            if (view == null)
            { return; }

            // ヘルプ画面へ遷移します。
            if (IsNavigating)
            { return; }
            try
            {
                IsNavigating = true;
                // Help is loaded from an app-relative path through EmbeddedWebPage, not from a web
                // address.
                await view.Navigation.PushAsync(new EmbeddedWebPage("manual/index.html", "ヘルプ"));
            }
            finally { IsNavigating = false; }
        }
        private bool CanExecuteHelp()
        {
            // Same as !IsBusy: disabled while busy, enabled otherwise.
            return IsBusy ? false : true;
        }

        /// <summary>
        /// プライバシーポリシー表示のコマンドを取得します。
        /// </summary>
        public Command PrivacyPolicyCommand { get; private set; }
        private async void ExecutePrivacyPolicy()
        {
            var view = View as Page;
            if (view == null)
            { return; }

            // プライバシーポリシー画面へ遷移します。
            if (IsNavigating)
            { return; }
            try
            {
                IsNavigating = true;
                // Unlike Help and Oss, this opens an absolute web address through
                // EmbeddedURLWebPage, which passes the address and title on to its browser view.
                await view.Navigation.PushAsync(new EmbeddedURLWebPage("https://www.vendor.example/privacypolicy.html", "プライバシーポリシー"));
            }
            finally { IsNavigating = false; }
        }
        private bool CanExecutePrivacyPolicy()
        {
            return IsBusy ? false : true;
        }

        /// <summary>
        /// オープンソースライセンス表示のコマンドを取得します。
        /// </summary>
        public Command OssCommand { get; private set; }
        private async void ExecuteOss()
        {
            var view = View as Page;
            if (view == null)
            { return; }

            // オープンソースライセンス画面へ遷移します。
            if (IsNavigating)
            { return; }
            try
            {
                IsNavigating = true;
                // Uses the same app-relative EmbeddedWebPage route as Help, with the licence
                // document as its path.
                await view.Navigation.PushAsync(new EmbeddedWebPage("manual/License.html", "オープンソースライセンス"));
            }
            finally { IsNavigating = false; }
        }
        private bool CanExecuteOss()
        {
            return IsBusy ? false : true;
        }

        /// <summary>
        /// ローカルデータの削除のコマンドを取得します。
        /// </summary>
        public Command ClearDataCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation first and resets only when the alert returns true; neither IsBusy
        /// nor IsNavigating is set around these awaits, so nothing disables the command meanwhile.
        /// </summary>
        private async void ExecuteClearData()
        {
            var view = View as Page;
            var ret = await view.DisplayAlertExt(
                string.Empty,
                "ローカルデータを削除しますか？",
                "削除", "キャンセル");
            if (!ret)
            { return; }
            // The false argument is passed through to the context's reset, and the returned task
            // is awaited with no result read.
            await PcaAppContext.Instance.ResetLocalData(false);
        }
        private bool CanExecuteClearData()
        {
            return IsBusy ? false : true;
        }

        /// <summary>
        /// Called from the IsBusy and IsNavigating setters so that bound controls ask each
        /// command's CanExecute again; any new command that should follow those flags has to be
        /// added here.
        /// </summary>
        private void ChangeCanExecuteAll()
        {
            // コマンドの実行可否状態を再評価します。
            ClearDataCommand.ChangeCanExecute();
            PasscodeSettingCommand.ChangeCanExecute();
            HelpCommand.ChangeCanExecute();
            PrivacyPolicyCommand.ChangeCanExecute();
            OssCommand.ChangeCanExecute();
        }
    }
}
