/*
 * Code-behind for a photo page that only loads its XAML.
 */
using Xamarin.Forms;

namespace AccApp
{
    public partial class A020PhotoPage : ContentPage
    {
        public A020PhotoPage()
        {
            InitializeComponent();
        }
    }
}
