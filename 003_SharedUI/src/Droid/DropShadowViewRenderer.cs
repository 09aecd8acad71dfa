/*
 * Android renderer for DropShadowView. When a new element is attached, it replaces the box's
 * native background with a drop-shadow drawable chosen by the element's Direction.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Graphics;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.DropShadowView), typeof(SharedUI.Droid.DropShadowViewRenderer))]

namespace SharedUI.Droid {
	public class DropShadowViewRenderer : BoxRenderer {
		public DropShadowViewRenderer(Context context) : base(context) {
		}

		protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e) {
			base.OnElementChanged(e);
			var element = e.NewElement as DropShadowView;
			if (element != null) {
				// The up shadow is the default, so any Direction other than Down, including values
				// the switch does not list, keeps the up drawable.
				var resId = Resource.Drawable.drop_shadow_up;
				switch (element.Direction) {
					case DropShadowDirection.Up:
						resId = Resource.Drawable.drop_shadow_up;
						break;
					case DropShadowDirection.Down:
						resId = Resource.Drawable.drop_shadow_down;
						break;
				}
				var d = this.Context.Resources.GetDrawable(resId, null);
				this.SetBackground(d);
			}
			
		}
	}
}
