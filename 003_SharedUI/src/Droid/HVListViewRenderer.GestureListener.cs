/*
 * Turns raw gestures into scrolling for HVListViewRenderer. Down and single-tap events go to the
 * renderer's own OnDown and OnSingleTapUp. Scroll drags move the view directly with ScrollTo.
 * Flings hand a velocity to the shared Scroller, which the renderer's ComputeScroll then plays out
 * frame by frame. Both scroll paths clamp to the same maximum, range minus extent, that the
 * renderer reports for its scrollbars.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SharedUI.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
namespace SharedUI.Droid {
	public partial class HVListViewRenderer {
		private class HVGestureListener : GestureDetector.SimpleOnGestureListener {
			public HVGestureListener(HVListViewRenderer renderer) {
				this.Renderer = renderer;
			}

			private HVListViewRenderer Renderer { get; set; }

			public override bool OnDown(MotionEvent e) {
				var r = this.Renderer;
				// A new touch stops any fling still running, so the content halts under the finger
				// before hit-testing.
				r._Scroller.ForceFinished(true);
				r.OnDown(e);
				return base.OnDown(e);
			}

			public override bool OnSingleTapUp(MotionEvent e) {
				this.Renderer.OnSingleTapUp(e);
				return base.OnSingleTapUp(e);
			}
			public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) {
				var r = this.Renderer;
				// Without diagonal scrolling only the dominant axis moves: distanceX 5 and
				// distanceY -12 give a vertical-only scroll, and equal magnitudes cancel both
				// axes.
				if (r.AllowDiagonalScroll == false) {
					if (Math.Abs(distanceX) > Math.Abs(distanceY)) {
						distanceY = 0;
					} else if (Math.Abs(distanceX) < Math.Abs(distanceY)) {
						distanceX = 0;
					} else {
						distanceX = distanceY = 0;
					}
				}

				var scroller = r._Scroller;
				int hRange = r.ComputeHorizontalScrollRange();
				int hExtent = r.ComputeHorizontalScrollExtent();
				int vRange = r.ComputeVerticalScrollRange();
				int vExtent = r.ComputeVerticalScrollExtent();
				int scrollX = r.ScrollX;
				int scrollY = r.ScrollY;
				int newX = (int)(scrollX + distanceX);
				int newY = (int)(scrollY + distanceY);
				// Example: hRange 1000, hExtent 300, scrollX 690, distanceX 20 gives 710, clamped
				// to 700; a negative result is clamped to 0.
				newX = Math.Max(0, Math.Min(hRange - hExtent, newX));
				newY = Math.Max(0, Math.Min(vRange - vExtent, newY));

				scroller.ForceFinished(true);
				r.ScrollTo(newX, newY);
				r.AwakenScrollBars();
				return true;
			}

			public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) {
				var r = this.Renderer;
				if (r.AllowDiagonalScroll == false) {
					if (Math.Abs(velocityX) > Math.Abs(velocityY)) {
						velocityY = 0;
					} else if (Math.Abs(velocityX) < Math.Abs(velocityY)) {
						velocityX = 0;
					} else {
						velocityX = velocityY = 0;
					}
				}

				var scroller = r._Scroller;

				int hRange = r.ComputeHorizontalScrollRange();
				int hExtent = r.ComputeHorizontalScrollExtent();
				int vRange = r.ComputeVerticalScrollRange();
				int vExtent = r.ComputeVerticalScrollExtent();

				int scrollX = r.ScrollX;
				int scrollY = r.ScrollY;

				scroller.ForceFinished(true);

				// Velocities are negated because a finger moving right or down should decrease the
				// scroll offset. Bounds are 0 to range minus extent on each axis.
				scroller.Fling(scrollX, scrollY, (int)-velocityX, (int)-velocityY, 0, hRange - hExtent, 0, vRange - vExtent);

				return true;

			}

		}
	}

}
