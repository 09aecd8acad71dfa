/*
 * Android renderer for PcaPicker built on CardPickerRenderer. It makes the native text field
 * behave as a tap-only selector: no suggestions, no soft keyboard on focus, and no visible cursor
 * when plain. It maps the Forms text alignment to Android gravity. It also sets a white rectangle
 * background in place of the underline, clearing it again for the old element. An arrow icon can
 * be shown on the right.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using SharedUI;
using SharedUI.Droid;
using SharedUI.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.PcaPicker), typeof(PcaPickerRenderer))]

namespace SharedUI.Droid
{
    public class PcaPickerRenderer : CardPickerRenderer
    {
        public PcaPickerRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            var oldelement = e.OldElement as PcaPicker;
            if (oldelement != null)
            {
                // Releases the custom background only for an element that met the same condition
                // used when it was set below.
                if (!CardBehavior.GetIsCard(oldelement) && !oldelement.IsUnderLineVisible)
                {
                    if (Control != null)
                    {
                        if (Control.Background != null)
                        {
                            Control.Background.SetCallback(null);
                        }
                        Control.SetBackground(null);
                    }
                }
            }

            var newelement = e.NewElement as PcaPicker;
            if (newelement != null)
            {
                Control.SetTextColor(newelement.TextColor.ToAndroid());
                // OR keeps the existing input type flags and adds no-suggestions.
                Control.InputType |= InputTypes.TextFlagNoSuggestions;
                Control.ShowSoftInputOnFocus = false;

                // Right is also the fallback for any alignment value not listed. End maps to Right
                // explicitly, while Start uses Start.
                GravityFlags gravity = GravityFlags.Right;
                switch (newelement.TextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Center:
                        gravity = GravityFlags.Center;
                        break;

                    case Xamarin.Forms.TextAlignment.End:
                        gravity = GravityFlags.Right;
                        break;

                    case Xamarin.Forms.TextAlignment.Start:
                        gravity = GravityFlags.Start;
                        break;
                }
                Control.Gravity = gravity | GravityFlags.CenterVertical;

                if (!CardBehavior.GetIsCard(newelement) && !newelement.IsUnderLineVisible)
                {
                    var drawable = Context.Resources.GetDrawable(Resource.Drawable.button_white_rect, null);
                    Control.SetBackground(drawable);
                    Control.SetCursorVisible(false);
                }

                if (newelement.IsDisclosureIndicatorVisible)
                {
                    // The arguments are left, top, right and bottom resource ids, and 0 means
                    // none. The icon appears only on the right.
                    Control.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_action_next_item, 0);
                }
            }
        }
    }
}
