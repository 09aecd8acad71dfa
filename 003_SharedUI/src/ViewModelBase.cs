using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// ViewModel の基底クラス。プロパティの変更を通知し、表示しているビューを保持します。
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティが変更されたときに発生します。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// この ViewModel を表示しているビュー (ページまたはビュー) を取得または設定します。
        /// </summary>
        public VisualElement View { get; set; }

        /// <summary>
        /// ビューのナビゲーションを取得します。
        /// </summary>
        public INavigation Navigation
        {
            get { return this.View?.Navigation; }
        }

        /// <summary>
        /// プロパティの変更を通知します。
        /// </summary>
        /// <param name="propertyName">プロパティ名 (省略時は呼び出し元のプロパティ)。</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// ビューがページなら、メッセージを OK ボタンだけのアラートで表示します。
        /// </summary>
        protected async Task ShowMessageAsync(string message)
        {
            var page = this.View as Page;
            if (page != null)
            {
                await page.DisplayAlertExt(string.Empty, message, "OK");
            }
        }
    }
}
