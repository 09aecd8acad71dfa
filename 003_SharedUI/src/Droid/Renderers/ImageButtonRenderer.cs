using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid.Renderers
{
    /// <summary>
    /// 画像付きのボタンのレンダラーの基底 (ネイティブのビューは Android のボタン)
    /// </summary>
    public class ImageButtonRenderer : ButtonRenderer
    {
        public ImageButtonRenderer(Context context) : base(context) { }
    }
}
