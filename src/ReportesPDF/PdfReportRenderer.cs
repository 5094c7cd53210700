/*
 * Maps a report type to its renderer, hands it the header, detail and logo tables and returns the
 * PDF bytes. UnirPDFs then joins the PDFs of several groups, page by page, into one.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BuscaGrupos.ReportesPDF
{
    /// <summary>
    /// Elige y llena el renderer de cada tipo de reporte, y une los PDF de varios grupos.
    /// </summary>
    public static class PdfReportRenderer
    {
        /// <summary>
        /// Type names are matched exactly, so "acta" or an unknown type gives null with nothing
        /// rendered. The six column values matter only to ORDINARIO, and there only by how many are
        /// filled.
        /// </summary>
        public static byte[] ObtenerReporteRenderizado(string tipoReporte, DataTable enc, DataTable det, DataTable logo,
            string pp, string tf, string pf, string lp, string tp, string eo, bool formatoNuevoActa)
        {
            // Runs before any renderer is built, because PdfRendererBase creates its XFont fields
            // in its field initializers.
            FuentesPdf.Registrar();

            PdfRendererBase renderer;
            switch (tipoReporte)
            {
                case "ACTA":
                    renderer = new PdfRendererActas { FormatoNuevoActa = formatoNuevoActa };
                    break;
                case "PARCIAL":
                    renderer = new PdfRendererParciales();
                    break;
                case "ORDINARIO":
                    // Counts the non-blank values and caps the count at five: pp, tf and pf filled
                    // with the rest blank gives 3, and all six filled gives 5.
                    int columnas = new[] { pp, tf, pf, lp, tp, eo }.Count(p => !string.IsNullOrWhiteSpace(p));
                    renderer = new PdfRendererOrdinario(System.Math.Min(columnas, 5));
                    break;
                case "EXTRAORDINARIO":
                case "TITULO":
                    renderer = new PdfRendererExtTit();
                    break;
                default:
                    return null;
            }

            renderer.Enc = enc;
            renderer.Det = det;
            renderer.Logo = logo;
            return renderer.Render();
        }

        /// <summary>Une las páginas de los PDF en uno; sin PDF que unir devuelve null.</summary>
        public static byte[] UnirPDFs(List<byte[]> pdfs)
        {
            var partes = (pdfs ?? new List<byte[]>()).Where(p => p != null && p.Length > 0).ToList();
            if (partes.Count == 0) return null;
            // A single PDF is returned as given, without being parsed again.
            if (partes.Count == 1) return partes[0];

            using (var salida = new PdfDocument())
            {
                foreach (byte[] pdf in partes)
                {
                    // Opening in Import mode is what allows the source pages to be added to
                    // another document.
                    using (var ms = new MemoryStream(pdf))
                    using (PdfDocument origen = PdfReader.Open(ms, PdfDocumentOpenMode.Import))
                    {
                        foreach (PdfPage pagina in origen.Pages)
                            salida.AddPage(pagina);
                    }
                }

                using (var ms = new MemoryStream())
                {
                    salida.Save(ms, false);
                    return ms.ToArray();
                }
            }
        }
    }
}
