/*
 * A list cell for the suspense-payment picker. It shows a KaribaraikinRefCellView and exposes a
 * shared row height computed once from font metrics.
 */
using AccLib;

using TORMETO.CloudLib;
using SharedUI;
using SharedUI.Drawing;
using Xamarin.Forms;

namespace AccApp
{
    public class KaribaraikinRefCell : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// 0 means not yet measured. The first read of RowHeight computes the value and caches it.
        /// </summary>
        private static double s_RowHeight = 0;
        public static double RowHeight
        {
            get
            {
                if (s_RowHeight == 0)
                {

                    var fontName = FontStyle.BoldSystemFontOfSize(TormetoNamedSize.Small);
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
                    // Measures one "W" in the small bold system font, in points, to get a line
                    // height.
                    double fontNameHeight = fontName.MeasureString("W", GraphicsUnit.Point).Height;
#pragma warning restore CS0618 // 型またはメンバーが旧型式です

                    var title2 = FontStyle.BoldSystemFontOfSize(TormetoNamedSize.Medium);
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
                    double title2Height = title2.MeasureString("W", GraphicsUnit.Point).Height;
#pragma warning restore CS0618 // 型またはメンバーが旧型式です

                    // The row height is a 16-point margin plus one small and one medium bold line.
                    s_RowHeight = 16 //上下マージン
                        + fontNameHeight
                        + title2Height
                        ;
                }

                return s_RowHeight;
            }
        }

        public KaribaraikinRefCell()
        {
            // The cell's layout comes entirely from this view.
            View = new KaribaraikinRefCellView();
        }
    }
}
