/*
 * Renderer for InputNumViewEditor that swaps in a multi-line EditText with input type 0 and keeps
 * its text in sync with the Editor's Text in both directions. Arrow and Tab key events are
 * consumed before base handling sees them.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.InputNumViewEditor), typeof(SharedUI.Droid.InputNumViewEditorRenderer))]

namespace SharedUI.Droid
{
	public class InputNumViewEditorRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<Xamarin.Forms.Editor, global::Android.Widget.EditText>
	{
		public InputNumViewEditorRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Editor> e)
		{
			base.OnElementChanged(e);

			// Unsubscribe from the current control before a new one replaces it.
			if (e.OldElement != null)
			{
				if (Control != null)
				{
					Control.TextChanged -= Control_TextChanged;
				}
			}

			if (e.NewElement != null)
			{
				// A new EditText is built for every new element, so the handler is attached to
				// each new control.
				EditText edit = new EditText(Context);

				// 入力禁止
				edit.InputType = 0;
				edit.SetSingleLine(false);

				edit.TextChanged += Control_TextChanged;

				SetNativeControl(edit);

				// 反映
				UpdateText(e.NewElement.Text);
			}
		}

		private void Control_TextChanged(object sender, TextChangedEventArgs e)
		{
			string text = e.Text.ToString();

			// Skipping equal text stops the two-way sync from bouncing back and forth between the
			// control and the element.
			if (Element.Text == text) return;

			Element.Text = text;
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Only copies the text when it differs, which is the other half of the loop guard in
			// Control_TextChanged.
			if (e.PropertyName == Xamarin.Forms.InputView.TextProperty.PropertyName
				&& Control.Text != Element.Text)
			{
				UpdateText(Element.Text);
			}
		}

		private void UpdateText(string text)
		{
			Control.Text = text;

			// Places the caret at the end of the text; null text gives position 0.
			Control.SetSelection(text?.Length ?? 0);
		}

		#region Event
		public override bool DispatchKeyEvent(KeyEvent e)
		{
			var keyCode = e.KeyCode;
			// Returning true for these keys marks them handled, so they never reach the base
			// dispatch.
			switch (keyCode)
			{
				case Keycode.DpadDown:
				case Keycode.DpadRight:
				case Keycode.DpadLeft:
				case Keycode.DpadUp:
				case Keycode.Tab:
					return true;
			}

			return base.DispatchKeyEvent(e);
		}
		#endregion
	}
}
