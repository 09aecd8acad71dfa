/*
 * Draws an image stretched over the element's Bounds. Setting Source runs LoadImage through the
 * property-changed callback. LoadImage disposes the previous platform image and asks
 * DependencyService for a new IImagePlatform. Measuring and drawing use only an image that loaded.
 */
using Android.Graphics;
using Xamarin.Forms;

namespace SharedUI.Drawing
{
	/// <summary>
	/// 画像。Source をプラットフォームの画像 (IImagePlatform) に読み、Bounds いっぱいに描く
	/// </summary>
	public class ImageElement : ElementBase
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(ImageElement), null,
			propertyChanged: (b, o, n) => ((ImageElement)b).LoadImage((ImageSource)n));

		IImagePlatform m_Image;

		public ImageElement(DesignPaint design, GridElement parent)
			: base(design, parent)
		{
		}

		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		void LoadImage(ImageSource source)
		{
			m_Image?.Dispose();
			m_Image = null;
			if (source == null)
			{
				return;
			}
			// NewInstance gives this element its own image object, which it then keeps and
			// disposes.
			var image = DependencyService.Get<IImagePlatform>(DependencyFetchTarget.NewInstance);
			if (image != null && image.Load(source))
			{
				m_Image = image;
			}
			else
			{
				// After a failed load m_Image stays null, so the element measures as zero size and
				// draws nothing.
				image?.Dispose();
			}
		}

		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			return m_Image == null ? new Size() : m_Image.Size.ToXamarinForms();
		}

		protected override void DrawForeground(Canvas c)
		{
			if (m_Image == null)
			{
				return;
			}
			var bounds = Bounds.ToPlatform();
			m_Image.Draw(c, bounds, bounds);
		}
	}
}
