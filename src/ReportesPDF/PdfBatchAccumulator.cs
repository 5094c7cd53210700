using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace BuscaGrupos.ReportesPDF
{
    /// <summary>
    /// Junta los PDF de muchos grupos sin tenerlos todos en memoria: cada lote de
    /// <c>tamañoLote</c> se une en un archivo de la carpeta temporal, y al final los lotes en uno.
    /// </summary>
    public class PdfBatchAccumulator : IDisposable
    {
        private readonly int _tamañoLote;
        private readonly string _carpeta;
        private readonly List<byte[]> _pendientes = new List<byte[]>();
        private readonly List<string> _lotes = new List<string>();

        public PdfBatchAccumulator(int tamañoLote, string carpetaTemporal)
        {
            _tamañoLote = Math.Max(1, tamañoLote);
            _carpeta = carpetaTemporal;
            Directory.CreateDirectory(_carpeta);
        }

        public bool HasPdfs => _pendientes.Count > 0 || _lotes.Count > 0;

        public void Add(byte[] pdf)
        {
            if (pdf == null || pdf.Length == 0) return;
            _pendientes.Add(pdf);
            if (_pendientes.Count >= _tamañoLote) CerrarLote();
        }

        /// <summary>Escribe el PDF final en la carpeta temporal y lo abre con el visor del escritorio.</summary>
        public bool GetFinalPdf()
        {
            CerrarLote();
            var partes = new List<byte[]>();
            foreach (string lote in _lotes) partes.Add(File.ReadAllBytes(lote));
            byte[] final = PdfReportRenderer.UnirPDFs(partes);
            if (final == null) return false;

            string ruta = Path.Combine(_carpeta, "Reporte_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".pdf");
            File.WriteAllBytes(ruta, final);
            try
            {
                Process.Start(new ProcessStartInfo(ruta) { UseShellExecute = true });
            }
            catch (Exception)
            {
                // Sin visor de PDF en el escritorio el archivo queda en la carpeta temporal.
            }
            return true;
        }

        private void CerrarLote()
        {
            if (_pendientes.Count == 0) return;
            string ruta = Path.Combine(_carpeta, "lote_" + _lotes.Count + ".pdf");
            File.WriteAllBytes(ruta, PdfReportRenderer.UnirPDFs(_pendientes));
            _lotes.Add(ruta);
            _pendientes.Clear();
        }

        public void Dispose()
        {
            foreach (string lote in _lotes)
            {
                try { File.Delete(lote); } catch (IOException) { }
            }
            _lotes.Clear();
            _pendientes.Clear();
        }
    }
}
