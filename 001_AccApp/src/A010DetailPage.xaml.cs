/*
 * Code-behind for the detail page. It ties the view model's message subscription to the page's
 * lifetime: each appearance resubscribes and refreshes the toolbar, and each disappearance
 * unsubscribes.
 */
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// 明細画面Viewクラス
    /// </summary>
    public partial class A010DetailPage : ContentPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public A010DetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 画面表示時イベント
        /// </summary>
        protected override void OnAppearing()
        {
            var viewModel = BindingContext as A010DetailViewModel;
            if (viewModel != null)
            {
                // Unsubscribe runs before Subscribe so that an appearance after a pushed page is
                // popped starts from one fresh subscription.
                viewModel.UnsubscribeMessage();
                viewModel.SubscribeMessage();
                viewModel.UpdateToolbarItem();
            }

            base.OnAppearing();
        }

        /// <summary>
        /// 画面非表示時イベント
        /// </summary>
        protected override void OnDisappearing()
        {
            var viewModel = BindingContext as A010DetailViewModel;
            if (viewModel != null)
            {
                // Dropping the subscription while the page is hidden stops messages from reaching
                // a view model that is off screen.
                viewModel.UnsubscribeMessage();
            }

            base.OnDisappearing();
        }
    }
}
