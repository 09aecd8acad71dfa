/*
 * Main page that creates its own A010MainViewModel and drives it from page events. Message
 * subscriptions exist only while the page is shown: they are renewed on appearing and dropped on
 * disappearing. Back navigation is refused while the view model reports transport reading,
 * orientation is pushed into IsPortrait on each size allocation, and a change to the opened state
 * makes the view model re-evaluate every command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SharedUI;
using SharedUI.Drawing;


namespace AccApp
{
	/// <summary>
	/// 一般マスタのメイン画面用Viewクラス
	/// </summary>
	public partial class A010MainPage : DialogHostPage
	{
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public A010MainPage()
        {
            // Initialize visual components
            InitializeComponent();

            // The view model gets a back-reference to this page through View; the handlers below
            // cast BindingContext back and do nothing if it is not an A010MainViewModel.
            BindingContext = new A010MainViewModel () { View = this };

        }

        /// <summary>
        /// 画面表示時イベント
        /// </summary>
        protected override void OnAppearing()
        {
            var vMode = BindingContext as A010MainViewModel;
            if (vMode != null)
            {
                // Unsubscribing first keeps a repeated appearance from registering the same
                // subscriptions twice.
                vMode.UnsubscribeMessage();
                vMode.SubscribeMessage();
                vMode.UpdateToolbarItem(false);
            }

            base.OnAppearing();

        }

        /// <summary>
        /// 画面非表示時イベント
        /// </summary>
        protected override void OnDisappearing()
        {
            var vMode = BindingContext as A010MainViewModel;
            if (vMode != null)
            {
                // Dropping subscriptions here means messages sent while another page covers this
                // one are not handled.
                vMode.UnsubscribeMessage();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// 画面が閉じる直前の処理
        /// </summary>
        /// <param name="notify"></param>
        protected override void OnBackPreview(BackPreviewNotify notify)
        {
            base.OnBackPreview(notify);

            // キャンセルされた時は何もしない
            if (notify.IsCanceled) return;
            var viewModel = BindingContext as A010MainViewModel;

            // 交通費読み取り中は閉じられないようにする
            if (viewModel != null && viewModel.IsBusyTransport)
            {
                // Only a busy transport read cancels; otherwise the back request goes through
                // unchanged.
                notify.Cancel();
            }
        }

        /// <summary>
        /// アラインのサイズを変更するイベント
        /// </summary>
        /// <param name="width">サイズの横幅</param>
        /// <param name="height">サイズの縦幅</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var viewModel = BindingContext as A010MainViewModel;

            if (viewModel != null)
            {
                // Equal width and height counts as landscape: 400x800 gives true, 800x800 gives
                // false.
                viewModel.IsPortrait = width < height;
            }
        }

        /// <summary>
        /// 開く、閉じるフラグが変更されたときに全てのコマンドが変更可能かどうか伝えます。
        /// </summary>
        protected override void OnIsOpenedChanged()
        {
            base.OnIsOpenedChanged();
            var viewModel = BindingContext as A010MainViewModel;
            if (viewModel != null)
            {
                // Runs after the base handler, so command availability reflects the updated opened
                // state.
                viewModel.ChangeCanExecuteAllCommands();
            }
        }
    }
}
