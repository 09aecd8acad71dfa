/*
 * Page that creates and owns its view model, gives it a reference back to the page, and pairs
 * message and back-message subscriptions with appearing and disappearing, so no handlers stay
 * registered while hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AccApp
{
    public partial class A020MainListPage : ContentPage
    {
        public A020MainListPage()
        {
            InitializeComponent();

            BindingContext = new A020MainListViewModel()
            {
                View = this,
            };
        }

        protected override void OnAppearing()
        {
            var viewModel = BindingContext as A020MainListViewModel;
            viewModel.SubscribeMessage();
            viewModel.SubscribeBackMessage();
            viewModel.UpdateToolbarItem();

            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            var viewModel = BindingContext as A020MainListViewModel;
            viewModel.UnsubscribeMessage();
            viewModel.UnsubscribeBackMessage();

            base.OnDisappearing();
        }
    }
}
