// 代役 (stand-in): Xfinium.Pdf のフォントと文字列の計測。PDFsharp の XFont に渡し、MS P ゴシックを IPA P ゴシック (fonts-ipafont) で埋め込む。
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Xfinium.Pdf.Graphics
{
    public enum PdfStandardFontFace
    {
        MSPGothic
    }

    public class PdfStandardFont
    {
        internal readonly XFont Font;

        static PdfStandardFont()
        {
            GlobalFontSettings.FontResolver = new IpaFontResolver();
        }

        public PdfStandardFont(PdfStandardFontFace face, double size)
        {
            // The face argument is ignored here and every font is MS PGothic, whereas Xfinium.Pdf
            // uses the face passed.
            Font = new XFont(IpaFontResolver.MSPGothic, size);
        }
    }

    /// <summary>コードが求めるフォント名を Debian の IPA フォントのファイルに結び付ける。</summary>
    internal class IpaFontResolver : IFontResolver
    {
        internal const string MSPGothic = "MS PGothic";

        private const string MSPGothicFile = "/usr/share/fonts/opentype/ipafont-gothic/ipagp.ttf";

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return familyName == MSPGothic ? new FontResolverInfo(MSPGothicFile) : null;
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}
