/*
 * Base label renderer for cells that paint a DesignPaint over the label, with subclasses supplying
 * Design. The element's Invalidated event schedules a redraw. Each DispatchDraw hands the
 * element's binding context to Design and draws it across the full label bounds.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using SharedUI.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid
{
	public abstract class CommonCellViewRendererBase<T> : LabelRenderer where T : CommonCellView
	{
		#region Properties
		protected abstract DesignPaint Design { get; }
		#endregion

		#region Constructor
		public CommonCellViewRendererBase(Context context) : base(context)
		{
		}
		#endregion

		#region Event Method
		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);

			// Unsubscribe from the outgoing element first, so it no longer triggers redraws on
			// this renderer.
			if (e.OldElement is T lOldCommonCellView)
			{
				lOldCommonCellView.Invalidated -= Element_Invalidated;
			}

			if (e.NewElement is T lCommonCellView)
			{
				lCommonCellView.Invalidated += Element_Invalidated;

				if (lCommonCellView.BindingContext is ICachedCellViewModel cachedCellViewModel)
				{
					//NOTE:ICachedCellViewModel ならば 内容を変更
					cachedCellViewModel.DemandSetEntity();
				}
				else
				{
					//NOTE:一回の Layout しか更新されていない可能性を考えて PostInvalidate しておく
					PostInvalidate();
				}
			}
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();

			// Clears the background drawable's callback before removing it, so the drawable no
			// longer points back at this view.
			if (Control?.Background != null)
			{
				Control.Background.SetCallback(null);
			}
			Control?.SetBackground(null);
		}

		void Element_Invalidated(object sender, InvalidatedEventArgs e)
		{
			PostInvalidate();
		}

		/// <summary>
		/// The order is base label content, then the renderer background, then the design, each
		/// painted over the one before. Design's binding context is reassigned on every draw, so it
		/// follows whichever cell this renderer currently shows.
		/// </summary>
		protected override void DispatchDraw(Canvas canvas)
		{
			base.DispatchDraw(canvas);

			var label = Element;
			var bindingContext = label.BindingContext;

			if (Design == null) { return; }

			Design.SuspendInvalidated();
			Design.BindingContext = bindingContext;
			Design.ResumeInvalidated();

			if (Background != null)
				Background.Draw(canvas);

			Design.Draw(canvas, new Rectangle(0, 0, label.Width, label.Height));
		}
		#endregion
	}
}
