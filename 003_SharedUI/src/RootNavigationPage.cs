using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// アプリのメインページ。メニュー画面を根に持つ NavigationPage です。
    /// </summary>
    public class RootNavigationPage : NavigationPage
    {
        public RootNavigationPage(Page root)
            : base(root)
        {
            this.RootPage = root;
        }

        /// <summary>
        /// 根のページ (メニュー画面) を取得します。
        /// </summary>
        internal Page RootPage { get; private set; }
    }
}
