/*
 * View model for a page that shows a bundled HTML file in a WebView with a back button. The
 * constructor points Source at the file in the Android asset folder and ties BackCommand to
 * CanGoBack. Setting CanGoBack refreshes both the command and the page's "戻る" toolbar item.
 * SubscribeMessage applies that toolbar state again whenever a "MenuUpdated" message arrives. The
 * WebView is found by name on the EmbeddedWebPage held in View, so back navigation and toolbar
 * updates do nothing until View is set to such a page.
 */
using System;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// ヘルプ画面処理用 ViewModel
    /// </summary>
    public class EmbeddedWebViewModel : ViewModelBase
    {
        /// <summary>
        /// 画面のタイトル。
        /// </summary>
        private string m_Title;

        /// <summary>
        /// ナビゲート URL。
        /// </summary>
        private UrlWebViewSource m_Source;

        /// <summary>
        /// 戻るボタンの活性状態。
        /// </summary>
        private bool m_CanGoBack;

        /// <summary>
        /// EmbeddedWebViewModel のインスタンスを初期化します。
        /// </summary>
        /// <param name="startFileName">起動時に Web ビューへ設定されるローカルファイル。</param>
        /// <param name="title">ヘルプ画面のタイトル。</param>
        public EmbeddedWebViewModel(string startFileName, string title)
        {
            this.Title = title;
            this.Source.Url = "file:///android_asset/" + startFileName;

            this.BackCommand = new Command(this.ExecuteBack, this.CanExecuteBack);
        }

        /// <summary>
        /// 画面のタイトルを取得または設定します。
        /// </summary>
        public string Title
        {
            get
            {
                return this.m_Title;
            }

            set
            {
                if (this.m_Title == value)
                {
                    return;
                }

                this.m_Title = value;
                // Change notification is only raised when the value actually differs.
                this.OnPropertyChanged(nameof(this.Title));
            }
        }

        /// <summary>
        /// ナビゲート URL を取得します。
        /// </summary>
        public UrlWebViewSource Source
        {
            get
            {
                if (this.m_Source == null)
                {
                    // Created on first access. Only its Url changes after that, so no
                    // PropertyChanged is raised for Source itself.
                    this.m_Source = new UrlWebViewSource();
                }

                return this.m_Source;
            }
        }

        /// <summary>
        /// 戻るボタンを活性にするかの有無を取得または設定します。
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return this.m_CanGoBack;
            }

            set
            {
                if (this.m_CanGoBack == value)
                {
                    return;
                }

                this.m_CanGoBack = value;
                this.OnPropertyChanged(nameof(this.CanGoBack));

                // Makes bound controls ask CanExecuteBack again, which reads the value just
                // stored.
                this.BackCommand.ChangeCanExecute();

                // ツールバーの戻るボタンの活性状態を更新する。
                this.UpdateToolbarItem();
            }
        }

        /// <summary>
        /// 表示独自の WEB ビューを取得する。
        /// </summary>
        private WebView WebView
        {
            get
            {
                // Null while View is unset or is not an EmbeddedWebPage.
                var page = this.View as EmbeddedWebPage;
                if (page == null)
                {
                    return null;
                }

                // Looks up the element named "WebView" in the page's XAML name scope.
                return page.FindByName<WebView>("WebView");
            }
        }

        #region BackCommand

        /// <summary>
        /// 一つ前の WEB ビューページへ遷移するコマンドを取得する。
        /// </summary>
        public Command BackCommand { get; private set; }

        /// <summary>
        /// 一つ前の WEB ビューページへ遷移する。
        /// </summary>
        private void ExecuteBack()
        {
            var webView = this.WebView;
            if (webView == null)
            {
                return;
            }

            // Moves the WebView one page back in its own history.
            webView.GoBack();
        }

        /// <summary>
        /// 戻るコマンドが実行できるかを示す値を返す。
        /// </summary>
        /// <returns>戻るコマンドが実行できる場合は true。それ以外の場合は false。</returns>
        private bool CanExecuteBack()
        {
            return this.CanGoBack;
        }

        #endregion BackCommand

        /// <summary>
        /// ページのツールバー情報を更新する。
        /// </summary>
        internal void UpdateToolbarItem()
        {
            // The toolbar item is matched by its text "戻る", so renaming that item on the page
            // would break this update.
            var page = this.View as Page;
            if (page == null)
            {
                return;
            }

            // 戻るボタンの活性状態を更新する。
            page.SetToolbarItemEnabled("戻る", this.CanGoBack);
        }

        public void SubscribeMessage()
        {
            // Removing any earlier subscription first means repeated calls never register the
            // handler twice.
            this.UnsubscribeMessage();

            // メニュー更新時にツールバー (主に戻るボタン) を更新する。
            MessagingCenter.Subscribe<object>(this, "MenuUpdated", sender =>
            {
                this.UpdateToolbarItem();
            });
        }

        /// <summary>
        /// Call this when the page no longer needs updates, pairing it with SubscribeMessage.
        /// </summary>
        public void UnsubscribeMessage()
        {
            // メニュー更新メッセージの購読を解除する。
            MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
        }
    }
}
