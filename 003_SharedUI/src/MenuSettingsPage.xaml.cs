/*
 * Loads the settings page layout and binds it to a new MenuSettingsViewModel that receives this
 * page as its View.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 設定画面。
    /// </summary>
    public partial class MenuSettingsPage : ContentPage
    {
        /// <summary>
        /// MenuSettingsPage のインスタンスを初期化します。
        /// </summary>
        public MenuSettingsPage()
        {
            this.InitializeComponent();

            this.BindingContext = new MenuSettingsViewModel { View = this };
        }
    }
}
