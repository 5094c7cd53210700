/*
 * Renders a student list whose columns are set at runtime as ColumnaReporte entries, each giving a
 * Det field, a header and a width in centimetres. The first column flagged EsNombre takes whatever
 * width the others leave, and its wrapped text sets each row's height.
 * DebeUsarOrientacionHorizontal tells the base class to use landscape when asked, or when the
 * other columns plus a minimum name width do not fit a portrait letter page. DibujarEncabezado
 * rewrites the widths in place and draws the header, then DibujarCuerpo and DibujarPie reuse those
 * widths and the shared cursor Y.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF
{
    public class PdfRendererListaCompleta : PdfRendererBase
    {
        public bool ModoHorizontal { get; set; }
        public List<ColumnaReporte> Columnas { get; set; }

        private double AltoEnc = PdfTools.Cm(0.75);
        private double AltoFilaBase = PdfTools.Cm(0.6);
        private XFont fontHeader = new XFont("Arial", 8, XFontStyleEx.Bold);
        private XFont fontBody = new XFont("Arial", 8);

        public PdfRendererListaCompleta()
        {
            TipoReporte = "LISTA COMPLETA";
            Columnas = new List<ColumnaReporte>();
        }

        protected override void ResolverColumnasAImprimir()
        {
            // Sets the name column to AnchoUtil minus the other columns, with a floor of 3 cm, and
            // converts points back to cm by dividing by Cm(1). Example: with AnchoUtil at 19.5 cm
            // and the others summing to 8 cm, the name gets 11.5 cm; if the others sum to 18 cm,
            // it gets 3 cm.
            if (Columnas == null || Columnas.Count == 0) return;
            // Recalcular el ancho del nombre para que llene el espacio restante
            var colNombre = Columnas.FirstOrDefault(c => c.EsNombre);
            if (colNombre == null) return;
            double anchoOtras = Columnas.Where(c => !c.EsNombre).Sum(c => PdfTools.Cm(c.AnchoCm));
            double anchoNombreNuevo = AnchoUtil - anchoOtras;
            if (anchoNombreNuevo < PdfTools.Cm(3)) anchoNombreNuevo = PdfTools.Cm(3); // mínimo 3 cm
            colNombre.AnchoCm = anchoNombreNuevo / PdfTools.Cm(1);
        }

        /// <summary>
        /// Activa orientación horizontal si el modo manual está on O si las columnas exceden el ancho vertical.
        /// </summary>
        protected override bool DebeUsarOrientacionHorizontal()
        {
            return ModoHorizontal || ExcedeLimiteVertical();
        }

        protected override void DibujarEncabezadoInstitucional()
        {
            if (Enc == null || Enc.Rows.Count == 0) return;
            var drEnc = Enc.Rows[0];
            var drLogo = (Logo != null && Logo.Rows.Count > 0) ? Logo.Rows[0] : null;
            Y += _headerSelector.DibujarEncabezado(G, drEnc, drLogo, X, Y, AnchoUtil, TipoReporte);
            Y += PdfTools.Cm(0.25);
        }

        protected override void DibujarEncabezado()
        {
            // The widths are adjusted each time the header is drawn. Repeating this gives the same
            // result, since the other columns already meet the 0.7 cm floor and the name width is
            // rebuilt from them.
            AjustarAnchosColumnas();
            DibujarEncabezadoVertical();
        }

        private void AjustarAnchosColumnas()
        {
            if (Columnas == null || Columnas.Count == 0) return;
            var colNombre = Columnas.FirstOrDefault(c => c.EsNombre);
            if (colNombre == null) return;

            foreach (var col in Columnas.Where(c => !c.EsNombre))
            {
                // Changes AnchoCm on the caller's ColumnaReporte objects in place.
                if (col.AnchoCm < 0.7) col.AnchoCm = 0.7; // ancho mínimo 0.7 cm
            }

            double anchoOtras = Columnas.Where(c => !c.EsNombre).Sum(c => PdfTools.Cm(c.AnchoCm));
            double anchoRestante = AnchoUtil - anchoOtras;
            // Here the name column keeps at least 4 cm, rather than the 3 cm used in
            // ResolverColumnasAImprimir.
            if (anchoRestante < PdfTools.Cm(4)) anchoRestante = PdfTools.Cm(4); // mínimo 4 cm para el nombre
            colNombre.AnchoCm = anchoRestante / PdfTools.Cm(1);
        }

        public bool ExcedeLimiteVertical()
        {
            // The portrait width is the letter width of 21.59 cm minus both margins. Example:
            // margins of 1 cm leave 19.59 cm, and other columns of 16.5 cm plus the 3.5 cm minimum
            // name make 20 cm, which exceeds it. The sum uses AnchoCm as given, before the 0.7 cm
            // floor is applied.
            double anchoUtil = PdfTools.Cm(21.59) - MargenIzq - MargenDer;
            return ExcedeLimite(anchoUtil);
        }

        private bool ExcedeLimite(double anchoUtil)
        {
            double anchoMinimoNombre = PdfTools.Cm(3.5);
            double anchoOtras = 0;
            foreach (var col in Columnas) { if (!col.EsNombre) anchoOtras += PdfTools.Cm(col.AnchoCm); }
            return (anchoOtras + anchoMinimoNombre) > anchoUtil;
        }

        private void DibujarEncabezadoVertical()
        {
            XFont fontHeaderLocal = new XFont("Arial", 8.5, XFontStyleEx.Bold);
            XBrush headerBrush = new XSolidBrush(XColor.FromArgb(235, 235, 235));
            G.DrawRectangle(headerBrush, X, Y, AnchoUtil, AltoEnc);

            double cx = X;
            foreach (var col in Columnas)
            {
                double w = PdfTools.Cm(col.AnchoCm);
                // A header may contain "\n" to break onto several lines; a null header prints
                // nothing.
                PdfTools.DrawTextMultiLineCenter(G, Y, col.Header ?? "", fontHeaderLocal, cx, Y, w, AltoEnc);
                cx += w;
            }
            G.DrawRectangle(PdfTools.Linea, X, Y, AnchoUtil, AltoEnc);
            cx = X;
            foreach (var col in Columnas)
            {
                double w = PdfTools.Cm(col.AnchoCm);
                G.DrawLine(PdfTools.Linea, cx, Y, cx, Y + AltoEnc);
                cx += w;
            }
            // The closing line sits at the end of the last column, which matches X + AnchoUtil
            // only when the widths add up to AnchoUtil.
            G.DrawLine(PdfTools.Linea, cx, Y, cx, Y + AltoEnc);
            Y += AltoEnc;
        }

        protected override void DibujarCuerpo()
        {
            if (Det == null || Det.Rows.Count == 0) return;
            XBrush rowBrush = new XSolidBrush(XColor.FromArgb(245, 245, 245));
            // Shading uses the row's position counted from 1, so the 2nd, 4th and later even rows
            // are grey.
            int rowIndex = 0;

            foreach (DataRow dr in Det.Rows)
            {
                rowIndex++;
                double altoRealFila = 0;
                var colNombre = Columnas.FirstOrDefault(c => c.EsNombre);
                // The height is measured only when the name field exists in Det; otherwise the row
                // keeps the 0.6 cm base height. The text is measured at the column width minus
                // 0.15 cm and drawn at the column width minus 0.1 cm, inset by 0.05 cm.
                if (colNombre != null && Det.Columns.Contains(colNombre.Campo))
                {
                    double w = PdfTools.Cm(colNombre.AnchoCm) - PdfTools.Cm(0.15);
                    altoRealFila = PdfTools.CalcularAltoFilaNombre(G, fontBody, Convert.ToString(dr[colNombre.Campo]), w);
                }
                double altoFinal = Math.Max(AltoFilaBase, altoRealFila);
                VerificarEspacio(altoFinal);

                if (rowIndex % 2 == 0) G.DrawRectangle(rowBrush, X, Y, AnchoUtil, altoFinal);

                double cx = X;
                foreach (var col in Columnas)
                {
                    double colW = PdfTools.Cm(col.AnchoCm);
                    string val = "";
                    // A column whose Campo is absent from Det prints an empty cell, and DBNull
                    // also prints as empty.
                    if (Det.Columns.Contains(col.Campo)) val = Convert.ToString(dr[col.Campo]);
                    if (col.EsNombre)
                    {
                        PdfTools.DrawTextMultilineLeft(G, val, fontBody, cx + PdfTools.Cm(0.05), Y, colW - PdfTools.Cm(0.1), altoFinal);
                    }
                    else
                    {
                        PdfTools.DrawTextCenter(G, val, fontBody, cx, Y, colW, altoFinal);
                    }
                    cx += colW;
                }
                // Borders are drawn after the shading and the text so the fill cannot cover them.
                G.DrawLine(PdfTools.Linea, X, Y, X + AnchoUtil, Y);
                G.DrawLine(PdfTools.Linea, X, Y + altoFinal, X + AnchoUtil, Y + altoFinal);
                double cx2 = X;
                foreach (var col in Columnas)
                {
                    double colW = PdfTools.Cm(col.AnchoCm);
                    G.DrawLine(PdfTools.Linea, cx2, Y, cx2, Y + altoFinal);
                    cx2 += colW;
                }
                G.DrawLine(PdfTools.Linea, cx2, Y, cx2, Y + altoFinal);
                Y += altoFinal;
            }
        }

        protected override void DibujarPie()
        {
            if (Enc == null || Enc.Rows.Count == 0) return;
            var drEnc = Enc.Rows[0];
            // The footer starts at the current Y under the last row and also receives the page
            // height.
            _footerSelector.DibujarPie(G, drEnc, X, Y, AnchoUtil, TipoReporte, Pagina.Height);
        }
    }

    /// <summary>
    /// One printable column: Campo is the Det column name, and AnchoCm is its width in cm, which
    /// the renderer overwrites for the EsNombre column and raises to 0.7 cm for any narrower
    /// column.
    /// </summary>
    public class ColumnaReporte
    {
        public string Header { get; set; }
        public string Campo { get; set; }
        public double AnchoCm { get; set; }
        /// Si es true, esta columna ocupa el espacio restante automáticamente (columna variable)
        public bool EsNombre { get; set; }
    }
}
