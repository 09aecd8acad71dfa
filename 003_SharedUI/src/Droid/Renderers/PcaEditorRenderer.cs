/*
 * Android editor renderer for PcaEditor that sets the text size from the element's font and
 * enforces MaxLength while text is typed. After each text change the text is measured either in
 * characters or with GetSjisStringLength, depending on MaxLengthType, and any overflow is deleted
 * from the native editable. A negative MaxLength switches the limit off.
 */
using System;

using Android.Content;
using Android.Text;
using Android.Widget;
using Java.Lang;
using PCA.CloudLib;
using SharedUI.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.PcaEditor), typeof(PcaEditorRenderer))]
namespace SharedUI.Droid.Renderers
{
    public class PcaEditorRenderer : EditorRenderer
    {
        private bool IsFontStyled
        {
            get; set;
        }

        public PcaEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);

            // The flag is reset for each element, so the size is applied again on the first
            // property change after a new element is set.
            IsFontStyled = false;

            if (e.OldElement != null && Control != null)
            {
                Control.AfterTextChanged -= Control_AfterTextChanged;
            }

            if (e.NewElement != null)
            {
                Control.AfterTextChanged += Control_AfterTextChanged;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (!IsFontStyled)
            {
                if (Element is PcaEditor element)
                {
                    // The size is passed in pixels, converted by Tools.ToPixelByDensity from the
                    // system font size for the element's font size, and is set only once per
                    // element.
                    Control.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.ToPixelByDensity(Xamarin.Forms.Font.SystemFontOfSize(element.Font.FontSize)));
                    IsFontStyled = true;
                }
            }
        }

        private void Control_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            if (((PcaEditor)Element).MaxLength < 0) return;
            IEditable editable = e.Editable;
            string text = editable.ToString();
            if (!IsLessThanMaxValue(text))
            {
                // When the caret follows some text, the loop widens the deleted span leftward from
                // the caret until the rest fits. Example: with the caret at 6, if i = 5 fits,
                // Delete(5, 6) removes just the character before the caret; i can reach 0.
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
                // When the caret is at the start, ever longer tails are cut from the end. Because
                // i stays below the length, at least one character remains, and nothing is deleted
                // if no such prefix fits.
                for (int i = 1; i < text.Length; i++)
                {
                    if (IsLessThanMaxValue(text.Substring(0, text.Length - i)))
                    {
                        editable.Delete(text.Length - i, text.Length);
                        break;
                    }
                }
            }
        }

        private bool IsLessThanMaxValue(string text)
        {
            var editor = (PcaEditor)Element;
            // The length is measured on the text after every match of Tools.RxCrNoLf is replaced
            // by CR LF, not on the raw editable text.
            var crlf = Tools.RxCrNoLf.Replace(text, m => "\r\n");
            switch (editor.MaxLengthType)
            {
                case MaxLengthType.Byte:
                    return crlf.GetSjisStringLength() <= editor.MaxLength;
                case MaxLengthType.Count:
                    return crlf.Length <= editor.MaxLength;
                default:
                    // Any MaxLengthType other than Byte or Count throws, which happens as soon as
                    // a non-negative limit is checked.
                    throw new NotSupportedException();
            }
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (Control != null)
            {
                // Setting InputType to 0 clears the native control's input type when the view
                // leaves the window.
                Control.InputType = 0;
            }
        }
    }
}
