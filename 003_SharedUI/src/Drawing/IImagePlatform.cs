/*
 * Declares a disposable image contract: load from an ImageSource, report size and disposed state,
 * and draw within bounds and a clip.
 */
using System;
using Xamarin.Forms;

namespace SharedUI.Drawing
{
    public interface IImagePlatform : IDisposable
    {
        bool Load(ImageSource source);
        Size Size { get; }
        bool IsDisposed { get; }
        void Draw(object context, Rectangle bounds, Rectangle clipBounds);
    }
}
