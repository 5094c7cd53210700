// Stand-in for ReportViewer's LocalReport (Microsoft.Reporting.WinForms): no report engine.
// Render loads the embedded RDLC layout named by ReportEmbeddedResource from the calling
// program, takes the data source the layout names, and writes a plain PDF with PDFsharp that
// lists each row's fields that the layout's body shows; byte[] fields are drawn as pictures.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport : IDisposable
    {
        public string ReportEmbeddedResource { get; set; }
        public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();

        /// <summary>
        /// Refresh does nothing here; Render reads the data sources anew on each call.
        /// </summary>
        public void Refresh() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // Only "PDF" is accepted here and deviceInfo is ignored, unlike ReportViewer, which
            // also renders formats such as Excel, Word and Image and applies the device settings.
            if (format != "PDF") throw new NotSupportedException(format);
            XDocument layout = CargarLayout(Assembly.GetCallingAssembly());
            XNamespace ns = layout.Root.Name.Namespace;
            // Only the layout's first DataSet is read, so a report with several data sets gets
            // rows from one source only, unlike ReportViewer, which fills each of them.
            XElement dataSet = layout.Root.Element(ns + "DataSets").Element(ns + "DataSet");
            string nombre = (string)dataSet.Attribute("Name");
            List<string> campos = dataSet.Element(ns + "Fields").Elements(ns + "Field")
                .Select(f => (string)f.Element(ns + "DataField")).ToList();
            // The fields the body shows, in its order; all declared ones when it names none.
            var enCuerpo = Regex.Matches(layout.Root.Element(ns + "Body")?.ToString() ?? "", @"Fields!(\w+)\.Value")
                .Cast<Match>().Select(m => m.Groups[1].Value).Where(campos.Contains).Distinct().ToList();
            if (enCuerpo.Count > 0) campos = enCuerpo;
            ReportDataSource origen = DataSources.FirstOrDefault(d => d.Name == nombre)
                ?? throw new InvalidOperationException("A data source instance has not been supplied for the data source '" + nombre + "'.");

            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            return EscribirPdf(Path.GetFileNameWithoutExtension(ReportEmbeddedResource), campos, origen.Value);
        }

        private XDocument CargarLayout(Assembly programa)
        {
            using (Stream s = programa.GetManifestResourceStream(ReportEmbeddedResource ?? ""))
            {
                if (s == null)
                    throw new InvalidOperationException("The report definition for report '" + ReportEmbeddedResource + "' has not been specified.");
                return XDocument.Load(s);
            }
        }

        private static byte[] EscribirPdf(string titulo, List<string> campos, DataTable datos)
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new Fuentes();
            var fTitulo = new XFont("Arial", 11, XFontStyleEx.Bold);
            var fTexto = new XFont("Arial", 8, XFontStyleEx.Regular);
            double margen = 36, foto = 90;

            using (var doc = new PdfDocument())
            {
                PdfPage pagina = null;
                XGraphics g = null;
                double y = 0;
                Action nuevaPagina = () =>
                {
                    g?.Dispose();
                    pagina = doc.AddPage();
                    pagina.Size = PageSize.Letter;
                    g = XGraphics.FromPdfPage(pagina);
                    g.DrawString(titulo, fTitulo, XBrushes.Black, margen, margen);
                    y = margen + 16;
                };
                nuevaPagina();
                double ancho = pagina.Width.Point - 2 * margen;

                foreach (DataRow fila in datos.Rows)
                {
                    var textos = new List<string>();
                    var imagenes = new List<byte[]>();
                    foreach (string campo in campos.Where(datos.Columns.Contains))
                    {
                        object v = fila[campo];
                        if (v is byte[] bytes) imagenes.Add(bytes);
                        else if (v != DBNull.Value) textos.Add(campo + ": " + v);
                    }
                    List<string> lineas = Partir(g, fTexto, string.Join("   ", textos), ancho);
                    double alto = lineas.Count * fTexto.GetHeight() + (imagenes.Count > 0 ? foto + 4 : 0) + 8;
                    if (y + alto > pagina.Height.Point - margen) nuevaPagina();

                    foreach (string l in lineas)
                    {
                        g.DrawString(l, fTexto, XBrushes.Black, new XRect(margen, y, ancho, fTexto.GetHeight()), XStringFormats.TopLeft);
                        y += fTexto.GetHeight();
                    }
                    double x = margen;
                    foreach (byte[] img in imagenes)
                    {
                        // Through System.Drawing to a true-colour PNG: PDFsharp takes pictures with the
                        // same pixel indices as one image, whatever their colour tables.
                        using (var original = System.Drawing.Image.FromStream(new MemoryStream(img)))
                        using (var color = new System.Drawing.Bitmap(original))
                        using (var ms = new MemoryStream())
                        {
                            color.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            XImage imagen = XImage.FromStream(ms);
                            g.DrawImage(imagen, x, y + 2, foto * imagen.PixelWidth / Math.Max(imagen.PixelWidth, imagen.PixelHeight),
                                foto * imagen.PixelHeight / Math.Max(imagen.PixelWidth, imagen.PixelHeight));
                        }
                        x += foto + 8;
                    }
                    if (imagenes.Count > 0) y += foto + 4;
                    g.DrawLine(XPens.Gray, margen, y + 3, margen + ancho, y + 3);
                    y += 8;
                }
                g.Dispose();
                using (var ms = new MemoryStream())
                {
                    doc.Save(ms, false);
                    return ms.ToArray();
                }
            }
        }

        private static List<string> Partir(XGraphics g, XFont f, string texto, double ancho)
        {
            var lineas = new List<string>();
            string actual = "";
            foreach (string p in texto.Split(' '))
            {
                string prueba = actual.Length == 0 ? p : actual + " " + p;
                if (actual.Length > 0 && g.MeasureString(prueba, f).Width > ancho) { lineas.Add(actual); actual = p; }
                else actual = prueba;
            }
            lineas.Add(actual);
            return lineas;
        }

        /// <summary>
        /// Dispose releases nothing here.
        /// </summary>
        public void Dispose() { }

        // "Arial" is drawn with Liberation Sans (Debian fonts-liberation).
        private class Fuentes : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
                => new FontResolverInfo(isBold ? "LiberationSans-Bold" : "LiberationSans-Regular");

            public byte[] GetFont(string faceName)
                => File.ReadAllBytes("/usr/share/fonts/truetype/liberation/" + faceName + ".ttf");
        }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }
        /// <summary>
        /// Value is a DataTable here, while ReportViewer's ReportDataSource takes an object such as
        /// any IEnumerable.
        /// </summary>
        public DataTable Value { get; set; }
    }

    public sealed class Warning
    {
        /// <summary>
        /// Warning carries only Message here, whereas ReportViewer's Warning also has Code,
        /// Severity, ObjectName and ObjectType.
        /// </summary>
        public string Message { get; set; }
    }
}
