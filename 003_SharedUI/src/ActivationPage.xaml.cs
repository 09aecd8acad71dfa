/*
 * Runs the login-flow screens (service login, data-area login, passcode entry, app lock) inside
 * one modal page and moves between them. GetNextViewType reads the app lock settings and the login
 * state to pick the next screen. NextAsync passes that choice to ChangeViewType, which builds the
 * view through CreateContentView, slides it into BaseView and records it in the history. When no
 * screen is left, the modal is popped. The Android back press and the iOS cancel button are
 * blocked on the lock screens, and while no data area is logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedUI
{
    /// <summary>
    /// ログイン画面。
    /// </summary>
    public partial class ActivationPage : DialogHostPage, IPopModalBarButtonSupport_iOS
    {
        /// <summary>
        /// ViewType の履歴
        /// </summary>
        private StackLimited<ActivationViewType> _Histiry;

        /// <summary>
        /// ActivationPage のインスタンスを初期化します。
        /// </summary>
        /// <param name="viewType">表示する初期 ContentView タイプ。</param>
        public ActivationPage(ActivationViewType viewType)
        {
            try
            {
                // The catch below rethrows unchanged, so a XAML load failure still reaches whoever
                // creates the page.
                this.InitializeComponent();
            }
            catch (Exception)
            {
                throw;
            }

            // ChangeViewType is async and is not awaited here, so the first view may finish
            // sliding in after the constructor returns. Its errors appear as an alert, not as an
            // exception from the constructor.
            this.ChangeViewType(viewType);
        }

        #region プロパティ (ActivationPage)

        /// <summary>
        /// True from the start of OnAppearing until OnDisappearing has run.
        /// </summary>
        public bool IsAppearing { get; private set; }

        /// <summary>
        /// 現在の ContentView の役割タイプ
        /// </summary>
        public ActivationViewType CurrentViewType { get; private set; }

        /// <summary>
        /// ViewType の履歴
        /// </summary>
        private StackLimited<ActivationViewType> Histiry
        {
            get
            {
                // Created on first access, so a page whose view never changes never allocates the
                // history.
                if (this._Histiry == null)
                {
                    this._Histiry = new StackLimited<ActivationViewType>(20, false);
                }

                return this._Histiry;
            }
        }

        /// <summary>
        /// ページディスアピアリング時のアクションを取得または設定する。
        /// </summary>
        public Action OnActivationPageDisappearing { get; set; }

        public ViewModelBase MainContentViewModel
        {
            get
            {
                // Returns null when the current content's BindingContext is not a ViewModelBase.
                return this.BaseView.MainContent.BindingContext as ViewModelBase;
            }
        }
        #endregion プロパティ (ActivationPage)

        /// <summary>
        /// ログイン画面を生成する。
        /// </summary>
        /// <param name="viewType">生成する ContentView タイプ。</param>
        /// <param name="oldViewType">一つ前に表示していた ContentView タイプ。</param>
        /// <returns>生成した ContentView。</returns>
        protected ActivationContentView CreateContentView(ActivationViewType viewType, ActivationViewType oldViewType)
        {
            var appContext = PcaAppContext.Instance;

            // サービスログイン画面ではキーボードでサインイン画面を隠さないようにする
            if (viewType == ActivationViewType.ServiceLogin)
            {
                // Puts the Android window into pan mode, so the soft keyboard shifts the screen up
                // instead of covering the sign-in form. Only ServiceLogin sets this, and nothing
                // here resets it for the other views.
                var activity = Xamarin.Essentials.Platform.CurrentActivity;
                activity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);
            }

            switch (viewType)
            {
                case ActivationViewType.ServiceLogin:
                    // Every case hands this page to the new view as its weak ActivationPage
                    // reference.
                    return new ServiceLoginView() { ActivationPage = this };

                case ActivationViewType.DataAreaLogin:
                    return new DataAreaLoginView() { ActivationPage = this };

                case ActivationViewType.PasscodeEnter:
                    {
                        var rSASecurIdInfo = appContext.RSASecurIdInfo;
                        // The first argument is true only when the SecurID service and system are
                        // both available.
                        return new PasscodeLockView(rSASecurIdInfo.IsServiceAvailable && rSASecurIdInfo.IsSystemAvailable, null)
                        {
                            ActivationPage = this
                        };
                    }

                case ActivationViewType.AppLock:
                    // AppLockView gets the previous view type. This is PasscodeEnter when
                    // ChangeViewType substituted it during startup.
                    return new AppLockView(oldViewType) { ActivationPage = this };

                default:
                    // None and any other value throw. ChangeViewType handles None before it calls
                    // this.
                    throw new NotSupportedException();
            }
        }

        protected override void OnAppearing()
        {
            // Set before the base call, so appearing handlers already see true.
            this.IsAppearing = true;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this.IsAppearing = false;

            if (this.OnActivationPageDisappearing != null)
            {
                // A one-shot callback: it is invoked and then cleared, so it fires once per
                // assignment.
                this.OnActivationPageDisappearing();
                this.OnActivationPageDisappearing = null;
            }
        }

        /// <summary>
        /// MOP 起動直後や表示前の ViewType を手動で入力する場合に最適な ViewType を取得する。
        /// </summary>
        /// <param name="fromOnActivated">OnActivated 側から呼んでいる場合は true。それ以外の場合は false。</param>
        /// <param name="activatedCount">OnActivated が呼ばれた回数。</param>
        /// <param name="oldViewType">OnActivated から復帰時に表示していた ViewType</param>
        /// <returns>遷移先の ViewType</returns>
        public static ActivationViewType GetNextViewType(bool fromOnActivated = false, int activatedCount = 0, ActivationViewType oldViewType = ActivationViewType.None)
        {
            var appContext = PcaAppContext.Instance;

            var appLockSettings = AppLockSettings.Instance;

            // Checks in order: an active app lock, then the passcode or SecurID screen, then
            // service login, then data-area login.
            var now = DateTime.Now;

            // アプリロックの残り時間が 1 秒以上あり、かつ Now が開始時間以降ならアプリロック画面を表示し処理終了
            if ((AppLockSettings.LockTime - (now - appLockSettings.LockStartTime)).TotalSeconds >= 1 && now >= appLockSettings.LockStartTime)
            {
                // For example, if LockTime were 5 minutes and LockStartTime was 2 minutes ago, 3
                // minutes remain and AppLock is returned. Once less than 1 second remains, the
                // lock ends. A LockStartTime later than now never locks.
                return ActivationViewType.AppLock;
            }

            // Passcode checks only happen when the app is reactivated or when returning from the
            // passcode screen.
            if (fromOnActivated || oldViewType == ActivationViewType.PasscodeEnter)
            {
                // パスコードが設定されている場合はパスコード解除画面へ。（認証の有効期限を過ぎていたら）
                var rSASecurIdInfo = appContext.RSASecurIdInfo;
                if (rSASecurIdInfo.IsServiceAvailable && rSASecurIdInfo.IsSystemAvailable)
                {
                    // SecurID users are asked again only when the last certification is older than
                    // RSASecurIdCertifyExpire.
                    if ((DateTime.Now - appLockSettings.RSASecurIDCertifiedTime) > AppLockSettings.RSASecurIdCertifyExpire)
                    {
                        return ActivationViewType.PasscodeEnter;
                    }
                }
                else if (appLockSettings.PasscodeEnabled)
                {
                    // With a plain passcode, the passcode screen shows on every activation if
                    // PasscodeOnActivate is set, otherwise only on the first one (count 0) or when
                    // coming back from the passcode screen.
                    if (appLockSettings.PasscodeOnActivate || activatedCount == 0 || oldViewType == ActivationViewType.PasscodeEnter)
                    {
                        return ActivationViewType.PasscodeEnter;
                    }
                }
            }

            // サービスログインしていない場合はサービスログイン画面へ。
            if (!appContext.IsServiceLoggedIn)
            {
                return ActivationViewType.ServiceLogin;
            }

            // データ領域ログインしていない場合はデータ領域ログイン画面へ。
            if (!appContext.IsDataAreaLoggedIn)
            {
                return ActivationViewType.DataAreaLogin;
            }

            // いずれにも該当しない場合は空。
            return ActivationViewType.None;
        }

        /// <summary>
        /// 現在のログイン状況を見て次に遷移する ViewType を自動判定。
        /// </summary>
        /// <param name="fromOnActivated">OnActivated 側から呼んでいる場合は true。それ以外の場合は false。</param>
        /// <param name="activatedCount">OnActivated が呼ばれた回数。</param>
        /// <param name="oldViewType">OnActivated から復帰時に表示していた ViewType</param>
        /// <returns>非同期操作を表すタスク。</returns>
        internal async Task NextAsync(bool fromOnActivated = false, int activatedCount = 0, ActivationViewType oldViewType = ActivationViewType.None)
        {
            // Both steps run in order: the chosen type goes straight to ChangeViewType, which may
            // turn None into a screen from the history.
            var viewType = GetNextViewType(fromOnActivated, activatedCount, oldViewType);

            await this.ChangeViewType(viewType);
        }

        /// <summary>
        /// 指定された ViewType の画面を表示する。
        /// </summary>
        /// <param name="viewType">ViewType。</param>
        /// <returns>非同期操作を表すタスク。</returns>
        internal async Task ChangeViewType(ActivationViewType viewType)
        {
            // Kept so that the alert is shown after the try block has finished.
            Exception error = null;

            // 起動中にパスコードが有効な状態でアプリロックへ遷移する場合は、パスコード解除画面からの遷移として扱う。
            ActivationViewType oldViewType;
            // The substitution makes AppLockView receive PasscodeEnter as its previous type, and
            // makes the slide go down as it does for the passcode screen.
            if (viewType == ActivationViewType.AppLock
                && PcaAppContext.Instance.OnStarting
                && AppLockSettings.Instance.PasscodeEnabled)
            {
                oldViewType = ActivationViewType.PasscodeEnter;
            }
            else
            {
                oldViewType = this.CurrentViewType;
            }

            try
            {
                // アプリロック画面及び、パスコードロック画面の場合は表示中のポップアップをすべて閉じる
                if (viewType == ActivationViewType.AppLock
                    || viewType == ActivationViewType.PasscodeEnter)
                {
                    // Lock screens must not sit under open popups, so all of them are cancelled
                    // first.
                    SharedExtentions.CancelAllPopups();
                }

                // パスコード解除画面でキャンセルされた場合は、履歴からパスコード解除画面以外で遷移した画面を出す。
                if (viewType == ActivationViewType.None && this.CurrentViewType == ActivationViewType.PasscodeEnter)
                {
                    // Takes the first entry of the reversed history that is neither PasscodeEnter
                    // nor AppLock. When nothing matches, FirstOrDefault yields the enum's default
                    // value, and that is only used if it differs from None.
                    var prevViewType = this.Histiry.ToArray().Reverse().Where(type => type != ActivationViewType.PasscodeEnter).Where(type => type != ActivationViewType.AppLock).FirstOrDefault();
                    if (prevViewType != ActivationViewType.None)
                    {
                        viewType = prevViewType;
                    }
                }

                // 表示する画面がない場合はモーダルを閉じる。
                if (viewType == ActivationViewType.None)
                {
                    this.CurrentViewType = ActivationViewType.None;
                    // CurrentViewType is reset before the pop, so a later ChangeViewType does not
                    // compare against the view that was closed.
                    await Navigation.PopModalAsync();
                    return;
                }

                // 今表示しているものが渡されたものと同じであれば何もしない。
                if (viewType == this.CurrentViewType)
                {
                    // Asking for the screen already shown does nothing, and no second history
                    // entry is pushed.
                    return;
                }

                // Updated before the slide is awaited, so a call that arrives during the animation
                // already sees the new type.
                this.CurrentViewType = viewType;

                var currentHostPage = this.BaseView.MainContent as ActivationContentView;
                if (currentHostPage != null)
                {
                    // Lets the outgoing view react before it is replaced.
                    currentHostPage.WillChangeViewType();
                }

                // Moving into or out of the passcode screen slides down; every other change slides
                // up.
                var slideDirection = viewType == ActivationViewType.PasscodeEnter || oldViewType == ActivationViewType.PasscodeEnter
                    ? SlideDirection.Down
                    : SlideDirection.Up;
                var newHostPage = this.CreateContentView(viewType, oldViewType);
                await this.BaseView.SetContent(newHostPage, slideDirection);


                // 表示したビュータイプを履歴として残す。
                this.Histiry.Push(viewType);

            }
            catch (Exception ex)
            {
                // Any failure, including NotSupportedException from CreateContentView, ends up
                // here and is shown with its message.
                error = ex;
            }

            if (error != null)
            {
                await base.DisplayAlert(string.Empty, error.Message, "OK");
            }
        }

        protected override void OnBackPreview(BackPreviewNotify notify)
        {
            base.OnBackPreview(notify);

            // If the base handler already cancelled the back press, nothing more is done.
            if (notify.IsCanceled)
            {
                return;
            }

            var mainContent = this.BaseView.MainContent;

            if (mainContent is AppLockView || mainContent is PasscodeLockView)
            {
                // The back button cannot close the lock screens.
                notify.Cancel();
            }
            // DataAreaLogin画面でデータ選択画面を表示している場合は何もしない
            else if (mainContent is DataAreaLoginView && (mainContent.BindingContext as DataAreaLoginViewModel).IsDataAreaSelecting)
            {
                // 何もしない
            }
            else if (!PcaAppContext.Instance.IsDataAreaLoggedIn)
            {
                // ログインされていない場合（証明書有効期限切れ）は終了する
                notify.Cancel();

                // ホーム画面を表示して現在の Activity を終了する
                var prevIntent = new Android.Content.Intent(Android.Content.Intent.ActionMain);
                // Sends the user to the home screen with a new-task home intent, then finishes the
                // current Android activity.
                prevIntent.AddCategory(Android.Content.Intent.CategoryHome);
                prevIntent.SetFlags(Android.Content.ActivityFlags.NewTask);

                var myActivity = Xamarin.Essentials.Platform.CurrentActivity;
                myActivity.StartActivity(prevIntent);
                myActivity.Finish();

                // Clears the hosted views after the activity has been told to finish.
                this.BaseView.RemoveAllContents();
            }
        }

        public bool PopModalBarButtonVisible
        {
            get
            {
                var mainContent = this.BaseView.MainContent;

                // The cancel button is hidden on the lock screens and while no data area is logged
                // in, matching the back-press rules above.
                if (mainContent is AppLockView || mainContent is PasscodeLockView)
                {
                    return false;
                }

                // 未ログインの場合
                if (!PcaAppContext.Instance.IsDataAreaLoggedIn)
                {
                    return false;
                }

                return true;
            }

        }

        public string PopModalBarButtonText
        {
            get
            {
                return "キャンセル";
            }
        }

    }
}
