using PdfSharp.Fonts;
using System.IO;

namespace CALRORIX
{
    /// <summary>
    /// PDFsharp finds no font on Linux by itself: every family the report asks for ("Calibri") is
    /// served by its metric twin Carlito from the fonts-crosextra-carlito package.
    /// </summary>
    public class CarlitoFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "Carlito-Bold" : "Carlito-Regular");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes("/usr/share/fonts/truetype/crosextra/" + faceName + ".ttf");
        }
    }
}
