// 代役 (stand-in): Xfinium.Pdf の色、ブラシ、ペン、パス、矩形、大きさ。PDFsharp の XColor / XSolidBrush / XPen / XGraphicsPath に渡す。
using PdfSharp.Drawing;

namespace Xfinium.Pdf.Graphics
{
    /// <summary>
    /// This stub offers only Black and no public constructor, whereas Xfinium.Pdf also builds
    /// colors from red, green and blue values.
    /// </summary>
    public class PdfRgbColor
    {
        internal readonly XColor Color;

        private PdfRgbColor(XColor color)
        {
            Color = color;
        }

        public static PdfRgbColor Black { get; } = new PdfRgbColor(XColors.Black);
    }

    public class PdfBrush
    {
        internal readonly XSolidBrush Brush;

        public PdfBrush(PdfRgbColor color)
        {
            Brush = new XSolidBrush(color.Color);
        }
    }

    public class PdfPen
    {
        internal readonly XPen Pen;

        public PdfPen(PdfRgbColor color, double width)
        {
            Pen = new XPen(color.Color, width);
        }
    }

    /// <summary>線と矩形からなるパス。</summary>
    public class PdfPath
    {
        internal readonly XGraphicsPath Path = new XGraphicsPath();
        private XPoint _current;

        public void AddRectangle(double x, double y, double width, double height)
        {
            Path.AddRectangle(x, y, width, height);
        }

        public void StartSubpath(double x, double y)
        {
            Path.StartFigure();
            _current = new XPoint(x, y);
        }

        public void AddLineTo(double x, double y)
        {
            Path.AddLine(_current.X, _current.Y, x, y);
            _current = new XPoint(x, y);
        }

        public void CloseSubpath()
        {
            Path.CloseFigure();
        }
    }

    /// <summary>左上の位置と幅・高さ (ポイント)。</summary>
    public class PdfVisualRectangle
    {
        public PdfVisualRectangle(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public class PdfSize
    {
        public PdfSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }
}
