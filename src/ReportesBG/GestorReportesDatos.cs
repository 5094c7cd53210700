/*
 * Runs the SQL Server stored procedures behind the reports and shapes their input and output.
 * ConstruirListadoDeGrupos first reduces grid rows to a two-column table of subject and group
 * keys, which is passed as a table-valued parameter. CargarDetalleEnBloques splits the rows into
 * batches of 30, calls CargarDetalleDesdeBaseDeDatos for each and merges the results into one
 * table, while CargarActasDesdeBaseDeDatos loads acta metadata in a single call.
 * ObtenerActaPorGrupo then reads one group's acta number and date from that metadata table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace BuscaGrupos.ReportesBG
{
    /// <summary>
    /// Gestiona las consultas a SQL Server para los reportes.
    /// Las conexiones se abren/cierran en el mismo método (using).
    /// </summary>
    public class GestorReportesDatos
    {
        private readonly string _cadenaConexion;

        /// <summary>
        /// An empty string is rejected the same way as null, both with ArgumentNullException.
        /// </summary>
        public GestorReportesDatos(string cadenaConexion)
        {
            if (string.IsNullOrEmpty(cadenaConexion))
                throw new ArgumentNullException(nameof(cadenaConexion));
            _cadenaConexion = cadenaConexion;
        }

        /// <summary>
        /// The connection is returned already open; the caller owns it and disposes it through
        /// using.
        /// </summary>
        private SqlConnection CrearConexionAbierta()
        {
            var conn = new SqlConnection(_cadenaConexion);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Construye un DataTable con columnas (clave_materia, clave_grupo) a partir de las filas seleccionadas en el DataGridView.
        /// </summary>
        public DataTable ConstruirListadoDeGrupos(List<DataGridViewRow> filas)
        {
            // The column order has to match dbo.ListadoGruposType, since a DataTable sent as a
            // structured parameter is mapped to the table type by column position.
            var dt = new DataTable();
            dt.Columns.Add("clave_materia", typeof(string));
            dt.Columns.Add("clave_grupo", typeof(string));

            // A null list gives an empty two-column table, which both loaders treat as nothing to
            // query.
            if (filas == null) return dt;

            foreach (var fila in filas)
            {
                // Skips null rows, the grid's new-row placeholder, and rows where either key is
                // null or empty; duplicate groups are kept as they are.
                if (fila == null || fila.IsNewRow) continue;

                var claveMateriaObj = fila.Cells["hid_clave_materia"].Value;
                var claveGrupoObj = fila.Cells["hid_clave_grupo"].Value;

                string claveMateria = claveMateriaObj == null ? "" : claveMateriaObj.ToString();
                string claveGrupo = claveGrupoObj == null ? "" : claveGrupoObj.ToString();

                if (!string.IsNullOrEmpty(claveMateria) && !string.IsNullOrEmpty(claveGrupo))
                {
                    dt.Rows.Add(claveMateria, claveGrupo);
                }
            }
            return dt;
        }

        public DataTable CargarDetalleDesdeBaseDeDatos(List<DataGridViewRow> filas, string cicloEscolar, string periodo,
            int? numeroParcial, int? claveTipoExamen, bool soloListado, bool validaPagos)
        {
            var dt = new DataTable();
            // Without a partial number or an exam type the query runs in complete mode, or in list
            // mode when soloListado is set.

            DataTable dtListado = ConstruirListadoDeGrupos(filas);
            // With no usable group key, an empty table with no columns is returned without
            // touching the database.
            if (dtListado.Rows.Count == 0) return dt;

            try
            {
                using (var conn = CrearConexionAbierta())
                {
                    using (var cmd = new SqlCommand("dbo.SIAE_BG_ListadoCalificacionesGrupos", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        var p = cmd.Parameters.AddWithValue("@ListaGrupos", dtListado);
                        p.SqlDbType = SqlDbType.Structured;
                        p.TypeName = "dbo.ListadoGruposType";

                        cmd.Parameters.AddWithValue("@CicloEscolar", cicloEscolar ?? "");
                        cmd.Parameters.AddWithValue("@Periodo", periodo ?? "");

                        // List mode wins over partial mode, and exam-type mode needs only a
                        // missing partial number, whatever list mode is; e.g. soloListado with
                        // exam type 2 sets isListado and isTipoExamen, sending @clave_tipo_examen
                        // 2 and @completo false, while partial 3 without list sets only isParcial.
                        bool isListado = soloListado;
                        bool isParcial = !isListado && numeroParcial.HasValue;
                        bool isTipoExamen = !numeroParcial.HasValue && claveTipoExamen.HasValue;
                        bool isCompleto = !isListado && !isParcial && !isTipoExamen;

                        cmd.Parameters.Add("@numero_parcial", SqlDbType.Int).Value = isParcial ? (object)numeroParcial.Value : DBNull.Value;
                        cmd.Parameters.Add("@clave_tipo_examen", SqlDbType.Int).Value = isTipoExamen ? (object)claveTipoExamen.Value : DBNull.Value;
                        cmd.Parameters.Add("@solo_listado", SqlDbType.Bit).Value = isListado;
                        cmd.Parameters.Add("@completo", SqlDbType.Bit).Value = isCompleto;
                        cmd.Parameters.Add("@valida_pagos_pendientes", SqlDbType.Bit).Value = validaPagos;
                        // Sends 2 when payments are validated and 1 otherwise, alongside the bit
                        // flag above.
                        cmd.Parameters.Add("@modo_bloqueo_pago", SqlDbType.TinyInt).Value = validaPagos ? (object)2 : (object)1;

                        if (isCompleto)
                        {
                            cmd.Parameters["@numero_parcial"].Value = DBNull.Value;
                            cmd.Parameters["@clave_tipo_examen"].Value = DBNull.Value;
                        }
                        // List mode without an exam type sends neither number, so a partial number
                        // given together with soloListado is dropped.
                        if (isListado && !isTipoExamen)
                        {
                            cmd.Parameters["@numero_parcial"].Value = DBNull.Value;
                            cmd.Parameters["@clave_tipo_examen"].Value = DBNull.Value;
                        }

                        var da = new SqlDataAdapter(cmd);
                        // Fill uses the connection already opened above and leaves it open, for
                        // the using block to close.
                        da.Fill(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, connection errors included, is rethrown as a plain Exception whose
                // message carries the original text and whose inner exception is the original.
                throw new Exception("Error al cargar detalle de alumnos desde BD: " + ex.Message, ex);
            }

            return dt;
        }

        public DataTable CargarActasDesdeBaseDeDatos(List<DataGridViewRow> filas, string ciclo, string periodo, int? tipoActa)
        {
            var dt = new DataTable();
            DataTable dtListado = ConstruirListadoDeGrupos(filas);
            // Same short-circuit as the detail query: no usable keys means no database call.
            if (dtListado.Rows.Count == 0) return dt;

            try
            {
                using (var conn = CrearConexionAbierta())
                {
                    using (var cmd = new SqlCommand("SIAE_BG_ObtenerActas", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        var pListado = cmd.Parameters.AddWithValue("@ListadoGrupos", dtListado);
                        pListado.SqlDbType = SqlDbType.Structured;
                        pListado.TypeName = "dbo.ListadoGruposType";

                        cmd.Parameters.AddWithValue("@Ciclo", ciclo ?? "");
                        cmd.Parameters.AddWithValue("@Periodo", periodo ?? "");
                        // A null acta type is sent as SQL NULL rather than left out, so the
                        // parameter is always present.
                        if (tipoActa.HasValue)
                            cmd.Parameters.AddWithValue("@TipoActa", tipoActa.Value);
                        else
                            cmd.Parameters.AddWithValue("@TipoActa", DBNull.Value);

                        var da = new SqlDataAdapter(cmd);
                        da.Fill(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al cargar actas desde BD: " + ex.Message, ex);
            }

            return dt;
        }

        public DatosActa ObtenerActaPorGrupo(DataTable tablaActas, string claveMateria, string claveGrupo, int? tipoActa)
        {
            // Stays as constructed when the table is empty, a key is missing, no row matches, or
            // the type is not 1, 2 or 3; otherwise only the first matching row is read.
            var resultado = new DatosActa();

            if (tablaActas == null || tablaActas.Rows.Count == 0) return resultado;
            if (string.IsNullOrEmpty(claveMateria) || string.IsNullOrEmpty(claveGrupo)) return resultado;

            DataRow[] filas = tablaActas.Select(string.Format("clave_materia = '{0}' AND clave_grupo = '{1}'",
                                                             claveMateria.Replace("'", "''"),
                                                             claveGrupo.Replace("'", "''")));
            if (filas.Length == 0) return resultado;

            DataRow f = filas[0];

            // A null type is read as 1, the ordinary acta; DBNull columns become empty strings and
            // other values are turned to text with ToString.
            switch (tipoActa.HasValue ? tipoActa.Value : 1)
            {
                case 1: // ordinario
                    resultado.NumeroActa = f["numero_acta_ordinario"] != DBNull.Value ? f["numero_acta_ordinario"].ToString() : "";
                    resultado.FechaActa = f["fecha_acta_ordinario"] != DBNull.Value ? f["fecha_acta_ordinario"].ToString() : "";
                    break;
                case 2: // extra
                    resultado.NumeroActa = f["numero_acta_extra"] != DBNull.Value ? f["numero_acta_extra"].ToString() : "";
                    resultado.FechaActa = f["fecha_acta_extra"] != DBNull.Value ? f["fecha_acta_extra"].ToString() : "";
                    break;
                case 3: // título
                    resultado.NumeroActa = f["numero_acta_titulo"] != DBNull.Value ? f["numero_acta_titulo"].ToString() : "";
                    resultado.FechaActa = f["fecha_acta_titulo"] != DBNull.Value ? f["fecha_acta_titulo"].ToString() : "";
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Carga el detalle en lotes de grupos.
        /// </summary>
        public DataTable CargarDetalleEnBloques(List<DataGridViewRow> filas, string cicloEscolar, string periodo, int? numeroParcial, int? claveTipoExamen, bool soloListado, bool validaPagos, Action<int, int> progresoCallback = null)
        {
            var dt = new DataTable();
            // Each call to the detail procedure carries at most 30 groups, e.g. 65 rows run as 30,
            // 30 and 5.
            int BATCH_SIZE = 30; // Tamaño del lote

            int totalFilas = filas.Count;
            int procesados = 0;

            foreach (var lote in Particionar(filas, BATCH_SIZE))
            {
                DataTable dtLote = CargarDetalleDesdeBaseDeDatos(lote, cicloEscolar, periodo, numeroParcial, claveTipoExamen, soloListado, validaPagos);

                // The first batch supplies the column schema through Clone; with no batches at all
                // the result is an empty table with no columns.
                if (dt.Columns.Count == 0)
                    dt = dtLote.Clone();

                // Each batch's rows, the first one included, are merged into the combined table.
                dt.Merge(dtLote);

                procesados += lote.Count;
                // Reports rows handled so far against the full row count, once per batch.
                progresoCallback?.Invoke(procesados, totalFilas);
            }
            return dt;
        }

        private IEnumerable<List<T>> Particionar<T>(List<T> source, int size)
        {
            // Yields consecutive slices of up to size items, with the last slice holding the
            // remainder; each slice is a new list made by GetRange.
            for (int i = 0; i < source.Count; i += size)
                yield return source.GetRange(i, Math.Min(size, source.Count - i));
        }
    }
}
