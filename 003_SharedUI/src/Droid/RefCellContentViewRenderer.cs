/*
 * Android renderer for RefCellContentView. Whenever a new element has an IRefCellViewModel binding
 * context, the renderer asks that model to set its entity. All other behaviour comes from
 * VisualElementRenderer.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.RefCellContentView), typeof(SharedUI.Droid.RefCellContentViewRenderer))]

namespace SharedUI.Droid
{
    public class RefCellContentViewRenderer : VisualElementRenderer<RefCellContentView>
    {
        public RefCellContentViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RefCellContentView> e)
        {
            base.OnElementChanged(e);

            var newelement = e.NewElement;
            if (newelement != null)
            {
                var binding = newelement.BindingContext as IRefCellViewModel;
                if (binding != null) binding.DemandSetEntity();
            }
        }
    }
}
