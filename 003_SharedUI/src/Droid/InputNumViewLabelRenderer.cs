/*
 * Android renderer for InputNumViewLabel that paints the label's DesignPaint onto the canvas. The
 * element's Invalidated event queues a redraw through PostInvalidate. DispatchDraw then gives
 * DesignPaint the element's BindingContext, draws the view background and paints DesignPaint over
 * the element's full size. The subscription is dropped on detach or element change and restored on
 * reattach; on detach or element change the native control's background and its drawable callback
 * are cleared.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using SharedUI.Drawing;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.InputNumViewLabel), typeof(SharedUI.Droid.InputNumViewLabelRenderer))]

namespace SharedUI.Droid
{
	public class InputNumViewLabelRenderer : LabelRenderer
	{
		public InputNumViewLabelRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement is InputNumViewLabel inputLabel)
			{
				inputLabel.Invalidated -= Element_Invalidated;
				if (Control != null)
				{
					if (Control?.Background != null)
					{
						// The callback is cleared before the background is removed, so the old
						// drawable no longer points back at this control.
						Control.Background.SetCallback(null);
					}
					Control.SetBackground(null);
				}
			}

			if (e.NewElement is InputNumViewLabel newLabel)
			{
				newLabel.Invalidated += Element_Invalidated;
				// Draws the new element at once instead of waiting for its first Invalidated
				// event.
				PostInvalidate();
			}
		}

		private void Element_Invalidated(object sender, InvalidatedEventArgs e)
		{
			PostInvalidate();
		}

		#region Event
		protected override void DispatchDraw(Canvas canvas)
		{
			base.DispatchDraw(canvas);

			var label = Element as InputNumViewLabel;
			var bindingContext = label.BindingContext;

			if (label.DesignPaint == null) { return; }

			// Suspending around the assignment keeps a context update made during every draw from
			// raising Invalidated and queuing yet another redraw.
			label.DesignPaint.SuspendInvalidated();
			label.DesignPaint.BindingContext = bindingContext;
			label.DesignPaint.ResumeInvalidated();

			if (Background != null)
				Background.Draw(canvas);

			// The area starts at the view origin and uses the element's Width and Height.
			label.DesignPaint.Draw(canvas, new Xamarin.Forms.Rectangle(0, 0, label.Width, label.Height));
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			// 外れたときに解除した購読を、同じ要素のまま戻ったら付け直す (二重にはしない)
			if (Element is InputNumViewLabel label)
			{
				label.Invalidated -= Element_Invalidated;
				label.Invalidated += Element_Invalidated;
			}
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();

			(Element as InputNumViewLabel).Invalidated -= Element_Invalidated;
			if (Control?.Background != null)
			{
				Control.Background.SetCallback(null);
			}
			Control?.SetBackground(null);
		}
		#endregion
	}
}
