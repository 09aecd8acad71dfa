/*
 * Ties A020MeisaiViewModel's message subscription to the page's visibility and refreshes its
 * command state when IsOpened changes; any other BindingContext type makes every hook a no-op.
 */
using SharedUI;

namespace AccApp
{
    public partial class A020MeisaiPage : DialogHostPage
    {
        public A020MeisaiPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            (BindingContext as A020MeisaiViewModel)?.SubscribeMessage();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            (BindingContext as A020MeisaiViewModel)?.UnsubscribeMessage();
            base.OnDisappearing();
        }

        protected override void OnIsOpenedChanged()
        {
            (BindingContext as A020MeisaiViewModel)?.ChangeAllCommandCanExecute();
        }
    }
}
