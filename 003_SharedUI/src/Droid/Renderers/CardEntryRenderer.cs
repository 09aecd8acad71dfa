/*
 * For an Entry marked with CardBehavior.IsCard, this replaces the native background with a
 * CardDrawable built from the button_white_rect drawable and this renderer. It also puts the value
 * on the right and centers it vertically. Entries not marked as cards keep the default look.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid.Renderers
{
    /// <summary>
    /// カード (CardBehavior.IsCard) の Entry は、背景に題名と罫線を描き (CardDrawable)、値を右に寄せる
    /// </summary>
    public class CardEntryRenderer : EntryRenderer
    {
        public CardEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // The base call creates Control, which the lines below change.
            base.OnElementChanged(e);
            if (e.NewElement != null && CardBehavior.GetIsCard(e.NewElement))
            {
                var drawable = Context.Resources.GetDrawable(Resource.Drawable.button_white_rect, null);
                Control.SetBackground(new CardDrawable<Entry>(drawable, this));
                Control.Gravity = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right;
            }
        }
    }
}
