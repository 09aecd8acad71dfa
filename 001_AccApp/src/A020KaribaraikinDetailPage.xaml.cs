/*
 * Connects the suspense-payment detail view model to the page's visibility: message subscriptions,
 * toolbar state and the image cache are refreshed on appearing, and subscriptions are removed on
 * disappearing so a hidden page reacts to no messages.
 */
using Xamarin.Forms;

namespace AccApp
{
    public partial class A020KaribaraikinDetailPage : ContentPage
    {
        public A020KaribaraikinDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // BindingContext must already hold an A020KaribaraikinDetailViewModel when the page
            // appears.
            var viewModel = BindingContext as A020KaribaraikinDetailViewModel;
            viewModel.SubscribeMessage();
            viewModel.SubscribeBackMessage();
            viewModel.UpdateToolbarItem();
            viewModel.RefreshImageCash();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            var viewModel = BindingContext as A020KaribaraikinDetailViewModel;
            viewModel.UnsubscribeMessage();
            viewModel.UnsubscribeBackMessage();

            base.OnDisappearing();
        }
    }
}
