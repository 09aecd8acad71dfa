/*
 * For a Picker marked with CardBehavior.IsCard, this replaces the native background with a
 * CardDrawable built from the button_white_rect drawable and this renderer. It also puts the value
 * on the right and centers it vertically.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid.Renderers
{
    /// <summary>
    /// カード (CardBehavior.IsCard) の Picker は、背景に題名と罫線を描き (CardDrawable)、値を右に寄せる
    /// </summary>
    public class CardPickerRenderer : PickerRenderer
    {
        public CardPickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // IsCard is read only when a new element is attached; a later change is not picked up
            // here.
            if (e.NewElement != null && CardBehavior.GetIsCard(e.NewElement))
            {
                var drawable = Context.Resources.GetDrawable(Resource.Drawable.button_white_rect, null);
                Control.SetBackground(new CardDrawable<Picker>(drawable, this));
                Control.Gravity = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right;
            }
        }
    }
}
