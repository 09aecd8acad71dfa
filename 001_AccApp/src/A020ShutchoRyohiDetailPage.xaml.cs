/*
 * Connects the detail page's lifecycle to its view model. On appearing it subscribes to the menu
 * and back messages, refreshes the toolbar and updates the thumbnail image cache. On disappearing
 * it drops both subscriptions, so a hidden page does not react to those messages.
 */
using Xamarin.Forms;

namespace AccApp
{
    public partial class A020ShutchoRyohiDetailPage : ContentPage
    {
        public A020ShutchoRyohiDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            var viewModel = BindingContext as A020ShutchoRyohiDetailViewModel;
            viewModel.SubscribeMessage();
            viewModel.SubscribeBackMessage();
            viewModel.UpdateToolbarItem();
            viewModel.RefreshImageCash();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            var viewModel = BindingContext as A020ShutchoRyohiDetailViewModel;
            viewModel.UnsubscribeMessage();
            viewModel.UnsubscribeBackMessage();

            base.OnDisappearing();
        }
    }
}
