/*
 * Makes PDFsharp draw every font request with Liberation Sans, reading the font files from the
 * system font folder and choosing the regular or bold face as asked.
 */
using System.IO;
using PdfSharp.Fonts;

namespace BuscaGrupos.ReportesPDF
{
    /// <summary>
    /// Resuelve "Arial" (única fuente de los reportes) con Liberation Sans, de métricas iguales.
    /// </summary>
    public class FuentesPdf : IFontResolver
    {
        private const string Carpeta = "/usr/share/fonts/truetype/liberation/";

        public static void Registrar()
        {
            // Sets the global resolver only once, so a resolver that is already set, by this class
            // or another, is kept.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FuentesPdf();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Family and italic are ignored: any family, italic or not, resolves to the upright
            // regular or bold face.
            return new FontResolverInfo(isBold ? "LiberationSans-Bold" : "LiberationSans-Regular");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Carpeta + faceName + ".ttf");
        }
    }
}
