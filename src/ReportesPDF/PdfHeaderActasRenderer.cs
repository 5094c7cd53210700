/*
 * Draws the institutional header block of an exam record on a PDFsharp page and reports how much
 * vertical space it used. DibujarEncabezadoActas reads fields from one DataRow and builds each
 * text line. It measures each line with CalcularAlturaTexto, draws it with
 * DibujarMultilineaCentrado or DibujarMultilinea into a slot of that height, and moves a local
 * cursor down. Measuring and drawing both wrap through PartirLineas with the same font, the same
 * width and the same four-line cap, so the reserved height and the drawn lines stay in step.
 */
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.Data;

namespace BuscaGrupos.ReportesPDF
{
    public class PdfHeaderActasRenderer
    {
        private const double LOGO_WH = 2;
        /// <summary>
        /// Converts centimetres to PDF points at 72 points per inch and 2.54 cm per inch; for
        /// example 2.5 cm gives 2.5 / 2.54 * 72 ≈ 70.87 pt.
        /// </summary>
        private static double Cm(double cm) => cm / 2.54 * 72.0;
        private static double LogoPx => Cm(LOGO_WH);

        private readonly XFont F14b = new XFont("Arial", 14, XFontStyleEx.Bold);
        private readonly XFont F12b = new XFont("Arial", 12, XFontStyleEx.Bold);
        private readonly XFont F10 = new XFont("Arial", 10);
        private readonly XFont F11b = new XFont("Arial", 11, XFontStyleEx.Bold);
        private readonly XFont F11 = new XFont("Arial", 11);
        private readonly XFont F12 = new XFont("Arial", 12);
        private readonly XPen PenLinea = new XPen(XColors.Black, 0.35);

        /// <summary>
        /// Stacks six text slots downward from y: two centred titles, a 0.4 cm gap, then four
        /// left-aligned lines. Each slot is as tall as its wrapped text but never shorter than
        /// alturaFija. The method returns the total height used, not the new y, so a caller can add
        /// it to its own cursor.
        /// </summary>
        public double DibujarEncabezadoActas(
            XGraphics g,
            double x,
            double y,
            DataRow drEnc)
        {
            double _y = y;
            // The layout uses a fixed width of 19.5 cm (≈ 552.76 pt) whatever page it is drawn on,
            // and the centred titles use only the part to the right of the first 2.5 cm.
            double anchoUtil = Cm(19.5);
            double logoX = Cm(2.5);

            // --- CONSTANTES DE EXTREMO IZQUIERDO ---
            double ajusteXmaterias = Cm(0.0); // Ajuste X para las líneas de texto
            double alturaFija = Cm(0.45); // Altura mínima para una sola línea (renglón)

            // --- Textos INSTITUCIONALES (Centrados) ---
            var fontInsti = F10;
            var fontTitulo = new XFont("Arial", 11, XFontStyleEx.Bold); // Usamos 11 para los títulos de la facultad/examen

            // 1. Facultad - CENTRADO
            string facultad = Convert.ToString(drEnc["NombreFacultad"]);
            // 19.5 − 2.5 = 17 cm (≈ 481.89 pt) is both the measuring and the drawing width of the
            // titles, so their centre sits 1.25 cm right of the centre of the full 19.5 cm band.
            double anchoInstitucional = anchoUtil - logoX;

            // CalcularAlturaTexto se ejecuta para obtener la altura necesaria (hasta 4 renglones)
            double alturaFacultad = CalcularAlturaTexto(g, fontTitulo, facultad, anchoInstitucional - ajusteXmaterias);
            double currentHeightFacultad = Math.Max(alturaFija, alturaFacultad); // La altura es al menos alturaFija

            // Dibujar con la función Centrada
            DibujarMultilineaCentrado(g, facultad, fontTitulo, x + logoX, _y, anchoInstitucional, currentHeightFacultad);
            // The cursor advances by the slot height rather than by the drawn text, so the next
            // line clears the slot even when the text was shorter than alturaFija.
            _y += currentHeightFacultad;

            // 2. Acta del Examen - CENTRADO
            string acta = "Acta del Examen " + Convert.ToString(drEnc["DescripcionExamen"]);

            double alturaActa = CalcularAlturaTexto(g, fontTitulo, acta, anchoInstitucional - ajusteXmaterias);
            double currentHeightActa = Math.Max(alturaFija, alturaActa); // La altura es al menos alturaFija

            // Dibujar con la función Centrada
            DibujarMultilineaCentrado(g, acta, fontTitulo, x + logoX, _y, anchoInstitucional, currentHeightActa);
            // The 0.4 cm gap comes only after the second title and separates the centred block
            // from the left-aligned paragraph.
            _y += currentHeightActa + PdfTools.Cm(0.4);

            // --- Párrafo Efectuado a... ---
            // Alineados a la izquierda
            double leftX = x;
            double fw = anchoUtil;

            // A NULL date becomes an empty string, and so does a date that converts to whitespace;
            // both select the wording without a date, e.g. with 32 students the line reads
            // "Efectuado a 32 alumnos en la materia de".
            string fechaTxt = (drEnc["Fecha"] == DBNull.Value) ? "" : drEnc["Fecha"].ToString();
            string numAlumnos = drEnc["NumAlumnos"].ToString();

            string firstLine = string.IsNullOrWhiteSpace(fechaTxt)
                ? "Efectuado a " + numAlumnos + " alumnos en la materia de"
                : "Efectuado el " + fechaTxt + " a " + numAlumnos + " alumnos en la materia de";

            double alturaFirst = CalcularAlturaTexto(g, fontInsti, firstLine, fw - ajusteXmaterias);
            double currentHeightFirst = Math.Max(alturaFija, alturaFirst); // Usa Math.Max para mantener la consistencia visual

            DibujarMultilinea(g, firstLine, fontInsti, leftX + ajusteXmaterias, _y, fw - ajusteXmaterias, currentHeightFirst);
            _y += currentHeightFirst;

            // Subject name and key use the bold title font but are left-aligned; Convert.ToString
            // turns DBNull into empty text, so two null fields give " ()".
            string materiaLine = Convert.ToString(drEnc["NombreMateria"]) + " (" + Convert.ToString(drEnc["ClaveHabitat"]) + ")";

            double alturaMateria = CalcularAlturaTexto(g, fontTitulo, materiaLine, fw - ajusteXmaterias);
            double currentHeightMateria = Math.Max(alturaFija, alturaMateria); // Usa Math.Max para mantener la consistencia visual

            DibujarMultilinea(g, materiaLine, fontTitulo, leftX + ajusteXmaterias, _y, fw - ajusteXmaterias, currentHeightMateria);
            _y += currentHeightMateria;

            string grupoLine = "grupo " + Convert.ToString(drEnc["Grupo"]) + ", impartido " + Convert.ToString(drEnc["HorarioUnificado"]);

            double alturaGrupo = CalcularAlturaTexto(g, fontInsti, grupoLine, fw - ajusteXmaterias);
            double currentHeightGrupo = Math.Max(alturaFija, alturaGrupo); // Usa Math.Max para mantener la consistencia visual

            DibujarMultilinea(g, grupoLine, fontInsti, leftX + ajusteXmaterias, _y, fw - ajusteXmaterias, currentHeightGrupo);
            _y += currentHeightGrupo;

            string periodoLine = "Correspondiente al semestre: " + Convert.ToString(drEnc["DescripcionPeriodo"]) + " del ciclo escolar: " + Convert.ToString(drEnc["ClaveCicloEscolar"]);

            double alturaPeriodo = CalcularAlturaTexto(g, fontInsti, periodoLine, fw - ajusteXmaterias);
            double currentHeightPeriodo = Math.Max(alturaFija, alturaPeriodo); // Usa Math.Max para mantener la consistencia visual

            DibujarMultilinea(g, periodoLine, fontInsti, leftX + ajusteXmaterias, _y, fw - ajusteXmaterias, currentHeightPeriodo);
            _y += currentHeightPeriodo;

            return (_y - y);
        }

        // --- HELPERS INTERNOS ---

        // Función que calcula la altura necesaria para el texto (entre 1 y 4 líneas)
        private double CalcularAlturaTexto(XGraphics g, XFont f, string txt, double w)
        {
            // Empty text still reserves one line of the font height. Otherwise CRLF becomes LF,
            // each paragraph is wrapped by PartirLineas, and the line counts are summed, capped at
            // 4 and floored at 1. Example: paragraphs wrapping to 3 and 2 lines give 5, which is
            // cut to 4, so the result is 4 × f.GetHeight().
            if (string.IsNullOrEmpty(txt)) return f.GetHeight();
            txt = txt.Replace("\r\n", "\n");

            string[] paragraphs = txt.Split(new[] { '\n' });
            int totalLineas = 0;

            foreach (var p in paragraphs)
            {
                string paragraph = p ?? "";
                string[] wrapped = PartirLineas(g, f, paragraph, w);
                totalLineas += wrapped.Length;

                // Máximo 4 renglones
                if (totalLineas >= 4)
                {
                    totalLineas = 4;
                    break;
                }
            }

            if (totalLineas < 1) totalLineas = 1;
            return totalLineas * f.GetHeight();
        }

        // Función de DIBUJO que ALINEA A LA IZQUIERDA (Párrafos)
        private void DibujarMultilinea(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            if (string.IsNullOrEmpty(txt)) txt = "";
            txt = txt.Replace("\r\n", "\n");

            // The paragraphs are wrapped exactly as in CalcularAlturaTexto, so the number of lines
            // drawn matches the height reserved. The while loop below trims the list when a single
            // paragraph pushes it past four.
            string[] paragraphs = txt.Split(new[] { '\n' });
            var finalLines = new List<string>();

            foreach (var p in paragraphs)
            {
                string[] wrapped = PartirLineas(g, f, p, w);
                foreach (var line in wrapped) finalLines.Add(line);

                // Asegura máximo 4 líneas
                if (finalLines.Count >= 4) break;
            }

            while (finalLines.Count > 4) finalLines.RemoveAt(finalLines.Count - 1);

            double lineH = f.GetHeight();
            double blockH = lineH * finalLines.Count;
            // This centres the block vertically in the slot. With h = 12.76 pt (0.45 cm) and one
            // line of, say, 11.5 pt, drawing starts 0.63 pt below y. The callers pass an h of at
            // least the measured height, so the offset is not negative.
            double cy = y + (h - blockH) / 2.0; // Centrado vertical

            for (int i = 0; i < finalLines.Count; i++)
            {
                // Each line gets its own rectangle, one line tall and as wide as the slot;
                // PdfTools.CenterLeftFormat sets the alignment inside it.
                g.DrawString(
                    finalLines[i],
                    f,
                    XBrushes.Black,
                    new XRect(x, cy, w, lineH),
                    PdfTools.CenterLeftFormat // Usa el formato izquierdo
                );
                cy += lineH;
            }
        }

        // Función de DIBUJO que CENTRA (Títulos)
        private void DibujarMultilineaCentrado(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            // This has the same wrapping, four-line cap and vertical centring as
            // DibujarMultilinea. Only the string format differs: here each line is centred
            // horizontally within the band of width w that starts at x.
            if (string.IsNullOrEmpty(txt)) txt = "";
            txt = txt.Replace("\r\n", "\n");

            string[] paragraphs = txt.Split(new[] { '\n' });
            var finalLines = new List<string>();

            foreach (var p in paragraphs)
            {
                string[] wrapped = PartirLineas(g, f, p, w);
                foreach (var line in wrapped) finalLines.Add(line);

                // Asegura máximo 4 líneas
                if (finalLines.Count >= 4) break;
            }

            while (finalLines.Count > 4) finalLines.RemoveAt(finalLines.Count - 1);

            double lineH = f.GetHeight();
            double blockH = lineH * finalLines.Count;
            double cy = y + (h - blockH) / 2.0; // Centrado vertical

            for (int i = 0; i < finalLines.Count; i++)
            {
                g.DrawString(
                    finalLines[i],
                    f,
                    XBrushes.Black,
                    new XRect(x, cy, w, lineH),
                    XStringFormats.Center // Usa el formato CENTRADO
                );
                cy += lineH;
            }
        }

        /// <summary>
        /// Greedy word wrap on single spaces, measured with the real font. An empty string yields
        /// one empty line, so a blank paragraph still counts as a line, and text that already fits
        /// is returned unchanged. A word that would overflow closes the current line and starts a
        /// new one; a single word wider than w is kept whole. Example: in "uno dos tres", where
        /// only "uno dos" fits, the result is ["uno dos", "tres"]. At most four lines are returned,
        /// and any later words are dropped.
        /// </summary>
        private string[] PartirLineas(XGraphics g, XFont f, string linea, double w)
        {
            if (string.IsNullOrEmpty(linea)) return new[] { "" };
            if (g.MeasureString(linea, f).Width <= w) return new[] { linea };

            var words = linea.Split(' ');
            var lines = new List<string>();
            string current = "";

            for (int k = 0; k < words.Length; k++)
            {
                string w2 = words[k];
                string test = (current.Length == 0) ? w2 : (current + " " + w2);

                if (g.MeasureString(test, f).Width > w)
                {
                    if (current.Length > 0) lines.Add(current);
                    current = w2;
                    // Revisa el límite de 4 líneas aquí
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

        /// <summary>
        /// Forwards to DibujarEncabezadoActas in that method's argument order and returns the
        /// height it consumed.
        /// </summary>
        public double Dibujar(XGraphics g, DataRow enc, double x, double y, double anchoUtil)
        {
            return DibujarEncabezadoActas(g, x, y, enc);
        }
    }
}
