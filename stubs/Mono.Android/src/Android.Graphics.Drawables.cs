// 代役 (stand-in): Mono.Android の Android.Graphics.Drawables。
// この端末には画面もリソース表もないので、色フィルターや状態は見た目に出ない。重ねた層は順に描く。
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public interface ICallback
		{
		}

		public abstract void Draw(Canvas canvas);

		public Drawable Mutate() => this;

		public void SetCallback(ICallback cb) { }

		public void ClearColorFilter() { }

		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }

		public void SetColorFilter(ColorFilter colorFilter) { }
	}

	public class LayerDrawable : Drawable
	{
		readonly Drawable[] m_Layers;

		public LayerDrawable(Drawable[] layers)
		{
			m_Layers = layers;
		}

		/// <summary>ID の付いた層を探す。コードで作った層には ID がないので見つからない。</summary>
		public Drawable FindDrawableByLayerId(int id) => null;

		public override void Draw(Canvas canvas)
		{
			foreach (var layer in m_Layers)
			{
				layer?.Draw(canvas);
			}
		}
	}

	/// <summary>いくつかの Drawable から一つを選んで描く。子はリソースの XML からしか入らない。</summary>
	public class DrawableContainer : Drawable
	{
		public Drawable Current => null;

		public bool SelectDrawable(int index) => false;

		public override void Draw(Canvas canvas) => Current?.Draw(canvas);
	}

	public class StateListDrawable : DrawableContainer
	{
	}

	public class GradientDrawable : Drawable
	{
		public void SetColor(int argb) { }

		public void SetStroke(int width, int color) { }

		public override void Draw(Canvas canvas) { }
	}
}
