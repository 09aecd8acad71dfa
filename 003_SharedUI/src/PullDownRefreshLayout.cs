using System.Windows.Input;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 引き下げて更新する領域。引き下げると IsRefreshing を立てて RefreshCommand を実行します (引き下げの検出は Droid の PullDownRefreshRenderer)。
    /// </summary>
    public class PullDownRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullDownRefreshLayout), false, BindingMode.TwoWay);

        /// <summary>
        /// 更新中かを取得または設定します。
        /// </summary>
        public bool IsRefreshing
        {
            get { return (bool)this.GetValue(IsRefreshingProperty); }
            set { this.SetValue(IsRefreshingProperty, value); }
        }

        /// <summary>
        /// 引き下げたときに実行するコマンドを取得または設定します。
        /// </summary>
        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// RefreshCommand を実行します。
        /// </summary>
        public void OnRefreshCommand()
        {
            if (this.RefreshCommand?.CanExecute(null) == true)
            {
                this.RefreshCommand.Execute(null);
            }
        }
    }
}
