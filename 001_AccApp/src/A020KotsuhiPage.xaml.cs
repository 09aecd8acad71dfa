/*
 * Ties A020KotsuhiViewModel's message subscription to the page's visibility and refreshes its
 * command state when IsOpened changes; any other BindingContext type makes every hook a no-op.
 */
using SharedUI;

namespace AccApp
{
    public partial class A020KotsuhiPage : DialogHostPage
    {
        public A020KotsuhiPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            (BindingContext as A020KotsuhiViewModel)?.SubscribeMessage();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            (BindingContext as A020KotsuhiViewModel)?.UnsubscribeMessage();
            base.OnDisappearing();
        }

        /// <summary>
        /// An open dialog disables the view model's commands, so their CanExecute is re-evaluated
        /// here.
        /// </summary>
        protected override void OnIsOpenedChanged()
        {
            (BindingContext as A020KotsuhiViewModel)?.ChangeAllCommandCanExecute();
        }
    }
}
