/*
 * Code-behind for a dialog-hosting page that drives its view model through the page lifecycle.
 * Message subscriptions start on appearing and stop on disappearing, and back navigation is held
 * while the view model is busy. The iOS media-picker members are forwarded to the view model's
 * PhotoTools and fall back to false or nothing without a view model.
 */
using SharedUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AccApp
{
    public partial class A020KaribaraikinInputPage : DialogHostPage, IMediaSupport_iOS
    {
        public A020KaribaraikinInputPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            var viewModel = BindingContext as A020KaribaraikinInputViewModel;
            viewModel.SubscribeMessage();
            // Runs on every appearance, so returning from another page also refreshes the image
            // cache.
            viewModel.RefreshImageCash();

            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {

            var viewModel = BindingContext as A020KaribaraikinInputViewModel;
            viewModel.UnsubscribeMessage();

            base.OnDisappearing();
        }
        protected override void OnBackPreview(BackPreviewNotify notify)
        {
            base.OnBackPreview(notify);
            // A cancellation already made by the base class is left as it is; otherwise the back
            // action is cancelled only while the view model reports IsBusy.
            if (notify.IsCanceled) return;

            var viewModel = BindingContext as A020KaribaraikinInputViewModel;
            if (viewModel != null && viewModel.IsBusy) notify.Cancel();
        }
        protected override void OnIsOpenedChanged()
        {
            var viewModel = BindingContext as A020KaribaraikinInputViewModel;
            if (viewModel != null) viewModel.ChangeAllCommandCanExecute();
        }

        public bool IsMediaPickerActive
        {
            get
            {
                bool value = false;
                var viewModel = BindingContext as A020KaribaraikinInputViewModel;
                if (viewModel != null) value = viewModel.PhotoTools.IsMediaPickerActive;
                return value;
            }
        }
        public void DismissMediaPicker()
        {
            var viewModel = BindingContext as A020KaribaraikinInputViewModel;
            if (viewModel != null) viewModel.PhotoTools.DismissMediaPicker();
        }
    }
}
