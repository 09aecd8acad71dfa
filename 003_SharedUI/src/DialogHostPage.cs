/*
 * Hosts a page's main content in a full-size relative layout and, on tablets, lays a hidden dialog
 * back view over it so dialogs can appear above the content. PushDialogAsync chooses by idiom: on
 * phones it wraps the dialog in its own page and pushes it modally inside a navigation page;
 * otherwise it closes any open dialog, unfocuses input controls, shows the content in the overlay
 * and sets IsOpened. PopDialogAsync hides the overlay and clears IsOpened. While the page is
 * showing, it listens for the "BackPreview" message and, when a dialog is open, turns a back press
 * into a pop inside the dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// Child content declared in XAML is assigned to MainContent, so it goes into the inner content
    /// view instead of replacing the page's layout.
    /// </summary>
    [ContentProperty("MainContent")]
    public class DialogHostPage : ContentPage
    {
        public DialogHostPage()
        {
            var mainLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            _MainView = new ContentView();
            mainLayout.Children.Add(_MainView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));

            // The overlay is added after the main view, so it draws on top of it, and it stays
            // hidden until a dialog is pushed.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                _PopupBackView = new DialogBackView(this) { IsVisible = false };
                mainLayout.Children.Add(_PopupBackView,
                    xConstraint: Constraint.Constant(0),
                    yConstraint: Constraint.Constant(0),
                    widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                    heightConstraint: Constraint.RelativeToParent(parent => parent.Height));
            }

            Content = mainLayout;
        }

        public View MainContent
        {
            get { return m_MainContent; }

            set
            {
                if (m_MainContent == value) return;
                m_MainContent = value;
                _MainView.Content = value;
            }
        }

        public bool IsOpened
        {
            get { return _IsOpened; }

            set
            {
                // The early return means OnIsOpenedChanged fires only on a real change.
                if (_IsOpened == value) return;
                _IsOpened = value;
                OnIsOpenedChanged();
            }
        }

        public static bool IsPhone => Device.Idiom == TargetIdiom.Phone;

        public async Task PushDialogAsync(DialogContentView content)
        {
            if (IsPhone)
            {
                var contentPage = new DialogContentPage(content);
                // HostPage records which page owns the dialog: the modal page on phones, this page
                // otherwise.
                content.HostPage = contentPage;
                await Navigation.PushModalAsync(new NavigationPage(contentPage));
            }
            else
            {
                // Closing the current dialog first keeps at most one dialog in the overlay.
                await PopDialogAsync();
                this.CloseKeyboard();
                await _PopupBackView.PushPopupAsync(content);
                content.HostPage = this;
                IsOpened = true;
            }
        }

        internal async Task PopDialogAsync()
        {
            if (Device.Idiom != TargetIdiom.Tablet)
                throw new Exception("only for tablet");

            // Returns at once when nothing is open, so calling it before every push is harmless.
            if (!IsOpened) return;

            await Task.Run(() =>
            {
            });

            _PopupBackView.IsVisible = false;
            IsOpened = false;
        }

        internal void UpdateChildrenLayout_Internal()
        {
            UpdateChildrenLayout();
        }

        protected override void OnAppearing()
        {
            SubscribeBackMessage();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            UnsubscribeBackMessage();
            base.OnDisappearing();
        }

        private void SubscribeBackMessage()
        {
            // Unsubscribing first avoids a second registration if OnAppearing runs twice without
            // OnDisappearing in between.
            UnsubscribeBackMessage();
            MessagingCenter.Subscribe<BackPreviewNotify>(this, "BackPreview", OnBackPreview);
        }

        protected virtual async void OnBackPreview(BackPreviewNotify notify)
        {
            // Several host pages can be subscribed at the same time; only the topmost one reacts.
            if (Tools.GetTopmostPage() != this) return;

            if (IsOpened)
            {
                // Cancel runs before the first await, so the sender already sees the cancellation
                // when the handler returns.
                notify.Cancel();
                if (Device.Idiom == TargetIdiom.Tablet && IsOpened)
                {
                    var view = _PopupBackView.FormView;
                    if (view.IsVisible)
                    {
                        await view.MainContent.PopAsync();
                    }
                }
            }
        }

        private void UnsubscribeBackMessage()
        {
            MessagingCenter.Unsubscribe<BackPreviewNotify>(this, "BackPreview");
        }

        /// <summary>
        /// A hook for subclasses; the base version does nothing.
        /// </summary>
        protected virtual void OnIsOpenedChanged()
        {
        }

        ContentView _MainView;
        DialogBackView _PopupBackView;

        View m_MainContent;
        bool _IsOpened;
    }
}
