/*
 * Draws the signature footer of a grade record at a fixed position near the bottom of a Letter
 * page, regardless of the y passed in. Dibujar stacks, from top to bottom: a rule, the Damos Fe
 * caption, two side-by-side columns holding the authority's position and El Profesor, signature
 * lines, and the two names. Each pair of texts is measured with CalcularAlturaTexto so both
 * columns share one height. The pairs are then drawn by the centered helpers, which wrap words
 * through PartirLineas and keep at most four lines.
 */
using System;
using PdfSharp.Drawing;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace BuscaGrupos.ReportesPDF.Renderers.Pies
{
    public class PdfFooterActasRenderer
    {
        private const double ALTURA_TOTAL_CM = 3.2;
        private const double MARGEN_LIBRE_INFERIOR_CM = 2.2;
        private const double SEP_LINEA_A_DAMOSFE_CM = 0.12;
        private const double ESPACIO_POST_DAMOSFE_CM = 0.1;
        private const double SEP_POST_CARGOS_CM = 0.25;
        private const double ESPACIO_FIRMAS_CM = 0.35;
        private const double SEP_LINEA_FIRMA_A_NOMBRES_CM = 0.25;
        private const double OFFSET_VISUAL_FOOTER_CM = 2.00;

        private readonly XFont F10 = new XFont("Arial", 10);
        private readonly XFont F11 = new XFont("Arial", 11);
        private readonly XFont F11b = new XFont("Arial", 11, XFontStyleEx.Bold);
        private readonly XPen PenLinea = new XPen(XColors.Black, 0.35);
        private readonly XStringFormat TopCenter = new XStringFormat { Alignment = XStringAlignment.Center, LineAlignment = XLineAlignment.Near };

        /// <summary>
        /// Converts centimeters to PDF points at 72 points per inch and 2.54 cm per inch; for
        /// example, 2.54 cm becomes 72 pt.
        /// </summary>
        private static double Cm(double cm) => (cm / 2.54) * 72;

        /// <summary>
        /// Returns the fixed 3.2 cm nominal height, not the height Dibujar actually uses, which
        /// depends on how the texts wrap.
        /// </summary>
        public double ObtenerAltura()
        {
            return Cm(ALTURA_TOTAL_CM);
        }

        public double Dibujar(XGraphics g, DataRow drEnc, double x, double y, double anchoTotal)
        {
            double altura = Cm(ALTURA_TOTAL_CM);
            // The top is anchored to the page, not to y. 27.94 cm (US Letter height) minus the 2
            // cm offset and the 3.2 cm nominal height puts it at 22.74 cm, about 644.6 pt from the
            // top.
            double yInicio = Cm(27.94) - Cm(OFFSET_VISUAL_FOOTER_CM) - altura;
            double yActual = yInicio;
            double hBase = F11.GetHeight();
            double postSep = Cm(ESPACIO_POST_DAMOSFE_CM);

            g.DrawLine(PenLinea, x, yActual, x + anchoTotal, yActual);
            yActual += Cm(SEP_LINEA_A_DAMOSFE_CM);
            g.DrawString("Damos Fe", F11b, XBrushes.Black, new XRect(x, yActual, anchoTotal, hBase), XStringFormats.TopCenter);
            yActual += hBase + postSep;

            // Column layout as fractions of anchoTotal: a 3% left margin, 44% for the authority, a
            // 6% gap and 44% for the teacher, leaving 3% on the right. The teacher column
            // therefore starts at 53%.
            double colAut = anchoTotal * 0.03;
            double wAut = anchoTotal * 0.44;
            double wMed = anchoTotal * 0.06;
            double wDocente = anchoTotal * 0.44;

            double xBase = x;
            double xAut = xBase + colAut;
            double xDoc = xAut + wAut + wMed;

            string txtAut = Convert.ToString(drEnc["CargoAutoridad"]);
            string txtDoc = "El Profesor";

            double altAut = CalcularAlturaTexto(g, F11, txtAut, wAut);
            double altDoc = CalcularAlturaTexto(g, F11, txtDoc, wDocente);
            // Both position texts are drawn in a block of the taller height so their lines sit
            // level. The shorter text is centered vertically within that block.
            double altoCargos = Math.Max(altAut, altDoc);

            DibujarMultilineaCentrado(g, txtAut, F11, xAut, yActual, wAut, altoCargos);
            DibujarMultilineaCentrado(g, txtDoc, F11, xDoc, yActual, wDocente, altoCargos);
            yActual += altoCargos + Cm(SEP_POST_CARGOS_CM);

            yActual += Cm(ESPACIO_FIRMAS_CM);
            // Signature lines are inset 0.5 cm from each side of their column.
            g.DrawLine(PenLinea, xAut + Cm(0.5), yActual, xAut + wAut - Cm(0.5), yActual);
            g.DrawLine(PenLinea, xDoc + Cm(0.5), yActual, xDoc + wDocente - Cm(0.5), yActual);
            yActual += Cm(SEP_LINEA_FIRMA_A_NOMBRES_CM);

            string txtNomAut = Convert.ToString(drEnc["NombreAutoridad"]);
            string rpeProfesor = Convert.ToString(drEnc["RpeProfesor"]);
            string nombreProfesor = Convert.ToString(drEnc["NombreProfesor"]);
            string abreviaturaProfesor = Convert.ToString(drEnc["AbreviaturaProfesor"]);
            // The teacher's line joins three fields in the form "rpe - name, abbreviation".
            string txtNomDoc = $"{rpeProfesor} - {nombreProfesor}, {abreviaturaProfesor}";

            double altNomAut = CalcularAlturaTexto(g, F10, txtNomAut, wAut);
            double altNomDoc = CalcularAlturaTexto(g, F10, txtNomDoc, wDocente);
            double altoNombres = Math.Max(altNomAut, altNomDoc);

            // Names are top-aligned so both start right under the signature lines, even when one
            // of them wraps more than the other.
            DibujarMultilineaCentradoTop(g, txtNomAut, F10, xAut, yActual, wAut, altoNombres);
            DibujarMultilineaCentradoTop(g, txtNomDoc, F10, xDoc, yActual, wDocente, altoNombres);
            yActual += altoNombres;

            // Returns the height drawn from yInicio downward, which varies with the wrapped text.
            return (yActual - yInicio);
        }

        private double CalcularAlturaTexto(XGraphics g, XFont f, string txt, double w)
        {
            // Empty text still counts as one line. Otherwise every hard line is wrapped and the
            // total is capped at 4; for example, two hard lines that wrap into 2 and 3 lines give
            // 4 times the font height, not 5.
            if (string.IsNullOrEmpty(txt)) return f.GetHeight();
            txt = txt.Replace("\r\n", "\n");
            var hardLines = txt.Split('\n');
            int contadorTotalLineas = 0;

            foreach (var hl in hardLines)
            {
                string hardLine = hl ?? "";
                var wrappedLines = PartirLineas(g, f, hardLine, w);
                contadorTotalLineas += wrappedLines.Length;
                if (contadorTotalLineas >= 4) { contadorTotalLineas = 4; break; }
            }
            if (contadorTotalLineas < 1) contadorTotalLineas = 1;
            return contadorTotalLineas * f.GetHeight();
        }

        private void DibujarMultilineaCentrado(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            if (string.IsNullOrEmpty(txt)) txt = "";
            txt = txt.Replace("\r\n", "\n");
            var lineasFinales = new List<string>();
            var hardLines = txt.Split('\n');
            foreach (var hardLine in hardLines)
            {
                var parts = PartirLineas(g, f, hardLine, w);
                foreach (var p in parts) lineasFinales.Add(p);
                // Stops collecting once four lines exist, and the trim below drops any extras from
                // the last hard line, so this helper and CalcularAlturaTexto agree on the
                // four-line limit.
                if (lineasFinales.Count >= 4) break;
            }
            if (lineasFinales.Count > 4) lineasFinales.RemoveRange(4, lineasFinales.Count - 4);

            double txtH = f.GetHeight();
            double blockH = txtH * lineasFinales.Count;
            // Centers the block within h. When this column has fewer lines than the other, the
            // offset is positive.
            double curY = y + (h - blockH) / 2; 

            foreach (var lin in lineasFinales)
            {
                g.DrawString(lin, f, XBrushes.Black, new XRect(x, curY, w, txtH), XStringFormats.Center);
                curY += txtH;
            }
        }

        private void DibujarMultilineaCentradoTop(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            if (string.IsNullOrEmpty(txt)) txt = "";
            txt = txt.Replace("\r\n", "\n");
            var lineasFinales = new List<string>();
            var hardLines = txt.Split('\n');
            foreach (var hardLine in hardLines)
            {
                var parts = PartirLineas(g, f, hardLine, w);
                foreach (var p in parts) lineasFinales.Add(p);
                if (lineasFinales.Count >= 4) break;
            }
            if (lineasFinales.Count > 4) lineasFinales.RemoveRange(4, lineasFinales.Count - 4);

            double txtH = f.GetHeight();
            double curY = y;
            foreach (var lin in lineasFinales)
            {
                g.DrawString(lin, f, XBrushes.Black, new XRect(x, curY, w, txtH), XStringFormats.TopCenter);
                curY += txtH;
            }
        }

        /// <summary>
        /// Greedy word wrap on spaces. A line that fits is returned whole; otherwise words are
        /// added while the measured width stays within w. A single word wider than w is kept intact
        /// on its own line. Empty input yields one empty line, so blank hard lines still take up
        /// height.
        /// </summary>
        private string[] PartirLineas(XGraphics g, XFont f, string linea, double w)
        {
            if (string.IsNullOrEmpty(linea)) return new[] { "" };
            if (g.MeasureString(linea, f).Width <= w) return new[] { linea };

            string[] words = linea.Split(' ');
            List<string> lines = new List<string>();
            string current = "";

            foreach (var word in words)
            {
                string test = (current.Length == 0) ? word : current + " " + word;
                if (g.MeasureString(test, f).Width > w)
                {
                    if (current.Length > 0) lines.Add(current);
                    current = word;
                    // Once four lines are full, the remaining words are discarded, and the pending
                    // current line is not added below.
                    if (lines.Count >= 4) break;
                }
                else
                {
                    current = test;
                }
            }

            if (lines.Count < 4 && current.Length > 0) lines.Add(current);
            while (lines.Count > 4) lines.RemoveAt(lines.Count - 1);
            return lines.ToArray();
        }
    }
}
