/*
 * Registers, through the assembly attribute, a renderer for every ViewCell. After the base
 * renderer builds or reuses the native cell, it lays out the cell's Forms view at the parent's
 * width and at the cell's Height.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.Content;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ViewCell), typeof(SharedUI.Droid.Renderers.DesignViewCellRenderer))]

namespace SharedUI.Droid.Renderers
{
    public class DesignViewCellRenderer : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);

            (item as ViewCell).View.Layout(new Rectangle(0, 0, ParentView.Width, item.Height));

            return cell;
        }
    }
}
