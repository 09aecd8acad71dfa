// 代役 (stand-in): Xfinium.Pdf の文書とページ。PDFsharp の PdfDocument / PdfPage に渡す。
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using Xfinium.Pdf.Graphics;

namespace Xfinium.Pdf
{
    /// <summary>PDF 文書。PDFsharp の PdfDocument を包む。</summary>
    public class PdfFixedDocument
    {
        private readonly PdfSharp.Pdf.PdfDocument _document = new PdfSharp.Pdf.PdfDocument();

        public PdfFixedDocument()
        {
            Pages = new PdfPageCollection(_document);
        }

        public PdfPageCollection Pages { get; }

        /// <summary>
        /// This property is write-only and only Title reaches the PDF. Xfinium.Pdf's document
        /// information can be read back and carries further fields such as Author.
        /// </summary>
        public PdfDocumentInformation DocumentInformation
        {
            set { _document.Info.Title = value.Title; }
        }

        /// <summary>描画を閉じてから stream に書く。stream は呼び出し元が閉じる。</summary>
        public void Save(Stream stream)
        {
            foreach (PdfPage page in Pages.Items)
            {
                page.CloseGraphics();
            }
            _document.Save(stream, false);
        }
    }

    public class PdfDocumentInformation
    {
        public string Title { get; set; }
    }

    public class PdfPageCollection
    {
        private readonly PdfSharp.Pdf.PdfDocument _document;

        internal readonly List<PdfPage> Items = new List<PdfPage>();

        internal PdfPageCollection(PdfSharp.Pdf.PdfDocument document)
        {
            _document = document;
        }

        public PdfPage Add()
        {
            PdfPage page = new PdfPage(_document.AddPage());
            Items.Add(page);
            return page;
        }
    }

    /// <summary>ページ。大きさはポイント、原点は左上で y は下向き。</summary>
    public class PdfPage
    {
        private readonly PdfSharp.Pdf.PdfPage _page;
        private PdfGraphics _graphics;

        internal PdfPage(PdfSharp.Pdf.PdfPage page)
        {
            _page = page;
        }

        public double Width
        {
            get { return _page.Width.Point; }
            set { _page.Width = XUnit.FromPoint(value); }
        }

        public double Height
        {
            get { return _page.Height.Point; }
            set { _page.Height = XUnit.FromPoint(value); }
        }

        public PdfGraphics Graphics
        {
            get
            {
                if (_graphics == null)
                {
                    _graphics = new PdfGraphics(XGraphics.FromPdfPage(_page));
                }
                return _graphics;
            }
        }

        internal void CloseGraphics()
        {
            _graphics?.Gfx.Dispose();
            _graphics = null;
        }
    }
}
