using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// DialogHostPage.PushDialogAsync で出すダイアログの中身。電話ではモーダルの DialogContentPage に、
    /// タブレットではページ上の DialogFormView に載ります。
    /// </summary>
    public class DialogContentView : ContentView
    {
        /// <summary>
        /// ダイアログのタイトルを取得または設定します。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 左 (閉じる) ボタンの文字を取得または設定します。
        /// </summary>
        public string LeftCancelButtonText { get; set; } = "キャンセル";

        /// <summary>
        /// 右ボタンの文字 (空ならボタンなし) を取得または設定します。
        /// </summary>
        public string RightButtonText { get; set; }

        /// <summary>
        /// 右ボタンのコマンド (パラメーターはこのビュー) を取得または設定します。
        /// </summary>
        public ICommand RightButtonCommand { get; set; }

        /// <summary>
        /// タブレットでダイアログの外をタップしたときのコマンド (パラメーターはこのビュー) を取得または設定します。
        /// </summary>
        public ICommand TapOutsideCommand { get; set; }

        /// <summary>
        /// タブレットでナビゲーションバーを出すかを取得または設定します。
        /// </summary>
        public bool HasNavigationBarTablet { get; set; } = true;

        /// <summary>
        /// タブレットで縦いっぱいに広げるかを取得または設定します。
        /// </summary>
        public bool VerticalExpand { get; set; }

        /// <summary>
        /// ダイアログを出したページを取得または設定します。
        /// </summary>
        public Page HostPage { get; set; }

        /// <summary>
        /// 電話でこのビューを載せているページ。
        /// </summary>
        internal Page ParentPage { get; set; }

        /// <summary>
        /// タブレットでこのビューを載せているフォーム。
        /// </summary>
        internal DialogFormView ParentForm { get; set; }

        /// <summary>
        /// ダイアログが閉じたときに発生します。
        /// </summary>
        public event EventHandler Popped;

        public void Fire_Popped()
        {
            this.Popped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// ダイアログを閉じます。
        /// </summary>
        public async Task PopAsync()
        {
            if (this.ParentForm != null)
            {
                await this.ParentForm.PopAsync();
                this.Fire_Popped();
            }
            else if (this.ParentPage != null)
            {
                // 閉じた DialogContentPage が Popped を起こす
                await this.ParentPage.Navigation.PopModalAsync();
            }
        }
    }
}
