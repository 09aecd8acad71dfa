/*
 * Registered with the Xamarin.Forms DependencyService as the Android image backend. Load picks the
 * platform handler that matches the ImageSource type and blocks until the bitmap arrives. It
 * records the bitmap's pixel size, or clears the image on failure. Draw scales the whole bitmap
 * into the given bounds, clipped to clipBounds. Dispose releases the bitmap. The setter of Image
 * disposes whatever bitmap it replaces, so each instance owns at most one live bitmap.
 */
using Xamarin.Forms;
using SharedUI.Drawing;
using System;
using Android.Graphics;

using AndroidImage = Android.Graphics.Bitmap;

using SharedUI.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(ImagePlatform))]

namespace SharedUI.Droid
{
    public class ImagePlatform : IImagePlatform
    {
        private Paint _Paint = new Paint { FilterBitmap = true };
        /// <summary>
        /// Reusable rectangles that avoid allocating on every Draw.
        /// </summary>
        private Rect _rect0 = new Rect();
        private Rect _rect1 = new Rect();

        internal AndroidImage Image
        {
            get { return _Image; }
            private set
            {
                // The old bitmap is released only after the new one is stored, and only when it
                // differs from the new one.
                if (_Image == value) return;
                AndroidImage old = _Image;
                _Image = value;
                IsDisposed = false;
                if (old != null) old.Dispose();
            }
        }
        private AndroidImage _Image;

        public Size Size { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Every failure ends in the catch and returns false. GetBitmap can return null, and then
        /// reading Image.Width throws, which also lands in the catch.
        /// </summary>
        public bool Load(ImageSource source)
        {
            try
            {
                Image = GetBitmap(source);
                Size = new Size(Image.Width, Image.Height);
                return true;
            }
            catch (Exception)
            {
                Image = null;
                return false;
            }
        }

        private AndroidImage GetBitmap(ImageSource source)
        {
            // This throw is outside the try, so it reaches Load's catch instead of becoming a null
            // return.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            try
            {
                global::Xamarin.Forms.Platform.Android.IImageSourceHandler handler = null;
                if (source is UriImageSource)
                {
                    handler = new Xamarin.Forms.Platform.Android.ImageLoaderSourceHandler();
                }
                else if (source is FileImageSource)
                {
                    handler = new Xamarin.Forms.Platform.Android.FileImageSourceHandler();
                }
                else if (source is StreamImageSource)
                {
                    handler = new Xamarin.Forms.Platform.Android.StreamImagesourceHandler();
                }
                else
                {
                    throw new NotSupportedException(source.GetType().Name);
                }

                // .Result blocks the calling thread until the handler finishes, which includes a
                // network fetch for a UriImageSource.
                return handler.LoadImageAsync(source, Xamarin.Essentials.Platform.CurrentActivity).Result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Draw(object context, Rectangle bounds, Rectangle clipBounds)
        {
            var canvas = context as Canvas;
            if (canvas == null)
            {
                throw new ArgumentNullException($"{nameof(context)} には Canvas を設定してください。");
            }

            var image = Image;
            if (image == null || image.Width <= 0 || image.Height <= 0)
            {
                return;
            }

            canvas.Save();
            // _rect0 is used first for clipBounds and consumed by ClipRect before it is
            // overwritten as the source rectangle. Save and Restore keep the clip from leaking
            // into later drawing.
            canvas.ClipRect(_rect0.SetRect(clipBounds));
            _rect0.Set(0, 0, (int)Size.Width, (int)Size.Height);
            _rect1.SetRect(bounds);
            canvas.DrawBitmap(Image, _rect0, _rect1, _Paint);
            canvas.Restore();
        }

        public void Dispose()
        {
            lock (this)
            {
                var image = Image;
                if (image != null) image.Dispose();
                Image = null;
                // This must follow the Image assignment, because the setter resets IsDisposed to
                // false.
                IsDisposed = true;
            }
        }
    }
}
