/*
 * Android entry renderer for PcaEntry that limits typed text to MaxLength, as measured by
 * GetSjisStringLength, by deleting the overflow after each change. It also keeps the element's
 * Focusable flag in step with the native view. A negative MaxLength turns the limit off.
 */
using System.Linq;

using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using PCA.CloudLib;
using SharedUI.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using ViewStates = Android.Views.ViewStates;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.PcaEntry), typeof(PcaEntryRenderer))]
namespace SharedUI.Droid.Renderers
{
    public class PcaEntryRenderer : CardEntryRenderer
    {
        public PcaEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement is PcaEntry && Control != null)
            {
                Control.AfterTextChanged -= Control_AfterTextChanged;
            }

            if (e.NewElement is PcaEntry)
            {
                Control.AfterTextChanged += Control_AfterTextChanged;
            }
        }

        public override void FocusableViewAvailable(View v)
        {
            base.FocusableViewAvailable(v);
            if (Element is PcaEntry entry)
            {
                // When Android reports a focusable view, the element is marked focusable and asked
                // through SetFocusIfNeeded to take focus.
                entry.Focusable = true;
                entry.SetFocusIfNeeded();
            }
        }

        protected override void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            if (Element is PcaEntry entry)
            {
                // After a visibility change, Focusable is true only if the native control still
                // has at least one view found by a forward focus search.
                entry.Focusable = Control.GetFocusables(FocusSearchDirection.Forward).Any();
            }
        }

        private void Control_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            var entry = (PcaEntry)Element;
            if (entry.MaxLength < 0) return;
            IEditable editable = e.Editable;
            var text = editable.ToString();
            if (!IsLessThanMaxValue(text))
            {
                // When the caret follows some text, the deleted span is the shortest one ending at
                // the caret whose removal makes the text fit. Example: with the caret at 5, if i =
                // 3 fits, Delete(3, 5) removes the two characters before the caret.
                if (Control.SelectionStart > 0)
                {
                    for (int i = Control.SelectionStart - 1; i >= 0; i--)
                    {
                        if (IsLessThanMaxValue(text.Remove(i, Control.SelectionStart - i)))
                        {
                            editable.Delete(i, Control.SelectionStart);
                            break;
                        }
                    }
                    return;
                }
                // When the caret is at the start, ever longer tails are cut until the remaining
                // prefix fits. At least one character always stays, and if no prefix fits nothing
                // is deleted.
                for (int i = 1; i < text.Length; i++)
                {
                    if (text.Substring(0, text.Length - i).GetSjisStringLength() <= entry.MaxLength)
                    {
                        editable.Delete(text.Length - i, text.Length);
                        break;
                    }
                }
            }
        }

        private bool IsLessThanMaxValue(string text)
        {
            return text.GetSjisStringLength() <= ((PcaEntry)Element).MaxLength;
        }
    }
}
