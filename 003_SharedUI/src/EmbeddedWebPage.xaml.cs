/*
 * Shows an HTML asset that ships with the app, starting at startFileName, with an
 * EmbeddedWebViewModel as BindingContext that holds a reference back to the page. Navigated keeps
 * the view model's CanGoBack in step with the WebView history. The message subscription follows
 * visibility: on in OnAppearing, off in OnDisappearing. ActivationViewType is only stored here and
 * is not read.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// アプリに組み込まれたヘルプなどの HTML を表示する画面。
    /// </summary>
    public partial class EmbeddedWebPage : ContentPage
    {
        /// <summary>
        /// EmbeddedWebPage のインスタンスを初期化します。
        /// </summary>
        /// <param name="startFileName">表示するアセットのファイル名 (例: manual/index.html)。</param>
        /// <param name="title">画面のタイトル。</param>
        public EmbeddedWebPage(string startFileName, string title)
        {
            this.InitializeComponent();

            this.BindingContext = new EmbeddedWebViewModel(startFileName, title) { View = this };

            // ページを移るたびに、戻るボタンの活性状態を Web ビューの履歴に合わせる。
            this.WebView.Navigated += (sender, e) => this.ViewModel.CanGoBack = this.WebView.CanGoBack;
        }

        /// <summary>
        /// この画面を開いたログイン画面の ViewType を取得または設定します。
        /// </summary>
        public ActivationViewType ActivationViewType { get; set; }

        /// <summary>
        /// The as cast gives null if BindingContext holds another type.
        /// </summary>
        private EmbeddedWebViewModel ViewModel => this.BindingContext as EmbeddedWebViewModel;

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
