/*
 * Draws the page header for final-exam class lists with PdfSharp and reports how much vertical
 * space it used. Dibujar only reorders its arguments into DibujarEncabezadoFinales. That method
 * walks a single y cursor down the page: two 2 cm logos at the corners, then three centred title
 * lines, then two bordered tables. In each table a grey label row is followed by a data row sized
 * by CalcularAlturaTexto. The helpers that measure a cell and the ones that later draw it both use
 * PartirLineas, so measured and drawn text share the same wrapping and the same four-line cap. The
 * fonts and pen are per-instance fields reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PdfSharp.Drawing;
using BuscaGrupos.ReportesPDF;

namespace BuscaGrupos.ReportesPDF.Renderers.Encabezados
{
    public class PdfHeaderFinalesRenderer
    {
        private const double LOGO_WH = 2.0;                      // 2 cm
        /// <summary>
        /// Converts centimetres to PDF points (72 per inch, 2.54 cm per inch); e.g. Cm(2.0) = 2 /
        /// 2.54 * 72 ≈ 56.69 pt, the side of each square logo.
        /// </summary>
        private static double Cm(double cm) => (cm / 2.54) * 72.0;
        private static double LogoPx => Cm(LOGO_WH);

        /// <summary>
        /// Created once per renderer and shared by every call; F14b is used only for the institute
        /// title line.
        /// </summary>
        private readonly XFont F14b = new XFont("Arial", 14, XFontStyleEx.Bold);
        private readonly XFont F12b = new XFont("Arial", 12, XFontStyleEx.Bold);
        private readonly XFont F12 = new XFont("Arial", 12);

        /// <summary>
        /// A 0.35 pt black outline drawn over every table cell after its fill.
        /// </summary>
        private readonly XPen PenLinea = new XPen(XColors.Black, 0.35);

        /// <summary>
        /// Dibuja el encabezado de los listados FINALES (Ordinario, Extraordinario, Título).
        /// Usa:
        /// - DataRow enc  → Rs_Encabezado_ListaFinal
        /// - DataRow logo → fila de LogosFacultad
        /// Devuelve la altura total que ocupa el encabezado.
        /// </summary>
        public double DibujarEncabezadoFinales(
            XGraphics g,
            double x,
            double y,
            double ancho,
            DataRow drEnc,
            DataRow drLogo)
        {
            // Start of the cursor, kept so the method can return the height consumed rather than
            // the final position.
            double yIni = y;

            // The incoming ancho is replaced with a fixed 19.5 cm (≈552.8 pt). The table column
            // widths below add up to exactly this figure: 14.17 + 0.15 + 2.63 + 0.15 + 2.4.
            double width = Cm(19.5);
            ancho = width;

            // ---------------------------
            // 1. LOGOS
            // ---------------------------
            double yLogo = y;

            // A null logo is skipped, leaving its 2 cm corner blank; the text band keeps its
            // position either way.
            var imgJALVIVIO = ImagenCache.LogoJalvivio;
            if (imgJALVIVIO != null)
            {
                g.DrawImage(imgJALVIVIO, x, yLogo, LogoPx, LogoPx);
            }

            var imgFac = ImagenCache.ObtenerLogoFacultad(drLogo);
            if (imgFac != null)
            {
                // Its left edge sits one logo width in from the right edge of the 19.5 cm area.
                g.DrawImage(imgFac, x + ancho - LogoPx, yLogo, LogoPx, LogoPx);
            }

            // ---------------------------
            // 2. Textos centrales
            // ---------------------------
            double xTextoIni = x + LogoPx + Cm(0.4);
            // The text band spans the gap between the logos with 0.4 cm clearance on each side:
            // 19.5 - 2 - 2 - 0.8 = 14.7 cm.
            double wTexto = ancho - (LogoPx * 2.0) - Cm(0.8);

            // Title lines go through DibujarTextoCentrado, which does not wrap. The cursor moves
            // 0.7 + 1.0 + 1.0 = 2.7 cm over the three lines, which ends below the 2 cm logos.
            DibujarTextoCentrado(g, "INSTITUTO CENTRAL ACADÉMICO",
                                 F14b, xTextoIni, y, wTexto, Cm(0.7));
            y += Cm(0.7);

            // Convert.ToString turns a DBNull column into an empty string; a column name absent
            // from the row makes the DataRow indexer throw.
            string nomFac = Convert.ToString(drEnc["NombreFacultad"]);
            DibujarTextoCentrado(g, nomFac, F12b, xTextoIni, y, wTexto, Cm(1.0));
            y += Cm(1.0);

            string nomEx = Convert.ToString(drEnc["DescripcionExamen"]);
            DibujarTextoCentrado(g, nomEx, F12b, xTextoIni, y, wTexto, Cm(0.8));
            // Advances 1.0 cm although the line was drawn in a 0.8 cm box, leaving 0.2 cm before
            // the table.
            y += Cm(1.0);

            // ---------------------------
            // 3. Tabla 1 – Datos de clase
            // ---------------------------
            double espacio = Cm(0.15);

            // These widths with the two 0.15 cm gaps fill the 19.5 cm exactly; table 2 reuses
            // them.
            double wMat = Cm(14.17);
            double wClave = Cm(2.63);
            double wGrupo = Cm(2.4);
            double hH1 = Cm(0.7);

            double padIzqMat = Cm(0.15); // padding simple izquierda del texto

            // Textos de datos
            string matLines1 = Convert.ToString(drEnc["NombreMateria"]);
            string claveLines1 = Convert.ToString(drEnc["ClaveHabitat"]);
            string grupoLines1 = Convert.ToString(drEnc["Grupo"]);

            // Altura maxima para esta fila de datos
            double hD1_mat = CalcularAlturaTexto(g, F12, matLines1, wMat - padIzqMat);
            // Each height is measured against the same width the cell text is later drawn in, so
            // the row height matches the drawn lines.
            double hD1_clave = CalcularAlturaTexto(g, F12, claveLines1, wClave - padIzqMat);
            double hD1_grupo = CalcularAlturaTexto(g, F12, grupoLines1, wGrupo - padIzqMat);

            // The data row is never shorter than the 0.7 cm label row and grows to the tallest of
            // the three cells, each capped at four lines.
            double hD1 = Math.Max(hH1, Math.Max(hD1_mat, Math.Max(hD1_clave, hD1_grupo)));

            // === Encabezado tabla 1 ===

            // NombreMateria
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), x, y, wMat, hH1);
            // Each cell is filled first and then outlined, so the border stays visible on top of
            // the grey fill.
            g.DrawRectangle(PenLinea, x, y, wMat, hH1);
            g.DrawString(
                "Nombre de la materia:",
                F12,
                XBrushes.Black,
                new XRect(x + padIzqMat, y, wMat - padIzqMat, hH1),
                PdfTools.CenterLeftFormat
            );

            // ClaveHabitat
            double xClave = x + wMat + espacio;
            // The Clave and Grupo labels are centred over the full cell width with no left
            // padding, unlike the left-aligned materia label.
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xClave, y, wClave, hH1);
            g.DrawRectangle(PenLinea, xClave, y, wClave, hH1);
            g.DrawString(
                "Clave Mat.",
                F12,
                XBrushes.Black,
                new XRect(xClave, y, wClave, hH1),
                XStringFormats.Center
            );

            // Grupo
            double xGrupo = xClave + wClave + espacio;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xGrupo, y, wGrupo, hH1);
            g.DrawRectangle(PenLinea, xGrupo, y, wGrupo, hH1);
            g.DrawString(
                "Grupo",
                F12,
                XBrushes.Black,
                new XRect(xGrupo, y, wGrupo, hH1),
                XStringFormats.Center
            );

            // === Datos tabla1 ===
            y += hH1;

            // NombreMateria (multilínea con wrapping)
            g.DrawRectangle(XBrushes.White, x, y, wMat, hD1);
            g.DrawRectangle(PenLinea, x, y, wMat, hD1);
            // The materia text is left-aligned and vertically centred within hD1; the two narrow
            // columns use the centred variant.
            DibujarMultilinea(g, matLines1, F12,
                              x + padIzqMat, y,
                              wMat - padIzqMat, hD1);

            // ClaveHabitat (multilínea centrado)
            g.DrawRectangle(XBrushes.White, xClave, y, wClave, hD1);
            g.DrawRectangle(PenLinea, xClave, y, wClave, hD1);
            DibujarMultilineaCentrado(g, claveLines1, F12, xClave, y, wClave, hD1);

            // Grupo
            g.DrawRectangle(XBrushes.White, xGrupo, y, wGrupo, hD1);
            g.DrawRectangle(PenLinea, xGrupo, y, wGrupo, hD1);
            DibujarMultilineaCentrado(g, grupoLines1, F12, xGrupo, y, wGrupo, hD1);

            y += hD1;

            // A 0.15 cm gap between the two tables, matching the gap between columns.
            y += Cm(0.15);

            // ---------------------------
            // 4. Tabla 2 – Profesor y Ciclo Escolar
            // ---------------------------
            double hH2 = Cm(0.7);

            // Table 2 lines up with table 1. The professor column takes the materia width, and the
            // cycle column spans Clave, its gap and Grupo: 2.63 + 0.15 + 2.4 = 5.18 cm.
            double wProf = wMat;
            double wCiclo = wClave + espacio + wGrupo;

            double padIzqProf = Cm(0.15);

            // Builds "name, abbreviation"; with both columns empty this still yields ", ".
            string prof = Convert.ToString(drEnc["NombreProfesor"]) + ", " +
                          Convert.ToString(drEnc["AbreviaturaProfesor"]);
            // The cycle key is shown in the grey label row of the second column, and the period
            // description goes in its data row.
            string ciclo = "Ciclo Escolar: " + Convert.ToString(drEnc["ClaveCicloEscolar"]);
            string periodo = Convert.ToString(drEnc["DescripcionPeriodo"]);

            double hD2_prof = CalcularAlturaTexto(g, F12, prof, wProf - padIzqProf);
            double hD2_per = CalcularAlturaTexto(g, F12, periodo, wCiclo - padIzqProf);
            // Same sizing rule as hD1, applied to the two data cells.
            double hD2 = Math.Max(hH2, Math.Max(hD2_prof, hD2_per));

            // === Encabezado tabla2 ===

            // Nombre del Profesor
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), x, y, wProf, hH2);
            g.DrawRectangle(PenLinea, x, y, wProf, hH2);
            g.DrawString(
                "Nombre del Profesor:",
                F12,
                XBrushes.Black,
                new XRect(x + padIzqProf, y, wProf - padIzqProf, hH2),
                PdfTools.CenterLeftFormat
            );

            // Ciclo Escolar:
            double xCiclo = x + wProf + espacio;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xCiclo, y, wCiclo, hH2);
            g.DrawRectangle(PenLinea, xCiclo, y, wCiclo, hH2);
            g.DrawString(
                ciclo,
                F12,
                XBrushes.Black,
                new XRect(xCiclo, y, wCiclo, hH2),
                XStringFormats.Center
            );

            // === Datos tabla2 ===
            y += hH2;

            g.DrawRectangle(XBrushes.White, x, y, wProf, hD2);
            g.DrawRectangle(PenLinea, x, y, wProf, hD2);
            DibujarMultilinea(g, prof, F12,
                              x + padIzqProf, y,
                              wProf - padIzqProf, hD2);

            g.DrawRectangle(XBrushes.White, xCiclo, y, wCiclo, hD2);
            g.DrawRectangle(PenLinea, xCiclo, y, wCiclo, hD2);
            DibujarMultilineaCentrado(g, periodo, F12, xCiclo, y, wCiclo, hD2);

            y += hD2;

            // Height consumed; with every cell on one line it is 2.7 + 0.7 + 0.7 + 0.15 + 0.7 +
            // 0.7 = 5.65 cm ≈ 160.2 pt.
            return (y - yIni);
        }

        /// <summary>
        /// Punto de entrada usado por el factory.
        /// Mantiene la misma firma que en PdfHeaderParcialesRenderer:
        /// (XGraphics G, DataRow enc, DataRow logo, X, Y, AnchoUtil)
        /// </summary>
        public double Dibujar(
            XGraphics g,
            DataRow enc,
            DataRow logo,
            double x,
            double y,
            double anchoUtil)
        {
            // Only reorders the arguments; anchoUtil arrives as ancho and is replaced there by the
            // fixed width.
            return DibujarEncabezadoFinales(g, x, y, anchoUtil, enc, logo);
        }

        // ====================================================
        // 5. Helpers de texto
        // ====================================================

        private double CalcularAlturaTexto(XGraphics g, XFont f, string txt, double w)
        {
            // Null or empty text still reserves one line of the font's height.
            if (string.IsNullOrEmpty(txt)) return f.GetHeight();

            // Normalises Windows line breaks so each paragraph can be split on \n alone.
            txt = txt.Replace("\r\n", "\n");
            var parrafos = txt.Split('\n');
            int lineas = 0;

            foreach (var p in parrafos)
            {
                string p2 = p ?? "";
                var lines = PartirLineas(g, f, p2, w);
                lineas += lines.Length;
                // Stops at four lines, the same cap the drawing helpers apply; e.g. paragraphs
                // wrapping to 3 and 2 lines count as 4, not 5.
                if (lineas >= 4)
                {
                    lineas = 4;
                    break;
                }
            }

            // Guarantees at least one line of height.
            if (lineas < 1) lineas = 1;
            return lineas * f.GetHeight();
        }

        /// <summary>
        /// Wraps each paragraph with PartirLineas and keeps the first four lines. It draws them
        /// left-aligned as a block vertically centred in the h-high box.
        /// </summary>
        private void DibujarMultilinea(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            if (string.IsNullOrEmpty(txt)) txt = "";
            txt = txt.Replace("\r\n", "\n");

            var parrafos = txt.Split('\n');
            var resultado = new List<string>();

            foreach (var p in parrafos)
            {
                string p2 = p ?? "";
                var lines = PartirLineas(g, f, p2, w);
                foreach (var l in lines)
                    resultado.Add(l);

                // Stops reading paragraphs once four lines are collected; the last paragraph can
                // push the count past four, which the loop below trims.
                if (resultado.Count >= 4)
                    break;
            }

            while (resultado.Count > 4)
                resultado.RemoveAt(resultado.Count - 1);

            double altoLinea = f.GetHeight();
            double altoTotal = altoLinea * resultado.Count;
            // Centres the block vertically; e.g. with h = 40 and two lines of 14, the block is 28
            // high and starts at y + 6.
            double ySuperior = y + (h - altoTotal) / 2.0;

            for (int i = 0; i < resultado.Count; i++)
            {
                g.DrawString(
                    resultado[i],
                    f,
                    XBrushes.Black,
                    new XRect(x, ySuperior, w, altoLinea),
                    PdfTools.CenterLeftFormat
                );
                ySuperior += altoLinea;
            }
        }

        /// <summary>
        /// Same steps as DibujarMultilinea, except each line is centred horizontally within w
        /// instead of left-aligned.
        /// </summary>
        private void DibujarMultilineaCentrado(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            if (string.IsNullOrEmpty(txt)) txt = "";
            txt = txt.Replace("\r\n", "\n");

            var parrafos = txt.Split('\n');
            var resultado = new List<string>();

            foreach (var p in parrafos)
            {
                string p2 = p ?? "";
                var lines = PartirLineas(g, f, p2, w);
                foreach (var l in lines)
                    resultado.Add(l);

                if (resultado.Count >= 4)
                    break;
            }

            while (resultado.Count > 4)
                resultado.RemoveAt(resultado.Count - 1);

            double altoLinea = f.GetHeight();
            double altoTotal = altoLinea * resultado.Count;
            double ySuperior = y + (h - altoTotal) / 2.0;

            for (int i = 0; i < resultado.Count; i++)
            {
                g.DrawString(
                    resultado[i],
                    f,
                    XBrushes.Black,
                    new XRect(x, ySuperior, w, altoLinea),
                    XStringFormats.Center
                );
                ySuperior += altoLinea;
            }
        }

        /// <summary>
        /// Wrapping simple usando MeasureString.
        /// </summary>
        private string[] PartirLineas(XGraphics g, XFont f, string linea, double w)
        {
            // An empty paragraph yields one blank line, so blank lines in the source still take a
            // line of height.
            if (string.IsNullOrEmpty(linea))
                return new[] { "" };

            var size = g.MeasureString(linea, f);
            // Text that fits in one line needs no splitting.
            if (size.Width <= w)
                return new[] { linea };

            // Greedy packing on single spaces. A word is appended while the line still fits;
            // otherwise the current line is flushed and the word starts a new one. E.g. if
            // "Calculo Diferencial" fits but "Calculo Diferencial e" does not, "Calculo
            // Diferencial e Integral" becomes "Calculo Diferencial" and "e Integral". A word wider
            // than w on its own is kept whole on its line.
            var palabras = linea.Split(' ');
            var resultado = new List<string>();
            string actual = "";

            for (int i = 0; i < palabras.Length; i++)
            {
                string palabra = palabras[i];
                string test = actual.Length == 0 ? palabra : actual + " " + palabra;
                var medida = g.MeasureString(test, f);

                if (medida.Width > w)
                {
                    if (actual.Length > 0)
                        resultado.Add(actual);

                    actual = palabra;
                    // After four flushed lines, the word just started and all later words are
                    // dropped, since the final add below requires fewer than four lines.
                    if (resultado.Count >= 4)
                        break;
                }
                else
                {
                    actual = test;
                }
            }

            if (resultado.Count < 4 && actual.Length > 0)
                resultado.Add(actual);

            while (resultado.Count > 4)
                resultado.RemoveAt(resultado.Count - 1);

            return resultado.ToArray();
        }

        /// <summary>
        /// Single-line centred text with no wrapping or measuring; used for the title lines.
        /// </summary>
        private void DibujarTextoCentrado(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            g.DrawString(txt, f, XBrushes.Black,
                         new XRect(x, y, w, h),
                         XStringFormats.Center);
        }
    }
}
