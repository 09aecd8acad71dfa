/*
 * Page wrapper around a DialogContentView. It copies the content's title and optional right button
 * text into the page and its toolbar, forwards right-button taps to the content's command, and
 * supplies the cancel bar button text through IPopModalBarButtonSupport_iOS. When the page leaves
 * the modal stack, it tells the content that it was popped.
 */
using System;
using System.Linq;

using Xamarin.Forms;

namespace SharedUI
{
	class DialogContentPage : ContentPage, IPopModalBarButtonSupport_iOS
	{
		private WeakReference m_MainContent;

		public DialogContentPage(DialogContentView mainContent)
		{
			this.MainContent = mainContent;
		}

		public DialogContentView MainContent
		{
			get
			{
				if (this.m_MainContent == null) return null;
				return this.m_MainContent.Target as DialogContentView;
			}
			set
			{
				m_MainContent = value != null ? new WeakReference(value) : null;

				this.Content = value;

				if (value == null) return;

				value.ParentPage = this;

				this.Title = value.Title;
				
				if (!string.IsNullOrEmpty(value.RightButtonText))
				{
					// A tap runs the content's RightButtonCommand, with the content itself as the
					// parameter.
					var toolbar = new ToolbarItem(value.RightButtonText, "", this.OnRightButtonClicked);
					this.ToolbarItems.Add(toolbar);
				}
			}
		}

		private void OnRightButtonClicked()
		{
			var content = this.MainContent;
			if (content == null) return;

			content.RightButtonCommand?.Execute(content);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The page still counts as modal while it, or its direct parent (such as a wrapping
			// navigation page), is on the modal stack; only when neither is does the content
			// receive Fire_Popped.
			if (!this.Navigation.ModalStack.Where(m => m == this || (m != null && m == this.Parent)).Any())
			{
				var content = this.MainContent;

                //DialogContentPagePage is on the stack but this page,so call Fire_Popped
                if (content == null) return;
				content.Fire_Popped();
			}
			return;
		}

        public virtual bool PopModalBarButtonVisible => true;

        public virtual string PopModalBarButtonText
        {
            get
            {
                var content = this.MainContent;
                // Fixed fallback text, used when the content is null or has been collected.
                if (content == null) return "キャンセル";

                return content.LeftCancelButtonText;
            }
        }
    }
}
