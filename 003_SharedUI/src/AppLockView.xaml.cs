/*
 * Builds the lock screen from its XAML and binds it to an AppLockViewModel made for the view type
 * shown before the lock. WillChangeViewType disposes that view model before the screen is
 * replaced.
 */
namespace SharedUI
{
    /// <summary>
    /// アプリロック画面。ロックアウト解除までの残り時間を表示する。
    /// </summary>
    public partial class AppLockView : ActivationContentView
    {
        /// <summary>
        /// AppLockView のインスタンスを初期化します。
        /// </summary>
        /// <param name="oldViewType">ロック画面を表示する前に表示していた画面の型。</param>
        public AppLockView(ActivationViewType oldViewType)
        {
            this.InitializeComponent();

            // The view model gets a back-reference to this view. WillChangeViewType relies on
            // BindingContext still being this AppLockViewModel.
            this.BindingContext = new AppLockViewModel(oldViewType) { View = this };
        }

        /// <summary>
        /// コンテンツビューのタイトルを取得する。
        /// </summary>
        public override string Title => "アプリロック";

        /// <summary>
        /// 画面が切り替わる前に残り時間のタイマーを止める。
        /// </summary>
        public override void WillChangeViewType()
        {
            (this.BindingContext as AppLockViewModel).Dispose();
        }
    }
}
