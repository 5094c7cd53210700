/*
 * Renders the table of an ordinary-grade report onto a PDF page through the drawing state
 * inherited from PdfRendererBase (G, X, Y, Enc, Det, Logo). DibujarEncabezado sets every column
 * width and the row height, so it must run before DibujarCuerpo, which reuses those fields to draw
 * one row per Det record. Both methods advance Y as they draw. The number of special grade columns
 * is set once in the constructor and drives both the header labels, read from the first Enc row,
 * and the per-row values. The footer and the institutional header are handed to the inherited
 * selectors along with the report type.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF
{
    public class PdfRendererOrdinario : PdfRendererBase
    {
        /// <summary>
        /// Count of special columns. ColEsp holds one width per column, and the data columns are
        /// named ColEspecial1 to ColEspecial{n}, so index i-1 in ColEsp matches suffix i.
        /// </summary>
        private readonly int NumEspeciales;
        private double[] ColEsp;
        private double ColNum, ColClave, ColNombre, ColOrd, ColCalifL, ColRegAdm;
        private double AltoEnc, AltoFila;

        public PdfRendererOrdinario(int numEspeciales)
        {
            TipoReporte = "ORDINARIO";
            NumEspeciales = numEspeciales;
            ColEsp = new double[NumEspeciales];
        }

        protected override void DibujarEncabezado()
        {
            // The usable width of 19.5 cm is shared by all columns, and Nombre takes whatever
            // remains. The fixed columns add up to 8.3 cm, so with 3 special columns of 1.2 cm
            // each the name column gets 19.5 - 8.3 - 3.6 = 7.6 cm.
            double anchoUtil = PdfTools.Cm(19.5);
            ColNum = PdfTools.Cm(0.9);
            ColClave = PdfTools.Cm(1.6);
            ColOrd = PdfTools.Cm(1.5);
            ColCalifL = PdfTools.Cm(3.0);
            ColRegAdm = PdfTools.Cm(1.3);
            double anchoEspDefault = PdfTools.Cm(1.2);

            for (int i = 0; i < NumEspeciales; i++) ColEsp[i] = anchoEspDefault;
            ColNombre = anchoUtil - (ColNum + ColClave + ColOrd + ColCalifL + ColRegAdm + ColEsp.Sum());

            // USAR FUENTES DEL RENDERER BASE
            XFont fontHeader = new XFont(FontBold.FontFamily.Name, 9, XFontStyleEx.Bold);
            AltoEnc = PdfTools.Cm(0.8);
            AltoFila = PdfTools.Cm(0.65);
            XBrush grayBrush = new XSolidBrush(XColor.FromArgb(230, 230, 230));

            // The gray fill is painted first so that the labels and border lines drawn afterwards
            // sit on top of it.
            G.DrawRectangle(grayBrush, X, Y, anchoUtil, AltoEnc);

            double currX = X;
            PdfTools.DrawTextCenter(G, "Núm.", fontHeader, currX, Y, ColNum, AltoEnc);
            currX += ColNum;
            PdfTools.DrawTextMultiLineCenter(G, Y, "Clave\nÚnica", fontHeader, currX, Y, ColClave, AltoEnc);
            currX += ColClave;
            PdfTools.DrawTextCenter(G, "Nombre del Alumno", fontHeader, currX, Y, ColNombre, AltoEnc);
            currX += ColNombre;

            for (int i = 1; i <= NumEspeciales; i++)
            {
                // Each special header combines the column's name and percentage from the first Enc
                // row. Enc must therefore hold at least one row with both columns for every i up
                // to NumEspeciales.
                string header = PdfTools.BuildHeader(Enc.Rows[0][$"ColEspecial{i}Nombre"].ToString(), Enc.Rows[0][$"ColEspecial{i}Porcentaje"].ToString());
                PdfTools.DrawTextMultiLineCenter(G, Y, header, fontHeader, currX, Y, ColEsp[i - 1], AltoEnc);
                currX += ColEsp[i - 1];
            }
            PdfTools.DrawTextMultiLineCenter(G, Y, "Ordi-\nnario", fontHeader, currX, Y, ColOrd, AltoEnc); currX += ColOrd;
            PdfTools.DrawTextMultiLineCenter(G, Y, "Calificación\ncon letra", fontHeader, currX, Y, ColCalifL, AltoEnc); currX += ColCalifL;
            PdfTools.DrawTextMultiLineCenter(G, Y, "Reg.\nAdm.", fontHeader, currX, Y, ColRegAdm, AltoEnc);

            G.DrawRectangle(PdfTools.Linea, X, Y, anchoUtil, AltoEnc);

            double x0 = X;
            // Draws the left edge of each column, starting at X. The right edge of the last column
            // is drawn separately below.
            foreach (double w in ColumnasCompletas())
            {
                G.DrawLine(PdfTools.Linea, x0, Y, x0, Y + AltoEnc);
                x0 += w;
            }
            G.DrawLine(PdfTools.Linea, X + anchoUtil, Y, X + anchoUtil, Y + AltoEnc);

            Y += AltoEnc;
        }

        protected override void DibujarCuerpo()
        {
            // With no detail rows nothing is drawn, and Y stays where the header left it.
            if (Det == null || Det.Rows.Count == 0) return;
            double anchoUtil = PdfTools.Cm(19.5);
            
            XFont fontNormal = new XFont("Arial", 9);
            
            XBrush grayRow = new XSolidBrush(XColor.FromArgb(240, 240, 240));

            foreach (DataRow dr in Det.Rows)
            {
                // The name is measured 0.2 cm narrower than its column, matching the 0.1 cm
                // padding on each side used when it is drawn. The row grows to fit a wrapped name
                // but is never lower than AltoFila (0.65 cm).
                double altoNombre = PdfTools.CalcularAltoFilaNombre(G, fontNormal, dr["NombreAlumno"].ToString(), ColNombre - PdfTools.Cm(0.2));
                double altoCalc = Math.Max(AltoFila, altoNombre);

                // The full row height is passed before any part of the row is drawn.
                VerificarEspacio(altoCalc);
                // Shading follows the parity of the list number, not the row's position, so gaps
                // in NumLista can place two shaded rows next to each other.
                bool esZebra = Convert.ToInt32(dr["NumLista"]) % 2 == 0;

                G.DrawLine(PdfTools.Linea, X, Y, X + anchoUtil, Y);
                if (esZebra) G.DrawRectangle(grayRow, X, Y, anchoUtil, altoCalc);

                double cx = X;
                PdfTools.DrawTextCenter(G, dr["NumLista"].ToString(), fontNormal, cx, Y, ColNum, altoCalc); cx += ColNum;
                PdfTools.DrawTextCenter(G, dr["ClaveUnica"].ToString(), fontNormal, cx, Y, ColClave, altoCalc); cx += ColClave;
                PdfTools.DrawTextMultilineLeft(G, dr["NombreAlumno"].ToString(), fontNormal, cx + PdfTools.Cm(0.1), Y, ColNombre - PdfTools.Cm(0.2), altoCalc); cx += ColNombre;

                for (int i = 1; i <= NumEspeciales; i++)
                {
                    PdfTools.DrawTextCenter(G, dr[$"ColEspecial{i}Valor"].ToString(), fontNormal, cx, Y, ColEsp[i - 1], altoCalc);
                    cx += ColEsp[i - 1];
                }
                PdfTools.DrawTextCenter(G, dr["Calificacion"].ToString(), fontNormal, cx, Y, ColOrd, altoCalc); cx += ColOrd;
                PdfTools.DrawTextCenter(G, dr["CalificacionEnLetra"].ToString(), fontNormal, cx, Y, ColCalifL, altoCalc); cx += ColCalifL;
                PdfTools.DrawTextCenter(G, dr["RegAdmin"].ToString(), fontNormal, cx, Y, ColRegAdm, altoCalc); cx += ColRegAdm;

                double vx = X;
                foreach (double w in ColumnasCompletas())
                {
                    G.DrawLine(PdfTools.Linea, vx, Y, vx, Y + altoCalc);
                    vx += w;
                }

                G.DrawLine(PdfTools.Linea, X + anchoUtil, Y, X + anchoUtil, Y + altoCalc);
                G.DrawLine(PdfTools.Linea, X, Y + altoCalc, X + anchoUtil, Y + altoCalc);
                // Redraws the top border, because the gray fill of a shaded row was painted over
                // the first one.
                G.DrawLine(PdfTools.Linea, X, Y, X + anchoUtil, Y);

                Y += altoCalc;
            }
        }

        /// <summary>
        /// Returns the widths in drawing order, the same order as the header labels and row cells,
        /// so the vertical separators line up with the text.
        /// </summary>
        private double[] ColumnasCompletas()
        {
            List<double> lst = new List<double> { ColNum, ColClave, ColNombre };
            lst.AddRange(ColEsp);
            lst.Add(ColOrd);
            lst.Add(ColCalifL);
            lst.Add(ColRegAdm);
            return lst.ToArray();
        }

        protected override void DibujarPie()
        {
            // Without a first Enc row no footer is drawn.
            DataRow drEnc = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            if (drEnc == null) return;
            
            _footerSelector.DibujarPie(G, drEnc, X, Y, AnchoUtil, TipoReporte);
        }

        protected override void DibujarEncabezadoInstitucional()
        {
            DataRow drEnc = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            if (drEnc == null) return;
            DataRow drLogoRow = Logo?.Rows.Count > 0 ? Logo.Rows[0] : null;
            // Y advances by the height the header selector returns, plus a 0.3 cm gap before the
            // table.
            Y += _headerSelector.DibujarEncabezado(G, drEnc, drLogoRow, X, Y, AnchoUtil, TipoReporte);
            Y += PdfTools.Cm(0.3);
        }
    }
}
