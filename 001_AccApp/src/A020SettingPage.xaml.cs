/*
 * Builds the setting screen's XAML controls when the page is created.
 */
using SharedUI;

namespace AccApp
{
    public partial class A020SettingPage : DialogHostPage
    {
        public A020SettingPage()
        {
            InitializeComponent();
        }
    }
}
