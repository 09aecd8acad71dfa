/*
 * For a Label marked with CardBehavior.IsCard, this replaces the native background with a
 * CardDrawable built from the button_white_rect drawable and this renderer. The Label's own text
 * alignment is kept.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid.Renderers
{
    /// <summary>
    /// カード (CardBehavior.IsCard) の Label は、背景に題名と罫線を描く (CardDrawable)
    /// </summary>
    public class CardLabelRenderer : LabelRenderer
    {
        public CardLabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // IsCard is read only when a new element is attached, so changing it later has no
            // effect here.
            if (e.NewElement != null && CardBehavior.GetIsCard(e.NewElement))
            {
                var drawable = Context.Resources.GetDrawable(Resource.Drawable.button_white_rect, null);
                Control.SetBackground(new CardDrawable<Label>(drawable, this));
            }
        }
    }
}
