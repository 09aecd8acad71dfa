/*
 * Renders a Xamarin.Forms DatePicker on Android, turning off long-click and applying a large text
 * size once after each element change. Pickers marked as cards through CardBehavior get a
 * CardDrawable background built from a white-rectangle drawable, card text colour, right-aligned
 * vertically centred text and a small right padding. Binding-context changes on the element
 * schedule a redraw. Row pickers ask a parent CardLayoutRenderer to re-lay out its children when
 * their visibility changes, and detaching from the window drops the background.
 */
using SharedUI.Drawing;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;

namespace SharedUI.Droid.Renderers
{
    public class CardDatePickerRenderer : DatePickerRenderer
    {
        public CardDatePickerRenderer(Android.Content.Context context) : base(context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            // Reset so the next property change applies the font size to the control again.
            IsFontStyled = false;
            if (Control != null) Control.LongClickable = false;
            // Falls back to the old element while detaching, when Element may already be null;
            // non-card pickers keep the platform background.
            if (!CardBehavior.GetIsCard(Element ?? e.OldElement)) return;
            if (e.OldElement != null)
            {
                e.OldElement.BindingContextChanged -= newElement_BindingContextChanged;
                if (Control != null)
                {
                    // Clearing the drawable's callback first stops it from invalidating this view
                    // after it is replaced.
                    if (Control.Background != null)
                        Control.Background.SetCallback(null);
                    Control.SetBackground(null);
                }
            }
            if (e.NewElement != null)
            {
                e.NewElement.BindingContextChanged += newElement_BindingContextChanged;
                var drawable = Context.Resources.GetDrawable(Resource.Drawable.button_white_rect, null);
                Control.SetBackground(new CardDrawable<DatePicker>(drawable, this));
                Control.SetTextColor(Units.CardButtonTextColor.ToAndroid());
                Control.Gravity = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right;
                Control.SetPadding(0, 0, (int)DrawingExtentions.ToPlatform(6f), 0);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Runs only on the first property change after an element change.
            if (!IsFontStyled)
            {
                Control.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.ToPixelByDensity(Fonts.Large));
                IsFontStyled = true;
            }
        }

        bool IsFontStyled { get; set; }

        void newElement_BindingContextChanged(object sender, System.EventArgs e) { PostInvalidate(); }

        protected override void OnVisibilityChanged(Android.Views.View changedView, Android.Views.ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);

            // A visibility change in a row alters how its parent card lays out its children.
            if (CardBehavior.GetIsRow(Element))
            {
                CardLayoutRenderer parent = Parent as CardLayoutRenderer;
                if (parent != null)
                {
                    parent.UpdateCardChildrenLayout();
                }
            }
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (Control != null)
            {
                if (Control.Background != null)
                    Control.Background.SetCallback(null);

                Control.SetBackground(null);
            }
        }
    }
}
