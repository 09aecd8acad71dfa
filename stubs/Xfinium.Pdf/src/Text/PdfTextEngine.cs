// 代役 (stand-in): Xfinium.Pdf の PdfTextEngine。計測を PDFsharp の XGraphics に渡す。
using PdfSharp.Drawing;

namespace Xfinium.Pdf.Graphics.Text
{
    public static class PdfTextEngine
    {
        /// <summary>1 行の幅と行の高さ (ポイント)。</summary>
        public static PdfSize MeasureString(string text, PdfStandardFont font)
        {
            using (XGraphics gfx = XGraphics.CreateMeasureContext(new XSize(1, 1), XGraphicsUnit.Point, XPageDirection.Downwards))
            {
                return new PdfSize(gfx.MeasureString(text, font.Font).Width, font.Font.GetHeight());
            }
        }
    }
}
