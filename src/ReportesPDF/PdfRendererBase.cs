/*
 * Holds the page loop shared by the PDF reports. Render opens one document and creates the first
 * page, lets the subclass fix its columns, then calls the four abstract drawing steps in order and
 * returns the saved bytes. Drawing uses the shared cursor X, Y on the current graphics G. When
 * VerificarEspacio is given a row height that would run into the footer area, it closes the page
 * with its footer and redraws both headers on a fresh page.
 */
using System;
using System.Data;
using System.IO;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using BuscaGrupos.ReportesPDF.Renderers.Encabezados;
using BuscaGrupos.ReportesPDF.Renderers.Pies;

namespace BuscaGrupos.ReportesPDF
{
    /// <summary>
    /// Base de los reportes PDF: página carta, encabezado institucional, encabezado de columnas,
    /// cuerpo y pie, en ese orden. Una fila que no cabe pasa completa a una página nueva.
    /// </summary>
    public abstract class PdfRendererBase
    {
        public DataTable Enc { get; set; }
        public DataTable Det { get; set; }
        public DataTable Logo { get; set; }

        protected PdfDocument Documento;
        protected PdfPage Pagina;
        protected XGraphics G;
        protected double X;
        protected double Y;
        protected string TipoReporte = "";

        /// <summary>
        /// (21.59 − 19.5) / 2 = 1.045 cm per side, which centres a 19.5 cm wide body on the 21.59
        /// cm width of a letter page.
        /// </summary>
        protected double MargenIzq = PdfTools.Cm((21.59 - 19.5) / 2);
        protected double MargenDer = PdfTools.Cm((21.59 - 19.5) / 2);
        protected double MargenSup = PdfTools.Cm(1.0);
        /// <summary>
        /// Reads Pagina, so it is only valid once NuevaPagina has created a page.
        /// </summary>
        protected double AnchoUtil => Pagina.Width.Point - MargenIzq - MargenDer;

        protected XFont FontNormal = new XFont("Arial", 8, XFontStyleEx.Regular);
        protected XFont FontBold = new XFont("Arial", 8, XFontStyleEx.Bold);

        protected readonly PdfHeaderRenderer _headerSelector = new PdfHeaderRenderer();
        protected readonly PdfFooterRenderer _footerSelector = new PdfFooterRenderer();

        private bool _horizontal;

        protected abstract void DibujarEncabezadoInstitucional();
        protected abstract void DibujarEncabezado();
        protected abstract void DibujarCuerpo();
        protected abstract void DibujarPie();

        protected virtual void ResolverColumnasAImprimir() { }

        protected virtual bool DebeUsarOrientacionHorizontal() => false;

        protected virtual double GetLimiteInferiorCuerpo()
        {
            // The body ends where the footer for TipoReporte begins: on a 792-point letter page
            // with a 60-point footer, rows must end by 732.
            return Pagina.Height.Point - _footerSelector.ObtenerAlturaPie(TipoReporte);
        }

        public byte[] Render()
        {
            using (Documento = new PdfDocument())
            {
                // Orientation is read before the first page exists, so NuevaPagina applies the
                // same orientation to every page.
                _horizontal = DebeUsarOrientacionHorizontal();
                NuevaPagina();
                ResolverColumnasAImprimir();
                DibujarEncabezadoInstitucional();
                DibujarEncabezado();
                DibujarCuerpo();
                DibujarPie();
                // Releases the last page's graphics before saving; the graphics of earlier pages
                // are released in VerificarEspacio.
                G.Dispose();

                using (var ms = new MemoryStream())
                {
                    Documento.Save(ms, false);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Si una fila de alto <paramref name="alto"/> no cabe sobre el pie, cierra la página con
        /// su pie y sigue en una nueva con los encabezados.
        /// </summary>
        protected void VerificarEspacio(double alto)
        {
            // A row that ends exactly on the limit still fits. No second check follows the page
            // break, so a row taller than a fresh page's body is drawn past the limit.
            if (Y + alto <= GetLimiteInferiorCuerpo()) return;

            DibujarPie();
            G.Dispose();
            NuevaPagina();
            DibujarEncabezadoInstitucional();
            DibujarEncabezado();
        }

        private void NuevaPagina()
        {
            Pagina = Documento.AddPage();
            Pagina.Size = PageSize.Letter;
            if (_horizontal) Pagina.Orientation = PageOrientation.Landscape;
            G = XGraphics.FromPdfPage(Pagina);
            X = MargenIzq;
            Y = MargenSup;
        }
    }
}
