/*
 * Holds the state a menu screen binds to: a list of menu entries that the app fills, plus busy and
 * navigating flags. Each flag raises PropertyChanged only when its value actually changes.
 * MenuPageItem bundles a caption, an icon loaded from a file name and the action to run when the
 * entry is chosen.
 */
using System;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// メニュー画面の ViewModel の基底クラス。アプリが Items にメニューを入れます。
    /// </summary>
    public class MenuPageViewModelBase : ViewModelBase
    {
        private bool m_IsBusy;

        private bool m_IsNavigating;

        /// <summary>
        /// メニューの項目を取得します。
        /// </summary>
        public SmartObservableCollection<MenuPageItem> Items { get; } = new SmartObservableCollection<MenuPageItem>();

        /// <summary>
        /// 処理中かを取得または設定します。
        /// </summary>
        public bool IsBusy
        {
            get { return this.m_IsBusy; }
            set
            {
                // Returning early on an equal value means bindings are not notified when nothing
                // changed; IsNavigating follows the same rule.
                if (this.m_IsBusy == value)
                {
                    return;
                }
                this.m_IsBusy = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 画面遷移中かを取得または設定します。
        /// </summary>
        public bool IsNavigating
        {
            get { return this.m_IsNavigating; }
            set
            {
                if (this.m_IsNavigating == value)
                {
                    return;
                }
                this.m_IsNavigating = value;
                this.OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// メニューの項目 1 つ。
    /// </summary>
    public class MenuPageItem
    {
        /// <summary>
        /// MenuPageItem のインスタンスを初期化します。
        /// </summary>
        /// <param name="title">項目名。</param>
        /// <param name="onClicked">選ばれたときのアクション。</param>
        /// <param name="iconSource">アイコンの画像ファイル名。</param>
        public MenuPageItem(string title, Action onClicked, string iconSource)
        {
            this.Title = title;
            this.OnClicked = onClicked;
            // The file name is turned into an ImageSource once here, so the icon is resolved when
            // the item is built, not each time it is read.
            this.IconSource = ImageSource.FromFile(iconSource);
        }

        public string Title { get; private set; }

        public ImageSource IconSource { get; private set; }

        /// <summary>
        /// 選ばれたときのアクション。
        /// </summary>
        internal Action OnClicked { get; private set; }
    }
}
