/*
 * Obsolete layer drawable that paints the renderer's background and a DesignPaint on top of its
 * single wrapped layer, using the renderer's element for data and size.
 */
using System;

using Android.Graphics;
using Android.Graphics.Drawables;
using SharedUI.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid
{
	/// <summary>
	/// VisualElement の描画後に Layerの一番下から重ねて Design と背景を描画する
	/// </summary>
	[Obsolete("RendererのDraw または DispatchDraw で描画するようにしてください。")]
	public class DesignDrawable<T> : LayerDrawable where T : View
	{
		#region member
		/// <summary>
		/// Both references are weak, so this drawable does not keep the renderer or the design
		/// alive. The properties return null once either one has been collected.
		/// </summary>
		WeakReference m_DesignPaint;
		WeakReference _Renderer;
		#endregion

		#region Properties
		public DesignPaint DesignPaint
		{
			get
			{
				if (m_DesignPaint == null) { return null; }
				return m_DesignPaint.Target as DesignPaint;
			}
			private set
			{
				m_DesignPaint = new WeakReference(value);
			}
		}

		public VisualElementRenderer<T> Renderer
		{
			get
			{
				if (_Renderer == null) { return null; }
				return _Renderer.Target as VisualElementRenderer<T>;
			}
			private set
			{
				_Renderer = new WeakReference(value);
			}
		}
		#endregion

		#region Constructor
		public DesignDrawable(Drawable layer, VisualElementRenderer<T> element, DesignPaint designPaint) : base(new Drawable[] { layer })
		{
			Renderer = element;
			DesignPaint = designPaint;
		}
		#endregion

		#region Event
		/// <summary>
		/// Draws the wrapped layer first. It then binds the element's context to the design and
		/// paints the background and the design over the element's full width and height.
		/// </summary>
		public override void Draw(Canvas canvas)
		{
			base.Draw(canvas);

			var element = Renderer.Element;
			var bindingContext = element.BindingContext;

			if (DesignPaint == null) { return; }

			DesignPaint.SuspendInvalidated();
			DesignPaint.BindingContext = bindingContext;
			DesignPaint.ResumeInvalidated();

			if (Renderer.Background != null)
				Renderer.Background.Draw(canvas);

			DesignPaint.Draw(canvas, new Rectangle(0, 0, element.Width, element.Height));
		}
		#endregion
	}
}
