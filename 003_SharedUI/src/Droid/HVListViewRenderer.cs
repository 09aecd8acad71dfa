/*
 * Draws an HVListView on Android as a single custom-painted view: header, footer, section headers
 * and rows are each painted once into a shared bitmap cache keyed by part and index path, then
 * copied to the canvas split into a left pane that stays fixed horizontally and a right pane that
 * scrolls. Header and footer are offset by ScrollY so they stay pinned vertically, while section
 * headers and rows scroll with the content. Scroll changes are pushed back into the element's
 * ContentOffset, and the element's Invalidate events reach the view through a 200 ms throttled
 * subscription that is rebuilt on element change and reattach. Touches go through a
 * GestureDetector that sets a row focus highlight and raises taps; SetNeedsRedraw discards cached
 * bitmaps so the next Draw repaints them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using TORMETO.CloudLib;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SharedUI.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.HVListView), typeof(SharedUI.Droid.HVListViewRenderer))]

namespace SharedUI.Droid {
	public partial class HVListViewRenderer : ViewRenderer<HVListView, Android.Views.View>, IHVListViewRenderer {
		#region ctor

		public HVListViewRenderer(Context context) : base(context) {
			// The gesture detector decides which touches count as down and tap; the scroller holds
			// fling state that ComputeScroll reads back each frame.
			_Detector = new GestureDetector(this.Context, new HVGestureListener(this));
			_Scroller = new Scroller(this.Context, new Android.Views.Animations.DecelerateInterpolator(1.5f));
			this.HorizontalScrollBarEnabled = true;
			this.VerticalScrollBarEnabled = true;
			// Software layer type makes every Draw run on the CPU canvas, with _Paint used for the
			// layer.
			this.SetLayerType(LayerType.Software, _Paint);
			// The styled attribute array must stay open until InitializeScrollbars has read it,
			// and is then recycled because Android pools these arrays.
			var a = this.Context.ObtainStyledAttributes(Resource.Styleable.ScrollableView);
			this.InitializeScrollbars(a);
			a.Recycle();
		}

		#endregion

		#region ListView Like

		public bool AllowDiagonalScroll { get; set; } = false;

		#endregion

		#region Override

		protected override void OnElementChanged(ElementChangedEventArgs<HVListView> e) {
			base.OnElementChanged(e);

			// Any earlier subscription is disposed first so a renderer reused for another element
			// does not keep redrawing for the old one.
			_Observer?.Dispose();

			var ele = e.NewElement;
			// FromEvent adapts the EventHandler signature to an observable, and Throttle turns a
			// burst of Invalidate events into one redraw 200 ms after the last one; PostInvalidate
			// is used because the throttled callback runs off the UI thread.
			if (ele != null) _Observer = Observable
				.FromEvent<System.EventHandler, System.EventArgs>(
					h => (sender, e2) => h(e2),
					h => ele.Invalidate += h,
					h => ele.Invalidate -= h)
				.Throttle(TimeSpan.FromMilliseconds(200))
				.Subscribe(e2 => {
					this.PostInvalidate();
				});
			// The element keeps a back reference to its renderer, which SetNeedsRedraw and
			// ClearCache are reached through; the old element's reference is cleared so it no
			// longer points here.
			if (e.OldElement != null) {
				e.OldElement.Renderer = null;
			}
			if (e.NewElement != null) {
				e.NewElement.Renderer = this;
			}
		}

		protected override void OnAttachedToWindow() {
			base.OnAttachedToWindow();

			// 外れたときに解放した購読を、同じ要素のまま戻ったら作り直す
			var ele = this.Element;
			// The null check keeps this from adding a second subscription when OnElementChanged
			// already made one before the view was attached.
			if (_Observer == null && ele != null) {
				_Observer = Observable
					.FromEvent<System.EventHandler, System.EventArgs>(
						h => (sender, e2) => h(e2),
						h => ele.Invalidate += h,
						h => ele.Invalidate -= h)
					.Throttle(TimeSpan.FromMilliseconds(200))
					.Subscribe(e2 => {
						this.PostInvalidate();
					});
			}
		}

		protected override void OnDetachedFromWindow() {
			base.OnDetachedFromWindow();

			// Detaching releases both the subscription and all cached bitmaps; Draw rebuilds the
			// cache through PrepareBitmapCache when the view is shown again.
			_Observer?.Dispose();
			_Observer = null;

			_BitmapCache?.Dispose();
			_BitmapCache = null;

		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);

			_Observer?.Dispose();
			_Observer = null;

			if (_BitmapCache != null) {
				_BitmapCache.Dispose();
				_BitmapCache = null;
			}

		}

		/// <summary>
		/// Horizontal range and extent both leave out the left pane, so the scroll bar measures
		/// only the scrolling right pane.
		/// </summary>
		protected override int ComputeHorizontalScrollRange() {
			var ele = this.Element;
			return (int)Math.Ceiling((ele.ContentSize.Width - ele.GetPaneWidth(HVPane.Left)).ToPlatform());
		}

		/// <summary>
		/// Vertical range is the whole content height, while the extent drops header and footer
		/// because those bands never scroll.
		/// </summary>
		protected override int ComputeVerticalScrollRange() {
			var ele = this.Element;
			return (int)Math.Ceiling(ele.ContentSize.Height.ToPlatform());
		}
		protected override int ComputeHorizontalScrollExtent() {
			var ele = this.Element;
			return this.Width - (int)Math.Ceiling(ele.GetPaneWidth(HVPane.Left).ToPlatform());
		}
		protected override int ComputeVerticalScrollExtent() {
			var ele = this.Element;
			return this.Height - (int)Math.Ceiling((double)(ele.HeaderHeight + ele.FooterHeight)).ToPlatform();
		}

		/// <summary>
		/// Always returns true so this view keeps the whole gesture; an Up the detector did not
		/// consume still clears the row highlight so it does not stay lit after the finger lifts.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e) {
			if (_Detector.OnTouchEvent(e) == false) {
				if (e.Action == MotionEventActions.Up) {
					_FocusedIndexPath = HVIndexPath.Empty;
					this.PostInvalidate();
				}
			}
			return true;
		}

		protected override void OnScrollChanged(int newLeft, int newTop, int oldLeft, int oldTop) {
			base.OnScrollChanged(newLeft, newTop, oldLeft, oldTop);
			// ScrollX and ScrollY are pixels and are converted to Forms units before being written
			// to ContentOffset, so the element sees the offset in its own coordinates.
			var xfX = ((double)newLeft).ToXamarinForms();
			var xfY = ((double)newTop).ToXamarinForms();
			this.Element.ContentOffset = new Xamarin.Forms.Point(xfX, xfY);
			// Focus is dropped on scroll since the row under the finger has moved away.
			_FocusedIndexPath = HVIndexPath.Empty;

			this.PostInvalidate();
		}

		public override void ComputeScroll() {
			// ComputeScrollOffset returns false once the scroller has finished, so no position is
			// applied after a fling ends.
			if (_Scroller.ComputeScrollOffset() == false) {
				return;
			}
			int x = _Scroller.CurrX;
			int y = _Scroller.CurrY;
			// The position is clamped to 0 through range minus extent; for example range 1000,
			// extent 300 and CurrX 800 gives 700, and when content is narrower than the view the
			// upper bound goes negative and Max pins it to 0.
			x = Math.Max(0, Math.Min(this.ComputeHorizontalScrollRange() - this.ComputeHorizontalScrollExtent(), x));
			y = Math.Max(0, Math.Min(this.ComputeVerticalScrollRange() - this.ComputeVerticalScrollExtent(), y));
			this.ScrollTo(x, y);
		}

		internal void OnDown(MotionEvent e) {
			var ele = this.Element;
			// Touch coordinates are relative to the view, so adding the scroll offset turns them
			// into content coordinates before HitTest.
			float x = e.GetX() + this.ScrollX;
			float y = e.GetY() + this.ScrollY;
			HVPane pane;
			HVParts parts;
			HVIndexPath indexPath;
			if (ele.HitTest(x.ToXamarinForms(), y.ToXamarinForms(), out pane, out parts, out indexPath)) {
				// Only rows get a pressed highlight; hits on headers or footers leave the focus
				// unchanged.
				if (parts == HVParts.Row) {
					_FocusedIndexPath = indexPath;
					this.PostInvalidate();
				}
			}
		}

		internal bool OnSingleTapUp(MotionEvent e) {
			var ele = this.Element;
			float x = e.GetX() + this.ScrollX;
			float y = e.GetY() + this.ScrollY;
			HVPane pane;
			HVParts parts;
			HVIndexPath indexPath;
			if (ele.HitTest(x.ToXamarinForms(), y.ToXamarinForms(), out pane, out parts, out indexPath)) {
				// The highlight is cleared before Tapped is raised, and false is returned when the
				// touch missed every part.
				_FocusedIndexPath = HVIndexPath.Empty;
				this.PostInvalidate();
				ele.Fire_Tapped(parts, pane, indexPath);
				return true;
			}
			return false;
		}

		#endregion

		#region Draw

		private void PrepareBitmapCache(int bmpWidth, int bmpHeight, int maxCount, IEnumerable<HVIndexPath> visibleRange) {
			if (_BitmapCache != null) {
				// An existing cache is kept if it is at least as large as needed in both
				// dimensions; a smaller one is disposed, which throws away every cached bitmap,
				// and maxCount only takes effect when a new cache is made.
				if (_BitmapCache.Width < bmpWidth || _BitmapCache.Height < bmpHeight) {
					_BitmapCache.Dispose();
					_BitmapCache = null;
				}
			}
			if (_BitmapCache == null) {
				_BitmapCache = new BitmapCache<HVParts, HVIndexPath>(Bitmap.Config.Argb8888, bmpWidth, bmpHeight, maxCount);
			}
		}

		public override void Draw(Android.Graphics.Canvas canvas) {
			var sw = new Stopwatches().Start("");

			var ele = this.Element;
			float density = DrawingExtentions.Density;

			var dic = ele.DicDesignPaint;

			sw.Start("visibleRange");
			var visibleRange = ele.VisibleRange;
			sw.Pop();

			sw.Start("PrepareBitmapCache");
			// Each cached bitmap must hold the full width of both panes and the tallest of the
			// four part kinds, since one cache serves all of them.
			float bmpWidth = Math.Max((float)this.Width, ele.GetPaneWidth(HVPane.Both).ToPlatform());
			float bmpHeight = new[] { ele.HeaderHeight, ele.FooterHeight, ele.SectionHeaderHeight, ele.RowHeight }.Max().ToPlatform();
			// Cache capacity is about one and a half screens of rows, with row height floored at
			// 20; for example a height of 600 with row height 40 gives 600 / 40 * 1.5 = 22.5,
			// truncated to 22.
			var maxCache = (int)(Math.Max(ele.Width, ele.Height) / Math.Max(ele.RowHeight, 20) * 1.5f);
			this.PrepareBitmapCache((int)Math.Ceiling(bmpWidth), (int)Math.Ceiling(bmpHeight), maxCache, visibleRange);
			sw.Pop();
			Bitmap bmp = null;

			_Paint.Color = ele.BackgroundColor.ToAndroid();
			// The canvas is in scrolled content coordinates, so the visible area starts at
			// ScrollX, ScrollY rather than at 0, 0.
			canvas.DrawRect(_rect0.SetRect(this.ScrollX, this.ScrollY, this.ScrollX + this.Width, this.ScrollY + this.Height), _Paint);

			HVParts parts;
			bool wasHit;
			Xamarin.Forms.Rectangle rect;
			DesignPaint paint;
			float y;

			parts = HVParts.Header;

			#region Draw Header

			canvas.Save();
			canvas.ClipRect(_rect0.SetRect(new Xamarin.Forms.Rectangle(0, 0, ele.Width, ele.HeaderHeight).ToPlatform().Offset(this.ScrollX, this.ScrollY)));

			sw.Start("GetOrNew");
			// wasHit is false when the bitmap is new or recycled and holds no valid image, so only
			// then is the part painted into it.
			bmp = _BitmapCache.GetOrNew(parts, HVIndexPath.Empty, out wasHit);
			sw.Pop();

			if (wasHit == false) {
				sw.Start("Draw Header");
				paint = dic[parts];
				rect = ele.ComputeBounds(parts, HVPane.Both);
				if (paint != null && rect.IsEmpty == false) {
					using (var cv = new Canvas(bmp)) {
						// The bitmap is cleared to transparent first because a reused bitmap may
						// still hold another part's pixels.
						cv.DrawColor(Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);
						paint.BindingContext = ele.RequestBindingContext(parts);
						// The part is drawn with its top moved to 0, so every bitmap holds its
						// part starting at its first row of pixels.
						paint.Draw(cv, rect.Offset(0, -rect.Top));
						// The binding context is set only for the duration of this paint, so the
						// shared DesignPaint is not left bound to this part.
						paint.BindingContext = null;
					}
				}
				sw.Pop();
			}

			sw.Start("DrawBitmap");
			rect = ele.ComputeBounds(parts, HVPane.Both);
			// The part's background is drawn first, widened to the view width, and the cached
			// bitmap is drawn over it.
			this.DrawPartBackground(canvas, parts, rect.ToPlatform().Offset(0, this.ScrollY).ExpandToMax(this.Width, 0), false, _Paint);
			rect = ele.ComputeBounds(parts, HVPane.Left);
			_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform());
			// The left pane destination is offset by ScrollX as well as ScrollY, which keeps it
			// fixed while the content scrolls sideways.
			_rect1.SetRect(rect.ToPlatform().Offset(this.ScrollX, this.ScrollY));
			canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);

			rect = ele.ComputeBounds(parts, HVPane.Right);
			// Source and destination get the same Inflate by ScrollX, so they stay equal in size
			// and the bitmap is copied without stretching; the destination is not offset by
			// ScrollX, so this pane moves with horizontal scrolling.
			_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform()).Inflate(this.ScrollX, 0, 0, 0);
			_rect1.SetRect(rect.ToPlatform().Offset(0, this.ScrollY)).Inflate(this.ScrollX, 0, 0, 0);
			canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);
			sw.Pop();

			_Paint.Color = ele.PartBorderColor.ToAndroid();
			_Paint.StrokeWidth = ele.HeaderBorderWidth.ToPlatform().MaxIfNotZero(density);
			// The border line is placed one stroke width above the header's bottom edge so it
			// stays inside the header clip.
			y = (float)rect.ToPlatform().Bottom + this.ScrollY - _Paint.StrokeWidth;
			canvas.DrawLine(0, y, this.ScrollX + this.Width, y, _Paint);

			canvas.Restore();

			#endregion

			parts = HVParts.Footer;

			#region Draw Footer

			canvas.Save();
			// The footer clip is the band of FooterHeight at the bottom of the visible area.
			canvas.ClipRect(_rect0.SetRect(new Xamarin.Forms.Rectangle(0, ele.Height - ele.FooterHeight, ele.Width, ele.FooterHeight).ToPlatform().Offset(this.ScrollX, this.ScrollY)));

			sw.Start("GetOrNew");
			bmp = _BitmapCache.GetOrNew(parts, HVIndexPath.Empty, out wasHit);
			sw.Pop();

			if (wasHit == false) {
				sw.Start("Draw Footer");
				paint = dic[parts];
				rect = ele.ComputeBounds(parts, HVPane.Both);
				if (paint != null && rect.IsEmpty == false) {
					using (var cv = new Canvas(bmp)) {
						cv.DrawColor(Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);
						paint.BindingContext = ele.RequestBindingContext(parts);
						paint.Draw(cv, rect.Offset(0, -rect.Top));
						paint.BindingContext = null;
					}
				}
				sw.Pop();
			}

			sw.Start("DrawBitmap");
			rect = ele.ComputeBounds(parts, HVPane.Both);
			this.DrawPartBackground(canvas, parts, rect.ToPlatform().Offset(0, this.ScrollY).ExpandToMax(this.Width, 0), false, _Paint);
			rect = ele.ComputeBounds(parts, HVPane.Left);
			_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform());
			_rect1.SetRect(rect.ToPlatform().Offset(this.ScrollX, this.ScrollY));
			canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);

			rect = ele.ComputeBounds(parts, HVPane.Right);
			_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform()).Inflate(this.ScrollX, 0, 0, 0);
			_rect1.SetRect(rect.ToPlatform().Offset(0, this.ScrollY)).Inflate(this.ScrollX, 0, 0, 0);
			canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);
			sw.Pop();

			_Paint.Color = ele.PartBorderColor.ToAndroid();
			_Paint.StrokeWidth = ele.FooterBorderWidth.ToPlatform().MaxIfNotZero(density);
			// The footer border goes one stroke width below the footer's top edge, mirroring the
			// header border.
			y = (float)rect.ToPlatform().Top + this.ScrollY + _Paint.StrokeWidth;
			canvas.DrawLine(0, y, this.ScrollX + this.Width, y, _Paint);

			canvas.Restore();

			#endregion

			// Visible index paths are grouped by section so each section header is drawn once,
			// before its rows.
			var secs = ele.VisibleRange.GroupBy(i => i.Section).Select(g => new { Section = g.Key, Rows = g.ToArray() }).ToArray();

			canvas.Save();
			// Section headers and rows are clipped to the band between header and footer, so
			// content scrolling under the pinned bands is hidden.
			canvas.ClipRect(_rect0.SetRect(new Xamarin.Forms.Rectangle(0, ele.HeaderHeight, ele.Width, ele.Height - (ele.HeaderHeight + ele.FooterHeight)).ToPlatform().Offset(this.ScrollX, this.ScrollY)));
			foreach (var pair in secs) {
				var section = ele.Sections[pair.Section];
				int sec = section.Section;

				parts = HVParts.SectionHeader;

				#region Draw SectionHeader

				sw.Start("GetOrNew");
				// Section headers are cached under a section-only index path so they never collide
				// with row entries.
				bmp = _BitmapCache.GetOrNew(parts, HVIndexPath.FromSection(section.Section), out wasHit);
				sw.Pop();

				if (wasHit == false) {
					sw.Start("Draw SectionHeader");
					paint = dic[parts];
					rect = ele.ComputeBounds(parts, HVPane.Both, sec);
					if (paint != null && rect.IsEmpty == false) {
						using (var cv = new Canvas(bmp)) {
							cv.DrawColor(Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);
							paint.BindingContext = ele.RequestBindingContext(parts, sec);
							paint.Draw(cv, rect.Offset(0, -rect.Top));
							paint.BindingContext = null;
						}
					}
					sw.Pop();
				}

				sw.Start("DrawBitmap");
				rect = ele.ComputeBounds(parts, HVPane.Both, sec);
				// No ScrollY offset is applied here, so section headers scroll vertically with the
				// rows.
				this.DrawPartBackground(canvas, parts, rect.ToPlatform().ExpandToMax(this.Width, 0), false, _Paint);
				rect = ele.ComputeBounds(parts, HVPane.Left, sec);
				_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform());
				_rect1.SetRect(rect.ToPlatform().Offset(this.ScrollX, 0));
				canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);

				rect = ele.ComputeBounds(parts, HVPane.Right, sec);
				_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform()).Inflate(this.ScrollX, 0, 0, 0);
				_rect1.SetRect(rect.ToPlatform()).Inflate(this.ScrollX, 0, 0, 0);
				canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);
				sw.Pop();

				_Paint.Color = ele.PartBorderColor.ToAndroid();
				_Paint.StrokeWidth = ele.SectionHeaderBorderWidth.ToPlatform().MaxIfNotZero(density);
				y = (float)rect.ToPlatform().Bottom - _Paint.StrokeWidth;
				canvas.DrawLine(0, y, this.ScrollX + this.Width, y, _Paint);

				#endregion

				#region Draw Cell

				parts = HVParts.Row;
				foreach (var indexPath in pair.Rows) {
					sw.Start("GetOrNew");
					bmp = _BitmapCache.GetOrNew(parts, indexPath, out wasHit);
					sw.Pop();
					if (wasHit == false) {
						sw.Start("Draw Cell");
						paint = dic[parts];
						rect = ele.ComputeBounds(parts, HVPane.Both, indexPath);
						if (paint != null && rect.IsEmpty == false) {
							using (var cv = new Canvas(bmp)) {
								cv.DrawColor(Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);
								paint.BindingContext = ele.RequestBindingContext(parts, indexPath);
								paint.Draw(cv, rect.Offset(0, -rect.Top));
								paint.BindingContext = null;
							}
						}
						sw.Pop();
					}
					sw.Start("DrawBitmap");
					// A row is drawn highlighted only when it is the focused path and the element
					// allows selection.
					bool focused = (_FocusedIndexPath == indexPath) && ele.CanSelection;
					rect = ele.ComputeBounds(parts, HVPane.Both, indexPath);
					this.DrawPartBackground(canvas, parts, rect.ToPlatform().ExpandToMax(this.Width, 0), focused, this._Paint);

					rect = ele.ComputeBounds(parts, HVPane.Left, indexPath);
					_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform());
					_rect1.SetRect(rect.ToPlatform().Offset(this.ScrollX, 0));
					canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);

					rect = ele.ComputeBounds(parts, HVPane.Right, indexPath);
					_rect0.SetRect(rect.Offset(0, -rect.Top).ToPlatform()).Inflate(this.ScrollX, 0, 0, 0);
					_rect1.SetRect(rect.ToPlatform()).Inflate(this.ScrollX, 0, 0, 0);
					canvas.DrawBitmap(bmp, _rect0, _rect1, _Paint);
					sw.Pop();

					_Paint.Color = ele.PartBorderColor.ToAndroid();
					_Paint.StrokeWidth = ele.RowBorderWidth.ToPlatform().MaxIfNotZero(density);
					y = (float)rect.ToPlatform().Bottom - _Paint.StrokeWidth;
					canvas.DrawLine(0, y, this.ScrollX + this.Width, y, _Paint);

				}

				#endregion
			}
			canvas.Restore();

			#region LeftPane Separator

			_Paint.Color = ele.PartBorderColor.ToAndroid();
			_Paint.StrokeWidth = ele.PaneBorderWidth.ToPlatform().MaxIfNotZero(density);
			// The pane separator is a vertical line at the left pane's right edge, shifted by
			// ScrollX so it stays fixed on screen.
			float x = ele.LeftPaneWidth.ToPlatform() + this.ScrollX;
			canvas.DrawLine(x, this.ScrollY, x, this.Height + this.ScrollY, _Paint);

			#endregion

			// Scroll bars are drawn last so they sit over all content.
			this.OnDrawScrollBars(canvas);

			sw.StopAll();
		}

		/// <summary>
		/// _rect0 and the style and color of the given paint are overwritten here, so callers set
		/// _rect0 for bitmap copies only after calling this.
		/// </summary>
		private void DrawPartBackground(Android.Graphics.Canvas canvas, HVParts part, Xamarin.Forms.Rectangle pf_Rect, bool isFocused, Paint paint) {
			var ele = this.Element;
			Xamarin.Forms.Color color;
			switch (part) {
				case HVParts.Header: color = ele.HeaderBackgroundColor; break;
				case HVParts.SectionHeader: color = ele.SectionHeaderBackgroundColor; break;
				case HVParts.Row: color = ele.RowBackgroundColor; break;
				case HVParts.Footer: color = ele.FooterBackgroundColor; break;
				// Only the four part kinds have a background color; any other value throws
				// NotSupportedException.
				default: throw new NotSupportedException();
			}
			if (isFocused) {
				// A focused row gets its background blended half way toward the platform accent
				// color.
				color = color.AlphaBlend(Xamarin.Forms.Color.Accent, 0.5);
			}
			paint.SetStyle(Paint.Style.FillAndStroke);
			paint.Color = color.ToAndroid();
			canvas.DrawRect(_rect0.SetRect(pf_Rect), paint);
		}

		#endregion

		#region IHVListViewRenderer

		/// <summary>
		/// Cached bitmaps are only marked for repaint here; the view itself is not invalidated. A
		/// null part discards every entry, and nothing happens before a cache exists.
		/// </summary>
		public void SetNeedsRedraw(HVParts? part, IEnumerable<HVIndexPath> indexPaths) {
			if (_BitmapCache == null) {
				return;
			}
			if (part.HasValue == false) {
				_BitmapCache.RecycleAll();
				return;
			}
			switch (part.Value) {
				case HVParts.Header:
				case HVParts.Footer:
					// Header and footer have one bitmap each, keyed by the empty index path.
					_BitmapCache.Recycle(part.Value, HVIndexPath.Empty);
					break;
				case HVParts.SectionHeader:
					foreach (var i in indexPaths) {
						// Each given path is reduced to its section, so any path inside a section
						// discards that section's header bitmap.
						_BitmapCache.Recycle(part.Value, HVIndexPath.FromSection(i.Section));
					}
					break;
				case HVParts.Row:
					foreach (var i in indexPaths) {
						_BitmapCache.Recycle(part.Value, i);
					}
					break;
			}
		}

		public void ClearCache() {
			// Clear is skipped when no cache exists yet, such as before the first Draw or after
			// detach.
			_BitmapCache?.Clear();
		}

		public void SuspendUpdate() {

		}

		public void ResumeUpdate() {

		}

		#endregion


	}
}
