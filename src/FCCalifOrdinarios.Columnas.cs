/*
 * Builds and fills the grade-capture grid of this form. ValidarTipoEvaluacion reads the subject's
 * evaluation type into the reqLab, capProm, reqEOap and esTP flags and the
 * clave_evaluacion_ordinario field, and later steps read those values, so it has to run before
 * them. CreaColumnasxCodigo defines the in-memory table, PreparaColumnasGridView labels and sizes
 * the matching grid columns through Configura_Columna, and cargaDatosAlumnos merges enrolled
 * students with their stored grades before handing off to ConfigurarColumnasDinamicas. Smaller
 * helpers read per-subject settings and capture dates from SQL Server, clear the computed cells of
 * a row, toggle the partial columns and stripe the rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Drawing;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        #region "Metodos"


        /// <summary>
        /// Clears the exam, final grade, partial average and administrative-mark cells of one row.
        /// It sets them to empty strings, not DBNull. Partial grades, final work, project, lab and
        /// attendance cells keep their values, and unlike BorrarCalculos it also clears an "SD"
        /// final grade.
        /// </summary>
        public void BorrarDatosRenglon(DataGridViewRow row)
        {
            row.Cells["examen_ordinario"].Value = "";

            row.Cells["reg_adm_exa_ord"].Value = "";
            row.Cells["ordinario"].Value = "";
            row.Cells["reg_adm_ord"].Value = "";
            row.Cells["promedio_parciales"].Value = "";

            row.Cells["reg_adm_par"].Value = "";
        }

        /// <summary>
        /// Performs the same clearing as BorrarDatosRenglon and also empties the theory/practice
        /// average cell, for rows of subjects graded with that average.
        /// </summary>
        public void BorrarDatosRenglonTP(DataGridViewRow row, bool faltaLab, int contparcialvacio)
        {
            /* (El parámetro 'faltaLab' se conserva solo por compatibilidad; ya no se usa) */

            row.Cells["examen_ordinario"].Value = "";
            row.Cells["reg_adm_exa_ord"].Value = "";
            row.Cells["ordinario"].Value = "";
            row.Cells["reg_adm_ord"].Value = "";
            row.Cells["prom_teorico_practico"].Value = "";

            row.Cells["promedio_parciales"].Value = "";

            row.Cells["reg_adm_par"].Value = "";
        }

        /// <summary>
        /// Limpia los valores calculados de una fila en el DataGridView.
        /// No modifica si el valor es “SD”, que representa una asignación especial.
        /// </summary>
        /// <param name="row">Fila del DataGridView que será limpiada.</param>
        public void BorrarCalculos(DataGridViewRow row)
        {
            DataGridViewCell celdaOrdinario = row.Cells["ordinario"];
            DataGridViewCell celdaRegAdmOrd = row.Cells["reg_adm_ord"];

            // The null-conditional chain turns a missing cell or a null value into null, which
            // never equals "SD", so such rows are cleared. Trimming and upper-casing first means "
            // sd " also counts as SD.
            bool esSD = celdaOrdinario?.Value?.ToString().Trim().ToUpper() == "SD";

            // A row whose final grade is SD is left completely untouched, including its RegAdmFO
            // mark, lock state and colours.
            if (celdaOrdinario != null && !esSD)
            {
                celdaOrdinario.Value = "";
                // Unlocks the cell and restores plain colours, so a cell that was locked or
                // highlighted for an earlier result becomes editable again.
                celdaOrdinario.ReadOnly = false;
                celdaOrdinario.Style.BackColor = Color.White;
                celdaOrdinario.Style.ForeColor = Color.Black;

                if (celdaRegAdmOrd != null) celdaRegAdmOrd.Value = "";
            }
        }

        /// <summary>
        /// Builds the empty table that cargaDatosAlumnos fills. Column order matters: numero,
        /// clave_unica and nombre_alumno take indexes 0 to 2, so parcial_1 sits at index 3, which
        /// ConfigurarColumnasDinamicas relies on when it reveals partial columns by position.
        /// Identity, payment and attendance columns reject DBNull, so each new row must set them
        /// before Rows.Add.
        /// </summary>
        private DataTable CreaColumnasxCodigo(short parcialesxMateria)
        {
            DataTable tabla = new DataTable("Datos");
            DataColumn columna;

            columna = new DataColumn("numero", typeof(Int16));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("clave_unica", typeof(Int64));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("nombre_alumno", typeof(string));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            string colname = "parcial_";
            // Always creates NUMMAXIMOPARCIALES partial columns, named parcial_1 upward, whatever
            // the subject's own count. Which ones show is decided later.
            for (Int16 i = 1; i <= NUMMAXIMOPARCIALES; i++)
            {
                columna = new DataColumn(colname + i.ToString(), typeof(string));
                columna.AllowDBNull = true;
                columna.ReadOnly = false;
                tabla.Columns.Add(columna);
            }

            columna = new DataColumn("promedio_parciales", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("reg_adm_par", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("trabajo_final", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("proyecto_final", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("laboratorio_practica", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("examen_ordinario", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("reg_adm_exa_ord", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("ordinario", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("reg_adm_ord", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("extra_ordinario", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("titulo", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("prom_teorico_practico", typeof(string));
            columna.AllowDBNull = true;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            // These four columns reject DBNull. cargaDatosAlumnos gives them defaults for every
            // student, including students with no grade row, so adding the row cannot fail on
            // them.
            columna = new DataColumn("pagos_al_corriente", typeof(string));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("cumple_asistencia", typeof(string));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("total_faltas", typeof(string));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("total_clases", typeof(string));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            return tabla;
        }

        /// <summary>
        /// Applies header text, alignment, sizing and visibility to grid columns that carry the
        /// names from CreaColumnasxCodigo. The grid must already contain every one of those columns
        /// or the lookup by name in Configura_Columna fails. Every column is marked read-only here.
        /// ConfigurarColumnasDinamicas later unlocks the partial average and ordinary exam when
        /// capProm is set.
        /// </summary>
        private void PreparaColumnasGridView(DataGridView dgv_datos, short parcialesxMateria)
        {
            // Only numero is passed with agregada true, so its alignment and width arguments are
            // not applied. Its cells are centred and sized to the displayed cells instead.
            dgv_datos = Configura_Columna(dgv_datos, "numero", "Num", true, true, true, DataGridViewContentAlignment.NotSet, DataGridViewContentAlignment.MiddleCenter, System.Drawing.Color.White, 0);
            dgv_datos = Configura_Columna(dgv_datos, "clave_unica", "Clave Única", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter, System.Drawing.Color.LightGray, 1);
            dgv_datos = Configura_Columna(dgv_datos, "nombre_alumno", "Nombre", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 4);

            string colname = "parcial_";
            for (int i = 1; i <= NUMMAXIMOPARCIALES; i++)
            {
                // The header joins the number, its ordinal suffix and " Parcial"; for i = 2 this
                // gives "2Do. Parcial". Width code 3 falls through to the fixed 72-pixel width in
                // Configura_Columna.
                dgv_datos = Configura_Columna(dgv_datos, colname + i.ToString(), i.ToString() + RegresaNombreColumnaxParcial(i) + " Parcial", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter, System.Drawing.Color.White, 3);
            }

            dgv_datos = Configura_Columna(dgv_datos, "promedio_parciales", "Prom. Parcial", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "reg_adm_par", "RegAdmP", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            // trabajo_final, proyecto_final, laboratorio_practica, examen_ordinario and
            // prom_teorico_practico start hidden. ConfigurarColumnasDinamicas reveals them
            // according to their weights and the evaluation flags.
            dgv_datos = Configura_Columna(dgv_datos, "trabajo_final", "Trab. Final", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "proyecto_final", "Proy. Final", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "laboratorio_practica", "Laboratorio / Practica", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "examen_ordinario", "Ex. Ord.", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "reg_adm_exa_ord", "RegAdmEO", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "prom_teorico_practico", "Prom. Teorico / Practico", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "ordinario", "Final Ord.", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "reg_adm_ord", "RegAdmFO", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "extra_ordinario", "Extra Ordinario", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 1);
            dgv_datos = Configura_Columna(dgv_datos, "titulo", "Titulo", true, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 2);

            // The payment and attendance columns stay hidden in the code shown. Width code 4 gives
            // each a fixed 240 pixels.
            dgv_datos = Configura_Columna(dgv_datos, "pagos_al_corriente", "Pagos", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 4);
            dgv_datos = Configura_Columna(dgv_datos, "cumple_asistencia", "asistencia", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 4);
            dgv_datos = Configura_Columna(dgv_datos, "total_faltas", "Total Faltas", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 4);
            dgv_datos = Configura_Columna(dgv_datos, "total_clases", "Total Clases", false, true, false, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, System.Drawing.Color.White, 4);
        }

        /// <summary>
        /// Loads the evaluation type for claveMateria and clavePlan by joining the subject detail
        /// with its type definition. Only the first matching row is read. If no row exists the form
        /// is closed and the flags and clave_evaluacion_ordinario keep whatever values they had
        /// before, so callers cannot count on them being set.
        /// </summary>
        private void ValidarTipoEvaluacion()
        {
            // Conexión y consulta
            using (var conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                string sql = @"
            SELECT 
                mdo.clave_evaluacion_ordinario,
                teo.requiere_laboratorio,
                 teo.captura_manual_promedio_parcial,
                /* 👇 NUEVO 👇 */
                ISNULL(teo.requiere_eo_aprobado,0) AS requiere_eo_aprobado,
                teo.requiere_promedio_tp
            FROM MateriasDetalleEvaluacionOrdinario AS mdo
            INNER JOIN TiposEvaluacionOrdinario AS teo
                ON teo.clave_evaluacion_ordinario = mdo.clave_evaluacion_ordinario
            WHERE mdo.clave_materia = @ClaveMateria
              AND mdo.clave_plan_estudios = @ClavePlanEstudios;";

                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                    cmd.Parameters.AddWithValue("@ClavePlanEstudios", clavePlan);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // When the subject has no ordinary evaluation record, Close runs while the
                        // reader and connection are still open. Both are disposed as the using
                        // blocks unwind after the return.
                        if (!reader.Read())
                        {
                            MessageBox.Show(
                                "No hay un registro de evaluación ordinaria para esta materia.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            this.Close();
                            return;
                        }

                        clave_evaluacion_ordinario = reader["clave_evaluacion_ordinario"].ToString();
                        // Each flag becomes false when its column is NULL, so a missing setting
                        // behaves like a disabled one. requiere_eo_aprobado is also coalesced to 0
                        // in the SQL itself.
                        reqLab = !reader.IsDBNull(reader.GetOrdinal("requiere_laboratorio")) && Convert.ToBoolean(reader["requiere_laboratorio"]);
                        capProm = !reader.IsDBNull(reader.GetOrdinal("captura_manual_promedio_parcial")) && Convert.ToBoolean(reader["captura_manual_promedio_parcial"]);
                        reqEOap = !reader.IsDBNull(reader.GetOrdinal("requiere_eo_aprobado")) && Convert.ToBoolean(reader["requiere_eo_aprobado"]);
                        esTP = !reader.IsDBNull(reader.GetOrdinal("requiere_promedio_tp")) && Convert.ToBoolean(reader["requiere_promedio_tp"]);
                    }
                }
            }
        }

        /// <summary>
        /// Adjusts the grid once data is loaded. It opens its own connection to read the partial
        /// count, which also assigns the numeroExamenes field as a side effect. It then derives
        /// column visibility, lock state and display order from the weights and the flags set by
        /// ValidarTipoEvaluacion.
        /// </summary>
        private void ConfigurarColumnasDinamicas()
        {
            int numParciales;
            bool aceptaLit;
            using (var conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();
                ObtenerNumeroParcialesYLiterales(conn, out numParciales, out aceptaLit, out numeroExamenes);
            }

            // Reveals partial columns by position: i = 1 shows index 3, which is parcial_1, so
            // with 4 partials indexes 3 to 6 become visible. Partial columns beyond the count are
            // not hidden by this loop. A count of 0 reveals none.
            for (int i = 1; i <= numParciales; i++)  
                GridViewAlumnos.Columns[i + 2].Visible = true;

            // **Ocultar visualmente** estas columnas si su ponderación es 0
            GridViewAlumnos.Columns["examen_ordinario"].Visible = decimal.Parse(PorcentajeExamenOrdinario) > 0;
            // Each weight is a string parsed with decimal.Parse. That call throws on empty or
            // non-numeric text, so the four Porcentaje fields must hold numbers in the current
            // culture's format before this runs.
            GridViewAlumnos.Columns["trabajo_final"].Visible = decimal.Parse(PorcentajeTrabajoFinal) > 0;
            GridViewAlumnos.Columns["proyecto_final"].Visible = decimal.Parse(PorcentajeProyectoFinal) > 0;
            GridViewAlumnos.Columns["laboratorio_practica"].Visible = decimal.Parse(PorcentajeLaboratorio) > 0;

            // A required lab overrides a zero weight. The column is shown, locked against typing
            // and moved to the last display position, which the esTP step below then uses as its
            // reference point.
            if (reqLab)
            {
                var colLab = GridViewAlumnos.Columns["laboratorio_practica"];
                if (colLab != null)
                {
                    colLab.Visible = true;
                    colLab.ReadOnly = true;      // evita tecleo por el usuario
                    colLab.DisplayIndex = GridViewAlumnos.Columns.Count - 1;   // al final
                }
            }

            // In direct-capture mode the partial average and exam become typeable. Existing
            // averages are reformatted, and exam cells already holding NP or SD are locked
            // individually while the column stays editable.
            if (capProm)              // ← captura directa
            {
                GridViewAlumnos.Columns["promedio_parciales"].Visible = true;
                GridViewAlumnos.Columns["promedio_parciales"].ReadOnly = false;
                GridViewAlumnos.Columns["examen_ordinario"].ReadOnly = false;

                // Recorrer las filas
                int rowIndexToEdit = 0;
                foreach (DataGridViewRow row in GridViewAlumnos.Rows)
                {
                    // The grid's placeholder row for new entries is skipped and is not counted by
                    // rowIndexToEdit.
                    if (row.IsNewRow) continue;

                    string clave_unica = row.Cells["clave_unica"].Value?.ToString()?.Trim();
                    // A null key passes this test because null differs from "". Only rows whose
                    // key is an empty string are skipped, and those still advance rowIndexToEdit.
                    if (clave_unica != "")
                    {
                        // Asignar valor formateado a la celda
                        if (row.Cells["promedio_parciales"].Value?.ToString()?.Trim() != "")
                        {
                            row.Cells["promedio_parciales"].Value = Formatear_Calificacion_WEB(row.Cells["promedio_parciales"].Value.ToString());
                        }

                        // Bloquear celdas si corresponde
                        if ((row.Cells["examen_ordinario"].Value?.ToString()?.Trim() == "NP" || row.Cells["examen_ordinario"].Value?.ToString()?.Trim() == "SD"))
                        {
                            row.Cells["examen_ordinario"].ReadOnly = true;
                        }

                        // Edit focus is set only when the very first data row has a key. If row 0
                        // is skipped, rowIndexToEdit is already past 0 and no cell enters edit
                        // mode.
                        if (rowIndexToEdit == 0)
                        {
                            GridViewAlumnos.Focus();
                            GridViewAlumnos.CurrentCell = GridViewAlumnos.Rows[0].Cells["promedio_parciales"];
                            GridViewAlumnos.BeginEdit(true);
                            GridViewAlumnos.Refresh();
                        }
                    }
                    rowIndexToEdit++;
                }
            }

            // For theory/practice evaluations the exam and the average columns are shown whatever
            // their weights.
            if (esTP)
            {
                // EO debe estar visible
                GridViewAlumnos.Columns["examen_ordinario"].Visible = true;

                // PromTP columna de salida
                GridViewAlumnos.Columns["prom_teorico_practico"].Visible = true;

                var colPromTp = GridViewAlumnos.Columns["prom_teorico_practico"];
                // Worked example: with lab at display index 10 and PromTP at 5, PromTP is set to
                // 10. The columns in between shift left, so lab ends at 9 and PromTP right after
                // it. With PromTP at 12, it is set to 11.
                int idxLab = GridViewAlumnos.Columns["laboratorio_practica"].DisplayIndex;
                // Places the theoretical/practical average right after the laboratory column by
                // its display position, which may already be the last one.
                colPromTp.DisplayIndex = colPromTp.DisplayIndex < idxLab ? idxLab : idxLab + 1;           // inmediatamente después
            }
        }

        /// <summary>
        /// Reads the teacher key and the partial-average flag for the type stored in
        /// clave_evaluacion_ordinario, so ValidarTipoEvaluacion must have filled that field first.
        /// It runs on the caller's open connection and leaves it open. A missing row or NULL column
        /// leaves the defaults 0 and false.
        /// </summary>
        private void ObtenerClaveMaestrayUtilizaProm(SqlConnection conn,
                                            out int claveMaestra,
                                            out bool utilizaPromedio)
        {
            // Inicializar valores de salida con un valor por defecto en caso de que no se encuentren datos
            claveMaestra = 0;
            utilizaPromedio = false;

            // Consulta SQL que obtiene la clave del maestro y si se utiliza promedio parcial para una evaluación específica
            string sql = @"
                SELECT  clave_maestra, utiliza_promedio_parcial
                FROM    dbo.TiposEvaluacionOrdinario
                WHERE   (clave_evaluacion_ordinario = @ClaveEvaluacion)";

            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Se asignan los parámetros necesarios para la consulta
                cmd.Parameters.AddWithValue("@ClaveEvaluacion", clave_evaluacion_ordinario);

                // Ejecuta la consulta y obtiene los resultados
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    // Si se encuentra un registro con los datos
                    if (rd.Read())
                    {
                        // Verifica si el campo `clave_maestra` tiene valor, si no es nulo, lo convierte a entero
                        if (rd["clave_maestra"] != DBNull.Value)
                            claveMaestra = Convert.ToInt32(rd["clave_maestra"]);

                        // Verifica si el campo `utiliza_promedio_parcial` tiene valor, lo convierte a booleano
                        if (rd["utiliza_promedio_parcial"] != DBNull.Value)
                            utilizaPromedio = Convert.ToBoolean(rd["utiliza_promedio_parcial"]);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the partial count, literal-grade flag and exam count for the subject within its
        /// plan and career. A missing row or NULL column leaves the zero/false defaults, and zero
        /// partials means ConfigurarColumnasDinamicas reveals no partial column.
        /// </summary>
        private void ObtenerNumeroParcialesYLiterales(SqlConnection conn,
                                            out int numeroParciales,
                                            out bool aceptaLiterales, out int numeroExamenes)
        {
            // All three out values are assigned before the query, both because C# requires it and
            // because they are the results whenever no row matches. The caller's connection must
            // already be open.
            numeroParciales = 0;
            aceptaLiterales = false;
            numeroExamenes = 0;
            // Consulta SQL para obtener el número de parciales y si se aceptan literales para una materia y plan de estudios específico
            string sql = @"
        SELECT numero_parciales,
               acepta_literales,
               numero_examenes          -- 👈 NUEVO
        FROM   MateriasxPlanEstudio
        WHERE  clave_materia      = @ClaveMateria
          AND  clave_plan_estudios= @ClavePlanEstudios
          AND  clave_carrera = @ClaveCarrera";

            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Se asignan los parámetros necesarios para la consulta
                cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                cmd.Parameters.AddWithValue("@ClavePlanEstudios", clavePlan);
                cmd.Parameters.AddWithValue("@ClaveCarrera", claveCarrera);

                // Ejecuta la consulta y obtiene los resultados
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    // Si se encuentra un registro con los datos
                    if (rd.Read())
                    {
                        // Verifica si el campo `numero_parciales` tiene valor, si no es nulo, lo convierte a entero
                        if (rd["numero_parciales"] != DBNull.Value)
                            numeroParciales = Convert.ToInt32(rd["numero_parciales"]);

                        // Verifica si el campo `acepta_literales` tiene valor, lo convierte a booleano
                        if (rd["acepta_literales"] != DBNull.Value)
                            aceptaLiterales = Convert.ToBoolean(rd["acepta_literales"]);

                        // Verifica si el campo `numero_examenes` tiene valor, si no es nulo, lo convierte a entero
                        if (rd["numero_examenes"] != DBNull.Value)
                            numeroExamenes = Convert.ToInt32(rd["numero_examenes"]);
                    }
                }
            }
        }

        // Fechas de captura del ordinario
        private bool ValidarFechasOrdinario(out DateTime fechaInicial, out DateTime fechaFinal)
        {
            // Both dates start at DateTime.MinValue, which is what callers receive whenever the
            // method returns false.
            fechaInicial = DateTime.MinValue;
            fechaFinal = DateTime.MinValue;

            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                // The process filter values are fixed, and the period and cycle come from the
                // form's fields. Rows with a NULL date are excluded in SQL, so GetDateTime never
                // meets DBNull. Only the first row is read if several match.
                string strWhere = @"
                                SELECT fecha_inicial, fecha_final
                                FROM dbo.CalendarioProcesos 
                                WHERE id_proceso = '11' AND id_tipo_proceso = 27 AND periodo = @Periodo AND clave_ciclo_escolar = @ClaveCicloEscolar
                                      AND fecha_inicial IS NOT NULL AND fecha_final IS NOT NULL";

                using (SqlCommand cmd = new SqlCommand(strWhere, conn))
                {
                    cmd.Parameters.AddWithValue("@Periodo", this.Periodo);
                    cmd.Parameters.AddWithValue("@ClaveCicloEscolar", this.claveCicloEscolar);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read()) // Si se encuentra un registro
                        {
                            fechaInicial = reader.GetDateTime(0);
                            fechaFinal = reader.GetDateTime(1);
                            return true; // Se encontraron fechas válidas
                        }
                    }
                }
            }
            return false; // No se encontraron fechas en la BD
        }

        // Configura una columna del grid
        private DataGridView Configura_Columna(DataGridView dgv_datos, string col_nombre, string encabezado, bool visible, bool solo_lectura, bool agregada,
                                               DataGridViewContentAlignment align_header, DataGridViewContentAlignment align_cell,
                                               Color col_col, Int16 ancho = 0)
        {

            // With agregada true, the alignment arguments and width code are not applied. Cells
            // are centred and the width follows the displayed cells. Otherwise header and cell
            // alignment come from the arguments and the width from the ancho code.
            if (agregada)
            {
                // Each call sets the font of the whole grid, not just this column, creating a new
                // Font every time.
                dgv_datos.Font = new Font("ARIAL", 9.0f);

                // Columns[col_nombre] returns null when no column has that name, so a wrong name
                // throws NullReferenceException at this point in either branch.
                dgv_datos.Columns[col_nombre].SortMode = DataGridViewColumnSortMode.NotSortable;               //No se pueden ordenar
                dgv_datos.Columns[col_nombre].Visible = visible;                            //Se Ocualta la columna
                dgv_datos.Columns[col_nombre].HeaderText = encabezado;
                dgv_datos.Columns[col_nombre].ReadOnly = solo_lectura;
                dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;   //Se ajusta a las celdas visibles
                dgv_datos.Columns[col_nombre].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;  //Alinea al centro
            }
            else
            {
                dgv_datos.Font = new Font("ARIAL", 9.0f);

                // Alinea las columnas del header
                dgv_datos.Columns[col_nombre].HeaderCell.Style.Alignment = align_header;

                //Alinea las columnas de datos
                dgv_datos.Columns[col_nombre].DefaultCellStyle.Alignment = align_cell;

                dgv_datos.Columns[col_nombre].SortMode = DataGridViewColumnSortMode.NotSortable;               //No se pueden ordenar
                dgv_datos.Columns[col_nombre].Visible = visible;                                               //Se Ocualta la columna
                dgv_datos.Columns[col_nombre].HeaderText = encabezado;
                dgv_datos.Columns[col_nombre].ReadOnly = solo_lectura;

                // Width codes: 0 fills remaining space, 1 fits the header, 2 fits the displayed
                // cells, 4 fixes 240 pixels, and any other value, such as the 3 used for partials,
                // fixes 72 pixels.
                if (ancho == 0) dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                else if (ancho == 1) dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;  //Se ajusta al encabezado
                else if (ancho == 2) dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells; //Se ajusta al caracter mas largo
                else if (ancho == 4) dgv_datos.Columns[col_nombre].Width = 240;
                else dgv_datos.Columns[col_nombre].Width = 72;
            }

            // Returns the same grid object it received, after configuring it in place.
            return dgv_datos;
        }

        private string RegresaNombreColumnaxParcial(int indice)
        {
            // Gives the Spanish ordinal suffix for partial 1 to 10, so partial 1 becomes "1er.
            // Parcial". Any other index gets no suffix, giving for example "11 Parcial".
            if (indice == 1 || indice == 3)
                return "er.";
            else if (indice == 2)
                return "Do.";
            else if (indice == 4 || indice == 5 || indice == 6)
                return "To.";
            else if (indice == 7 || indice == 10)
                return "Mo.";
            else if (indice == 8)
                return "Vo.";
            else if (indice == 9)
                return "No.";
            else
                return "";
        }

        // Cargar la información de calificaciones
        private void cargaDatosAlumnos(DataTable tablaFinal, DataTable tablaAlumCalif, DataTable tablaAlumIns)
        {
            // *** Cargar datos en la tabla generada ***
            for (int i = 0; i < tablaAlumIns.Rows.Count; i++)
            {
                // Each enrolled student yields exactly one row in tablaFinal, in the enrolment
                // table's order, numbered from 1.
                DataRow row = tablaFinal.NewRow();
                row["numero"] = (i + 1).ToString();
                row["clave_unica"] = tablaAlumIns.Rows[i]["clave_unica"].ToString();
                row["nombre_alumno"] = tablaAlumIns.Rows[i]["nombre_completo"].ToString();
                row["pagos_al_corriente"] = tablaAlumIns.Rows[i]["pagos_al_corriente"].ToString();
                // Sin fila de calificaciones, la asistencia queda como la da la consulta sin capturas.
                row["cumple_asistencia"] = "1";
                row["total_faltas"] = "0";
                row["total_clases"] = "0";

                // *** Buscar y asignar calificaciones ***
                for (int j = 0; j < tablaAlumCalif.Rows.Count; j++)
                {
                    // Inner scan over every grade row per enrolled student; a student with no
                    // grade row keeps only number, key, name, payment status and attendance, and
                    // if two rows share a key the later one wins.
                    if (tablaAlumIns.Rows[i]["clave_unica"].ToString() == tablaAlumCalif.Rows[j]["clave"].ToString())
                    {
                        // The arrays pair up by index, so the grade table's Parcial3 is copied
                        // into the table's parcial_3 column.
                        string[] parcialesBD = { "Parcial1", "Parcial2", "Parcial3", "Parcial4", "Parcial5", "Parcial6", "Parcial7", "Parcial8", "Parcial9", "Parcial10" };
                        string[] parcialesTabla = { "parcial_1", "parcial_2", "parcial_3","Parcial_4", "Parcial_5", "Parcial_6", "Parcial_7", "Parcial_8", "Parcial_9", "Parcial_10" };

                        for (int p = 0; p < parcialesBD.Length; p++)
                        {
                            // A grade table lacking some ParcialN column simply skips it, so a
                            // query that returns fewer partial columns still loads.
                            if (tablaAlumCalif.Columns.Contains(parcialesBD[p]))
                            {
                                object valorCalificacion = tablaAlumCalif.Rows[j][parcialesBD[p]];

                                if (valorCalificacion != DBNull.Value)
                                {
                                    decimal calificacionDecimal;

                                    // Numeric values are reformatted, and decimal.TryParse uses
                                    // the current culture. The letter codes AC, NA, NP and SD are
                                    // copied exactly. Any other text, lowercase codes included,
                                    // leaves the cell DBNull.
                                    if (decimal.TryParse(valorCalificacion.ToString(), out calificacionDecimal))
                                    {
                                        row[parcialesTabla[p]] = Formatear_Calificacion_WEB(calificacionDecimal.ToString());
                                    }
                                    else if (valorCalificacion.ToString() == "AC" || valorCalificacion.ToString() == "NA" || valorCalificacion.ToString() == "NP" || valorCalificacion.ToString() == "SD")
                                    {
                                        row[parcialesTabla[p]] = valorCalificacion.ToString();
                                    }
                                }
                            }
                        }
                        // Promedio parcial (siempre)
                        object promObj = tablaAlumCalif.Rows[j]["PromParcial"];
                        // A numeric average is formatted, non-numeric text shows "No válido", and
                        // NULL becomes an empty string. Unlike the partials, PromParcial must
                        // exist as a column or the lookup throws.
                        if (promObj != null && promObj != DBNull.Value)
                        {
                            if (decimal.TryParse(promObj.ToString(), out decimal prom))
                            {
                                row["promedio_parciales"] = Formatear_Calificacion_WEB(prom.ToString());
                            }
                            else
                            {
                                // si alguna vez llega algo inesperado, se marca como no válido
                                row["promedio_parciales"] = "No válido";
                            }
                        }
                        else
                        {
                            row["promedio_parciales"] = "";
                        }

                        // In direct-capture mode the raw stored text replaces the value just
                        // computed. NULL still yields "", but a non-numeric value now appears as
                        // stored rather than as "No válido".
                        if (capProm)
                        {
                            row["promedio_parciales"] = tablaAlumCalif.Rows[j]["PromParcial"].ToString();
                        }

                        // An attendance flag of "0" forces the SD final grade and RM marks and
                        // discards the stored final grade and marks. Any other value, empty
                        // included, copies the stored values.
                        if (tablaAlumCalif.Rows[j]["CumpleAsistencia"].ToString() == "0")
                        {
                            row["ordinario"] = "SD";
                            row["reg_adm_ord"] = "RM";
                            row["reg_adm_par"] = "RM";
                        }
                        else
                        {
                            row["reg_adm_par"] = tablaAlumCalif.Rows[j]["RegAdmP"].ToString();
                            row["ordinario"] = tablaAlumCalif.Rows[j]["FinalOrdinario"].ToString();
                            row["reg_adm_ord"] = tablaAlumCalif.Rows[j]["RegAdmFO"].ToString();
                        }

                        // These columns are copied with ToString, so NULL grades appear as empty
                        // strings. The attendance copy overwrites the default "1" with the stored
                        // flag.
                        row["examen_ordinario"] = tablaAlumCalif.Rows[j]["ExamenOrdinario"].ToString();
                        row["reg_adm_exa_ord"] = tablaAlumCalif.Rows[j]["RegAdmEO"].ToString();
                        row["trabajo_final"] = tablaAlumCalif.Rows[j]["TrabajoFinal"].ToString();
                        row["proyecto_final"] = tablaAlumCalif.Rows[j]["ProyectoFinal"].ToString();
                        row["cumple_asistencia"] = tablaAlumCalif.Rows[j]["CumpleAsistencia"].ToString();
                        row["total_faltas"] = tablaAlumCalif.Rows[j]["TotalFaltas"].ToString();
                        row["total_clases"] = tablaAlumCalif.Rows[j]["TotalClases"].ToString();
                    }
                }

                tablaFinal.Rows.Add(row);
            }

            // Runs once after all rows are added, so every load repeats its database read and
            // column setup. It works on GridViewAlumnos, not on tablaFinal.
            ConfigurarColumnasDinamicas();
        }

        // Métodos auxiliares generales

        private DataTable CreaColumnaPonderacion()
        {
            // Builds a two-column table pairing a partial number with its weight, kept as text.
            // Both columns reject DBNull.
            DataTable tabla = new DataTable("Datos");
            DataColumn columna;

            columna = new DataColumn("parcial", typeof(Int16));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            columna = new DataColumn("ponderacion", typeof(string));
            columna.AllowDBNull = false;
            columna.ReadOnly = false;
            tabla.Columns.Add(columna);

            return tabla;
        }        

        // ***** Ocultar o Mostrar Parciales *****
        private void muestraocultaParciales()
        {
            // Toggles the partial columns. When muestraParciales is set, only the first
            // parcialesxMateria columns are shown, so with 3 that is parcial_1 to parcial_3, and
            // the rest are hidden. Otherwise every partial column is hidden.
            int j = 0;
            if (muestraParciales)
            {
                for (int i = 0; i < NUMMAXIMOPARCIALES; i++)
                {
                    j = i + 1;

                    // *** Mostrar o ocultar dinámicamente según parcialesxMateria ***                    
                    if (i < this.parcialesxMateria)
                    {
                        GridViewAlumnos.Columns["parcial_" + j.ToString()].Visible = true;
                    }                    
                    else
                    {
                        GridViewAlumnos.Columns["parcial_" + j.ToString()].Visible = false;
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.NUMMAXIMOPARCIALES; i++)
                {
                    // Hiding happens only when the grid has rows. With an empty grid nothing is
                    // hidden, yet the flag below still flips.
                    if (GridViewAlumnos.Rows.Count > 0)
                    {
                        j = i + 1;
                        // *** Ocultar todas las columnas de parciales ***                    
                        GridViewAlumnos.Columns["parcial_" + j.ToString()].Visible = false;
                    }
                }
            }

            // The flag flips on every call, so successive calls alternate between showing and
            // hiding.
            muestraParciales = !muestraParciales;
        }

        private void pintaRenglon()
        {
            // Stripes the rows and, on the first pass only, focuses the grid and starts editing
            // its current cell. An empty grid skips the loop entirely, focus included.
            for (int i = 0; i <= GridViewAlumnos.RowCount - 1; i++)
            {
                if (i == 0)
                {
                    GridViewAlumnos.Focus();
                    GridViewAlumnos.BeginEdit(true);
                    GridViewAlumnos.Refresh();
                }

                // Even indexes, meaning the first, third and fifth visible rows and so on, get
                // light cyan. Odd indexes get white, which overwrites any earlier row colour.
                if (i % 2 == 0)
                    GridViewAlumnos.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.LightCyan;
                else
                    GridViewAlumnos.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.White;
            }
        }       
        #endregion
    }
}
