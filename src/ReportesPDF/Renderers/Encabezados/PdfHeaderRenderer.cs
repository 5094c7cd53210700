/*
 * Chooses which header layout to draw from the report type and returns whatever that renderer
 * returns. The type is trimmed and upper-cased, so case and surrounding spaces don't matter. The
 * three renderers are created once per instance and reused.
 */
using System;
using System.Data;
using BuscaGrupos.ReportesPDF.Renderers.Encabezados;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF.Renderers.Encabezados
{
    public class PdfHeaderRenderer
    {
        private readonly PdfHeaderActasRenderer _headerActas = new PdfHeaderActasRenderer();
        private readonly PdfHeaderParcialesRenderer _headerParciales = new PdfHeaderParcialesRenderer();
        private readonly PdfHeaderFinalesRenderer _headerFinales = new PdfHeaderFinalesRenderer();

        /// <summary>
        /// Dibuja el encabezado del PDF según el tipo de reporte.
        /// </summary>
        public double DibujarEncabezado(
            XGraphics G,
            DataRow enc,
            DataRow logo,
            double X,
            double Y,
            double AnchoUtil,
            string tipoReporte)
        {
            // Without a header row nothing is drawn and Y comes back unchanged, as for an
            // unrecognised type.
            if (enc == null) return Y;

            if (string.IsNullOrEmpty(tipoReporte)) tipoReporte = "";
            tipoReporte = tipoReporte.Trim().ToUpperInvariant();

            switch (tipoReporte)
            {
                case "ACTA":
                    // The acta layout takes no logo row.
                    return _headerActas.Dibujar(G, enc, X, Y, AnchoUtil);

                case "PARCIAL":
                    return _headerParciales.Dibujar(G, enc, logo, X, Y, AnchoUtil);

                case "ORDINARIO":
                    // Only ORDINARIO maps to the final-list header here; LISTA COMPLETA shares the
                    // partial layout.
                    return _headerFinales.Dibujar(G, enc, logo, X, Y, AnchoUtil);

                case "LISTA COMPLETA":
                    return _headerParciales.Dibujar(G, enc, logo, X, Y, AnchoUtil);

                default:
                    return Y;
            }
        }
    }
}
