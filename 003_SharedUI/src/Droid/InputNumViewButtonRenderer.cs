/*
 * Renderer for InputNumViewButton. It gives the native button a state-list background colored by
 * the button's InputType and draws the button's DesignPaint on top in DispatchDraw. The background
 * is replaced whenever the element changes and is detached again when the view leaves the window.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using SharedUI.Drawing;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.InputNumViewButton), typeof(SharedUI.Droid.InputNumViewButtonRenderer))]

namespace SharedUI.Droid
{
	public class InputNumViewButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
	{
		public InputNumViewButtonRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);

			// OldElement, NewElement とも、同じ型
			if (e.OldElement is InputNumViewButton)
			{
				// Unhooks and drops the previous element's background before a new one is set.
				if (Control?.Background != null)
				{
					Control.Background.SetCallback(null);
				}
				Control.SetBackground(null);
			}

			if (e.NewElement is InputNumViewButton button)
			{
				var drawable = GetDesignDrawable(button);

				Control.SetBackground(drawable);
			}
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);

			// Redraws after a resize so the design is painted at the new width and height.
			PostInvalidate();
		}

		StateListDrawable GetDesignDrawable(InputNumViewButton button)
		{
			// Mutate gives this button its own copy of the drawable's state, so the color changes
			// below do not carry over to other buttons loaded from the same resource.
			var design = (Resources.GetDrawable(Resource.Drawable.input_num_view_button, null).Mutate() as StateListDrawable);

			// State = 押されてない状態
			design.SelectDrawable(0);
			// In child 0 only the back_pressed layer is recolored; the other layers keep their
			// resource colors.
			var layer = design.Current as LayerDrawable;
			var backPressed = layer.FindDrawableByLayerId(Resource.Id.back_pressed) as GradientDrawable;

			// Enter and Cancel share one color. Any other InputType throws
			// NotImplementedException, so a new type needs a case in both switches.
			switch (button.InputType)
			{
				case InputNumViewButton.InputTypes.Number:
					backPressed.SetColor(Color.Rgb(209, 215, 215));
					break;
				case InputNumViewButton.InputTypes.Operator:
					backPressed.SetColor(Color.Rgb(199, 76, 0));
					break;
				case InputNumViewButton.InputTypes.Enter:
				case InputNumViewButton.InputTypes.Cancel:
					backPressed.SetColor(Color.Rgb(39, 174, 96));
					break;
				default:
					throw new NotImplementedException();
			}

			// State = 押されてる状態
			design.SelectDrawable(1);
			var layerPressed = design.Current as LayerDrawable;
			// In child 1 the fill and border layers are recolored. Each type's border color equals
			// its child-0 back_pressed color, for example 199,76,0 for Operator.
			var back = layerPressed.FindDrawableByLayerId(Resource.Id.back) as GradientDrawable;
			var backBorder = layerPressed.FindDrawableByLayerId(Resource.Id.back_border) as GradientDrawable;

			switch (button.InputType)
			{
				case InputNumViewButton.InputTypes.Number:
					back.SetColor(Color.Rgb(231, 235, 236));
					backBorder.SetColor(Color.Rgb(209, 215, 215));
					break;
				case InputNumViewButton.InputTypes.Operator:
					back.SetColor(Color.Rgb(255, 109, 0));
					backBorder.SetColor(Color.Rgb(199, 76, 0));
					break;
				case InputNumViewButton.InputTypes.Enter:
				case InputNumViewButton.InputTypes.Cancel:
					back.SetColor(Color.Rgb(46, 204, 113));
					backBorder.SetColor(Color.Rgb(39, 174, 96));
					break;
				default:
					throw new NotImplementedException();
			}

			return design;
		}

		#region Event
		/// <summary>
		/// Same sequence as the label renderers: base content, then the background, then the
		/// DesignPaint bound to the current binding context.
		/// </summary>
		protected override void DispatchDraw(Canvas canvas)
		{
			base.DispatchDraw(canvas);

			var button = Element as InputNumViewButton;
			var bindingContext = button.BindingContext;

			if (button.DesignPaint == null) { return; }

			button.DesignPaint.SuspendInvalidated();
			button.DesignPaint.BindingContext = bindingContext;
			button.DesignPaint.ResumeInvalidated();

			if (Background != null)
				Background.Draw(canvas);

			button.DesignPaint.Draw(canvas, new Xamarin.Forms.Rectangle(0, 0, button.Width, button.Height));
		}
		#endregion

		#region Event
		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();

			// Clears the callback before removal so the drawable stops referring to this view.
			if (Control?.Background != null)
			{
				Control.Background.SetCallback(null);
			}
			Control?.SetBackground(null);
		}
		#endregion
	}
}
