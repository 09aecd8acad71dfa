/*
 * Android renderer for PcaDatePicker built on CardDatePickerRenderer. It colours the text and
 * aligns it right and vertically centred. When the picker is neither a card nor underlined, it
 * swaps the native underline background for a white rectangle drawable and hides the cursor. It
 * undoes that background for the element being replaced.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using SharedUI;
using SharedUI.Droid;
using SharedUI.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.PcaDatePicker), typeof(PcaDatePickerRenderer))]

namespace SharedUI.Droid
{
    public class PcaDatePickerRenderer : CardDatePickerRenderer
    {
        public PcaDatePickerRenderer(Context context)
            : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            var oldelement = e.OldElement as PcaDatePicker;
            if (oldelement != null)
            {
                // Only an element that matches the condition below had the custom drawable set.
                // Clearing the callback first unlinks the drawable from the control before it is
                // dropped.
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
            var newelement = e.NewElement as PcaDatePicker;
            if (newelement != null)
            {
                Control.SetTextColor(newelement.TextColor.ToAndroid());
                Control.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;

                // The same condition as above, so setting and clearing the background stay paired.
                if (!CardBehavior.GetIsCard(newelement) && !newelement.IsUnderLineVisible)
                {
                    var drawable = Context.Resources.GetDrawable(Resource.Drawable.button_white_rect, null);
                    Control.SetBackground(drawable);
                    Control.SetCursorVisible(false);
                }
            }
        }
    }
}
