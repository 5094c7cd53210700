/*
 * Turns selected grid rows, each naming a subject and a group, into one combined PDF for partial,
 * ordinary, extraordinary, title or acta reports. Each public Imprimir method only fixes the mode
 * arguments and calls ProcesarImpresion. ProcesarImpresion loads all student detail once through
 * GestorReportesDatos in batches and drops groups that have no detail rows. For actas it also
 * loads acta metadata, then asks GeneradorPDF_BG for one PDF per group and hands each to a
 * PdfBatchAccumulator. Progress is reported through three events, and the loaded tables stay in
 * instance fields only for the length of one call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BuscaGrupos.ReportesPDF;

namespace BuscaGrupos.ReportesBG
{
    /// <summary>
    /// Orquestador de impresión (PDF instantáneo).
    /// - UNA sola carga de datos en lote para todo el proceso de impresión.
    /// - Una generación de PDF por fila seleccionada, acumulada en un único documento.
    /// </summary>
    public class GestorReportesBG
    {
        /// <summary>
        /// These settings are read only in the constructor, to build the data gateway and the PDF
        /// generator.
        /// </summary>
        private readonly string _cadenaConexion;
        private readonly string _nombreFacultad;
        private readonly string _cargoAutoridad;
        private readonly string _nombreAutoridad;
        private readonly DataTable _logoInstitucional;
        private readonly DataTable _tablaPonderacionesParciales;

        private readonly GestorReportesDatos _datos;
        private readonly GeneradorPDF_BG _pdf;

        /// <summary>
        /// Per-call state: both tables are cleared before loading, then disposed and set back to
        /// null in the finally block of ProcesarImpresion, so they are null between calls.
        /// </summary>
        private DataTable _dtDetalle;
        private DataTable _dtActas;

        /// <summary>
        /// Raised once per call with the number of rows received, counted before filtering; it is
        /// not raised when the row list is null or empty.
        /// </summary>
        public event EventHandler<ImpresionComenzadaEventArgs> ImpresionComenzada;
        /// <summary>
        /// Raised during loading with the text "Cargando datos", once per group with empty text,
        /// and once at the end with "Terminando..."; loading counts follow the batches, e.g. 65
        /// rows report 30, 60 and 65 of 65.
        /// </summary>
        public event EventHandler<ProgresoEventArgs> ImpresionProgreso;
        /// <summary>
        /// Raised from the finally block, so it also fires after an exception or the early false
        /// return, but not for a null or empty row list.
        /// </summary>
        public event EventHandler ImpresionTerminada;

        public GestorReportesBG(string cadenaConexion,
                                string nombreFacultad,
                                string cargoAutoridad,
                                string nombreAutoridad,
                                DataTable logoInstitucional,
                                DataTable tablaPonderacionesParciales)
        {
            _cadenaConexion = cadenaConexion;
            _nombreFacultad = nombreFacultad;
            _cargoAutoridad = cargoAutoridad;
            _nombreAutoridad = nombreAutoridad;
            _logoInstitucional = logoInstitucional;
            _tablaPonderacionesParciales = tablaPonderacionesParciales;

            // Both collaborators are built once and reused for every print call on this instance;
            // GestorReportesDatos throws here when the connection string is null or empty.
            _datos = new GestorReportesDatos(_cadenaConexion);
            _pdf = new GeneradorPDF_BG(
                _nombreFacultad,
                _cargoAutoridad,
                _nombreAutoridad,
                _tablaPonderacionesParciales,
                _logoInstitucional
            );
        }

        // =====================================================
        // PUBLIC METHODS
        // =====================================================

        public bool? ImprimirParcial(List<DataGridViewRow> filas,
                                     string cicloEscolar,
                                     string periodo,
                                     int numeroParcial,
                                     bool soloListado)
        {
            // The partial number is sent with no exam type, so the detail query runs in partial
            // mode unless soloListado is set.
            return ProcesarImpresion(
                filas, cicloEscolar, periodo,
                numeroParcial, null,
                soloListado, esActa: false,
                validaPagos: true,
                formatoNuevoActa: false
            );
        }

        public bool? ImprimirOrdinario(List<DataGridViewRow> filas,
                                       string cicloEscolar,
                                       string periodo,
                                       bool soloListado)
        {
            // Exam type 1, which ObtenerActaPorGrupo also reads as the ordinary acta;
            // Extraordinario and Titulo below pass 2 and 3.
            return ProcesarImpresion(
                filas, cicloEscolar, periodo,
                null, 1,
                soloListado, esActa: false,
                validaPagos: true,
                formatoNuevoActa: false
            );
        }

        public bool? ImprimirExtraordinario(List<DataGridViewRow> filas,
                                            string cicloEscolar,
                                            string periodo,
                                            bool soloListado)
        {
            return ProcesarImpresion(
                filas, cicloEscolar, periodo,
                null, 2,
                soloListado, esActa: false,
                validaPagos: true,
                formatoNuevoActa: false
            );
        }

        public bool? ImprimirTitulo(List<DataGridViewRow> filas,
                                    string cicloEscolar,
                                    string periodo,
                                    bool soloListado)
        {
            return ProcesarImpresion(
                filas, cicloEscolar, periodo,
                null, 3,
                soloListado, esActa: false,
                validaPagos: true,
                formatoNuevoActa: false
            );
        }

        public bool? ImprimirActa(List<DataGridViewRow> filas,
                                  string cicloEscolar,
                                  string periodo,
                                  int tipoActa,
                                  bool validaPagos,
                                  bool formatoNuevoActa)
        {
            // The acta type travels as the exam type, list-only mode is always off and esActa is
            // on, so acta metadata is loaded; payment checking is left to the caller instead of
            // being forced on.
            return ProcesarImpresion(
                filas, cicloEscolar, periodo,
                null, tipoActa,
                false, true,
                validaPagos, formatoNuevoActa
            );
        }

        // =====================================================
        // CORE OF PDF PROCESSING
        // =====================================================

        private bool? ProcesarImpresion(List<DataGridViewRow> filas,
                                        string cicloEscolar,
                                        string periodo,
                                        int? numeroParcial,
                                        int? claveTipoExamen,
                                        bool soloListado,
                                        bool esActa,
                                        bool validaPagos,
                                        bool formatoNuevoActa)
        {
            // Returns null when nothing is selected, before any event fires; false when no
            // selected group has detail rows; null when no group produced PDF bytes; otherwise the
            // accumulator's final result.
            if (filas == null || filas.Count == 0) return null;

            // Limpieza inicial del directorio temporal
            try
            {
                // Removes every BuscaGrupos_* folder under the temp path, including ones left by
                // earlier calls; a folder that cannot be deleted is skipped silently, and failure
                // to list the folders is ignored too.
                string baseTemp = Path.GetTempPath();
                foreach (var dir in Directory.GetDirectories(baseTemp, "BuscaGrupos_*"))
                {
                    try { Directory.Delete(dir, recursive: true); } catch { }
                }
            }
            catch { }

            // Cleared before loading, so a failure inside the try leaves nothing stale for the
            // finally block to dispose.
            _dtDetalle = null;
            _dtActas = null;

            try
            {
                ImpresionComenzada?.Invoke(this, new ImpresionComenzadaEventArgs(filas.Count));

                // 1) Carga de datos en lote
                _dtDetalle = _datos.CargarDetalleEnBloques(
                    filas,
                    cicloEscolar,
                    periodo,
                    numeroParcial,
                    claveTipoExamen,
                    soloListado,
                    validaPagos,
                    (actual, total) =>
                    {
                        ImpresionProgreso?.Invoke(this, new ProgresoEventArgs(actual, total, "Cargando datos"));
                    }
                );

                // 2) Filtrar las filas que realmente contengan alumnos para procesar
                filas = filas.Where(f =>
                {
                    // Keeps only rows whose subject and group keys match at least one detail row;
                    // single quotes are doubled because the keys go into a DataTable.Select
                    // expression, e.g. group A'1 becomes 'A''1'.
                    string claveMateria = f.Cells["hid_clave_materia"].Value.ToString();
                    string claveGrupo = f.Cells["hid_clave_grupo"].Value.ToString();

                    string filter = $"clave_materia = '{claveMateria.Replace("'", "''")}' AND clave_grupo = '{claveGrupo.Replace("'", "''")}'";
                    return _dtDetalle.Select(filter).Length > 0;
                }).ToList();

                // No selected group has anything to print; the finally block still disposes the
                // detail table and raises ImpresionTerminada.
                if (filas.Count == 0) return false;

                // 3) Cargar metadatos de actas si es acta
                if (esActa)
                {
                    // Uses the filtered rows, so acta metadata is fetched only for groups that
                    // have detail.
                    _dtActas = _datos.CargarActasDesdeBaseDeDatos(filas, cicloEscolar, periodo, claveTipoExamen);
                }

                // 4) Configuración del acumulador de PDFs
                int totalFilas = filas.Count;
                int procesados = 0;

                // A fresh GUID-named folder under temp, matching the BuscaGrupos_* pattern that
                // the next call deletes at its start.
                string tempFolder = Path.Combine(Path.GetTempPath(), "BuscaGrupos_" + Guid.NewGuid().ToString("N"));
                using var acumuladorPdf = new PdfBatchAccumulator(30, tempFolder); // se libera también si un grupo falla

                // Se procesa cada grupo secuencialmente y se acumula en un único PDF
                foreach (var fila in filas)
                {
                    // The counter advances for every row, including rows whose PDF comes back
                    // empty and is skipped.
                    procesados++;
                    ImpresionProgreso?.Invoke(this, new ProgresoEventArgs(procesados, totalFilas, ""));

                    // Each group is rendered alone by passing a one-row list, while the shared
                    // detail and acta tables hold the data for all groups.
                    var filaList = new List<DataGridViewRow> { fila };

                    // Generar PDF del grupo actual en memoria
                    byte[] grupoPdf = _pdf.GenerarPdfPorGrupos(
                        filaList,
                        _dtDetalle,
                        _dtActas,
                        cicloEscolar,
                        periodo,
                        numeroParcial,
                        claveTipoExamen,
                        soloListado,
                        esActa,
                        formatoNuevoActa
                    );

                    // Agregar el PDF del grupo al acumulador
                    if (grupoPdf != null && grupoPdf.Length > 0)
                        acumuladorPdf.Add(grupoPdf);
                }

                ImpresionProgreso?.Invoke(this, new ProgresoEventArgs(filas.Count, filas.Count, "Terminando..."));

                // HasPdfs is false when every group produced null or empty bytes, and the call
                // then returns null rather than false.
                return acumuladorPdf.HasPdfs ? acumuladorPdf.GetFinalPdf() : (bool?)null;
            }
            finally
            {
                // Liberar memoria del lado C#
                if (_dtDetalle != null) { _dtDetalle.Dispose(); _dtDetalle = null; }
                // Disposed and set to null here whichever path left the try, so the tables never
                // outlive the call.
                if (_dtActas != null) { _dtActas.Dispose(); _dtActas = null; }

                ImpresionTerminada?.Invoke(this, EventArgs.Empty);

                // Forzar recolección de basura y esperar finalizadores
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }
    }

    /// <summary>
    /// Carries the row count given to ProcesarImpresion, counted before groups without detail are
    /// removed.
    /// </summary>
    public class ImpresionComenzadaEventArgs : EventArgs
    {
        public int Total { get; private set; }
        public ImpresionComenzadaEventArgs(int total) { Total = total; }
    }
}
