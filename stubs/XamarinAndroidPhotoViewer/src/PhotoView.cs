// 代役 (stand-in): XamarinAndroidPhotoViewer の PhotoView (指で拡大縮小できる画像ビュー)。
// MainActivity は名前空間を using するだけで、まだ何も呼ばない。呼ぶレンダラーができたら、呼ぶメンバーを足す。
using Android.Content;

namespace XamarinAndroidPhotoViewer
{
	public class PhotoView : Android.Views.View
	{
		public PhotoView(Context context) : base(context) { }
	}
}
