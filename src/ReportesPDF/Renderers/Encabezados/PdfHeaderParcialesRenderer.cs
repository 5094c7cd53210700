/*
 * Draws the header block of a partial-exam report page with PdfSharp: two logos in the top
 * corners, three centered title lines, and three bordered tables filled from a DataRow of course,
 * teacher and period data. The public entry point lays everything out top to bottom from a
 * starting y and returns the height it used, so a caller can continue drawing below it. Each table
 * row's height is found before anything is drawn, by measuring every cell's text with the same
 * word-wrap routine used to paint it and taking the largest value, with a 0.7 cm floor. Wrapping
 * splits on explicit line breaks and then greedily on spaces, keeping at most four lines per
 * paragraph. All sizes are given in centimeters and converted to PDF points.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF.Renderers.Encabezados
{
    /// <summary>
    /// Holds no per-call state; the fonts and pen declared at the end are created once per instance
    /// and shared by every drawing call.
    /// </summary>
    public class PdfHeaderParcialesRenderer
    {
        private const double LOGO_WH = 2;
        /// <summary>
        /// Converts centimeters to PDF points at 72 points per inch and 2.54 cm per inch; for
        /// example Cm(2.0) = 2 / 2.54 * 72 ≈ 56.7 points.
        /// </summary>
        private static double Cm(double cm) => cm / 2.54 * 72.0;
        /// <summary>
        /// Logo side length, about 56.7 points, which also sets the horizontal space kept free for
        /// the title lines.
        /// </summary>
        private static double LogoPx => Cm(2.0);

        /// <summary>
        /// Draws the whole header starting at (x, y) across width ancho and returns the vertical
        /// space used, measured from the incoming y to the bottom border of the last table. drEnc
        /// must contain every column read below, because the DataRow indexer throws on a missing
        /// column; drLogo is passed only to the image cache for the faculty logo.
        /// </summary>
        public double DibujarEncabezadoParciales(
            XGraphics g, double x, double y, double ancho,
            DataRow drEnc, DataRow drLogo)
        {
            // Kept so the final return can report a height rather than an absolute coordinate.
            double y0 = y;

            // === Logos===
            XImage imgJalvivio = ImagenCache.LogoJalvivio;
            // A null logo is skipped and its corner stays blank, while the title block keeps its
            // position anyway.
            if (imgJalvivio != null)
                g.DrawImage(imgJalvivio, x, y, LogoPx, LogoPx);

            XImage imgFacultad = ImagenCache.ObtenerLogoFacultad(drLogo);
            // The right logo is placed so that its right edge meets x + ancho.
            if (imgFacultad != null)
                g.DrawImage(imgFacultad, x + ancho - LogoPx, y, LogoPx, LogoPx);

            // === Encabezado universitario ===
            double tx = x + LogoPx + Cm(0.4);
            // The title column sits between the logos with a 0.4 cm gap on each side; with ancho =
            // 500 points, tw = 500 − 2 × 56.7 − 22.7 ≈ 363.9 points.
            double tw = ancho - LogoPx * 2 - Cm(0.8);

            DibujarTextoCentrado(
                g, "INSTITUTO ACADÉMICO CENTRAL",
                F14b, tx, y, tw, Cm(0.7));

            // Each title advances y by its own box height, except the third, whose 0.8 cm box is
            // followed by a 1 cm step that leaves 0.2 cm before the first table; the three steps
            // total 2.7 cm, more than the 2 cm logo height, so the tables start below the logos.
            y += Cm(0.7);
            DibujarTextoCentrado(
                g, Convert.ToString(drEnc["NombreFacultad"]),
                F12b, tx, y, tw, Cm(1.0));

            y += Cm(1.0);
            DibujarTextoCentrado(
                g, Convert.ToString(drEnc["DescripcionExamen"]),
                F12b, tx, y, tw, Cm(0.8));
            y += Cm(1);

            // ================================================================
            // === TABLA 1 : DATOS DE LA MATERIA===
            // ================================================================

            double W = ancho;
            // pad is both the horizontal gap between neighbouring cells and the left inset of
            // left-aligned text.
            double pad = Cm(0.15);
            double altoHeaderMat = Cm(0.7); 
            double altoFilaMat = Cm(0.7); 

            // ANCHOS SEGÚN TU BD (sin horario):
            double wMat = Cm(3);   // Clave
            double wGrupo = Cm(3);    // Grupo
            double wFecha = Cm(4);    // Fecha
            // The four widths plus three gaps add up to W; with W = 500 points, 85.0 + 85.0 +
            // 113.4 + 12.8 = 296.2, so wNombre ≈ 203.8. W must exceed 10 cm plus three gaps for
            // this column to keep a positive width.
            double wNombre = W - (wMat + wGrupo + wFecha + 3 * pad); // Nombre toma lo sobrante

            // Convert.ToString turns DBNull into an empty string, which the height calculation
            // still counts as one line.
            string nombreMat = Convert.ToString(drEnc["NombreMateria"]);
            string claveMat = Convert.ToString(drEnc["ClaveHabitat"]);
            string grupo = Convert.ToString(drEnc["Grupo"]);
            string fecha = Convert.ToString(drEnc["Fecha"]);

            // === Cálculo de altura ===
            double hNombre = CalcularAlturaTexto(g, F11, nombreMat, wNombre - pad);
            double hClave = CalcularAlturaTexto(g, F11, claveMat, wMat - pad);
            double hGrupo = CalcularAlturaTexto(g, F11, grupo, wGrupo - pad);
            double hFecha = CalcularAlturaTexto(g, F11, fecha, wFecha - pad);

            // The row height is the tallest measured cell, but never below 0.7 cm, so every cell
            // in the row shares one height and the borders line up; a name that wraps to three
            // lines sets the row to three line heights whenever that exceeds 0.7 cm.
            double altoFila = Math.Max(altoFilaMat,
                                       Math.Max(hNombre,
                                       Math.Max(hClave,
                                       Math.Max(hGrupo, hFecha))));

            // === Encabezados ===
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)),
                            x, y, wNombre, altoHeaderMat);
            // Header cells are filled light gray first and outlined second, so the border is
            // painted on top of the fill.
            g.DrawRectangle(PenLinea, x, y, wNombre, altoHeaderMat);
            g.DrawString("Nombre de la materia:", F11, XBrushes.Black,
                         new XRect(x + pad, y, wNombre - pad, altoHeaderMat),
                         PdfTools.CenterLeftFormat);


            // Each column starts one pad past the right edge of the previous one, matching the
            // gaps subtracted when wNombre was computed.
            double xClave = x + wNombre + pad;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xClave, y, wMat, altoHeaderMat);
            g.DrawRectangle(PenLinea, xClave, y, wMat, altoHeaderMat);
            g.DrawString("Clave Mat.", F11, XBrushes.Black, new XRect(xClave, y, wMat, altoHeaderMat), XStringFormats.Center);

            double xGrupo = xClave + wMat + pad;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xGrupo, y, wGrupo, altoHeaderMat);
            g.DrawRectangle(PenLinea, xGrupo, y, wGrupo, altoHeaderMat);
            g.DrawString("Grupo", F11, XBrushes.Black, new XRect(xGrupo, y, wGrupo, altoHeaderMat), XStringFormats.Center);

            double xFecha = xGrupo + wGrupo + pad;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xFecha, y, wFecha, altoHeaderMat);
            g.DrawRectangle(PenLinea, xFecha, y, wFecha, altoHeaderMat);
            g.DrawString("Fecha", F11, XBrushes.Black, new XRect(xFecha, y, wFecha, altoHeaderMat), XStringFormats.Center);

            // The data row begins directly beneath the fixed-height header row.
            double yDatosMat = y + altoHeaderMat;

            // === Celdas ===
            g.DrawRectangle(XBrushes.White, x, yDatosMat, wNombre, altoFila);
            g.DrawRectangle(PenLinea, x, yDatosMat, wNombre, altoFila);
            // The name is drawn left-aligned and inset by pad, while the other three cells are
            // centered across their full width.
            DibujarMultilinea(g, nombreMat, F11, x + pad, yDatosMat, wNombre - pad, altoFila);

            g.DrawRectangle(XBrushes.White, xClave, yDatosMat, wMat, altoFila);
            g.DrawRectangle(PenLinea, xClave, yDatosMat, wMat, altoFila);
            DibujarMultilineaCentrado(g, claveMat, F11, xClave, yDatosMat, wMat, altoFila);

            g.DrawRectangle(XBrushes.White, xGrupo, yDatosMat, wGrupo, altoFila);
            g.DrawRectangle(PenLinea, xGrupo, yDatosMat, wGrupo, altoFila);
            DibujarMultilineaCentrado(g, grupo, F11, xGrupo, yDatosMat, wGrupo, altoFila);


            g.DrawRectangle(XBrushes.White, xFecha, yDatosMat, wFecha, altoFila);
            g.DrawRectangle(PenLinea, xFecha, yDatosMat, wFecha, altoFila);
            DibujarMultilineaCentrado(g, fecha, F11, xFecha, yDatosMat, wFecha, altoFila);

            // A 0.15 cm gap separates this table from the next; the gaps between tables are the
            // only vertical space not inside a cell.
            y = yDatosMat + altoFila + Cm(0.15);

            // ================================================================
            // === TABLA 2: PROFESOR / DÍAS / HORARIO / SALÓN ===
            // ================================================================

            double altoHeader2 = Cm(0.7);
            double altoFila2 = Cm(0.7);

            // The fixed widths total 10.5 cm, and the teacher column takes the rest minus three
            // gaps, as in the first table.
            double w2Dias = Cm(3);       // 3 cm
            double w2Horario = Cm(5);     // 5 cm
            double w2Salon = Cm(2.5);    // 2.5 cm

            // Nombre profesor toma el resto del espacio
            double w2ProfesorReal = W - (w2Dias + w2Horario + w2Salon + 3 * pad);

            // Name and abbreviation are joined with a comma even when either one is empty, so a
            // row with neither still yields ", ".
            string profesor = Convert.ToString(drEnc["NombreProfesor"]) + ", " + Convert.ToString(drEnc["AbreviaturaProfesor"]);
            string dias = Convert.ToString(drEnc["Dias"]);
            string horario = Convert.ToString(drEnc["Horario"]);
            string salon = Convert.ToString(drEnc["Salon"]);

            // === Altura (ANTES DE DIBUJAR) ===
            double h2Profesor = CalcularAlturaTexto(g, F11, profesor, w2ProfesorReal - pad);
            double h2Dias = CalcularAlturaTexto(g, F11, dias, w2Dias - pad);
            double h2Horario = CalcularAlturaTexto(g, F11, horario, w2Horario - pad);
            double h2Salon = CalcularAlturaTexto(g, F11, salon, w2Salon - pad);

            // Same rule as the first table: the tallest wrapped cell, with a 0.7 cm floor.
            double altoFilaProf = Math.Max(altoFila2,
                                    Math.Max(h2Profesor,
                                    Math.Max(h2Dias,
                                    Math.Max(h2Horario, h2Salon))));

            // === Encabezado ===
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)),
                            x, y, w2ProfesorReal, altoHeader2);
            g.DrawRectangle(PenLinea, x, y, w2ProfesorReal, altoHeader2);
            g.DrawString("Nombre del Profesor:", F11, XBrushes.Black,
                         new XRect(x + pad, y, w2ProfesorReal - pad, altoHeader2),
                         PdfTools.CenterLeftFormat);

            double xDias = x + w2ProfesorReal + pad;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xDias, y, w2Dias, altoHeader2);
            g.DrawRectangle(PenLinea, xDias, y, w2Dias, altoHeader2);
            g.DrawString("Días", F11, XBrushes.Black, new XRect(xDias, y, w2Dias, altoHeader2), XStringFormats.Center);

            double xHorario = xDias + w2Dias + pad;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xHorario, y, w2Horario, altoHeader2);
            g.DrawRectangle(PenLinea, xHorario, y, w2Horario, altoHeader2);
            g.DrawString("Horario", F11, XBrushes.Black, new XRect(xHorario, y, w2Horario, altoHeader2), XStringFormats.Center);

            double xSalon = xHorario + w2Horario + pad;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xSalon, y, w2Salon, altoHeader2);
            g.DrawRectangle(PenLinea, xSalon, y, w2Salon, altoHeader2);
            g.DrawString("Salón", F11, XBrushes.Black, new XRect(xSalon, y, w2Salon, altoHeader2), XStringFormats.Center);

            double yDatosProf = y + altoHeader2;

            // === Celdas ===
            g.DrawRectangle(XBrushes.White, x, yDatosProf, w2ProfesorReal, altoFilaProf);
            g.DrawRectangle(PenLinea, x, yDatosProf, w2ProfesorReal, altoFilaProf);
            DibujarMultilinea(g, profesor, F11, x + pad, yDatosProf, w2ProfesorReal - pad, altoFilaProf);

            g.DrawRectangle(XBrushes.White, xDias, yDatosProf, w2Dias, altoFilaProf);
            g.DrawRectangle(PenLinea, xDias, yDatosProf, w2Dias, altoFilaProf);
            DibujarMultilineaCentrado(g, dias, F11, xDias, yDatosProf, w2Dias, altoFilaProf);

            g.DrawRectangle(XBrushes.White, xHorario, yDatosProf, w2Horario, altoFilaProf);
            g.DrawRectangle(PenLinea, xHorario, yDatosProf, w2Horario, altoFilaProf);
            DibujarMultilineaCentrado(g, horario, F11, xHorario, yDatosProf, w2Horario, altoFilaProf);

            g.DrawRectangle(XBrushes.White, xSalon, yDatosProf, w2Salon, altoFilaProf);
            g.DrawRectangle(PenLinea, xSalon, yDatosProf, w2Salon, altoFilaProf);
            DibujarMultilineaCentrado(g, salon, F11, xSalon, yDatosProf, w2Salon, altoFilaProf);

            // The gap before the third table is 0.20 cm, slightly larger than the 0.15 cm after
            // the first table.
            y = yDatosProf + altoFilaProf + Cm(0.20);

            // ================================================================
            // === TABLA: LISTA ALUMNOS / PERIODO ===
            // ================================================================

            double altoHeader3 = Cm(0.7);
            double altoFila3 = Cm(0.7);

            double wPeriodo = Cm(6);
            // Two columns with one gap between them; the period column is fixed at 6 cm and the
            // list column takes the rest.
            double wLista = W - wPeriodo - pad;

            // This is the same DescripcionExamen value already printed as the third title line.
            string lista = Convert.ToString(drEnc["DescripcionExamen"]);
            string periodo = Convert.ToString(drEnc["DescripcionPeriodo"]);

            // === ALTURA ===
            double hListaReal = CalcularAlturaTexto(g, F11, lista, wLista - pad);
            double hPeriodoReal = CalcularAlturaTexto(g, F11, periodo, wPeriodo - pad);

            // The row height uses the same 0.7 cm floor with only two measured cells.
            double altoFilaListaReal = Math.Max(altoFila3,
                                               Math.Max(hListaReal, hPeriodoReal));

            // === ENCABEZADOS ===
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)),
                            x, y, wLista, altoHeader3);
            g.DrawRectangle(PenLinea, x, y, wLista, altoHeader3);
            g.DrawString("Lista de alumnos correspondientes a:", F11, XBrushes.Black,
                         new XRect(x + pad, y, wLista - pad, altoHeader3),
                         PdfTools.CenterLeftFormat);

            double xPeriodo = x + wLista + pad;
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(230, 230, 230)), xPeriodo, y, wPeriodo, altoHeader3);
            g.DrawRectangle(PenLinea, xPeriodo, y, wPeriodo, altoHeader3);
            g.DrawString("Periodo Escolar", F11, XBrushes.Black,
                         new XRect(xPeriodo, y, wPeriodo, altoHeader3), XStringFormats.Center);

            double yDatosListaReal = y + altoHeader3;

            // === PINTADO REAL ===
            g.DrawRectangle(XBrushes.White, x, yDatosListaReal, wLista, altoFilaListaReal);
            g.DrawRectangle(PenLinea, x, yDatosListaReal, wLista, altoFilaListaReal);
            DibujarMultilinea(g, lista, F11, x + pad, yDatosListaReal, wLista - pad, altoFilaListaReal);

            g.DrawRectangle(XBrushes.White, xPeriodo, yDatosListaReal, wPeriodo, altoFilaListaReal);
            g.DrawRectangle(PenLinea, xPeriodo, yDatosListaReal, wPeriodo, altoFilaListaReal);
            DibujarMultilineaCentrado(g, periodo, F11, xPeriodo, yDatosListaReal, wPeriodo, altoFilaListaReal);

            // No trailing gap is added after the last table, so the returned height ends exactly
            // at its bottom border.
            y = yDatosListaReal + altoFilaListaReal;

            // Returns a height rather than the new y, so callers add it to their own coordinate.
            return y - y0;
        }

        /// <summary>
        /// Same operation with the DataRows first and the width named anchoUtil; it forwards the
        /// arguments unchanged.
        /// </summary>
        public double Dibujar(XGraphics g, DataRow enc, DataRow logo, double x, double y, double anchoUtil)
        {
            return DibujarEncabezadoParciales(g, x, y, anchoUtil, enc, logo);
        }

        // === Métodos auxiliares ===
        private double CalcularAlturaTexto(XGraphics g, XFont f, string txt, double w)
        {
            // Null or empty text still reserves one line of height.
            if (string.IsNullOrEmpty(txt))
                return f.GetHeight();

            // Windows line breaks are normalized so that each explicit break starts exactly one
            // paragraph; the split keeps empty paragraphs.
            txt = txt.Replace("\r\n", "\n");
            string[] renglones = txt.Split('\n');

            int totalLineas = 0;

            foreach (string r in renglones)
            {
                // partir renglón técnico
                var corte = PartirLineas(g, f, r, w);

                // An empty paragraph yields one empty line from PartirLineas, so blank lines add
                // height; for example "A\n\nB" with short words counts 3 lines.
                totalLineas += corte.Length;
            }

            // Covers a paragraph for which wrapping returns no lines, such as one made only of
            // spaces that is wider than w.
            if (totalLineas < 1) totalLineas = 1;

            // The height is the line count times the font's line height with no extra spacing,
            // matching how both drawing methods step down one line height per line.
            return totalLineas * f.GetHeight();
        }

        /// <summary>
        /// Greedy word wrap of one paragraph into lines no wider than w, capped at four lines.
        /// </summary>
        private string[] PartirLineas(XGraphics g, XFont f, string linea, double w)
        {
            // Empty input returns a single empty line, which callers count as one line of height.
            if (string.IsNullOrEmpty(linea))
                return new string[] { "" };

            var medida = g.MeasureString(linea, f);

            // Text that already fits is returned whole, skipping the word loop.
            if (medida.Width <= w)
                return new string[] { linea };

            // Splits on single spaces only; a word wider than w on its own is still placed alone
            // on its line without being broken, so it can run past the cell.
            string[] palabras = linea.Split(' ');
            List<string> resultado = new List<string>();

            string actual = "";

            foreach (string p in palabras)
            {
                // Tries appending the next word to the current line and measures the result.
                string prueba = actual.Length == 0 ? p : actual + " " + p;

                var m = g.MeasureString(prueba, f);

                // On overflow the finished line is stored and the word starts a new one; the check
                // on actual.Length keeps a too-wide first word from producing an empty line.
                if (m.Width > w)
                {
                    if (actual.Length > 0)
                        resultado.Add(actual);

                    actual = p;

                    // Once four lines are stored the loop stops, so the current word and every
                    // later word are dropped; with room for two words per line, "a b c d e f g h i
                    // j" gives "a b", "c d", "e f", "g h" and loses "i j".
                    if (resultado.Count >= 4)
                        break;
                }
                else
                {
                    actual = prueba;
                }
            }

            // The last partial line is kept only while fewer than four lines exist.
            if (actual.Length > 0 && resultado.Count < 4)
                resultado.Add(actual);

            // asegurar máximo 4 renglones
            while (resultado.Count > 4)
                resultado.RemoveAt(resultado.Count - 1);

            return resultado.ToArray();
        }

        /// <summary>
        /// Draws text vertically centered in a cell of height h, with each wrapped line placed in a
        /// band one line height tall using PdfTools.CenterLeftFormat.
        /// </summary>
        private void DibujarMultilinea(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            string[] renglones = txt.Replace("\r\n", "\n").Split('\n');
            List<string> lineas = new List<string>();

            foreach (string r in renglones)
            {
                // Whitespace-only paragraphs become empty lines without being measured, which
                // keeps the single line CalcularAlturaTexto counts for them when they fit.
                if (string.IsNullOrWhiteSpace(r))
                {
                    lineas.Add("");
                }
                else
                {
                    lineas.AddRange(PartirLineas(g, f, r, w));
                }
            }

            // altura real del texto
            double altoLinea = f.GetHeight();
            double altoTexto = altoLinea * lineas.Count;

            // centrado vertical simulado (como Word)
            double yInicio = y + (h - altoTexto) / 2;

            // yInicio centers the block in the cell: a one-line cell in a row three lines tall
            // gives yInicio = y + (3L − L) / 2 = y + L. If the text is taller than h, the offset
            // is negative and the lines start above the cell.
            foreach (string t in lineas)
            {
                g.DrawString(
                    t,
                    f,
                    XBrushes.Black,
                    new XRect(x, yInicio, w, altoLinea),
                    PdfTools.CenterLeftFormat
                );

                yInicio += altoLinea;
            }
        }

        /// <summary>
        /// Same layout as DibujarMultilinea, but each line is centered horizontally with
        /// XStringFormats.Center, and only truly empty paragraphs skip wrapping, so whitespace-only
        /// ones are measured.
        /// </summary>
        private void DibujarMultilineaCentrado(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            // 1) Separar renglones por Enters reales
            string[] renglones = txt.Replace("\r\n", "\n").Split('\n');

            // 2) Lista donde vamos a guardar EXACTAMENTE los renglones del layout
            List<string> lineas = new List<string>();

            foreach (string r in renglones)
            {
                // Si viene vacío, respetar como renglón vacío
                if (string.IsNullOrEmpty(r))
                {
                    lineas.Add(string.Empty);
                    continue;
                }

                // Partir técnicamente con el ancho de la celda
                string[] partidos = PartirLineas(g, f, r, w);

                // 3) Agregar TODOS los renglones partidos, sin limitar
                lineas.AddRange(partidos);
            }

            // 4) Altura real del texto según los renglones reales
            double altoLinea = f.GetHeight();
            // Every wrapped line of every paragraph counts here, as in the row height.
            double altoTexto = altoLinea * lineas.Count;

            // Centrado vertical dentro de la celda
            double yInicio = y + (h - altoTexto) / 2;

            // 5) Dibujar TODO lo que esté en la lista
            foreach (string t in lineas)
            {
                // Each line gets its own rectangle one line tall, so Center aligns it both
                // horizontally and within that single band.
                g.DrawString(
                    t,
                    f,
                    XBrushes.Black,
                    new XRect(x, yInicio, w, altoLinea),
                    XStringFormats.Center);

                yInicio += altoLinea;
            }
        }

        /// <summary>
        /// Draws one line centered in the box with no wrapping; it is used for the titles, and long
        /// text is not broken and can extend past w.
        /// </summary>
        private void DibujarTextoCentrado(XGraphics g, string txt, XFont f, double x, double y, double w, double h)
        {
            g.DrawString(txt, f, XBrushes.Black, new XRect(x, y, w, h), XStringFormats.Center);
        }

        /// <summary>
        /// Fixed Arial fonts: F14b for the institution line, F12b for the faculty and exam lines,
        /// and F11 for all table text.
        /// </summary>
        private readonly XFont F14b = new XFont("Arial", 14, XFontStyleEx.Bold);
        private readonly XFont F12b = new XFont("Arial", 12, XFontStyleEx.Bold);
        private readonly XFont F11b = new XFont("Arial", 11, XFontStyleEx.Bold);
        private readonly XFont F11 = new XFont("Arial", 11, XFontStyleEx.Regular);
        /// <summary>
        /// Black border pen 0.35 points wide, shared by every cell outline.
        /// </summary>
        private readonly XPen PenLinea = new XPen(XColors.Black, 0.35);
    }
}
