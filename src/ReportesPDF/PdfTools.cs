using System.Collections.Generic;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF
{
    /// <summary>
    /// Medidas y trazos de texto comunes a los reportes PDF.
    /// </summary>
    public static class PdfTools
    {
        // Las fuentes se registran antes de que cualquier reporte cree su primer XFont.
        static PdfTools()
        {
            FuentesPdf.Registrar();
        }

        public static readonly XPen Linea = new XPen(XColors.Black, 0.5);

        public static readonly XStringFormat CenterLeftFormat = new XStringFormat
        {
            Alignment = XStringAlignment.Near,
            LineAlignment = XLineAlignment.Center
        };

        public static double Cm(double cm) => cm / 2.54 * 72;

        /// <summary>Encabezado de una columna ponderada: nombre y porcentaje en dos renglones.</summary>
        public static string BuildHeader(string nombre, string porcentaje)
        {
            return string.IsNullOrWhiteSpace(porcentaje) ? nombre : nombre + "\n" + porcentaje;
        }

        public static void DrawTextCenter(XGraphics g, string texto, XFont f, double x, double y, double w, double h)
        {
            g.DrawString(texto ?? "", f, XBrushes.Black, new XRect(x, y, w, h), XStringFormats.Center);
        }

        /// <summary>Renglones separados por '\n', cada uno centrado; el bloque, centrado en la celda.</summary>
        public static void DrawTextMultiLineCenter(XGraphics g, double yBase, string texto, XFont f, double x, double y, double w, double h)
        {
            string[] lineas = (texto ?? "").Replace("\r\n", "\n").Split('\n');
            double alto = f.GetHeight();
            double yi = y + (h - alto * lineas.Length) / 2;
            foreach (string l in lineas)
            {
                g.DrawString(l, f, XBrushes.Black, new XRect(x, yi, w, alto), XStringFormats.Center);
                yi += alto;
            }
        }

        /// <summary>Texto partido en palabras al ancho w, alineado a la izquierda y centrado en alto.</summary>
        public static void DrawTextMultilineLeft(XGraphics g, string texto, XFont f, double x, double y, double w, double h)
        {
            List<string> lineas = PartirLineas(g, f, texto, w);
            double alto = f.GetHeight();
            double yi = y + (h - alto * lineas.Count) / 2;
            foreach (string l in lineas)
            {
                g.DrawString(l, f, XBrushes.Black, new XRect(x, yi, w, alto), CenterLeftFormat);
                yi += alto;
            }
        }

        /// <summary>Alto que ocupa el texto como lo dibuja DrawTextMultilineLeft, más 0.1 cm arriba y abajo.</summary>
        public static double CalcularAltoFilaNombre(XGraphics g, XFont f, string texto, double w)
        {
            return PartirLineas(g, f, texto, w).Count * f.GetHeight() + Cm(0.2);
        }

        private static List<string> PartirLineas(XGraphics g, XFont f, string texto, double w)
        {
            var lineas = new List<string>();
            string actual = "";
            foreach (string p in (texto ?? "").Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string prueba = actual.Length == 0 ? p : actual + " " + p;
                if (actual.Length > 0 && g.MeasureString(prueba, f).Width > w)
                {
                    lineas.Add(actual);
                    actual = p;
                }
                else actual = prueba;
            }
            lineas.Add(actual);
            return lineas;
        }
    }
}
