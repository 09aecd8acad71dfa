// 代役 (stand-in): Mono.Android の Android.Views (View, ViewGroup, Window, メニュー, キー/タッチ, ジェスチャー)。
// この端末には画面がないので、レイアウトは行われず (大きさ 0)、再描画の依頼は何もしない。Draw を呼べば描く。
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
	public interface IViewParent
	{
		void FocusableViewAvailable(View v);
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		public Resources Resources => Context.Resources;
		public IViewParent Parent { get; internal set; }
		public Drawable Background { get; set; }
		public bool Focusable { get; set; }
		public bool LongClickable { get; set; }
		public bool HorizontalScrollBarEnabled { get; set; }
		public bool VerticalScrollBarEnabled { get; set; }
		public int Width { get; }
		public int Height { get; }
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }

		/// <summary>ウィンドウに付いていないので null。</summary>
		public IBinder WindowToken => null;

		/// <summary>押す人がいないので起きない。</summary>
		public event EventHandler Click;

		public void SetBackground(Drawable background) => Background = background;

		public float GetY() => 0f;

		/// <summary>
		/// Padding is not kept, unlike Android, which stores it for layout and drawing.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }

		public void SetLayerType(LayerType layerType, Paint paint) { }

		public void Invalidate() { }

		public void PostInvalidate() { }

		public void PostInvalidate(int left, int top, int right, int bottom) { }

		public void ClearFocus() { }

		/// <summary>ウィンドウの見えている範囲 (キーボードが出ないので画面全体)。</summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			var metrics = Resources.DisplayMetrics;
			outRect.Set(0, 0, metrics.WidthPixels, metrics.HeightPixels);
		}

		/// <summary>
		/// Only this view is checked. ViewGroup does not override this method, so its children are
		/// never collected, whereas Android gathers focusable descendants too.
		/// </summary>
		public IList<View> GetFocusables(FocusSearchDirection direction) => Focusable ? new List<View> { this } : new List<View>();

		public virtual void ScrollTo(int x, int y)
		{
			int oldX = ScrollX, oldY = ScrollY;
			ScrollX = x;
			ScrollY = y;
			if (oldX != x || oldY != y) OnScrollChanged(x, y, oldX, oldY);
		}

		public virtual void Draw(Canvas canvas)
		{
			Background?.Draw(canvas);
			OnDraw(canvas);
			DispatchDraw(canvas);
		}

		public virtual void ComputeScroll() { }
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		public virtual bool DispatchKeyEvent(KeyEvent e) => false;

		protected virtual void OnDraw(Canvas canvas) { }
		protected virtual void DispatchDraw(Canvas canvas) { }
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
		protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }
		protected virtual int ComputeHorizontalScrollRange() => Width;
		protected virtual int ComputeHorizontalScrollExtent() => Width;
		protected virtual int ComputeVerticalScrollRange() => Height;
		protected virtual int ComputeVerticalScrollExtent() => Height;

		/// <summary>スクロールバーを見せる。画面がないので何も見せない。</summary>
		protected bool AwakenScrollBars() => false;
		protected void InitializeScrollbars(TypedArray a) { }
		protected void OnDrawScrollBars(Canvas canvas) { }
	}

	public abstract class ViewGroup : View, IViewParent
	{
		readonly List<View> m_Children = new List<View>();

		protected ViewGroup(Context context) : base(context) { }

		public void AddView(View child)
		{
			// A child that already has a parent is taken as is and also stays in the old group's
			// list, while Android throws in that case.
			child.Parent = this;
			m_Children.Add(child);
		}

		public void RemoveView(View view)
		{
			if (m_Children.Remove(view)) view.Parent = null;
		}

		public int ChildCount => m_Children.Count;

		public View GetChildAt(int index) => index >= 0 && index < m_Children.Count ? m_Children[index] : null;

		public virtual void FocusableViewAvailable(View v) => Parent?.FocusableViewAvailable(v);

		/// <summary>
		/// Children are drawn in insertion order on the same canvas, with no translate or clip per
		/// child. Android instead moves and clips the canvas to each child's bounds.
		/// </summary>
		protected override void DispatchDraw(Canvas canvas)
		{
			foreach (var child in m_Children)
			{
				child.Draw(canvas);
			}
		}
	}

	public class Window : Java.Lang.Object
	{
		readonly Context m_Context;
		View m_DecorView;

		public Window(Context context)
		{
			m_Context = context;
		}

		public View DecorView => m_DecorView ?? (m_DecorView = new View(m_Context));

		/// <summary>ソフトキーボードの出方。キーボードがないので何もしない。</summary>
		public void SetSoftInputMode(SoftInput mode) { }
	}

	public interface IMenu
	{
		int Size();
		IMenuItem GetItem(int index);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		void Clear();
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
		bool IsEnabled { get; }
		Drawable Icon { get; }
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetIcon(Drawable icon);
	}

	/// <summary>オプションメニュー (Activity.InvalidateOptionsMenu が作り、OnPrepareOptionsMenu に渡す)。</summary>
	sealed class MenuBuilder : IMenu
	{
		readonly List<IMenuItem> m_Items = new List<IMenuItem>();

		public int Size() => m_Items.Count;

		public IMenuItem GetItem(int index) => m_Items[index];

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			// The groupId and order arguments are dropped, and items stay in insertion order,
			// whereas Android sorts menu items by order.
			var item = new MenuItemImpl(itemId, title);
			m_Items.Add(item);
			return item;
		}

		public void Clear() => m_Items.Clear();

		sealed class MenuItemImpl : IMenuItem
		{
			public MenuItemImpl(int itemId, string title)
			{
				ItemId = itemId;
				TitleFormatted = new Java.Lang.String(title);
			}

			public int ItemId { get; }
			public Java.Lang.ICharSequence TitleFormatted { get; }
			public bool IsEnabled { get; private set; } = true;
			public Drawable Icon { get; private set; }

			public IMenuItem SetEnabled(bool enabled)
			{
				IsEnabled = enabled;
				return this;
			}

			public IMenuItem SetIcon(Drawable icon)
			{
				Icon = icon;
				return this;
			}
		}
	}

	/// <summary>キーの操作。ホストが作って Activity.DispatchKeyEvent に渡す。</summary>
	public class KeyEvent : Java.Lang.Object
	{
		/// <summary>時刻を持たないキー操作 (起きた時刻は 0)。</summary>
		public KeyEvent(KeyEventActions action, Keycode code) : this(0, 0, action, code, 0)
		{
		}

		/// <summary>押した時刻と繰り返しの回数は、この端末では誰も読まない。</summary>
		public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat)
		{
			EventTime = eventTime;
			Action = action;
			KeyCode = code;
		}

		public long EventTime { get; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public enum KeyEventActions
	{
		Up = 1,
	}

	public enum Keycode
	{
		Back = 4,
		DpadUp = 19,
		DpadDown = 20,
		DpadLeft = 21,
		DpadRight = 22,
		Tab = 61,
	}

	/// <summary>タッチの操作。この端末には触る画面がないので作られない。</summary>
	public class MotionEvent : Java.Lang.Object
	{
		public MotionEventActions Action { get; }

		public float GetX() => 0f;

		public float GetY() => 0f;
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
	}

	/// <summary>タッチからジェスチャーを見つける。この代役は押した (Down) と離した (Up = タップ) だけを伝える。</summary>
	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener m_Listener;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			m_Listener = listener;
		}

		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down: return m_Listener.OnDown(e);
				case MotionEventActions.Up: return m_Listener.OnSingleTapUp(e);
				default: return false;
			}
		}
	}

	[Flags]
	public enum SoftInput
	{
		StateHidden = 2,
		AdjustPan = 32,
	}

	public enum LayerType
	{
		Software = 1,
	}

	[Flags]
	public enum GravityFlags
	{
		Right = 5,
		Start = 8388611,
		CenterVertical = 16,
		Center = 17,
	}

	public enum FocusSearchDirection
	{
		Forward = 2,
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}
}

namespace Android.Views.Animations
{
	public interface IInterpolator
	{
	}

	public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
	{
		public DecelerateInterpolator(float factor) { }
	}
}

namespace Android.Views.InputMethods
{
	/// <summary>ソフトキーボード。この端末にはないので、隠すものもない。</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
	}
}
