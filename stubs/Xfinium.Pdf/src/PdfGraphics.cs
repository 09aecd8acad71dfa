// 代役 (stand-in): Xfinium.Pdf の PdfGraphics。PDFsharp の XGraphics に渡す。
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace Xfinium.Pdf.Graphics
{
    /// <summary>ページへの描画。</summary>
    public class PdfGraphics
    {
        internal readonly XGraphics Gfx;

        internal PdfGraphics(XGraphics gfx)
        {
            Gfx = gfx;
        }

        /// <summary>1 行を rect の左上に描く。</summary>
        public void DrawString(string text, PdfStandardFont font, PdfBrush brush, PdfVisualRectangle rect)
        {
            Gfx.DrawString(text, font.Font, brush.Brush,
                           new XRect(rect.Left, rect.Top, rect.Width, rect.Height), XStringFormats.TopLeft);
        }

        /// <summary>枠 (X, Y, Width, Height) の中に、幅で文字ごとに折り返し、高さに入る行だけを揃えて描く。</summary>
        public void DrawString(string text, PdfStringAppearanceOptions appearance, PdfStringLayoutOptions layout)
        {
            if (text == null)
            {
                return;
            }

            XFont font = appearance.Font.Font;
            double lineHeight = font.GetHeight();
            List<string> lines = Wrap(text, font, layout.Width);
            int count = System.Math.Min(lines.Count, (int)(layout.Height / lineHeight));

            double y = layout.Y;
            if (layout.VerticalAlign == PdfStringVerticalAlign.Middle)
            {
                y += (layout.Height - count * lineHeight) / 2;
            }

            XStringFormat format = layout.HorizontalAlign == PdfStringHorizontalAlign.Center ? XStringFormats.TopCenter
                                 : layout.HorizontalAlign == PdfStringHorizontalAlign.Right ? XStringFormats.TopRight
                                 : XStringFormats.TopLeft;
            for (int i = 0; i < count; i++)
            {
                Gfx.DrawString(lines[i], font, appearance.Brush.Brush,
                               new XRect(layout.X, y + i * lineHeight, layout.Width, lineHeight), format);
            }
        }

        /// <summary>改行で分け、幅を超える前で文字ごとに折り返す (日本語は単語の区切りを持たない)。</summary>
        private List<string> Wrap(string text, XFont font, double width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                int start = 0;
                for (int end = 1; end <= paragraph.Length; end++)
                {
                    if (end - start > 1
                        && Gfx.MeasureString(paragraph.Substring(start, end - start), font).Width > width)
                    {
                        lines.Add(paragraph.Substring(start, end - 1 - start));
                        start = end - 1;
                    }
                }
                lines.Add(paragraph.Substring(start));
            }
            return lines;
        }

        /// <summary>path の線を pen で引く (塗りなし)。</summary>
        public void DrawPath(PdfPen pen, PdfPath path)
        {
            Gfx.DrawPath(pen.Pen, path.Path);
        }
    }
}
