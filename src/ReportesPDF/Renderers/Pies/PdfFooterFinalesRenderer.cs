/*
 * Draws the footer of a final-exam report: a date label, a date line to fill in by hand, the
 * teacher's name and abbreviation, and a signature caption. Its top is set from the page height
 * minus a fixed 3 cm, and y is not used.
 */
using System;
using PdfSharp.Drawing;
using System.Data;

namespace BuscaGrupos.ReportesPDF.Renderers.Pies
{
    public class PdfFooterFinalesRenderer
    {
        private const double ALTURA_TOTAL_CM = 3.0;
        private readonly XFont F11 = new XFont("Arial", 11);
        private readonly XFont F11b = new XFont("Arial", 11, XFontStyleEx.Bold);
        private readonly XStringFormat TopLeft = XStringFormats.TopLeft;
        private readonly XStringFormat RightFormat = new XStringFormat { Alignment = XStringAlignment.Far, LineAlignment = XLineAlignment.Near };

        private static double Cm(double cm) => (cm / 2.54) * 72;

        public double ObtenerAltura()
        {
            return Cm(ALTURA_TOTAL_CM);
        }

        public double Dibujar(XGraphics g, DataRow drEnc, double x, double y, double anchoTotal, double alturaPagina = 0)
        {
            double altura = Cm(ALTURA_TOTAL_CM);
            // A non-positive alturaPagina falls back to 27.94 cm, so the footer starts 3 cm above
            // the bottom edge of the page.
            double altPag = alturaPagina > 0 ? alturaPagina : Cm(27.94);
            double yInicio = altPag - altura;
            double yActual = yInicio;
            double lineH = F11.GetHeight();
            double spacing = Cm(0.25);

            string label = "Fecha de Aplicación del Examen:";
            string fullDateText = "San Luis Potosí S.L.P. a____ de ____________ de _______";
            double wFullDate = g.MeasureString(fullDateText, F11).Width;
            // The label starts at an absolute 12.30 cm from the page's left edge, not relative to
            // x. The date line below it is right-aligned within x to x + anchoTotal.
            double xFullDate = Cm(12.30);

            g.DrawString(label, F11, XBrushes.Black, new XRect(xFullDate, yActual, wFullDate, lineH), TopLeft);
            yActual += (lineH + spacing);

            g.DrawString(fullDateText, F11, XBrushes.Black, new XRect(x, yActual, anchoTotal, lineH), RightFormat);
            yActual += lineH;

            string nombre = Convert.ToString(drEnc["NombreProfesor"]);
            string abrev = Convert.ToString(drEnc["abreviaturaProfesor"]);
            string nombreLine = nombre + ", " + abrev;
            
            g.DrawString(nombreLine, F11, XBrushes.Black, new XRect(x, yActual, anchoTotal, lineH), TopLeft);
            yActual += (lineH + spacing);

            string firmaLine = "FIRMA(S) DE EL (LOS) PROFESOR(ES)";
            g.DrawString(firmaLine, F11, XBrushes.Black, new XRect(x, yActual, anchoTotal, lineH), TopLeft);
            yActual += lineH;

            // Returns four line heights plus two 0.25 cm gaps, whatever the text.
            return (yActual - yInicio);
        }
    }
}
