/*
 * Backs a page that shows a remote URL in a WebView and offers a back command whose availability
 * follows CanGoBack. The page's code sets CanGoBack, and the setter raises change notification,
 * re-queries BackCommand and syncs the toolbar item labelled "戻る". The WebView is looked up by
 * name on the owning EmbeddedURLWebPage each time it is needed, so going back does nothing while
 * View is another type or unset. SubscribeMessage re-syncs the toolbar whenever a "MenuUpdated"
 * message arrives and is paired with UnsubscribeMessage.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 組み込ブラウザの ViewModel クラスです。
    /// </summary>
    public class EmbeddedURLWebViewModel : ViewModelBase
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public EmbeddedURLWebViewModel(string url, string title)
        {
            // プロパティを初期化します。
            Source.Url = url;
            Title = title;

            // コマンドを作成します。
            BackCommand = new Command(
                execute: ExecuteBack,
                canExecute: CanExecuteBack);
        }

        private string m_Title;
        /// <summary>
        /// タイトル文字列を取得または設定します。
        /// </summary>
        public string Title
        {
            get { return m_Title; }
            set
            {
                if (m_Title == value)
                { return; }
                m_Title = value;

                OnPropertyChanged();
            }
        }

        private UrlWebViewSource m_Source;
        /// <summary>
        /// Source を取得します。
        /// </summary>
        public UrlWebViewSource Source
        {
            // Created lazily on first access, so the constructor's Url assignment lands in this
            // same instance and bindings always get one non-null source.
            get { return m_Source ?? (m_Source = new UrlWebViewSource()); }
        }

        private bool m_CanGoBack;
        /// <summary>
        /// 戻る操作可否を取得または設定します。
        /// </summary>
        public bool CanGoBack
        {
            get { return m_CanGoBack; }
            set
            {
                if (m_CanGoBack == value)
                { return; }
                m_CanGoBack = value;

                OnPropertyChanged();
                // Bound buttons only re-check CanExecuteBack when told to, so skipping this would
                // leave them showing the old state.
                BackCommand.ChangeCanExecute();
                UpdateToolbarItem();
            }
        }

        private WebView WebView
        {
            get { return (View as EmbeddedURLWebPage)?.FindByName<WebView>("WebView"); }
        }

        /// <summary>
        /// 戻るコマンドを取得します。
        /// </summary>
        public Command BackCommand { get; private set; }
        private void ExecuteBack()
        {
            WebView?.GoBack();
        }
        private bool CanExecuteBack()
        {
            return CanGoBack;
        }

        internal void UpdateToolbarItem()
        {
            (View as Page)?.SetToolbarItemEnabled("戻る", CanGoBack);
        }

        /// <summary>
        /// イベントハンドラを登録します。
        /// </summary>
        public void SubscribeMessage()
        {
            // Removing first means repeated calls never leave two handlers registered for this
            // receiver.
            UnsubscribeMessage();

            // メニューのアップデートメッセージを受信した場合
            MessagingCenter.Subscribe<object>(this, "MenuUpdated", sender =>
            {
                UpdateToolbarItem();
            });
        }

        /// <summary>
        /// イベントハンドラを解除します。
        /// </summary>
        public void UnsubscribeMessage()
        {
            // 全てのイベントハンドラを解除します。
            MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
        }
    }
}
