/*
 * Code-behind for a page that hands its lifecycle and back-navigation events to the
 * A020ShutchoRyohiInputViewModel held in BindingContext. The view model's message subscription
 * follows page visibility: it subscribes and refreshes its image cache on appearing, and
 * unsubscribes on disappearing. Back navigation is refused while the view model is busy, and the
 * iOS media-picker members forward to its PhotoTools.
 */
using SharedUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AccApp {
	public partial class A020ShutchoRyohiInputPage : DialogHostPage, IMediaSupport_iOS {
		public A020ShutchoRyohiInputPage() {
			InitializeComponent();
		}

		protected override void OnAppearing() {
			A020ShutchoRyohiInputViewModel viewModel = BindingContext as A020ShutchoRyohiInputViewModel;
			viewModel.SubscribeMessage();
			viewModel.RefreshImageCash();

			base.OnAppearing();
		}

		protected override void OnDisappearing() {
			A020ShutchoRyohiInputViewModel viewModel = BindingContext as A020ShutchoRyohiInputViewModel;
			viewModel.UnsubscribeMessage();

			base.OnDisappearing();
		}

		protected override void OnBackPreview(BackPreviewNotify notify) {
			base.OnBackPreview(notify);

			// The base handler may already have cancelled, so that decision is kept.
			if (notify.IsCanceled) {
				return;
			}

			var vm = BindingContext as A020ShutchoRyohiInputViewModel;
			if (vm != null && vm.IsBusy == true) {
				notify.Cancel();
			}

		}

		protected override void OnIsOpenedChanged() {
			var vm = BindingContext as A020ShutchoRyohiInputViewModel;
			if (vm != null) {
				vm.ChangeAllCommandCanExecute();
			}
		}


		#region IMediaSupport_iOS
		public bool IsMediaPickerActive {
			get {
				// Reports false when no view model is bound.
				bool ret = false;
				A020ShutchoRyohiInputViewModel vm = this.BindingContext as A020ShutchoRyohiInputViewModel;
				if (vm != null) {
					ret = vm.PhotoTools.IsMediaPickerActive;
				}
				return ret;
			}
		}

		public void DismissMediaPicker() {
			A020ShutchoRyohiInputViewModel vm = this.BindingContext as A020ShutchoRyohiInputViewModel;
			if (vm != null) {
				vm.PhotoTools.DismissMediaPicker();
			}
		}
		#endregion


	}
}
