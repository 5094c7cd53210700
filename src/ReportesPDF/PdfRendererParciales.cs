/*
 * Renders the table of a partial-grade attendance sheet: number, key, name, 25 blank attendance
 * boxes, a blank absences box and the grade. Widths are defined in centimeters as constants, then
 * scaled in DibujarEncabezado by a single factor so that together they fill exactly 19.5 cm.
 * DibujarCuerpo reuses those scaled fields, so the header must be drawn first. Both methods
 * advance the inherited Y as they draw, and each body row grows to fit a wrapped student name. The
 * footer and the institutional header go through the inherited selectors with the type PARCIAL.
 */
using System;
using System.Linq;
using System.Data;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF
{
    public class PdfRendererParciales : PdfRendererBase
    {
        /// <summary>
        /// Nominal widths in cm. Together they add up to 1.3 + 1.8 + 12.8 + 25 × 0.4 + 1.6 + 2.3 =
        /// 29.8 cm, wider than the usable width, so they are scaled down in DibujarEncabezado.
        /// </summary>
        private const double COL_NUM_CM = 1.3;
        private const double COL_CLAVE_CM = 1.8;
        private const double COL_NOMBRE_CM = 12.8;
        private const double COL_ASISTENCIA_CM = 0.4;
        private const double COL_FALTAS_CM = 1.6;
        private const double COL_CALIF_CM = 2.3;
        /// <summary>
        /// Fixed number of attendance columns. The header code splits column numbers into at most
        /// two stacked digits; a number with any other digit count is drawn whole on the lower
        /// line.
        /// </summary>
        private const int NUM_ASISTENCIAS = 25;

        // IMPORTANTE: Las fuentes se heredan de PdfRendererBase, NO se redeclaran aquí
        // PdfRendererBase ya define: FontBold, FontNormal

        private double ColNum, ColClave, ColNombre, ColFaltas, ColCalif;
        private double AltoEncabezado, AltoFila;
        private const string TIPO = "PARCIAL";

        // Array para almacenar anchos de las columnas de asistencia
        private double[] ColAsistencia = new double[NUM_ASISTENCIAS];

        public PdfRendererParciales()
        {
            TipoReporte = TIPO;
        }

        protected override void DibujarEncabezado()
        {
            // Moves down 0.2 cm. The ASISTENCIA caption is later drawn in a 0.35 cm band that ends
            // at the header box's top edge.
            Y += PdfTools.Cm(0.2);

            // Definición de anchos en cm
            ColNum = PdfTools.Cm(COL_NUM_CM);
            // Widths are reassigned from the constants on every call, so the scaling below is
            // never applied twice to the same values.
            ColClave = PdfTools.Cm(COL_CLAVE_CM);
            ColNombre = PdfTools.Cm(COL_NOMBRE_CM);

            // Inicializar todas las columnas de asistencia con el mismo ancho
            for (int i = 0; i < NUM_ASISTENCIAS; i++)
                ColAsistencia[i] = PdfTools.Cm(COL_ASISTENCIA_CM);
            
            ColFaltas = PdfTools.Cm(COL_FALTAS_CM);
            ColCalif = PdfTools.Cm(COL_CALIF_CM);

            AltoEncabezado = PdfTools.Cm(0.8);
            AltoFila = PdfTools.Cm(0.65);

            // CÁLCULO PARA QUE QUEPA EXACTO
            double anchoUtil = PdfTools.Cm(19.5);
            
            // Sumar todos los anchos
            double anchoCalculado = ColNum + ColClave + ColNombre + 
                                   ColAsistencia.Sum() + ColFaltas + ColCalif;
                                   
            // Factor de ajuste
            double factor = anchoUtil / anchoCalculado;

            // Aplicar factor a TODAS las columnas
            ColNum *= factor;
            // With the 29.8 cm total, factor = 19.5 / 29.8 ≈ 0.654. The name column shrinks to
            // about 8.38 cm, and each attendance box to about 0.26 cm (roughly 7.4 pt).
            ColClave *= factor;
            ColNombre *= factor;
            ColFaltas *= factor;
            ColCalif *= factor;
            
            // Aplicar factor a todas las columnas de asistencia
            for (int i = 0; i < NUM_ASISTENCIAS; i++)
                ColAsistencia[i] *= factor;

            // Dibujar Encabezados CON BORDES
            XBrush grayBrush = new XSolidBrush(XColor.FromArgb(230, 230, 230));
            
            // Fondo del encabezado
            G.DrawRectangle(grayBrush, X, Y, anchoUtil, AltoEncabezado);
            
            double currX = X;
            // Header labels use the inherited body font. Attendance numbers use a separate 6 pt
            // Arial so that two stacked digits fit within the 0.8 cm header and the narrow boxes.
            XFont fontEncabezado = FontNormal;
            XFont fontRotated = new XFont("Arial", 6, XFontStyleEx.Regular);

            // Dibujar "Núm.", "Clave Única", "Nombre del Alumno"
            PdfTools.DrawTextCenter(G, "Núm.", fontEncabezado, currX, Y, ColNum, AltoEncabezado);
            currX += ColNum;
            PdfTools.DrawTextMultiLineCenter(G, Y, "Clave\nÚnica", fontEncabezado, currX, Y, ColClave, AltoEncabezado);
            currX += ColClave;
            PdfTools.DrawTextMultiLineCenter(G, Y, "Nombre del Alumno", fontEncabezado, currX, Y, ColNombre, AltoEncabezado);
            currX += ColNombre;

            // The caption's x is the sum of the first three widths, which is the left edge of the
            // first attendance box. Its width is the sum of all attendance widths.
            PdfTools.DrawTextCenter(G, "ASISTENCIA", fontEncabezado, X + ColNum + ColClave + ColNombre, Y - PdfTools.Cm(0.35), ColAsistencia.Sum(), PdfTools.Cm(0.35));

            // Dibujar columnas de asistencia
            for (int i = 0; i < NUM_ASISTENCIAS; i++)
            {
                string headerAsistencia = (i + 1).ToString();

                // The vertical centering always assumes a two-line block, so one-digit and
                // two-digit headers put their units digit at the same height.
                double textHeight = fontRotated.GetHeight();
                double lineSpacing = PdfTools.Cm(0.01);

                // Altura total del bloque de texto (2 líneas + espaciado)
                double totalTextHeight = textHeight * 2 + lineSpacing;

                // Centrado vertical
                double yStart = Y + (AltoEncabezado - totalTextHeight) / 2;

                // Numbers 10 to 25 are split into stacked digits; for example, 17 draws 1 on the
                // top line and 7 below it. Numbers 1 to 9 use only the bottom line, so every units
                // digit lines up across the header.
                if (headerAsistencia.Length == 2)
                {
                    // Línea 1: decena
                    G.DrawString(
                        headerAsistencia[0].ToString(),
                        fontRotated,
                        XBrushes.Black,
                        new XRect(currX, yStart, ColAsistencia[i], textHeight),
                        XStringFormats.Center
                    );

                    // Línea 2: unidad (con separación)
                    G.DrawString(
                        headerAsistencia[1].ToString(),
                        fontRotated,
                        XBrushes.Black,
                        new XRect(currX, yStart + textHeight + lineSpacing, ColAsistencia[i], textHeight),
                        XStringFormats.Center
                    );
                }
                else
                {
                    // Un solo carácter → en la línea de las unidades
                    G.DrawString(
                        headerAsistencia,
                        fontRotated,
                        XBrushes.Black,
                        new XRect(currX, yStart + textHeight + lineSpacing, ColAsistencia[i], textHeight),
                        XStringFormats.Center
                    );
                }

                currX += ColAsistencia[i];
            }

            // Faltas y Calificación
            PdfTools.DrawTextCenter(G, "Faltas", fontEncabezado, currX, Y, ColFaltas, AltoEncabezado);
            currX += ColFaltas;
            PdfTools.DrawTextCenter(G, "Calif.", fontEncabezado, currX, Y, ColCalif, AltoEncabezado);
            currX += ColCalif;

            // Dibujar bordes del encabezado
            G.DrawRectangle(PdfTools.Linea, X, Y, anchoUtil, AltoEncabezado);
            // Separators follow the same accumulation as the labels. Because the widths were
            // scaled to sum to anchoUtil, x0 ends at the right edge, which is drawn explicitly
            // from X + anchoUtil.
            double x0 = X;
            
            // Dibujar líneas verticales
            G.DrawLine(PdfTools.Linea, x0, Y, x0, Y + AltoEncabezado);
            x0 += ColNum;
            G.DrawLine(PdfTools.Linea, x0, Y, x0, Y + AltoEncabezado);
            x0 += ColClave;
            G.DrawLine(PdfTools.Linea, x0, Y, x0, Y + AltoEncabezado);
            x0 += ColNombre;
            
            // Dibujar líneas verticales de las columnas de asistencia
            for (int i = 0; i < NUM_ASISTENCIAS; i++)
            {
                G.DrawLine(PdfTools.Linea, x0, Y, x0, Y + AltoEncabezado);
                x0 += ColAsistencia[i];
            }
            
            // Left edges of the Faltas and Calif. columns.
            G.DrawLine(PdfTools.Linea, x0, Y, x0, Y + AltoEncabezado);
            x0 += ColFaltas;
            G.DrawLine(PdfTools.Linea, x0, Y, x0, Y + AltoEncabezado);
            x0 += ColCalif;
            G.DrawLine(PdfTools.Linea, X + anchoUtil, Y, X + anchoUtil, Y + AltoEncabezado);

            Y += AltoEncabezado;
        }

        protected override void DibujarCuerpo()
        {
            // With no detail rows nothing is drawn, and Y is left unchanged.
            if (Det == null || Det.Rows.Count == 0) return;

            double anchoUtil = PdfTools.Cm(19.5);
            
            // USAR FUENTE BODY
            XFont fontNormal = FontNormal;
            XBrush grayRow = new XSolidBrush(XColor.FromArgb(240, 240, 240));

            foreach (DataRow dr in Det.Rows)
            {
                // Row height is the larger of 0.65 cm and the wrapped name's height. The name is
                // measured 0.2 cm narrower than the scaled name column, leaving 0.1 cm padding on
                // each side.
                double altoNombre = PdfTools.CalcularAltoFilaNombre(G, fontNormal, dr["NombreAlumno"].ToString(), ColNombre - PdfTools.Cm(0.2));
                double altoCalc = Math.Max(AltoFila, altoNombre);

                // Receives the complete row height before any part of the row is drawn.
                VerificarEspacio(altoCalc);
                int numRow = Convert.ToInt32(dr["NumLista"]);
                // Shading depends on the parity of NumLista, not on the row's position in Det.
                bool esZebra = (numRow % 2 == 0);

                G.DrawLine(PdfTools.Linea, X, Y, X + anchoUtil, Y);
                if (esZebra) G.DrawRectangle(grayRow, X, Y + 0.2, anchoUtil, altoCalc - COL_ASISTENCIA_CM);

                double cx = X;
                PdfTools.DrawTextMultiLineCenter(G, Y, dr["NumLista"].ToString(), fontNormal, cx, Y, ColNum, altoCalc); cx += ColNum;
                PdfTools.DrawTextMultiLineCenter(G, Y, dr["ClaveUnica"].ToString(), fontNormal, cx, Y, ColClave, altoCalc); cx += ColClave;
                PdfTools.DrawTextMultilineLeft(G, dr["NombreAlumno"].ToString(), fontNormal, cx + PdfTools.Cm(0.1), Y, ColNombre - PdfTools.Cm(0.2), altoCalc); cx += ColNombre;
                
                // Dibujar columnas de asistencia (vacías para llenar a mano)
                for (int i = 0; i < NUM_ASISTENCIAS; i++)
                {
                    PdfTools.DrawTextCenter(G, "", fontNormal, cx, Y, ColAsistencia[i], altoCalc);
                    cx += ColAsistencia[i];
                }
                
                // Faltas is also left empty; Calificacion is the only value after the name that is
                // taken from the data.
                PdfTools.DrawTextCenter(G, "", fontNormal, cx, Y, ColFaltas, altoCalc); cx += ColFaltas;
                PdfTools.DrawTextMultiLineCenter(G, Y, dr["Calificacion"].ToString(), fontNormal, cx, Y, ColCalif, altoCalc); cx += ColCalif;

                // Dibujar líneas verticales
                double vx = X;
                // Vertical separators are drawn after the cell contents and the shading, so they
                // stay visible over the gray fill.
                G.DrawLine(PdfTools.Linea, vx, Y, vx, Y + altoCalc); vx += ColNum;
                G.DrawLine(PdfTools.Linea, vx, Y, vx, Y + altoCalc); vx += ColClave;
                G.DrawLine(PdfTools.Linea, vx, Y, vx, Y + altoCalc); vx += ColNombre;
                
                // Líneas verticales de las columnas de asistencia
                for (int i = 0; i < NUM_ASISTENCIAS; i++)
                {
                    G.DrawLine(PdfTools.Linea, vx, Y, vx, Y + altoCalc);
                    vx += ColAsistencia[i];
                }
                
                G.DrawLine(PdfTools.Linea, vx, Y, vx, Y + altoCalc); vx += ColFaltas;
                G.DrawLine(PdfTools.Linea, vx, Y, vx, Y + altoCalc); vx += ColCalif;

                // Líneas finales de la fila
                G.DrawLine(PdfTools.Linea, X + anchoUtil, Y, X + anchoUtil, Y + altoCalc);
                G.DrawLine(PdfTools.Linea, X, Y + altoCalc, X + anchoUtil, Y + altoCalc);
                // The top border is drawn again, after the row's fill.
                G.DrawLine(PdfTools.Linea, X, Y, X + anchoUtil, Y);

                Y += altoCalc;
            }
        }

        protected override void DibujarPie()
        {
            DataRow drEnc = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            if (drEnc == null) return;
            
            // Without a first Enc row the footer is skipped. The type passed is the constant
            // PARCIAL, the same value stored in TipoReporte.
            _footerSelector.DibujarPie(G, drEnc, X, Y, AnchoUtil, TIPO);
        }

        protected override void DibujarEncabezadoInstitucional()
        {
            DataRow drEnc = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            if (drEnc == null) return;
            DataRow drLogoRow = Logo?.Rows.Count > 0 ? Logo.Rows[0] : null;
            // Y moves down by the header height the selector returns, plus a 0.3 cm gap.
            Y += _headerSelector.DibujarEncabezado(G, drEnc, drLogoRow, X, Y, AnchoUtil, TIPO);
            Y += PdfTools.Cm(0.3);
        }
    }
}
