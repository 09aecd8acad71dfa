/*
 * Input page that, once a back request has not already been cancelled, blocks it while the view
 * model is still navigating and cancels an in-progress asynchronous number fetch; on appearing it
 * hands control to the view model before the base handler runs.
 */
using SharedUI;
using SharedUI.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AccApp
{
    /// <summary>
    /// 入力画面Viewクラス
    /// </summary>
    public partial class A010InputPage : DialogHostPage
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public A010InputPage()
        {
            InitializeComponent();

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
            // A BindingContext of any other type yields null here, and the closing checks are then
            // skipped.
            var viewModel = BindingContext as A010InputViewModel;

            if (viewModel != null)
            {
                // 画面が閉じる直前にナビゲーション中だった場合戻れないようにキャンセルを行う
                if (viewModel.IsNavigating)
                {
                    // Navigation blocks the close, but the number-fetch check below still runs, so
                    // both actions can happen in one call.
                    notify.Cancel();
                }
                // 画面が閉じる直前であり番号取得中であれば非同期取得をキャンセルする
                if (viewModel.IsBusy_GetNumber)
                {
                    viewModel.GetNumAsyncCancell();
                }
            }
        }

        /// <summary>
        /// 画面表示時イベント
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as A010InputViewModel).OnAppearing();

            // The view model's OnAppearing runs before the base handler, so its work is done
            // before base appearance handling.
            base.OnAppearing();
        }

    }
}
