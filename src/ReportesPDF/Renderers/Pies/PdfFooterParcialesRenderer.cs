/*
 * Draws the footer of a partial-grade sheet: a bold date label followed by a blank date line,
 * right-aligned together, and below them a signature line for the teacher. The footer is anchored
 * 2 cm above the bottom of the page, and y is not used.
 */
using PdfSharp.Drawing;
using System.Data;

namespace BuscaGrupos.ReportesPDF.Renderers.Pies
{
    public class PdfFooterParcialesRenderer
    {
        private const double ALTURA_TOTAL_CM = 2.0;
        private readonly XFont F11 = new XFont("Arial", 11);
        private readonly XFont F11b = new XFont("Arial", 11, XFontStyleEx.Bold);
        private readonly XPen PenLinea = new XPen(XColors.Black, 0.35);
        private readonly XStringFormat TopLeft = XStringFormats.TopLeft;

        private static double Cm(double cm) => (cm / 2.54) * 72;

        public double ObtenerAltura()
        {
            return Cm(ALTURA_TOTAL_CM);
        }

        public double Dibujar(XGraphics g, DataRow drEnc, double x, double y, double anchoTotal, double alturaPagina = 0)
        {
            double altura = Cm(ALTURA_TOTAL_CM);
            double altPag = alturaPagina > 0 ? alturaPagina : Cm(27.94);
            double yInicio = altPag - altura;
            double yActual = yInicio;
            double lineH = F11.GetHeight();
            double spacing = Cm(0.25);

            string dateLabel = "Fecha de Aplicación del Examen:";
            string datePlace = " San Luis Potosí S.L.P. a____ de ____________ de _______";
            double wDateLabel = g.MeasureString(dateLabel, F11b).Width;
            double wDatePlace = g.MeasureString(datePlace, F11).Width;
            
            double xFechaTotal = wDateLabel + wDatePlace;
            // The two pieces are measured separately, each with its own font, so the pair ends
            // exactly at the right edge, x + anchoTotal.
            double xFechaStart = x + anchoTotal - xFechaTotal;
            
            // DrawString with an XPoint places text on its baseline, so one line height is added
            // to keep the line inside the footer area.
            double yFechaBase = yInicio + lineH;

            g.DrawString(dateLabel, F11b, XBrushes.Black, new XPoint(xFechaStart, yFechaBase));
            g.DrawString(datePlace, F11, XBrushes.Black, new XPoint(xFechaStart + wDateLabel, yFechaBase));

            yActual += (lineH + spacing);

            string firmaLine = "FIRMA DEL PROFESOR: _____________________________";
            g.DrawString(firmaLine, F11, XBrushes.Black, new XRect(x, yActual, anchoTotal, lineH), TopLeft);
            yActual += lineH;

            // Returns the fixed 2 cm height rather than the space actually drawn.
            return altura;
        }
    }
}
