/*
 * Tablet form frame placed inside a DialogBackView, with a navigation bar (title, left button,
 * optional right button) above a content area. Assigning MainContent copies the content's title,
 * button texts, right command and bar visibility into these controls, then has the parent
 * DialogBackView recompute its bounds. The left button always runs BackCommand, which dismisses
 * the dialog through the parent.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedUI
{
	public partial class DialogFormView : ContentView
	{
        private WeakReference _MainContent;

        public DialogFormView()
		{
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                throw new Exception("only for tablet");
            }
            
			InitializeComponent();
			
            // CanExecuteBack always returns true, so the back button is never disabled.
            this.BackCommand = new Command(this.ExecuteBack, this.CanExecuteBack);
            this.ButtonLeft.Command = this.BackCommand;
		}

        public bool IsMainContentChanging { get; private set; }
        public DialogContentView MainContent
        {
            get
            {
                if (this._MainContent == null) return null;
                return this._MainContent.Target as DialogContentView;
            }
            set
            {
                // Assigning the content that is already shown does nothing, so no relayout is
                // triggered.
                if (this._MainContent != null && this._MainContent.Target == value) return;
                this._MainContent = new WeakReference(value);

                this.BatchBegin();

                // While this flag is set, DialogBackView.LayoutChildren skips positioning the
                // form; the batch defers layout until BatchCommit.
                this.IsMainContentChanging = true;
                this.ContentView.Content = value;

                if (value != null)
                {
                    this.LabelTitle.Text = value.Title;
                    this.ButtonLeft.Text = value.LeftCancelButtonText;

                    this.ButtonRight.IsVisible = !string.IsNullOrEmpty(value.RightButtonText);
                    this.ButtonRight.Text = value.RightButtonText;

                    this.ButtonRight.Command = value.RightButtonCommand;
                    this.ButtonRight.CommandParameter = value;

                    this.NavigationBar.IsVisible = value.HasNavigationBarTablet;

                    value.ParentForm = this;
                }
                else
                {
                    // With null content, the right command and its parameter are cleared, while
                    // the title and button texts stay as they were.
                    this.ButtonRight.Command = null;
                    this.ButtonRight.CommandParameter = null;
                }

                // After the commit, the parent clears its cached bounds and invalidates layout
                // while the flag is still set; the flag is lowered only after that.
                this.BatchCommit();

                (this.Parent as DialogBackView).OnContentNavigated();
                this.IsMainContentChanging = false;
            }
        }

        public Command BackCommand { get; private set; }

        private async void ExecuteBack()
        {
            await PopAsync();
        }

        private bool CanExecuteBack()
        {
            return true;
        }

        internal async Task PopAsync()
        {
            await (this.Parent as DialogBackView).DismissAcync();
        }
    }
}
