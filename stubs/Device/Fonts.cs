// Stand-in for Android's system fonts as PDFsharp asks for them: "sans-serif" and "monospace" (regular or bold)
// are the DejaVu font files of this machine.
using System.IO;
using PdfSharp.Fonts;

namespace Stubs
{
    public class Fonts : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            => new FontResolverInfo((familyName == "monospace" ? "DejaVuSansMono" : "DejaVuSans") + (isBold ? "-Bold" : ""));

        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }
}
