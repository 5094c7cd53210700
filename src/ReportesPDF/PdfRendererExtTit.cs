/*
 * Renders a student grade list as a five-column table on the page held by PdfRendererBase, sharing
 * the cursor Y with the base class. DibujarEncabezadoInstitucional draws the institutional header
 * through _headerSelector. DibujarEncabezado computes the column widths into fields and draws the
 * column titles, DibujarCuerpo draws one row per Det row using those fields, and DibujarPie places
 * the footer under the last row. DibujarEncabezado must run before DibujarCuerpo, because the body
 * reads the widths it stores.
 */
using System;
using System.Data;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF
{
    public class PdfRendererExtTit : PdfRendererBase
    {
        // Definir constantes de columnas en CM
        private const double COL_NUM_CM = 0.9;
        private const double COL_CLAVE_CM = 1.6;
        private const double COL_NOMBRE_CM = 12.3;
        private const double COL_CALIF_CM = 1.5;
        private const double COL_CALIFL_CM = 3.0;

        // Columnas se calculan en DibujarEncabezado y se reutilizan en DibujarCuerpo
        private double ColNum;
        private double ColClave;
        private double ColNombre;
        private double ColOrd;
        private double ColCalifL; // 'Calificacion con letra'

        private double AltoEncabezado;
        private double AltoFila;

        private const string TIPO = "ORDINARIO";

        public PdfRendererExtTit()
        {
            TipoReporte = TIPO;
        }

        protected override void DibujarEncabezado()
        {
            ColNum = PdfTools.Cm(COL_NUM_CM);
            ColClave = PdfTools.Cm(COL_CLAVE_CM);
            ColNombre = PdfTools.Cm(COL_NOMBRE_CM);
            ColOrd = PdfTools.Cm(COL_CALIF_CM);
            ColCalifL = PdfTools.Cm(COL_CALIFL_CM);

            AltoEncabezado = PdfTools.Cm(0.8);
            AltoFila = PdfTools.Cm(0.65);

            double anchoDeseado = PdfTools.Cm(19.5);
            double sumaCols = ColNum + ColClave + ColNombre + ColOrd + ColCalifL;
            // The nominal widths add up to 0.9 + 1.6 + 12.3 + 1.5 + 3.0 = 19.3 cm, so factor =
            // 19.5 / 19.3 ≈ 1.0104. Every column is stretched in proportion so the table fills
            // exactly 19.5 cm; the name column, for example, becomes ≈ 12.43 cm.
            double factor = anchoDeseado / sumaCols;

            ColNum *= factor;
            ColClave *= factor;
            ColNombre *= factor;
            ColOrd *= factor;
            ColCalifL *= factor;

            // Celda colapsada: fondo ligeramente gris y bordes finos
            XBrush headerBrush = new XSolidBrush(XColor.FromArgb(230, 230, 230));
            // The grey fill is painted first so the labels and borders drawn afterwards sit on top
            // of it.
            G.DrawRectangle(headerBrush, X, Y, anchoDeseado, AltoEncabezado);

            double curX = X;
            XFont headFont = FontBold;

            PdfTools.DrawTextCenter(G, "Núm.", headFont, curX, Y, ColNum, AltoEncabezado);
            curX += ColNum;

            PdfTools.DrawTextMultiLineCenter(
                G,
                Y,
                "Clave\nÚnica",
                headFont,
                curX,
                Y,
                ColClave,
                AltoEncabezado
            );
            curX += ColClave;

            PdfTools.DrawTextCenter(G, "Nombre del Alumno", headFont, curX, Y, ColNombre, AltoEncabezado);
            curX += ColNombre;

            // Reads the first Enc row directly. The test is case-sensitive, so only a description
            // containing uppercase "EXTRA" gets "Extra."; any other description gets "Título".
            string tipoExamen = Enc.Rows[0]["DescripcionExamen"].ToString().Contains("EXTRA") ? "Extra." : "Título";
            PdfTools.DrawTextCenter(G, tipoExamen, headFont, curX, Y, ColOrd, AltoEncabezado);
            curX += ColOrd;

            PdfTools.DrawTextMultiLineCenter(
                G,
                Y,
                "Calificación\ncon letra",
                headFont,
                curX,
                Y,
                ColCalifL,
                AltoEncabezado
            );

            // Borde alrededor
            G.DrawRectangle(PdfTools.Linea, X, Y, anchoDeseado, AltoEncabezado);

            // Verticales internas
            double sep = X;
            // Draws a line at the left edge of each column; the right edge of the last column is
            // drawn separately at X + 19.5 cm.
            foreach (var w in new double[] { ColNum, ColClave, ColNombre, ColOrd, ColCalifL })
            {
                G.DrawLine(PdfTools.Linea, sep, Y, sep, Y + AltoEncabezado);
                sep += w;
            }
            G.DrawLine(PdfTools.Linea, X + anchoDeseado, Y, X + anchoDeseado, Y + AltoEncabezado);

            Y += AltoEncabezado;
        }

        protected override void DibujarCuerpo()
        {
            if (Det == null || Det.Rows.Count == 0) return;

            double anchoDeseado = PdfTools.Cm(19.5);
            XFont bodyFont = FontNormal;
            XBrush rowBrush = new XSolidBrush(XColor.FromArgb(240, 240, 240));

            foreach (DataRow dr in Det.Rows)
            {
                // Calcular altura dinámica para nombre
                double hNom = PdfTools.CalcularAltoFilaNombre(
                    G,
                    bodyFont,
                    dr["NombreAlumno"].ToString(),
                    ColNombre - PdfTools.Cm(0.2)
                );

                // The row height is the larger of 0.65 cm and the wrapped name's height, which is
                // measured at the same width minus 0.2 cm used to draw it, so a long name makes
                // the row taller. VerificarEspacio receives this final height before any part of
                // the row is drawn.
                double h = Math.Max(AltoFila, hNom);
                VerificarEspacio(h);

                // Shading en filas pares (2,4,6...)
                int num = Convert.ToInt32(dr["NumLista"]);
                // Shading follows the parity of NumLista, not the row's position, so a gap in the
                // numbering changes which rows are grey; NumLista must convert to an integer.
                bool shouldShade = (num % 2 == 0);

                // Borde superior
                G.DrawLine(PdfTools.Linea, X, Y, X + anchoDeseado, Y);

                if (shouldShade)
                    G.DrawRectangle(rowBrush, X, Y, anchoDeseado, h);

                double curX = X;
                PdfTools.DrawTextCenter(G, dr["NumLista"].ToString(), bodyFont, curX, Y, ColNum, h);
                curX += ColNum;

                PdfTools.DrawTextCenter(G, dr["ClaveUnica"].ToString(), bodyFont, curX, Y, ColClave, h);
                curX += ColClave;

                // The 0.1 cm inset and the 0.2 cm narrowing leave 0.1 cm of padding on each side
                // and match the width used for hNom.
                PdfTools.DrawTextMultilineLeft(G, dr["NombreAlumno"].ToString(), bodyFont,
                                  curX + PdfTools.Cm(0.1), Y, ColNombre - PdfTools.Cm(0.2), h);
                curX += ColNombre;

                PdfTools.DrawTextCenter(G, dr["Calificacion"].ToString(), bodyFont, curX, Y, ColOrd, h);
                curX += ColOrd;

                PdfTools.DrawTextCenter(G, dr["CalificacionEnLetra"].ToString(), bodyFont, curX, Y, ColCalifL, h);
                curX += ColCalifL;

                // Verticales internas
                double sep = X;
                foreach (var w in new double[] { ColNum, ColClave, ColNombre, ColOrd, ColCalifL })
                {
                    G.DrawLine(PdfTools.Linea, sep, Y, sep, Y + h);
                    sep += w;
                }
                // Bordes
                G.DrawLine(PdfTools.Linea, X + anchoDeseado, Y, X + anchoDeseado, Y + h);
                G.DrawLine(PdfTools.Linea, X, Y + h, X + anchoDeseado, Y + h);
                // The top border is drawn again last because the shading rectangle painted over
                // the first one.
                G.DrawLine(PdfTools.Linea, X, Y, X + anchoDeseado, Y);

                // Advancing Y by the row height makes the next row, or the footer, start directly
                // below this one.
                Y += h;
            }
        }

        protected override void DibujarPie()
        {
            DataRow dr = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            if (dr == null) return;


            // The footer starts at the current Y, right under the last row; Y is not advanced
            // here.
            _footerSelector.DibujarPie(G, dr, X, Y, AnchoUtil, TIPO, 0);

        }

        protected override void DibujarEncabezadoInstitucional()
        {
            DataRow dr = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            // Without an Enc row nothing is drawn and Y stays unchanged; a missing logo row is
            // passed on as null.
            if (dr == null) return;
            DataRow drLogo = Logo?.Rows.Count > 0 ? Logo.Rows[0] : null;

            Y += _headerSelector.DibujarEncabezado(G, dr, drLogo, X, Y, AnchoUtil, TIPO);
            Y += PdfTools.Cm(0.3);
        }
    }
}
