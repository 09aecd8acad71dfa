/*
 * Shows a web page from a URL, with an EmbeddedURLWebViewModel as BindingContext that holds a
 * reference back to the page. The WebView's Navigated event copies CanGoBack into the view model
 * after each page load. The view model is subscribed to messages only while the page is on screen:
 * it subscribes in OnAppearing and unsubscribes in OnDisappearing.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// Web 上のページ (プライバシーポリシーなど) を表示する画面。
    /// </summary>
    public partial class EmbeddedURLWebPage : ContentPage
    {
        /// <summary>
        /// EmbeddedURLWebPage のインスタンスを初期化します。
        /// </summary>
        /// <param name="url">表示する URL。</param>
        /// <param name="title">画面のタイトル。</param>
        public EmbeddedURLWebPage(string url, string title)
        {
            this.InitializeComponent();

            this.BindingContext = new EmbeddedURLWebViewModel(url, title) { View = this };

            // ページを移るたびに、戻るボタンの活性状態を Web ビューの履歴に合わせる。
            this.WebView.Navigated += (sender, e) => this.ViewModel.CanGoBack = this.WebView.CanGoBack;
        }

        /// <summary>
        /// The as cast gives null if BindingContext holds another type.
        /// </summary>
        private EmbeddedURLWebViewModel ViewModel => this.BindingContext as EmbeddedURLWebViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.ViewModel.SubscribeMessage();
        }

        protected override void OnDisappearing()
        {
            this.ViewModel.UnsubscribeMessage();

            base.OnDisappearing();
        }
    }
}
