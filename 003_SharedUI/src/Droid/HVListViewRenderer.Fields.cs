/*
 * Shared state for HVListViewRenderer: the gesture detector and fling scroller, the pressed row, a
 * scratch paint and rectangles reused by every draw, the part bitmap cache and the invalidate
 * subscription.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid {
	public partial class HVListViewRenderer {
		private GestureDetector _Detector;
		/// <summary>
		/// Empty means no row is highlighted; Draw compares each visible row against this.
		/// </summary>
		private HVIndexPath _FocusedIndexPath = HVIndexPath.Empty;

		private Scroller _Scroller;

		private Paint _Paint = new Paint();
		private readonly Rect _rect0 = new Rect();
		private readonly Rect _rect1 = new Rect();

		private BitmapCache<HVParts, HVIndexPath> _BitmapCache;
		private IDisposable _Observer;
	}
}
