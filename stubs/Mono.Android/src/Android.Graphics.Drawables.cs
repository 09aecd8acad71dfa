// 代役 (stand-in): Mono.Android の Android.Graphics.Drawables。
// この端末には画面がないので、色フィルターや状態は見た目に出ない。重ねた層は順に描く。
// リソースの XML から作るもの (Resources.GetDrawable) は層の ID と選べる子を持つ。
using System;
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

		/// <summary>大きさが変わったときに呼ばれる。この端末では大きさを与えるものがないので呼ばれない。</summary>
		protected virtual void OnBoundsChange(Rect bounds) { }

		public void SetCallback(ICallback cb) { }

		public void ClearColorFilter() { }

		/// <summary>
		/// Filters are dropped here; on Android they tint what the drawable draws.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }

		public void SetColorFilter(ColorFilter colorFilter) { }
	}

	public class LayerDrawable : Drawable
	{
		readonly Drawable[] m_Layers;
		readonly int[] m_Ids;

		public LayerDrawable(Drawable[] layers) : this(layers, new int[0])
		{
		}

		/// <summary>リソースの layer-list から: 層ごとの android:id (無ければ -1)。</summary>
		internal LayerDrawable(Drawable[] layers, int[] ids)
		{
			m_Layers = layers;
			m_Ids = ids;
		}

		/// <summary>ID の付いた層を探す。コードで作った層には ID がないので見つからない。</summary>
		public Drawable FindDrawableByLayerId(int id)
		{
			var index = Array.IndexOf(m_Ids, id);
			return index < 0 ? null : m_Layers[index];
		}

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
		internal Drawable[] m_Children = new Drawable[0];

		public Drawable Current { get; private set; }

		/// <summary>index 番目の子を Current にする (範囲外なら何も選ばない)。</summary>
		public bool SelectDrawable(int index)
		{
			Current = index >= 0 && index < m_Children.Length ? m_Children[index] : null;
			return Current != null;
		}

		public override void Draw(Canvas canvas) => Current?.Draw(canvas);
	}

	public class StateListDrawable : DrawableContainer
	{
		/// <summary>リソースの selector から: item の順の子。</summary>
		internal StateListDrawable(Drawable[] children)
		{
			m_Children = children;
		}
	}

	public class GradientDrawable : Drawable
	{
		/// <summary>
		/// The colour and stroke are not kept and Draw paints nothing; Android's GradientDrawable
		/// fills and outlines its shape with them.
		/// </summary>
		public void SetColor(int argb) { }

		public void SetStroke(int width, int color) { }

		public override void Draw(Canvas canvas) { }
	}
}
