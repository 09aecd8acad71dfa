/*
 * List cell for ShutchoRyohi rows: the ViewCell wraps a ShutchoRyohiCellView, and a static row
 * height is estimated from system font metrics. The cell view shares one DesignPaint per class,
 * built lazily from its XML design source and rebuilt when that source changes.
 */
using System;

using SharedUI;
using Xamarin.Forms;

namespace AccApp {
	public class ShutchoRyohiListCell : ViewCell {
		public ShutchoRyohiListCell() {
			base.View = new ShutchoRyohiCellView();
		}


		public static double CellHeight {
			get {
				// One Medium line measured on "W" and truncated to int; the Large value counts two
				// lines.
				int dateHeight = (int)SharedUI.Drawing.FontStyle.SystemFontOfSize(SharedUI.TormetoNamedSize.Medium).MeasureString("W").Height;
				int valueHeight = (int)(SharedUI.Drawing.FontStyle.SystemFontOfSize(SharedUI.TormetoNamedSize.Large).MeasureString("W").Height * 2);
				int ptHeight = (int)(SharedUI.Drawing.FontStyle.SystemFontOfSize(SharedUI.TormetoNamedSize.Small).MeasureString("W").Height);
				// With Medium 20, Large 24 and Small 16, the height is 20 + 48 + 16 + 20 = 104,
				// well above the 44 floor.
				var height = dateHeight + valueHeight + ptHeight + 20; // 20:余白

				return Math.Max(44, height);
			}
		}
	}

	public class ShutchoRyohiCellView : CommonCellView {
		// 表title色など 
		static string s_PaintSource = "A020ShutchoRyohiListCellDesign.xml";
		/// <summary>
		/// The new modifier hides the base PaintSource, so code reaching it through CommonCellView
		/// sees the base value.
		/// </summary>
		public static new string PaintSource {
			get { return s_PaintSource; }
			set {
				if (s_PaintSource != value) {
					s_PaintSource = value;
					// Reading Design creates the paint if needed, so afterwards the cached paint
					// matches the new source.
					if (Design != null) {
						Design = new SharedUI.Drawing.DesignPaint(s_PaintSource);
					}
				}
			}
		}

		// デザイン用ペイント
		static SharedUI.Drawing.DesignPaint s_DesignPaint;
		public static SharedUI.Drawing.DesignPaint Design {
			get {
				if (s_DesignPaint == null) {
					s_DesignPaint = new SharedUI.Drawing.DesignPaint(PaintSource);
				}
				return s_DesignPaint;
			}
			private set {
				if (s_DesignPaint != value) {
					s_DesignPaint = value;
				}
			}
		}

		public ShutchoRyohiCellView()
			: base() {
		}
	}
}
