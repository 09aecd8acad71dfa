/*
 * Base renderer for RefCellContentDesignView subclasses whose content is painted by a DesignPaint
 * that the subclass supplies. It follows the element's Invalidated event and schedules redraws. On
 * attach it asks an IRefCellViewModel binding context to load its entity. DispatchDraw paints the
 * design sized to the width of the cell's parent and the cell's render height.
 */
using Android.Content;
using Android.Graphics;
using SharedUI.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid
{
    public abstract class RefCellContentDesignViewRendererBase<T> : VisualElementRenderer<RefCellContentDesignView>
        where T : RefCellContentDesignView
    {
        protected abstract DesignPaint Design { get; }

        public RefCellContentDesignViewRendererBase(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RefCellContentDesignView> e)
        {
            base.OnElementChanged(e);

            // Only elements of type T are hooked. Any other element receives no Invalidated
            // handling.
            var oldelement = e.OldElement as T;
            if (oldelement != null)
            {
                oldelement.Invalidated -= Element_Invalidated;
            }

            var newelement = e.NewElement as T;
            if (newelement != null)
            {
                newelement.Invalidated += Element_Invalidated;
                var binding = newelement.BindingContext as IRefCellViewModel;
                // Asks the view model to set its entity. Without such a model, a redraw is
                // requested directly.
                if (binding != null) binding.DemandSetEntity();
                else PostInvalidate();
            }
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (Background != null)
            {
                Background.SetCallback(null);
            }
            this.SetBackground(null);
        }

        void Element_Invalidated(object sender, InvalidatedEventArgs e)
        {
            PostInvalidate();
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // Children are drawn first, then the background, then the design, so the design paints
            // on top.
            base.DispatchDraw(canvas);
            var element = Element;
            var cell = element.Parent as Cell;
            var context = element.BindingContext;
            var design = Design;
            if (design == null) return;
            design.SuspendInvalidated();
            design.BindingContext = context;
            design.ResumeInvalidated();
            if (Background != null)
            {
                Background.Draw(canvas);
            }

            // Nothing is drawn unless the element sits in a Cell whose parent is a VisualElement.
            // In that case cell is not null, and the height is the cell's RenderHeight.
            var view = cell?.Parent as VisualElement;
            if (view != null)
            {
                design.Draw(canvas, new Rectangle(0, 0, view.Bounds.Width, cell?.RenderHeight ?? 0));
            }
        }
    }
}
