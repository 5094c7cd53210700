/*
 * Handles grade entry in the GridViewAlumnos grid of the FCCalifOrdinarios form and reads or
 * updates related data in SQL Server. Each grid event forwards to a Codigo_* helper. When an edit
 * ends, the cell text is normalized by Formatear_Calificacion_WEB and rejected values are cleared
 * with a warning. Accepted values trigger recalcularFinal, and a partials average also sets the
 * reg_adm_par, reg_adm_ord, ordinario and examen_ordinario cells by band. The query helpers need
 * an open connection and filter on the form's cycle, period, group and subject fields. The two
 * *_BD methods open their own connection to run stored procedures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Globalization;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        #region CALIFICACIONES ORDINARIOS


        /// <summary>
        /// Closes the form only when the user answers Yes to the confirmation. Answering No leaves
        /// the form and its grid untouched.
        /// </summary>
        private void btnRegresar_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("¿Está seguro que desea SALIR?", "AVISO",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                this.Close();
        }

        private void GridViewAlumnos_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Always passes true, so the validation in Codigo_CellEndEdit runs on every end of
            // edit. The other arguments come from form fields.
            Codigo_CellEndEdit(true, sender, e, true, parcialesxMateria, clavePlan.ToString(), claveCarrera);
        }

        private void GridViewAlumnos_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            Codigo_CellFormatting(true, sender, e);
        }

        private void GridViewAlumnos_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
        }

        private void GridViewAlumnos_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Raises the form's modifico field on any cell value change, including changes made in
            // code by Codigo_CellEndEdit itself.
            modifico = true;
        }

        private void GridViewAlumnos_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            Codigo_EditingControlShowing(true, sender, e);
        }

        private void GridViewAlumnos_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves the current cell one row down in the same column instead of using the
            // grid's default Enter handling.
            if (e.KeyCode == Keys.Enter)
            {
                // Suppressing the key press keeps the grid from also acting on Enter. Without it
                // the selection could move twice.
                e.SuppressKeyPress = true;

                if (GridViewAlumnos.CurrentCell == null)
                    return;

                int filaActual = GridViewAlumnos.CurrentCell.RowIndex;
                int filaSiguiente = filaActual + 1;

                // On the last row the bounds check leaves the current cell where it is.
                if (filaSiguiente < GridViewAlumnos.Rows.Count)
                {
                    GridViewAlumnos.CurrentCell = GridViewAlumnos.Rows[filaSiguiente].Cells[GridViewAlumnos.CurrentCell.ColumnIndex];
                }
            }
        }

        /// <summary>
        /// Sums numero_faltas over this student's rows with clave_tipo_examen 8 for the form's
        /// cycle, period, group and subject. The connection must already be open, because
        /// ExecuteScalar needs an open connection.
        /// </summary>
        private int ObtenerSumaFaltas(SqlConnection conn, string claveUnica, bool esPagoPendiente)
        {
            // The table name is spliced into the SQL text. It can only be one of these two
            // literals, chosen by esPagoPendiente.
            string tabla = esPagoPendiente
                ? "AlumnosParciales_PagosPendientes"
                : "AlumnosParciales";

            string query = $@"
        SELECT ISNULL(SUM(numero_faltas), 0)
        FROM {tabla}
        WHERE clave_unica         = @ClaveUnica
          AND clave_ciclo_escolar = @CicloEscolar
          AND periodo             = @Periodo
          AND clave_grupo         = @Grupo
          AND clave_materia       = @Materia
          AND clave_tipo_examen   = 8; -- solo parciales tipo 8
    ";

            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@ClaveUnica", claveUnica);
                // A null form field is sent as an empty string, so it matches only rows whose key
                // is empty rather than raising a parameter error.
                cmd.Parameters.AddWithValue("@CicloEscolar", claveCicloEscolar ?? "");
                cmd.Parameters.AddWithValue("@Periodo", Periodo ?? "");
                cmd.Parameters.AddWithValue("@Grupo", claveGrupo ?? "");
                cmd.Parameters.AddWithValue("@Materia", claveMateria ?? "");

                object result = cmd.ExecuteScalar();
                // ISNULL in the query already turns "no matching rows" into 0. This check also
                // covers a null or DBNull scalar.
                return (result != null && result != DBNull.Value)
                    ? Convert.ToInt32(result)
                    : 0;
            }
        }
        /// <summary>
        /// Reads one enrollment row for the student in the form's group, period, cycle and subject.
        /// Returns null when there is no match; otherwise missing numeric columns become 0 and
        /// Activo becomes false.
        /// </summary>
        private DatosInscripcion ObtenerDatosAlumnoInscripcion(SqlConnection conn, string claveUnica)
        {
            string query = @"
                              SELECT TOP 1
                                   cve_plan_estudios,
                                   num_oportunidad,
                                   id_tipo_modalidad,
                                   activo,
                                   generacion,
                                   clave_materia_revalidacion_normal,
                                   cve_carrera
                             FROM   AlumnosInscripciones
                             WHERE  clave_grupo         = @Grupo
                                  AND  periodo             = @Periodo
                                  AND  clave_ciclo_escolar = @Ciclo
                                  AND  clave_materia       = @ClaveMateria
                                  AND  clave_unica         = @ClaveUnica";

            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@Grupo", claveGrupo ?? "");
                cmd.Parameters.AddWithValue("@Periodo", Periodo ?? "");
                cmd.Parameters.AddWithValue("@Ciclo", claveCicloEscolar ?? "");
                cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria ?? "");
                cmd.Parameters.AddWithValue("@ClaveUnica", claveUnica);

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read()) return null;

                    // The numeric columns are read with GetDecimal, so they must be decimal in the
                    // database or the reader throws InvalidCastException. The casts to int drop
                    // any fractional part, for example 2.0 becomes 2.
                    var inscripcion = new DatosInscripcion
                    {
                        CvePlanEstudios = dr.IsDBNull(0) ? 0m : dr.GetDecimal(0),
                        NumeroOportunidad = dr.IsDBNull(1) ? 0 : (int)dr.GetDecimal(1),
                        IdTipoModalidad = dr.IsDBNull(2) ? 0 : (int)dr.GetDecimal(2),
                        Activo = !dr.IsDBNull(3) && dr.GetDecimal(3) == 1m,
                        Generacion = dr.IsDBNull(4) ? 0 : (int)dr.GetDecimal(4)
                    };

                    // The revalidation subject is read through Convert.ToString, so any column
                    // type works. CveCarrera below uses GetString and therefore needs a string
                    // column.
                    if (!dr.IsDBNull(5))
                        inscripcion.ClaveMateriaRevalidacion = Convert.ToString(dr.GetValue(5)).Trim();

                    if (!dr.IsDBNull(6))
                        inscripcion.CveCarrera = dr.GetString(6).Trim();

                    return inscripcion;
                }
            }
        }
        /// <summary>
        /// Maps an administrative-status code to a modality id. The one-exam rule is checked first:
        /// with exactly one exam, any code other than EO gives 5. For example ("EE", 1) gives 5,
        /// ("EE", 2) gives 2, and ("eo", 1) gives 1. Unknown codes give 0. regAdmFO must not be
        /// null, since Equals is called on it.
        /// </summary>
        private int DeterminarIdModalidadSd(string regAdmFO, int numeroExamenes)
        {
            if (numeroExamenes == 1 && !regAdmFO.Equals("EO", StringComparison.OrdinalIgnoreCase))
                return 5;

            switch (regAdmFO.ToUpper())
            {
                case "EO": return 1;
                case "EE": return 2;
                case "ET": return 3;
                case "ER": return 4;
                case "RM": return 5;
                default: return 0;
            }
        }
        /// <summary>
        /// Only modalities 1, 2 and 3 map to a nonzero authorization type, and each maps to the
        /// same number. Every other value, including 0 from an unknown status code, gives 0.
        /// </summary>
        private int DeterminarClaveTipoAutorizacion(int idModalidadSd)
        {
            switch (idModalidadSd)
            {
                case 1: return 1;   // Ordinario
                case 2: return 2;   // Extra
                case 3: return 3;   // Título
                case 4:             // Regularización
                case 5:             // Repetición
                    return 0;
                default: return 0;
            }
        }
        /// <summary>
        /// Same filter and table choice as ObtenerSumaFaltas, but sums numero_clases. Returns 0
        /// when no type-8 rows exist.
        /// </summary>
        private int ObtenerSumaNumeroClases(SqlConnection conn, string claveUnica, bool esPagoPendiente)
        {
            string tabla = esPagoPendiente
                ? "AlumnosParciales_PagosPendientes"
                : "AlumnosParciales";

            string query = $@"
                SELECT ISNULL(SUM(numero_clases), 0)
                FROM {tabla}
                WHERE clave_unica         = @ClaveUnica
                  AND clave_ciclo_escolar = @CicloEscolar
                  AND periodo             = @Periodo
                  AND clave_grupo         = @Grupo
                  AND clave_materia       = @Materia
                  AND clave_tipo_examen   = 8;
            ";

            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@ClaveUnica", claveUnica);
                cmd.Parameters.AddWithValue("@CicloEscolar", claveCicloEscolar ?? "");
                cmd.Parameters.AddWithValue("@Periodo", Periodo ?? "");
                cmd.Parameters.AddWithValue("@Grupo", claveGrupo ?? "");
                cmd.Parameters.AddWithValue("@Materia", claveMateria ?? "");

                object result = cmd.ExecuteScalar();
                return (result != null && result != DBNull.Value)
                    ? Convert.ToInt32(result)
                    : 0;
            }
        }



        /// <summary>
        /// Runs only when iniciar_validacion is true and the edited cell is not empty. Non-empty
        /// values in the five grade columns are normalized and then either rejected, written back,
        /// or used to set the status cells. The result of Formatear_Calificacion_WEB decides the
        /// branch: "-1" means invalid, and "NP" or "SD" are special marks.
        /// </summary>
        private void Codigo_CellEndEdit(bool iniciar_validacion, object sender, DataGridViewCellEventArgs e, bool modifico, short parcialesxmateria, string clavePlanEstudios, string claveCarrera)
        {
            if (iniciar_validacion)
            {
                DataGridView grid = sender as DataGridView;
                // The column name is taken from GridViewAlumnos even though the value is read from
                // sender. This assumes the event comes from that grid.
                string columnName = GridViewAlumnos.Columns[e.ColumnIndex].Name;
                string celdaValor = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString();

                // Validaciones preventivas
                if (celdaValor != null && celdaValor != "")
                {

                    //**** Las calificaciones que capturan (forma de escritura) el campo promedio_parciales cuando es menor a 6.0, automáticamente aparecerá un cero antes del 6 para que quede 06.0
                    if (columnName == "examen_ordinario" || columnName == "trabajo_final" ||
                        columnName == "proyecto_final" || columnName == "laboratorio_practica" || columnName == "promedio_parciales")
                    {
                        // calif holds the normalized text. celdaValor keeps the raw entry that the
                        // partials-average block parses later.
                        string calif = Formatear_Calificacion_WEB(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString());

                        // Validación contra SD en tipo de calificación no permitido
                        if ((columnName == "trabajo_final" || columnName == "proyecto_final") && calif == "SD" ||
                            columnName == "promedio_parciales" && calif == "NP" && capProm == true)
                        {
                            grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "";
                            MessageBox.Show(
                                "Por favor, ingrese una calificacion valida, en este tipo de evaluación no se permite SD",
                                "Valor no válido", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            // Validación de entrada permitida
                            if (columnName == "examen_ordinario" && calif == "NP")
                            {
                                // An NP exam is kept as typed. The final grade is forced to SD
                                // with status EE, shown white on red, and recalcularFinal is not
                                // called.
                                grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = calif;
                                grid.Rows[e.RowIndex].Cells["ordinario"].Value = "SD";
                                grid.Rows[e.RowIndex].Cells["reg_adm_ord"].Value = "EE";
                                grid.Rows[e.RowIndex].Cells["ordinario"].Style.BackColor = Color.Red;
                                grid.Rows[e.RowIndex].Cells["ordinario"].Style.ForeColor = Color.White;
                            }
                            else if (calif != "-1")
                            {
                                // The formatted text replaces what was typed, for example "7"
                                // becomes "07.0", before the final grade is recalculated.
                                grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = calif;

                                // Recalcular el FINAL y un ROW
                                recalcularFinal(GridViewAlumnos.Rows[e.RowIndex],
                                    UsaPromParc,
                                    decimal.Parse(PorcentajePromParciales),
                                    decimal.Parse(PorcentajeExamenOrdinario),
                                    decimal.Parse(PorcentajeTrabajoFinal),
                                    decimal.Parse(PorcentajeProyectoFinal),
                                    decimal.Parse(PorcentajeLaboratorio));

                                //CAMBIAR COLOR SI FALTA COLEGIATURA
                                DataRowView rowView = GridViewAlumnos.Rows[e.RowIndex].DataBoundItem as DataRowView;
                                if (rowView != null)
                                {
                                    // A student counts as up to date when pagos_al_corriente reads
                                    // "1" or "True" in any case. Anything else, including an empty
                                    // value, counts as owing.
                                    string alCorriente = rowView["pagos_al_corriente"].ToString();
                                    bool estaAlCorriente = (alCorriente == "1" || alCorriente.Equals("True", StringComparison.OrdinalIgnoreCase));
                                    if (estaAlCorriente)
                                    {
                                        // Alumno al corriente: color normal en la celda que se acaba de editar.
                                        grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.ForeColor = Color.Black;
                                    }
                                    else
                                    {
                                        // Alumno con adeudo: resaltar en rojo la celda que se acaba de editar.
                                        grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.ForeColor = Color.Red;
                                    }
                                }

                             }
                            else
                            {
                                // Clearing the cell fires CellValueChanged again. The empty value
                                // then skips validation on the next end of edit.
                                grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "";
                                MessageBox.Show("Por favor, ingrese una calificacion valida",
                                    "Valor no válido", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }

                        // This block reads celdaValor, which was captured before any clearing, so
                        // it is skipped when the value above was rejected as invalid.
                        if (columnName == "promedio_parciales" && calif != "-1")
                        {
                            // The raw entry is used here rather than calif. A comma decimal such
                            // as "5,5" is still read after the replacement below.
                            string valorPromedio = celdaValor.Trim();

                            // Promedio SD: examen a título
                            if (calif == "SD")
                            {
                                // An SD average sends both partials and ordinary to ET and locks
                                // the exam cell. Returning here also skips RefreshEdit.
                                grid.Rows[e.RowIndex].Cells["reg_adm_par"].Value = "ET";
                                grid.Rows[e.RowIndex].Cells["examen_ordinario"].ReadOnly = true;
                                grid.Rows[e.RowIndex].Cells["examen_ordinario"].Value = "SD";
                                grid.Rows[e.RowIndex].Cells["ordinario"].Value = "SD";
                                grid.Rows[e.RowIndex].Cells["reg_adm_ord"].Value = "ET";
                                return;
                            }

                            // 3) Si NO es SD, normalizar número y aplicar reglas de promedio
                            decimal promedio;
                            // NP when capProm is false reaches this point, fails to parse, and
                            // returns without changing the status cells.
                            if (!decimal.TryParse(
                                    valorPromedio.Replace(",", "."),
                                    NumberStyles.Any,
                                    CultureInfo.InvariantCulture,
                                    out promedio))
                            {
                                // Si llega aquí, el valor no es SD ni número válido: no forzamos nada
                                return;
                            }

                            // 4) Redondear 5.82 → 5.8, 6.15 → 6.1 para los IF
                            promedio = Math.Floor(promedio * 10) / 10;

                            if (promedio >= 6.0m)
                            {
                                // reg adm prospectivo ordinario
                                grid.Rows[e.RowIndex].Cells["reg_adm_par"].Value = "EO";
                                // Only this band unlocks the exam cell. Values set by a lower
                                // band, such as "SD" in examen_ordinario or ordinario, are not
                                // cleared here.
                                grid.Rows[e.RowIndex].Cells["examen_ordinario"].ReadOnly = false;
                            }
                            else if (promedio >= 5.0m && promedio < 6.0m)
                            {
                                // reg adm prospectivo extraordinario
                                grid.Rows[e.RowIndex].Cells["reg_adm_par"].Value = "EE";
                                // An average from 5.0 up to 5.9 locks the exam and forces SD with
                                // status EE. Below 5.0 the same happens with status ET.
                                grid.Rows[e.RowIndex].Cells["examen_ordinario"].ReadOnly = true;
                                grid.Rows[e.RowIndex].Cells["examen_ordinario"].Value = "SD";
                                grid.Rows[e.RowIndex].Cells["ordinario"].Value = "SD";
                                grid.Rows[e.RowIndex].Cells["reg_adm_ord"].Value = "EE";
                            }
                            else
                            {
                                // reg adm prospectivo título (ET)
                                grid.Rows[e.RowIndex].Cells["reg_adm_par"].Value = "ET";
                                grid.Rows[e.RowIndex].Cells["examen_ordinario"].ReadOnly = true;
                                grid.Rows[e.RowIndex].Cells["examen_ordinario"].Value = "SD";
                                grid.Rows[e.RowIndex].Cells["ordinario"].Value = "SD";
                                grid.Rows[e.RowIndex].Cells["reg_adm_ord"].Value = "ET";
                            }
                        }
                    }

                    // Pushes the values set above into the cell being edited. The early returns in
                    // the average block do not reach this call.
                    grid.RefreshEdit();
                }
            }
        }

        /// <summary>
        /// Colors the student name by payment status on each paint of that cell. It also caps the
        /// length of the grade columns. Like the end-of-edit code, it reads column names from
        /// GridViewAlumnos.
        /// </summary>
        private void Codigo_CellFormatting(bool iniciar_validacion, object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (iniciar_validacion)
            {
                DataGridView grid = sender as DataGridView;
                DataGridViewTextBoxColumn textBoxColumn = grid?.Columns[e.ColumnIndex] as DataGridViewTextBoxColumn;
                string nombreColumna = GridViewAlumnos.Columns[e.ColumnIndex].Name;

                if (nombreColumna == "nombre_alumno")
                {
                    DataRowView rowView = GridViewAlumnos.Rows[e.RowIndex].DataBoundItem as DataRowView;
                    if (rowView != null)
                    {
                        string alCorriente = rowView["pagos_al_corriente"].ToString();

                        bool estaAlCorriente = (alCorriente == "1" || alCorriente.Equals("True", StringComparison.OrdinalIgnoreCase));

                        if (estaAlCorriente)
                        {
                            // Alumno al corriente: color normal.
                            e.CellStyle.ForeColor = Color.Black;
                        }
                        else
                        {
                            // Alumno con adeudo: resaltar en rojo y mostrar el aviso.
                            e.CellStyle.ForeColor = Color.Red;
                            // The debtor label is made visible as soon as any owing row is
                            // formatted. Nothing in this method hides it again.
                            lblDEUDOR.Visible = true;
                        }
                    }
                }

                // Limitar caracteres si aplica
                if (textBoxColumn != null &&
                    (nombreColumna == "examen_ordinario" ||
                    nombreColumna == "proyecto_final" ||
                    nombreColumna == "laboratorio_practica" ||
                    nombreColumna == "trabajo_final" || nombreColumna == "promedio_parciales"))
                    textBoxColumn.MaxInputLength = 4;
            }
        }

        /// <summary>
        /// Assumes the editing control is a text box: for any other control editor is null and the
        /// first member access throws. It restyles the editor in bold 11-point blue on beige,
        /// whatever the value of iniciar_validacion.
        /// </summary>
        private void Codigo_EditingControlShowing(bool iniciar_validacion, object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DataGridViewTextBoxEditingControl editor = e.Control as DataGridViewTextBoxEditingControl;
            DataGridViewCellStyle estilo = e.CellStyle;
            editor.ReadOnly = false;
            // tamaño
            estilo.Font = new Font(estilo.Font.FontFamily, 11, FontStyle.Bold);

            estilo.BackColor = Color.Beige;
            estilo.ForeColor = Color.Blue;

            editor.Refresh();
        }

        /// <summary>
        /// Normalizes a grade to the two-digit "NN.N" shape, keeps "NP" and "SD" as they are, and
        /// returns "-1" for input EsValida_Formatear rejects or that cannot be shaped. Null or
        /// blank input is returned unchanged. Input is upper-cased and trimmed first, and inner
        /// spaces are removed before the length is measured.
        /// </summary>
        public string Formatear_Calificacion_WEB(string calificacion)
        {
            if (!string.IsNullOrWhiteSpace(calificacion))
            {
                calificacion = calificacion.ToUpper().Trim();

                // Si es NP o SD, retornarlo sin formatear
                if (calificacion == "NP" || calificacion == "SD")
                {
                    return calificacion;
                }

                // Si es una calificación numérica, proceder con el formateo
                if (EsValida_Formatear(calificacion))
                {
                    // Eliminar espacios en blanco
                    if (!(calificacion.IndexOf(" ") == -1))
                    {
                        calificacion = calificacion.Replace(" ", "");
                    }

                    // Caso 1: El tamaño de la calificación es de 1
                    if (calificacion.Length == 1)
                    {
                        // A single digit gets a leading zero and a decimal, for example "7"
                        // becomes "07.0".
                        calificacion = "0" + calificacion + ".0";
                    }
                    // Caso 2: El tamaño de la calificación es de 2
                    else if (calificacion.Length == 2)
                    {
                        if (calificacion.Contains("."))
                        {
                            int posicion = calificacion.IndexOf(".");
                            // "7." becomes "07.0", ".5" becomes "00.5", and two digits without a
                            // dot such as "10" become "10.0".
                            if (posicion == 1)
                                calificacion = "0" + calificacion + "0";
                            else
                                calificacion = "00" + calificacion;
                        }
                        else
                        {
                            calificacion = calificacion + ".0";
                        }
                    }
                    // Caso 3: El tamaño de la calificación es de 3
                    else if (calificacion.Length == 3)
                    {
                        // "10." becomes "10.0". With a leading dot, ".55" drops its last digit to
                        // ".5" and becomes "00.5". Otherwise, for example, "7.5" becomes "07.5".
                        if (calificacion.Contains(".") && calificacion == "10.")
                        {
                            calificacion = calificacion + "0";
                        }
                        else if (calificacion.Contains("."))
                        {
                            int posicion = calificacion.IndexOf(".");
                            if (posicion == 0)
                                calificacion = "00" + calificacion.Remove(posicion + 2, 1);
                            else
                                calificacion = "0" + calificacion;
                        }
                        else
                        {
                            // Three characters with no dot, such as "100", are marked invalid.
                            calificacion = "-1";
                        }
                    }
                    // Caso 4: El tamaño de la calificación es de 4
                    else if (calificacion.Length == 4)
                    {
                        int posicion = calificacion.IndexOf(".");
                        // "7.55" drops its last digit and becomes "07.5". A dot at index 2, as in
                        // "10.0", is kept. "100." loses its trailing dot and its middle zero and
                        // becomes "10.0".
                        if (posicion == 1 || posicion == 0)
                        {
                            calificacion = "0" + calificacion.Remove(calificacion.Length - 1, 1);
                        }
                        else if (posicion == 2)
                        {
                            // Se mantiene el valor
                        }
                        else if (posicion == 3)
                        {
                            calificacion = calificacion.Remove(calificacion.Length - 1, 1);
                            calificacion = calificacion.Remove(1, 1);
                            calificacion = calificacion + ".0";
                        }

                        try
                        {
                            if (Convert.ToDouble(calificacion) == 0)
                            {
                                calificacion = "00.0";
                            }
                        }
                        catch
                        {
                            calificacion = "-1";
                        }
                    }
                    // Caso 5: El tamaño de la calificación es mayor a 4
                    else if (calificacion.Length > 4)
                    {
                        int posicion = calificacion.IndexOf(".");
                        if (posicion == 1)
                        {
                            // With the dot at index 1 only the first three characters are kept, so
                            // "7.555" becomes "07.5". "10." followed by two to four zeros becomes
                            // "10.0".
                            calificacion = "0" + calificacion.Substring(0, 3);
                        }
                        else if (calificacion == "10.00" || calificacion == "10.000" || calificacion == "10.0000")
                        {
                            calificacion = "10.0";
                        }
                        else
                        {
                            try
                            {
                                // Other long values are kept as typed unless they equal zero,
                                // which gives "00.0", or fail to convert, which gives "-1".
                                if (Convert.ToDouble(calificacion) == 0)
                                {
                                    calificacion = "00.0";
                                }
                            }
                            catch
                            {
                                calificacion = "-1";
                            }
                        }
                    }
                }
                else
                {
                    calificacion = "-1";
                }
            }

            return calificacion;
        }

        /// <summary>
        /// Runs the partial-grade procedure first, then the ordinary one. Both results are
        /// discarded; a failure in either is shown to the user and gives a null DataSet.
        /// </summary>
        public void ActualizaCalifBloqueadas()
        {
            // Llamar a los procedimientos de parciales y de ordinario usando las variables actualizadas
            ActualizaCalificacionesParcialesBloqueadas_BD(claveCicloEscolar, Periodo, claveGrupo, claveMateria, false, cadenaConexion);

            // This second call still runs after a database error in the first, because that method
            // shows the error and returns null. A non-numeric subject key, however, throws before
            // the first call's try block and so never reaches this line.
            ActualizaCalificacionesOrdinarioBloqueadas_BD(claveCicloEscolar, Periodo, claveGrupo, claveMateria, true, rpe_profesor, cadenaConexion);
        }



        /// <summary>
        /// Returns null on any error or when the procedure yields no tables; an error is shown to
        /// the user. Convert.ToInt32(clave_materia) runs before the try, so a non-numeric subject
        /// key throws to the caller.
        /// </summary>
        public DataSet ActualizaCalificacionesParcialesBloqueadas_BD(string ciclo, string periodo, string grupo, string clave_materia, bool ordinario, string cadena)
        {
            SqlConnection conexion = new SqlConnection(cadena);
            // Runs the stored procedure through a data adapter so that any result sets it returns
            // are collected into a DataSet.
            SqlDataAdapter sqlda = new SqlDataAdapter("ActualizaCalificacionesBloqueadas", conexion);
            DataSet dsResultado = null;

            sqlda.SelectCommand.CommandType = CommandType.StoredProcedure;
            sqlda.SelectCommand.Parameters.Add("@ciclo", SqlDbType.Char, 9).Value = ciclo;
            sqlda.SelectCommand.Parameters.Add("@periodo", SqlDbType.Char, 2).Value = periodo;
            sqlda.SelectCommand.Parameters.Add("@clave_grupo", SqlDbType.Char, 3).Value = grupo;
            sqlda.SelectCommand.Parameters.Add("@clave_materia", SqlDbType.Int).Value = Convert.ToInt32(clave_materia);
            // The bool is sent as a Bit of 1 or 0. ActualizaCalifBloqueadas passes false here.
            sqlda.SelectCommand.Parameters.Add("@ordinario", SqlDbType.Bit).Value = ordinario ? 1 : 0;

            try
            {
                conexion.Open();

                dsResultado = new DataSet();

                // The connection is opened explicitly before Fill, so Fill leaves it open and it
                // is closed on the next lines.
                sqlda.Fill(dsResultado);

                sqlda.Dispose();
                conexion.Close();

                if (dsResultado != null && dsResultado.Tables.Count > 0)
                {
                    return dsResultado;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudieron actualizar las calificaciones bloqueadas: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Reached after an exception or when the procedure returns no tables. It closes the
            // connection if it is still open before returning null.
            if (conexion.State == ConnectionState.Open)
            {
                conexion.Close();
            }

            sqlda.Dispose();
            return null;
        }

        /// <summary>
        /// Same pattern as the partials method, but for the ordinary procedure, with the teacher id
        /// added. Both clave_materia and rpe go through Convert.ToInt32 before the try block, so a
        /// non-numeric value throws to the caller instead of showing the error box.
        /// </summary>
        public DataSet ActualizaCalificacionesOrdinarioBloqueadas_BD(string ciclo, string periodo, string grupo, string clave_materia, bool ordinario, string rpe, string cadena)
        {
            SqlConnection conexion = new SqlConnection(cadena);
            SqlDataAdapter sqlda = new SqlDataAdapter("ActualizaCalificacionesOrdinarioBloqueadas", conexion);
            DataSet dsResultado = null;

            sqlda.SelectCommand.CommandType = CommandType.StoredProcedure;
            sqlda.SelectCommand.Parameters.Add("@ciclo", SqlDbType.Char, 9).Value = ciclo;
            sqlda.SelectCommand.Parameters.Add("@periodo", SqlDbType.Char, 2).Value = periodo;
            sqlda.SelectCommand.Parameters.Add("@clave_grupo", SqlDbType.Char, 3).Value = grupo;
            sqlda.SelectCommand.Parameters.Add("@clave_materia", SqlDbType.Int, 5).Value = Convert.ToInt32(clave_materia);
            // The teacher id is sent as an Int. The size given on this line and on the subject-key
            // line has no effect on an Int parameter.
            sqlda.SelectCommand.Parameters.Add("@rpe_profesor", SqlDbType.Int, 5).Value = Convert.ToInt32(rpe);
            sqlda.SelectCommand.Parameters.Add("@ordinario", SqlDbType.Bit).Value = ordinario ? 1 : 0;

            try
            {
                conexion.Open();

                dsResultado = new DataSet();

                sqlda.Fill(dsResultado);

                sqlda.Dispose();
                conexion.Close();

                // A successful call that returns no tables falls through to the cleanup below and
                // gives null, the same as a failure.
                if (dsResultado != null && dsResultado.Tables.Count > 0)
                {
                    return dsResultado;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudieron actualizar las calificaciones bloqueadas: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (conexion.State == ConnectionState.Open) conexion.Close();

            sqlda.Dispose();
            return null;
        }
        #endregion
    }
}
