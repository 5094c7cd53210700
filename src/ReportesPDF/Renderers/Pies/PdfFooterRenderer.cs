/*
 * Picks the footer layout for a report type. DibujarPie draws it, and ObtenerAlturaPie reports its
 * height so a caller can reserve that space before laying out the page body. Both methods
 * normalise the type the same way, map it to the same renderer, and return 0 for an unknown type.
 */
using System;
using System.Data;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF.Renderers.Pies
{
    public class PdfFooterRenderer
    {
        private readonly PdfFooterActasRenderer _footerActas = new PdfFooterActasRenderer();
        private readonly PdfFooterParcialesRenderer _footerParciales = new PdfFooterParcialesRenderer();
        private readonly PdfFooterFinalesRenderer _footerFinales = new PdfFooterFinalesRenderer();

        public double DibujarPie(
            XGraphics g,
            DataRow enc,
            double x,
            double y,
            double anchoUtil,
            string tipoReporte,
            double alturaPagina = 0)
        {
            // With no header row nothing is drawn and 0 is returned, so no footer space counts as
            // used.
            if (enc == null) return 0;
            tipoReporte = (tipoReporte ?? "").Trim().ToUpperInvariant();
            switch (tipoReporte)
            {
                case "ACTA":
                    // alturaPagina reaches only the partial and final layouts; the acta footer
                    // doesn't take it.
                    return _footerActas.Dibujar(g, enc, x, y, anchoUtil);

                case "PARCIAL":
                    return _footerParciales.Dibujar(g, enc, x, y, anchoUtil, alturaPagina);

                case "ORDINARIO":
                case "EXTRAORDINARIO":
                case "TITULO":
                // Both spellings are listed because the text is upper-cased, not stripped of
                // accents: "título" becomes "TÍTULO".
                case "TÍTULO":
                    return _footerFinales.Dibujar(g, enc, x, y, anchoUtil, alturaPagina);

                case "LISTA COMPLETA":
                    // Usa el mismo diseño que las listas parciales
                    return _footerParciales.Dibujar(g, enc, x, y, anchoUtil, alturaPagina);
            }
            return 0;
        }

        public double ObtenerAlturaPie(string tipoReporte)
        {
            tipoReporte = (tipoReporte ?? "").Trim().ToUpperInvariant();
            switch (tipoReporte)
            {
                case "ACTA": return _footerActas.ObtenerAltura();
                case "PARCIAL":
                // This mapping must match DibujarPie's, so the height reserved equals the footer
                // actually drawn.
                case "LISTA COMPLETA": return _footerParciales.ObtenerAltura();
                case "ORDINARIO":
                case "EXTRAORDINARIO":
                case "TITULO":
                case "TÍTULO": return _footerFinales.ObtenerAltura();
            }
            return 0;
        }
    }
}
