using System;
using System.Data;
using PdfSharp.Drawing;
using BuscaGrupos.ReportesPDF.Renderers.Encabezados;
using BuscaGrupos.ReportesPDF.Renderers.Pies;

namespace BuscaGrupos.ReportesPDF
{
    /// <summary>
    /// Exam record ("acta") with fixed columns scaled to 19.5 cm. The column widths are fields
    /// because DibujarCuerpo reuses the values computed when the header is drawn.
    /// </summary>
    public class PdfRendererActas : PdfRendererBase
    {
        // Definir constantes de columnas en CM
        private const double COL_NUM_CM = 0.9;
        /// <summary>
        /// The nominal widths sum to 19.3 cm, so they are stretched slightly (factor ≈ 1.0104) to
        /// reach 19.5 cm.
        /// </summary>
        private const double COL_CLAVE_CM = 1.6;
        private const double COL_NOMBRE_CM = 10.9;
        private const double COL_CALIF_CM = 2.0;
        private const double COL_REGADM_CM = 1.3;
        private const double COL_ESTATUS_CM = 2.6;

        // Columnas se calculan en DibujarEncabezado y se reutilizan en DibujarCuerpo
        private double ColNum;
        private double ColClave;
        private double ColNombre;
        private double ColCalif;
        private double ColRegAdm;
        private double ColEstatus;

        private double AltoEncabezado;
        private double AltoFila;

        private const string TIPO = "ACTA";

        public PdfRendererActas()
        {
            TipoReporte = TIPO;
        }

        // Property para indicar si se usará el formato nuevo
        public bool FormatoNuevoActa { get; set; }

        // Delta adicional cuando el formato nuevo está activo
        private double DeltaCompacto => PdfTools.Cm(0.65);

        /// <summary>
        /// Must run before DibujarCuerpo on each page; the body reads the Col* fields that are set
        /// here.
        /// </summary>
        protected override void DibujarEncabezado()
        {
            ColNum = PdfTools.Cm(COL_NUM_CM);
            ColClave = PdfTools.Cm(COL_CLAVE_CM);
            ColNombre = PdfTools.Cm(COL_NOMBRE_CM);
            ColCalif = PdfTools.Cm(COL_CALIF_CM);
            ColRegAdm = PdfTools.Cm(COL_REGADM_CM);
            ColEstatus = PdfTools.Cm(COL_ESTATUS_CM);

            AltoEncabezado = PdfTools.Cm(0.6);
            AltoFila = PdfTools.Cm(0.42);

            // Ancho deseado total (centrado dentro del marco)
            double anchoDeseado = PdfTools.Cm(19.5);

            // Calcular suma actual y factor de escala
            double sumaCols = ColNum + ColClave + ColNombre + ColCalif + ColRegAdm + ColEstatus;
            double factor = anchoDeseado / sumaCols;

            ColNum *= factor;
            ColClave *= factor;
            ColNombre *= factor;
            ColCalif *= factor;
            ColRegAdm *= factor;
            ColEstatus *= factor;

            // Fondo blanco del encabezado
            G.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 255, 255)), X, Y, anchoDeseado, AltoEncabezado);

            // Dibujar etiquetas centradas usando el helper que centra horizontal y verticalmente
            double curX = X;
            XFont headFont = new XFont("Arial", 8, XFontStyleEx.Bold);

            // 'Núm.' single-line -> usar CenterMiddle
            PdfTools.DrawTextCenter(G, "Núm.", headFont, curX, Y, ColNum, AltoEncabezado);
            curX += ColNum;

            // 'Clave Única' -> dos líneas, centradas
            PdfTools.DrawTextMultiLineCenter(G, Y, "Clave\nÚnica", headFont, curX, Y, ColClave, AltoEncabezado);
            curX += ColClave;

            // 'Nombre del Alumno' single-line
            PdfTools.DrawTextCenter(G, "Nombre del Alumno", headFont, curX, Y, ColNombre, AltoEncabezado);
            curX += ColNombre;

            // 'Calificación' single-line
            PdfTools.DrawTextCenter(G, "Calificación", headFont, curX, Y, ColCalif, AltoEncabezado);
            curX += ColCalif;

            // 'Reg. Adm.' -> dos líneas, centradas
            PdfTools.DrawTextMultiLineCenter(G, Y, "Reg.\nAdm.", headFont, curX, Y, ColRegAdm, AltoEncabezado);
            curX += ColRegAdm;

            // 'Estatus' single-line
            PdfTools.DrawTextCenter(G, "Estatus", headFont, curX, Y, ColEstatus, AltoEncabezado);

            // borde alrededor del encabezado y líneas verticales
            G.DrawRectangle(PdfTools.Linea, X, Y, anchoDeseado, AltoEncabezado);
            double sep = X;
            foreach (var w in new double[] { ColNum, ColClave, ColNombre, ColCalif, ColRegAdm, ColEstatus })
            {
                G.DrawLine(PdfTools.Linea, sep, Y, sep, Y + AltoEncabezado);
                sep += w;
            }
            // última línea derecha
            G.DrawLine(PdfTools.Linea, X + anchoDeseado, Y, X + anchoDeseado, Y + AltoEncabezado);

            Y += AltoEncabezado;
        }

        protected override void DibujarCuerpo()
        {
            if (Det == null || Det.Rows.Count == 0) return;

            double anchoDeseado = PdfTools.Cm(19.5);
            XFont bodyFont = new XFont("Arial", 8);
            XBrush rowBrush = new XSolidBrush(XColor.FromArgb(245, 245, 245));

            // Required columns: NombreAlumno, NumLista, ClaveUnica, Calificacion, RegAdmin,
            // EstatusMateria. A missing column throws.
            foreach (DataRow dr in Det.Rows)
            {
                // Calcular altura dinámica para nombre
                double hNom = PdfTools.CalcularAltoFilaNombre(
                    G,
                    bodyFont,
                    dr["NombreAlumno"].ToString(),
                    ColNombre - PdfTools.Cm(0.2)
                );

                // Forzar un mínimo de 0.42 cm (1 renglón) para evitar filas pequeñas.
                double h = Math.Max(AltoFila, hNom);

                VerificarEspacio(h);

                // Calcular num fila; si es par => shading (filas pares: 2,4,6...)
                int num = Convert.ToInt32(dr["NumLista"]);
                bool shaded = (num % 2 == 0);

                // Dibujar borde superior (líneas horizontales)
                G.DrawLine(PdfTools.Linea, X, Y, X + anchoDeseado, Y);

                // Dibujar el shading de la fila
                if (shaded)
                    G.DrawRectangle(rowBrush, X, Y, anchoDeseado, h);

                // Dibujar texto en cada columna (centrado)
                double curX = X;
                PdfTools.DrawTextCenter(G, dr["NumLista"].ToString(), bodyFont, curX, Y, ColNum, h);
                curX += ColNum;

                PdfTools.DrawTextCenter(G, dr["ClaveUnica"].ToString(), bodyFont, curX, Y, ColClave, h);
                curX += ColClave;

                PdfTools.DrawTextMultilineLeft(G, dr["NombreAlumno"].ToString(), bodyFont,
                                  curX + PdfTools.Cm(0.1), Y, ColNombre - PdfTools.Cm(0.2), h);
                curX += ColNombre;

                PdfTools.DrawTextCenter(G, dr["Calificacion"].ToString(), bodyFont, curX, Y, ColCalif, h);
                curX += ColCalif;

                PdfTools.DrawTextCenter(G, dr["RegAdmin"].ToString(), bodyFont, curX, Y, ColRegAdm, h);
                curX += ColRegAdm;

                PdfTools.DrawTextCenter(G, dr["EstatusMateria"].ToString(), bodyFont, curX, Y, ColEstatus, h);
                curX += ColEstatus;

                // Dibujar líneas verticales internas
                double sep = X;
                foreach (var w in new double[] { ColNum, ColClave, ColNombre, ColCalif, ColRegAdm, ColEstatus })
                {
                    G.DrawLine(PdfTools.Linea, sep, Y, sep, Y + h);
                    sep += w;
                }
                // Borde derecho, borde superior y líneas horizontales inferiores
                G.DrawLine(PdfTools.Linea, X + anchoDeseado, Y, X + anchoDeseado, Y + h);
                G.DrawLine(PdfTools.Linea, X, Y, X + anchoDeseado, Y);
                G.DrawLine(PdfTools.Linea, X, Y + h, X + anchoDeseado, Y + h);

                Y += h;
            }
        }

        protected override void DibujarPie()
        {
            DataRow dr = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            if (dr == null) return;


            // El pie se ubica al fondo de la página.
            var footerHeightCalc = new PdfFooterActasRenderer(); 
            // 27.94 cm is the letter page height, so the footer's top is anchored to the page
            // bottom regardless of where the body ended.
            double Y0 = PdfTools.Cm(27.94) - footerHeightCalc.ObtenerAltura();

            // Pie (siempre al final de la página actual).
            _footerSelector.DibujarPie(G, dr, X, Y0, AnchoUtil, TIPO, 0);


        }

        protected override void DibujarEncabezadoInstitucional()
        {
            // Margen superior de 2 cm antes del header
            Y += PdfTools.Cm(2.0);

            // Si el flag indica formato nuevo, añadir el margen compacto
            if (FormatoNuevoActa)
                Y += DeltaCompacto; // delta = 0.65 cm

            DataRow dr = Enc?.Rows.Count > 0 ? Enc.Rows[0] : null;
            if (dr == null) return;
            DataRow drLogo = Logo?.Rows.Count > 0 ? Logo.Rows[0] : null;

            Y += _headerSelector.DibujarEncabezado(G, dr, drLogo, X, Y, AnchoUtil, TIPO);

            // espacio debajo del encabezado
            Y += PdfTools.Cm(0.15);
        }

        /// <summary>
        /// This must mirror the vertical offsets used in DibujarEncabezadoInstitucional and
        /// DibujarPie: 2 cm, plus 0.65 cm in the new format, plus the footer height. Otherwise rows
        /// would overlap the footer.
        /// </summary>
        protected override double GetLimiteInferiorCuerpo()
        {
            var footerHeightCalc = new PdfFooterActasRenderer();
            double Y0 = PdfTools.Cm(27.94) - footerHeightCalc.ObtenerAltura();

            // reservar 2 cm adicionales
            Y0 -= PdfTools.Cm(2.0);

            if (FormatoNuevoActa)
                Y0 -= DeltaCompacto; // delta = 0.65 cm

            return Y0;
        }
    }
}
