/*
 * Image button renderer that sets the native text size in pixels from the element's FontSize.
 * IsFontStyled marks the size as applied; it is cleared for a new element and whenever a font
 * property changes, and the next property change event applies the size again.
 */
using Android.Content;
using Android.Widget;
using SharedUI;
using SharedUI.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.PcaImageButton), typeof(PcaImageButtonRenderer))]
namespace SharedUI.Droid.Renderers
{
    public class PcaImageButtonRenderer : ImageButtonRenderer
    {
        private bool IsFontStyled
        {
            get;
            set;
        }

        public PcaImageButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            IsFontStyled = false;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Any of these four font property names forces the size to be applied again, even
            // after it was already set.
            if (e.PropertyName == Xamarin.Forms.Label.FontAttributesProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.FontFamilyProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.FontSizeProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.FontProperty.PropertyName)
            {
                IsFontStyled = false;
            }

            if (!IsFontStyled)
            {
                // Because the size is converted with Tools.ToPixelByDensity and passed as
                // ComplexUnitType.Px, Android applies no further scaling to it.
                Control.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.ToPixelByDensity(Xamarin.Forms.Font.SystemFontOfSize(Element.FontSize)));
                IsFontStyled = true;
            }
        }
    }
}
