// 代役 (stand-in): Xfinium.Pdf の文字列の見た目と配置の指定。描画は PdfGraphics が PDFsharp に渡す。
namespace Xfinium.Pdf.Graphics
{
    public class PdfStringAppearanceOptions
    {
        public PdfStandardFont Font { get; set; }
        public PdfBrush Brush { get; set; }
    }

    /// <summary>文字列を置く枠と揃え方。</summary>
    public class PdfStringLayoutOptions
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public PdfStringHorizontalAlign HorizontalAlign { get; set; }
        public PdfStringVerticalAlign VerticalAlign { get; set; }
    }

    public enum PdfStringHorizontalAlign
    {
        Left,
        Center,
        Right
    }

    public enum PdfStringVerticalAlign
    {
        Top,
        Middle
    }
}
