/*
 * Windows Forms screen for entering and publishing extraordinary (tipoExamen 2) or title
 * (tipoExamen 3) exam grades for one group and subject. On load it runs two stored procedures,
 * shows a capture date range read from CalendarioProcesos, fills a grid from Kardex and
 * Kardex_PagosPendientes, and opens only the grade column of the current exam type for editing.
 * Each edited cell is normalised by Formatear_Calificacion_WEB, and recalculaRegAdm sets the row's
 * reg_adm code from it. Publishing checks the two dates against the range pickers, then updates,
 * deletes or inserts one record per row on a single open connection, choosing the table by where
 * the record already is or by VerificarPagoPendiente. An extraordinary pass removes the student's
 * title records, and when the subject requires it the pass state is copied to linked laboratory
 * records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace BuscaGrupos
{
    /// <summary>
    /// The caller's context lives in plain fields that both the load sequence and the publish
    /// button read. After construction only fechaInicial, fechaFinal, modifico and esTP are
    /// reassigned.
    /// </summary>
    public class FCExtraTitulo : Form
    {
        string claveMateria = "";
        string cadenaConexion = "";
        /// <summary>
        /// Used to find linked laboratories, where it is sent as VarChar(3), and passed on to
        /// Codigo_CellEndEdit.
        /// </summary>
        string claveCarrera = "";
        string nombreMateria = "";
        string nombreProfesor = "";
        string descripciónHorario = "";
        string claveCicloEscolar = "";
        string claveGrupo = "";
        /// <summary>
        /// Periodo and claveCicloEscolar filter the calendar, inscription and Kardex queries, and
        /// both are written into every Kardex record this form creates or updates.
        /// </summary>
        string Periodo = "";
        string rpe_profesor = "";
        /// <summary>
        /// Matched against clave_plan_estudios when reading the evaluation settings and the linked
        /// laboratories.
        /// </summary>
        short clavePlan = 0;
        /// <summary>
        /// Selects the mode. 2 reads and writes the extra_ordinario column and uses calendar type
        /// 28. Any other value uses type 29 and hides that column. Only 2 and 3 load students, and
        /// the value is also written as clave_tipo_examen.
        /// </summary>
        int tipoExamen;

        /// <summary>
        /// Filled through the out parameters of ValidarFechasOrdinario. Both stay DateTime.MinValue
        /// when no ordinary capture range exists.
        /// </summary>
        DateTime fechaInicial;
        DateTime fechaFinal;
        DateTime FechaIniExtra;
        DateTime FechaFinExtra;
        DateTime FechaIniTitulo;
        DateTime FechaFinTitulo;
        short parcialesxMateria = 0;
        /// <summary>
        /// Set by every grid cell value change, including values written by code, and read only by
        /// the exit prompt. Publishing does not reset it.
        /// </summary>
        bool modifico = false;
        /// <summary>
        /// Set by ValidarTipoEvaluacion from requiere_promedio_tp. When true, each row written on
        /// publish is also pushed to the linked laboratory records.
        /// </summary>
        bool esTP = false;
        private System.Windows.Forms.GroupBox gBPeriodoCaptura;
        private System.Windows.Forms.Label lblGuion;
        private System.Windows.Forms.DateTimePicker dtFechaFinCalendarioP;
        private System.Windows.Forms.DateTimePicker dtFechaInicioCalendarioP;
        private System.Windows.Forms.Label lblEncabezado;
        private System.Windows.Forms.GroupBox gBInfoMateria;
        private System.Windows.Forms.Button btnCapturar;
        private System.Windows.Forms.Button BtnMParciales;

        private System.Windows.Forms.Label lblDescripcionHorario;
        private System.Windows.Forms.GroupBox gBFechas;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblFechaAplic;
        private System.Windows.Forms.DateTimePicker dtPFechaEntrega;
        private System.Windows.Forms.DateTimePicker dtFechaAplicacion;
        private System.Windows.Forms.Label lblNombreProfesor;
        private System.Windows.Forms.Label lblNombreMateria;
        private System.Windows.Forms.DataGridView GridViewAlumnos;
        private System.Windows.Forms.Button btnRegresar;
        private System.ComponentModel.IContainer components = null;

        public FCExtraTitulo(string CADENA_CONEXION, string _clave_materia, string _clave_grupo, string _clave_ciclo_escolar,
            string _periodo, string _rpe_profesor, short _nivel, short _clave_plan_estudios, string _clave_carrera,
            string _clave_grado, short parciales_x_materia, string _nombre_materia, string _nombre_profesor,
            string _descripcion_horario, int tipoExa)
        {

            // The constructor only stores its arguments. All database work waits for the Load
            // event, so the fields are already filled when InitializeComponent wires the handlers.
            cadenaConexion = CADENA_CONEXION;
            claveMateria = _clave_materia;
            claveCarrera = _clave_carrera;
            clavePlan = _clave_plan_estudios;
            claveCicloEscolar = _clave_ciclo_escolar;
            claveGrupo = _clave_grupo;
            Periodo = _periodo;
            parcialesxMateria = parciales_x_materia;
            nombreMateria = _nombre_materia;
            nombreProfesor = _nombre_profesor;
            descripciónHorario = _descripcion_horario;
            tipoExamen = tipoExa;
            rpe_profesor = _rpe_profesor;
            InitializeComponent();
        }
        /// <summary>
        /// The order matters. The two stored procedures run before any grade is read. The ordinary
        /// range is shown first so that CargarRangoFechasExtraTitulo can replace it with the
        /// extraordinary or title range. The grid must be bound before CargarVisualizacionExamen
        /// and pintaRenglon look its columns up by name.
        /// </summary>
        private void FCExtraTitulo_Load(object sender, EventArgs e)
        {
            DefineTamañoVentana();
            CargaDescripcionMateria();
            ActualizaCalifBloqueadas();
            CargarRangoFechasExtraTitulo(tipoExamen);
            CargarFechaAplicacionExtraTitulo(tipoExamen);
            CargarDatosExtraTitulo();
            CargarVisualizacionExamen();
            pintaRenglon();
        }


        /// <summary>
        /// Reads the evaluation settings of this subject and plan but keeps only
        /// requiere_promedio_tp. With several rows only the first is read.
        /// </summary>
        private void ValidarTipoEvaluacion()
        {
            using (SqlConnection cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();

                const string sql = @"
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

                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                    cmd.Parameters.AddWithValue("@ClavePlanEstudios", clavePlan);

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Without a row it warns, closes the form and returns, so esTP stays
                        // false.
                        if (!dr.Read())
                        {
                            MessageBox.Show(
                                "No hay un registro de evaluación ordinaria para esta materia.",
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            Close();
                            return;
                        }
              

                        // A NULL flag counts as false, so only a stored true enables laboratory
                        // publishing.
                        esTP = !dr.IsDBNull(dr.GetOrdinal("requiere_promedio_tp"))
                                 && Convert.ToBoolean(dr["requiere_promedio_tp"]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the header labels and the ordinary capture range. Example: clave 1234, group 01
        /// and name Algebra show "1234-01 Algebra". A name that already starts with a digit is
        /// shown unchanged.
        /// </summary>
        private void CargaDescripcionMateria()
        {
            if (!string.IsNullOrEmpty(nombreMateria) && Char.IsDigit(nombreMateria.Trim()[0]))
                lblNombreMateria.Text = nombreMateria;
            else
                lblNombreMateria.Text = claveMateria + "-" + claveGrupo + " " + nombreMateria;

            lblNombreProfesor.Text = nombreProfesor;
            lblDescripcionHorario.Text = descripciónHorario;
            // The suffix is appended to the designer text, so "Captura" becomes "Captura
            // Extra-Ordinario" for type 2 and "Captura Titulo" for type 3.
            lblEncabezado.Text = lblEncabezado.Text + regresaTipoExa(tipoExamen);
            btnCapturar.Text = btnCapturar.Text + regresaTipoExa(tipoExamen);

            // ValidarFechasOrdinario writes straight into the fechaInicial and fechaFinal fields
            // through its out parameters.
            if (ValidarFechasOrdinario(out fechaInicial, out fechaFinal))
            {
                dtFechaInicioCalendarioP.Text = fechaInicial.ToString();
                dtFechaFinCalendarioP.Text = fechaFinal.ToString();
            }
            else
            {
                MessageBox.Show("No existen fechas de captura de calificaciones de el ordinario");
                // Without an ordinary range the range group and its pickers are hidden.
                // CargarRangoFechasExtraTitulo, which runs later in Load, may still write dates
                // into the hidden pickers.
                gBPeriodoCaptura.Visible = false;
                dtFechaInicioCalendarioP.Visible = false;
                dtFechaFinCalendarioP.Visible = false;
                lblGuion.Visible = false;
            }
            // A custom format made of a single space makes each picker look empty until a date is
            // set. The ValueChanged handlers then switch the format back to dd/MM/yyyy.
            dtFechaAplicacion.Format = DateTimePickerFormat.Custom;
            dtFechaAplicacion.CustomFormat = " ";

            dtPFechaEntrega.Format = DateTimePickerFormat.Custom;
            dtPFechaEntrega.CustomFormat = " ";
        }

        /// <summary>
        /// Looks up the ordinary grade capture window for this period and cycle. It returns true
        /// with the dates of the first matching row. With no row both outs stay DateTime.MinValue
        /// and it returns false. Rows with a NULL date are filtered out in SQL, so GetDateTime
        /// never meets a NULL here.
        /// </summary>
        private bool ValidarFechasOrdinario(
        out DateTime fechaInicial,
        out DateTime fechaFinal)
        {
            fechaInicial = DateTime.MinValue;
            fechaFinal = DateTime.MinValue;

            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                string query = @"
                                SELECT fecha_inicial, fecha_final
                                FROM dbo.CalendarioProcesos 
                                WHERE id_proceso = '11' AND id_tipo_proceso = 27 AND periodo = @Periodo AND clave_ciclo_escolar = @ClaveCicloEscolar
                                      AND fecha_inicial IS NOT NULL AND fecha_final IS NOT NULL";

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@Periodo", this.Periodo);
                    cmd.Parameters.AddWithValue("@ClaveCicloEscolar", this.claveCicloEscolar);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            fechaInicial = reader.GetDateTime(0);
                            fechaFinal = reader.GetDateTime(1);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Replaces the range pickers with the extraordinary or title capture window for this
        /// period and cycle. With no row, or with a null cycle or period, the ordinary range loaded
        /// earlier stays in place.
        /// </summary>
        private void CargarRangoFechasExtraTitulo(int tipoExamen)
        {
            if (claveCicloEscolar == null || Periodo == null)
                return;
            int idTipoProceso = tipoExamen == 2 ? 28 : 29; // 28 ->Extraordinario, 29 ->Titulo
            using (SqlConnection cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();

                const string sql = @"
        SELECT fecha_inicial, fecha_final
        FROM   CalendarioProcesos
        WHERE  id_proceso      = 11      -- ‘Captura de calificaciones’
          AND  id_tipo_proceso = @Tipo
          AND  periodo         = @Periodo
          AND  clave_ciclo_escolar = @Ciclo;";

                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    cmd.Parameters.AddWithValue("@Tipo", idTipoProceso);
                    cmd.Parameters.AddWithValue("@Periodo", Periodo);
                    cmd.Parameters.AddWithValue("@Ciclo", claveCicloEscolar);

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            DateTime inicio = dr.GetDateTime(0);
                            DateTime fin = dr.GetDateTime(1);

                            // btnCapturar_Click checks the application date against these two
                            // pickers, so a range loaded here wins over the ordinary one.
                            dtFechaInicioCalendarioP.Text = inicio.ToString();
                            dtFechaFinCalendarioP.Text = fin.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only shrinks the form on screens under 1024 pixels tall, keeping a width-to-height ratio
        /// of 1.65. Example: a 768-pixel screen gives Height 715 and Width Math.Round(715 × 1.65) =
        /// 1180, and the border becomes resizable. On taller screens the designer size is kept.
        /// </summary>
        private void DefineTamañoVentana()
        {
            int screenWidth = Screen.GetBounds(new Point(0, 0)).Width;
            int screenHeight = Screen.GetBounds(new Point(0, 0)).Height;
            if (screenHeight < 1024)
            {
                Height = screenHeight - 53;
                Width = (int)Math.Round(Height * 1.65m);
                FormBorderStyle = FormBorderStyle.Sizable;
            }
        }

        /// <summary>
        /// Returns the label suffix, with a leading space, for types 2 and 3, and an empty string
        /// for any other type.
        /// </summary>
        private string regresaTipoExa(int tipoExamen)
        {
            if (tipoExamen == 2)
                return " Extra-Ordinario";
            else if (tipoExamen == 3)
                return " Titulo";
            else
                return "";
        }

        /// <summary>
        /// Passes the unsaved-change flag so that the exit prompt can add the reminder to save.
        /// </summary>
        private void btnRegresar_Click(object sender, EventArgs e)
        {
            Codigo_b_salir(sender, modifico);
        }

        /// <summary>
        /// Publishes every grid row in one pass. Both pickers must hold a parseable date, the
        /// application date must lie inside the range shown in the calendar pickers, and the
        /// delivery date may not come before it. Any failure shows a message and nothing is
        /// written. Rows are then written one by one with no enclosing transaction, so rows already
        /// processed stay written if a later row throws.
        /// </summary>
        private void btnCapturar_Click(object sender, EventArgs e)
        {
            if (!DateTime.TryParse(dtFechaAplicacion.Text, out DateTime fechaAplicacion))
            {
                MessageBox.Show("Debe ingresar una fecha válida en el campo Fecha de Aplicación del examen",
                                "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (!DateTime.TryParse(dtPFechaEntrega.Text, out DateTime fechaEntregaCalificaciones))
            {
                MessageBox.Show("Debe ingresar una fecha válida en el campo Fecha de Entrega del examen",
                                "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (dtFechaAplicacion.ToString() == "" || dtPFechaEntrega.ToString() == "")
            {
                MessageBox.Show("No existen programación de fechas de aplicación de examen.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }


            // Only the date part is compared, so times held by the pickers do not affect the
            // checks. Example: with a range of 01/06 to 10/06, an application date of 12/06 fails
            // the second check, and 05/06 with delivery on 04/06 fails the third.
            DateTime fechaAplicacionExtraTit = dtFechaAplicacion.Value.Date;
            DateTime fechaEntregaCalExtraTit = dtPFechaEntrega.Value.Date;
            DateTime fechaInicioOrdinario = dtFechaInicioCalendarioP.Value.Date;
            DateTime fechaFinOrdinario = dtFechaFinCalendarioP.Value.Date;

            // Validación de rangos de fechas
            if (!string.IsNullOrEmpty(dtFechaAplicacion.ToString()) && !string.IsNullOrEmpty(dtPFechaEntrega.ToString()))
            {
                if (fechaAplicacionExtraTit < fechaInicioOrdinario)
                {
                    MessageBox.Show("La fecha de aplicación del examen, debe estar dentro del rango de la programación del examen "
                                    + fechaInicioOrdinario.ToString("dd/MM/yyyy") + " - " + fechaFinOrdinario.ToString("dd/MM/yyyy"),
                                    "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                else if (fechaAplicacionExtraTit > fechaFinOrdinario)
                {
                    MessageBox.Show("La fecha de aplicación del examen, debe estar dentro del rango de la programación del examen "
                                    + fechaInicioOrdinario.ToString("dd/MM/yyyy") + " - " + fechaFinOrdinario.ToString("dd/MM/yyyy"),
                                    "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                else if (fechaAplicacionExtraTit > fechaEntregaCalExtraTit)
                {
                    MessageBox.Show("La fecha de entrega de calificaciones del examen, debe ser igual o mayor que la fecha de aplicación del examen con fecha : "
                                    + fechaAplicacionExtraTit.ToString("dd/MM/yyyy"),
                                    "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }

            // Abrir conexión
            using (SqlConnection cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();

                bool boolActualizacionKT = false;   // Se vuelve true si actualizamos o borramos un registro en Kardex
                bool boolInsercionKT = false;       // Se vuelve true si insertamos un registro en Kardex

                // (A) Iterar por cada fila (alumno) del grid
                foreach (DataGridViewRow row in GridViewAlumnos.Rows)
                {
                    // AllowUserToAddRows is turned off after loading, so this skip only matters if
                    // that setting changes.
                    if (row.IsNewRow) continue;

                    // (1) Obtener clave_unica de la fila (solo lectura se usa en la columna “clave_unica”)
                    string claveUnica = row.Cells["clave_unica"].Value?.ToString()?.Trim();

                    bool boolActualizarEstaFila = false;

                    // A row without a student key is skipped before any query runs and counts
                    // toward neither message.
                    if (string.IsNullOrEmpty(claveUnica))
                        continue;

                    // (2) Leer la calificación correspondiente a este tipo de examen
                    string califFinal = "";
                    // Only the column matching tipoExamen is read. The other column holds the same
                    // loaded value but stays hidden.
                    if (tipoExamen == 2)
                        califFinal = row.Cells["extra_ordinario"].Value?.ToString();
                    else if (tipoExamen == 3)
                        califFinal = row.Cells["titulo"].Value?.ToString();

                    // (3) Leer el Reg-Adm actual del mismo ExtraTitulo
                    string regAdmFO = row.Cells["reg_adm"].Value?.ToString()?.ToUpper() ?? "";

                    // (4) Preparar la calificación a guardar (mayúsculas/trim)
                    string califFormateada = califFinal.Trim().ToUpper();

                    // The Windows login name is written into the modifico column of every record
                    // this loop touches.
                    string modificadoPor = Environment.UserName;

                    // (5) Obtener datos puntuales de AlumnosInscripciones
                    DatosInscripcion datosInsc = ObtenerDatosAlumnoInscripcion(cn, claveUnica);
                    // The inscription is looked up by the grid subject, not by the revalidation
                    // key. Students without one are neither written nor counted.
                    if (datosInsc == null)
                    {
                        // No hay fila en AlumnosInscripciones → saltar al siguiente alumno
                        continue;
                    }

                    // (6) Construir los valores finales que irán al UPDATE/INSERT:

                    //     a) estado_materia → “A”/“R” según regAdmFO
                    string estadoFinal = "";
                    // The state comes only from reg_adm, which recalculaRegAdm sets on each edit.
                    // For type 2, EE gives A and anything else gives R. For type 3, only ET gives
                    // A. Example: a title grade of 07.0 sets ET and so A, while 05.0 or NP sets ER
                    // and so R.
                    if (tipoExamen == 2)
                    {
                        if (regAdmFO.Trim() == "EE")
                            estadoFinal = "A";
                        else
                            estadoFinal = "R";
                    }
                    else if (tipoExamen == 3)
                    {
                        if (regAdmFO.Trim() == "ET")
                            estadoFinal = "A";
                        else
                            estadoFinal = "R";
                    }

                    //     b) tipo_registro_kardex → siempre 1 (a menos que sea NP)
                    int tipoRegKardex = 1;
                    // An NP entered in an extraordinary capture still writes 1, because this check
                    // also requires type 3.
                    if (tipoExamen == 3 && califFormateada.Trim() == "NP")
                    {
                        tipoRegKardex = 2;
                    }

                    //     c) numero_oportunidad → del dataset AlumnosInscripciones
                    int numeroOportunidadFinal = datosInsc.NumeroOportunidad;

                    // Mapeo a id_modalidad_sd y clave_tipo_autorizacion (para nuevos campos)
                    int idModaSd = DeterminarIdModalidadSd(regAdmFO, 0);
                    int claveTipoAutorizacion = DeterminarClaveTipoAutorizacion(idModaSd);

                    //     e) idTipoModalidad/activo/generacion → de datosInsc

                    // (7) Ver si ya existe un registro en Kardex para (claveUnica, claveMateria, claveGrupo, CicloEscolar, Periodo)
                    const string sqlExisteKardexOPP = @"SELECT COUNT(*) AS total_registros FROM (
                        SELECT clave_unica FROM Kardex 
                        WHERE clave_unica = @clave_unica  AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia AND clave_ciclo_escolar = @ciclo AND periodo = @periodo AND clave_tipo_examen = @clave_tipo_examen                               
                        UNION ALL
                        SELECT clave_unica FROM Kardex_PagosPendientes 
                        WHERE clave_unica = @clave_unica  AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia AND clave_ciclo_escolar = @ciclo AND periodo = @periodo AND clave_tipo_examen = @clave_tipo_examen
                        ) AS union_tablas";

                    // clave_materia a usar en Kardex → la del grid
                    string materiaUsada = claveMateria;

                    // For modality types 5 and 6 the record is keyed by the inscription's
                    // revalidation subject. That key is also passed to eliminaCalifSiYaPaso, and
                    // it is null when that inscription column is NULL.
                    if (datosInsc.IdTipoModalidad == 5 || datosInsc.IdTipoModalidad == 6)
                    {
                        materiaUsada = datosInsc.ClaveMateriaRevalidacion;
                    }
                    
                    // The count looks in both tables. An existing record is changed in the table
                    // that holds it; a new one goes to the table of the current payment state.
                    using (SqlCommand cmdExiste = new SqlCommand(sqlExisteKardexOPP, cn))
                    {
                        cmdExiste.Parameters.AddWithValue("@clave_unica", claveUnica);
                        cmdExiste.Parameters.AddWithValue("@clave_materia", materiaUsada);
                        cmdExiste.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                        cmdExiste.Parameters.AddWithValue("@plan_estudios", datosInsc.CvePlanEstudios);
                        cmdExiste.Parameters.AddWithValue("@clave_tipo_examen", tipoExamen);
                        cmdExiste.Parameters.AddWithValue("@cve_carrera", datosInsc.CveCarrera);
                        cmdExiste.Parameters.AddWithValue("@periodo", Periodo);
                        cmdExiste.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                        cmdExiste.Parameters.AddWithValue("@fechaAplicacion", dtFechaAplicacion.Value);
                        cmdExiste.Parameters.AddWithValue("@numero_asistencias", 0);
                        cmdExiste.Parameters.AddWithValue("@modifico", modificadoPor);
                        cmdExiste.Parameters.AddWithValue("@fechaEntrega", dtPFechaEntrega.Value);
                        cmdExiste.Parameters.AddWithValue("@mesRegularizacion", dtFechaAplicacion.Value.Month);
                        cmdExiste.Parameters.AddWithValue("@idModalidadSd", idModaSd);
                        cmdExiste.Parameters.AddWithValue("@claveTipoAutorizacion", claveTipoAutorizacion);
                        cmdExiste.Parameters.AddWithValue("@rpeProfesor", rpe_profesor);
                        cmdExiste.Parameters.AddWithValue("@calificacion", califFormateada);

                        // COUNT(*) comes back as an int, so the cast holds. Any value above 0
                        // means a record exists in at least one of the two tables.
                        int cuantosRegistros = (int)cmdExiste.ExecuteScalar();
                        // true means payment pending, and a new row goes to Kardex_PagosPendientes,
                        // otherwise to Kardex. This opens its own connection for every student.
                        bool esPagoPendiente = VerificarPagoPendiente(claveUnica, claveCicloEscolar);

                        if (cuantosRegistros > 0)
                        {
                            // (8) Ya existe → o hago UPDATE (si la calificación ≠ vacía) o DELETE (si el usuario la borró)
                            // en la tabla que tiene el registro, aunque el estado de pago haya cambiado.
                            cmdExiste.CommandText = "SELECT COUNT(*) FROM Kardex_PagosPendientes WHERE clave_unica = @clave_unica AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia AND clave_ciclo_escolar = @ciclo AND periodo = @periodo AND clave_tipo_examen = @clave_tipo_examen";
                            // Reuses cmdExiste with its parameters and a new command text, this
                            // time counting only in the pending-payments table.
                            string tablaDestino = (int)cmdExiste.ExecuteScalar() > 0 ? "Kardex_PagosPendientes" : "Kardex";

                            // A non-blank grade updates every column in place, including the key
                            // columns, which are set to their current values. numero_acta and
                            // modificado are reset to NULL and fecha_modificacion to the server
                            // time.
                            if (!string.IsNullOrWhiteSpace(califFormateada))
                            {
                                // UPDATE completo
                                string sqlUpdate = $@"
                                    UPDATE {tablaDestino}  SET 
                                        clave_unica = @clave_unica, clave_materia=@clave_materia, clave_grupo=@clave_grupo, cve_plan_estudios=@plan_estudios, cve_carrera=@cve_carrera,
                                        periodo=@periodo, clave_ciclo_escolar=@ciclo, numero_acta=NULL, fecha_acta=@fechaAplicacion, estado_materia=@estadoMateria,
                                        numero_oportunidad=@numeroOportunidad, numero_asistencias=@numero_asistencias, modifico=@modifico, fecha_modificacion=GETDATE(),
                                        id_tipo_modalidad=@idTipoModalidad, activo=@activo, generacion=@generacion, fecha_entrega_calificaciones=@fechaEntrega,
                                        tipo_registro_kardex=@tipoRegistroKardex, examen_acreditacion=0, mesregularizacion=@mesRegularizacion, modificado=NULL,
                                        id_modalidad_sd=@idModalidadSd, clave_tipo_autorizacion=@claveTipoAutorizacion, rpe_profesor=@rpeProfesor,
                                        clave_tipo_examen=@clave_tipo_examen, calificacion = @calificacion
                                    WHERE 
                                        clave_unica =@clave_unica AND clave_materia=@clave_materia AND clave_grupo=@clave_grupo AND
                                        periodo=@periodo AND clave_ciclo_escolar=@ciclo AND clave_tipo_examen=@clave_tipo_examen";

                                // The WHERE clause uses the same key columns as the existence
                                // count, so every matching row in the chosen table gets the new
                                // values.
                                using (SqlCommand cmdUpd = new SqlCommand(sqlUpdate, cn))
                                {
                                    cmdUpd.Parameters.AddWithValue("@clave_unica", claveUnica);
                                    cmdUpd.Parameters.AddWithValue("@clave_materia", materiaUsada);
                                    cmdUpd.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                                    cmdUpd.Parameters.AddWithValue("@plan_estudios", datosInsc.CvePlanEstudios);
                                    cmdUpd.Parameters.AddWithValue("@cve_carrera", datosInsc.CveCarrera);
                                    cmdUpd.Parameters.AddWithValue("@periodo", Periodo);
                                    cmdUpd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                                    cmdUpd.Parameters.AddWithValue("@clave_tipo_examen", tipoExamen);
                                    cmdUpd.Parameters.AddWithValue("@fechaAplicacion", dtFechaAplicacion.Value);
                                    cmdUpd.Parameters.AddWithValue("@estadoMateria", estadoFinal);
                                    cmdUpd.Parameters.AddWithValue("@numeroOportunidad", numeroOportunidadFinal);
                                    cmdUpd.Parameters.AddWithValue("@numero_asistencias", 0);
                                    cmdUpd.Parameters.AddWithValue("@modifico", modificadoPor);
                                    cmdUpd.Parameters.AddWithValue("@idTipoModalidad", datosInsc.IdTipoModalidad);
                                    cmdUpd.Parameters.AddWithValue("@activo", datosInsc.Activo ? 1 : 0);
                                    cmdUpd.Parameters.AddWithValue("@generacion", datosInsc.Generacion);
                                    cmdUpd.Parameters.AddWithValue("@fechaEntrega", dtPFechaEntrega.Value);
                                    cmdUpd.Parameters.AddWithValue("@mesRegularizacion", dtFechaAplicacion.Value.Month);
                                    cmdUpd.Parameters.AddWithValue("@idModalidadSd", idModaSd);
                                    cmdUpd.Parameters.AddWithValue("@claveTipoAutorizacion", claveTipoAutorizacion);
                                    cmdUpd.Parameters.AddWithValue("@rpeProfesor", rpe_profesor);
                                    cmdUpd.Parameters.AddWithValue("@tipoRegistroKardex", tipoRegKardex);
                                    cmdUpd.Parameters.AddWithValue("@calificacion", califFormateada);
                                    cmdUpd.ExecuteNonQuery();

                                }
                            }
                            else
                            {
                                // El alumno “borró” la calificación: hacer DELETE
                                string sqlDelete = $@"DELETE FROM {tablaDestino}
                                 WHERE clave_unica = @clave_unica AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia AND clave_ciclo_escolar = @ciclo
                                                AND periodo = @periodo AND clave_tipo_examen = @clave_tipo_examen ";

                                // The delete uses only the key parameters and removes every
                                // matching row of the chosen table. The other parameters are added
                                // but play no part in it.
                                using (SqlCommand cmdDel = new SqlCommand(sqlDelete, cn))
                                {
                                    cmdDel.Parameters.AddWithValue("@clave_unica", claveUnica);
                                    cmdDel.Parameters.AddWithValue("@clave_materia", materiaUsada);
                                    cmdDel.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                                    cmdDel.Parameters.AddWithValue("@plan_estudios", datosInsc.CvePlanEstudios);
                                    cmdDel.Parameters.AddWithValue("@cve_carrera", datosInsc.CveCarrera);
                                    cmdDel.Parameters.AddWithValue("@periodo", Periodo);
                                    cmdDel.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                                    cmdDel.Parameters.AddWithValue("@clave_tipo_examen", tipoExamen);
                                    cmdDel.Parameters.AddWithValue("@fechaAplicacion", dtFechaAplicacion.Value);
                                    cmdDel.Parameters.AddWithValue("@estadoMateria", estadoFinal);
                                    cmdDel.Parameters.AddWithValue("@numeroOportunidad", numeroOportunidadFinal);
                                    cmdDel.Parameters.AddWithValue("@numero_asistencias", 0);
                                    cmdDel.Parameters.AddWithValue("@modifico", modificadoPor);
                                    cmdDel.Parameters.AddWithValue("@idTipoModalidad", datosInsc.IdTipoModalidad);
                                    cmdDel.Parameters.AddWithValue("@activo", datosInsc.Activo ? 1 : 0);
                                    cmdDel.Parameters.AddWithValue("@generacion", datosInsc.Generacion);
                                    cmdDel.Parameters.AddWithValue("@fechaEntrega", dtPFechaEntrega.Value);
                                    cmdDel.Parameters.AddWithValue("@mesRegularizacion", dtFechaAplicacion.Value.Month);
                                    cmdDel.Parameters.AddWithValue("@idModalidadSd", idModaSd);
                                    cmdDel.Parameters.AddWithValue("@claveTipoAutorizacion", claveTipoAutorizacion);
                                    cmdDel.Parameters.AddWithValue("@rpeProfesor", rpe_profesor);
                                    cmdDel.Parameters.AddWithValue("@tipoRegistroKardex", tipoRegKardex);
                                    cmdDel.Parameters.AddWithValue("@calificacion", califFormateada);
                                    
                                    cmdDel.ExecuteNonQuery();
                                }
                            }

                            // Both an update and a delete count as a change, for the final message
                            // and for the follow-up steps below.
                            boolActualizacionKT = true;
                            boolActualizarEstaFila = true;
                        }
                        else
                        {
                            // (9) No existe registro en Kardex → hago INSERT si la calificación ≠ vacía
                            if (string.IsNullOrEmpty(califFormateada))
                            {
                                // No hay calificación y tampoco registro ⇒ no insertamos nada
                                continue;
                            }

                            // VerificarPagoPendiente decides the table only for new records.
                            // numero_acta and modificado are inserted as NULL and
                            // examen_acreditacion as 0.
                            string sqlInsert = $@"
                                    INSERT INTO {(esPagoPendiente ? "Kardex_PagosPendientes" : "Kardex")} (
                                        clave_unica, clave_materia, clave_grupo, cve_plan_estudios, cve_carrera,
                                        periodo, clave_ciclo_escolar, numero_acta, fecha_acta, estado_materia,
                                        numero_oportunidad, numero_asistencias, modifico, fecha_modificacion,
                                        id_tipo_modalidad, activo, generacion, fecha_entrega_calificaciones,
                                        tipo_registro_kardex, examen_acreditacion, mesregularizacion, modificado,
                                        id_modalidad_sd, clave_tipo_autorizacion, rpe_profesor,
                                        clave_tipo_examen, calificacion)
                                    VALUES (
                                        @clave_unica, @clave_materia, @clave_grupo, @plan_estudios, @cve_carrera,
                                        @periodo, @ciclo, NULL, @fechaAplicacion, @estadoMateria,
                                        @numeroOportunidad, @numero_asistencias, @modifico, GETDATE(),
                                        @idTipoModalidad, @activo, @generacion, @fechaEntrega,
                                        @tipoRegistroKardex, 0, @mesRegularizacion, NULL,
                                        @idModalidadSd, @claveTipoAutorizacion, @rpeProfesor,
                                        @clave_tipo_examen, @calificacion);";

                            using (SqlCommand cmdIns = new SqlCommand(sqlInsert, cn))
                            {
                                cmdIns.Parameters.AddWithValue("@clave_unica", claveUnica);
                                cmdIns.Parameters.AddWithValue("@clave_materia", materiaUsada);
                                cmdIns.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                                cmdIns.Parameters.AddWithValue("@plan_estudios", datosInsc.CvePlanEstudios);
                                cmdIns.Parameters.AddWithValue("@cve_carrera", datosInsc.CveCarrera);
                                cmdIns.Parameters.AddWithValue("@periodo", Periodo);
                                cmdIns.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                                cmdIns.Parameters.AddWithValue("@clave_tipo_examen", tipoExamen);
                                cmdIns.Parameters.AddWithValue("@fechaAplicacion", dtFechaAplicacion.Value);
                                cmdIns.Parameters.AddWithValue("@estadoMateria", estadoFinal);
                                cmdIns.Parameters.AddWithValue("@numeroOportunidad", numeroOportunidadFinal);
                                cmdIns.Parameters.AddWithValue("@numero_asistencias", 0);
                                cmdIns.Parameters.AddWithValue("@modifico", modificadoPor);
                                cmdIns.Parameters.AddWithValue("@idTipoModalidad", datosInsc.IdTipoModalidad);
                                cmdIns.Parameters.AddWithValue("@activo", datosInsc.Activo ? 1 : 0);
                                cmdIns.Parameters.AddWithValue("@generacion", datosInsc.Generacion);
                                cmdIns.Parameters.AddWithValue("@fechaEntrega", dtPFechaEntrega.Value);
                                cmdIns.Parameters.AddWithValue("@mesRegularizacion", dtFechaAplicacion.Value.Month);
                                cmdIns.Parameters.AddWithValue("@idModalidadSd", idModaSd);
                                cmdIns.Parameters.AddWithValue("@claveTipoAutorizacion", claveTipoAutorizacion);
                                cmdIns.Parameters.AddWithValue("@rpeProfesor", rpe_profesor);
                                cmdIns.Parameters.AddWithValue("@tipoRegistroKardex", tipoRegKardex);
                                cmdIns.Parameters.AddWithValue("@calificacion", califFormateada);
                                
                                cmdIns.ExecuteNonQuery();
                            }

                            // Marcar la bandera de que se insertó un registro en Kardex
                            boolInsercionKT = true;
                            boolActualizarEstaFila = true;

                        }
                    } // Fin using cmdExiste

                    // After a written extraordinary pass, any title record (clave_tipo_examen 3)
                    // for the same student, group, subject key, cycle and period is removed from
                    // both tables. Because the check reads estadoFinal, a cleared grade whose
                    // reg_adm still shows EE also triggers it.
                    if (boolActualizarEstaFila && estadoFinal == "A" && tipoExamen == 2) eliminaCalifSiYaPaso(cn, claveUnica, claveCicloEscolar, Periodo, materiaUsada, claveGrupo);

                    // ---------------------------------------------------
                    //  (C) PUBLICAR LOS LABORATORIOS DE ESTA MATERIA
                    // ---------------------------------------------------
                    if (boolActualizarEstaFila && esTP)
                        PublicarLaboratorios(fechaAplicacionExtraTit,claveUnica, califFormateada);
                } // Fin foreach (filas de alumnos)


                // -----------------------------------------------
                //  (D) MENSAJES FINALES
                // -----------------------------------------------
                if (!boolInsercionKT && !boolActualizacionKT)
                {
                    // At most one of the two messages appears. The first means no insert, update
                    // or delete happened; the second means at least one did.
                    MessageBox.Show("No se publicó ninguna calificación.", "Calificaciones", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                if (boolInsercionKT | boolActualizacionKT)
                {
                    MessageBox.Show("Las calificaciones se han guardado correctamente.", "Calificaciones", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

            } // Fin using cn
        }

        /// <summary>
        /// Copies the student's pass state to the laboratory subjects linked to this subject,
        /// career and plan. It only touches records that already exist with clave_tipo_examen 1. It
        /// scans the whole grid but acts only on the row whose key equals clave_unica, and it opens
        /// two connections of its own on each call.
        /// </summary>
        private void PublicarLaboratorios(
          DateTime fechaAplicacion, string clave_unica, string califOrdiActual)
        {
            string modificadoPor = Environment.UserName;


            /* 0. Obtener los laboratorios ligados a la teoría */
            var laboratorios = new List<decimal>();

            using (var cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();
                // The lab list is read on its own connection, which is closed before the
                // connection used for the students is opened.
                using (var cmd = new SqlCommand(@"
            SELECT clave_laboratorio
            FROM MateriasDetalleLaboratorio
            WHERE clave_materia = @mat
              AND clave_carrera = @car
              AND clave_plan_estudios = @plan", cn))
                {
                    // claveMateria and clavePlan are sent as decimals, so a non-numeric
                    // claveMateria makes Convert.ToDecimal throw FormatException before the query
                    // runs.
                    cmd.Parameters.Add("@mat", SqlDbType.Decimal).Value = Convert.ToDecimal(claveMateria);
                    cmd.Parameters.Add("@car", SqlDbType.VarChar, 3).Value = claveCarrera ?? "";
                    cmd.Parameters.Add("@plan", SqlDbType.Decimal).Value = Convert.ToDecimal(clavePlan);

                    using (var rd = cmd.ExecuteReader())
                        while (rd.Read()) laboratorios.Add(rd.GetDecimal(0));
                }
            }

            // When no laboratory is linked, the call ends before the second connection is opened.
            if (laboratorios.Count == 0) return;

            /* 1. Publicar calificación del mismo alumno en cada laboratorio */
            using (var cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();

                foreach (DataGridViewRow row in GridViewAlumnos.Rows)
                {
                    if (row.IsNewRow) continue;

                    // A null key cell gives null through the ?. chain, so that row never matches
                    // clave_unica.
                    string claveUnicaFila = row.Cells["clave_unica"].Value?.ToString().Trim();

                    /* Calificación seleccionada en la pestaña Extra o Título  */
                    string califSeleccionada = "";
                    if (tipoExamen == 2)
                    {
                        califSeleccionada = row.Cells["extra_ordinario"].Value?.ToString().Trim();
                    }
                    else if (tipoExamen == 3)
                    {
                        califSeleccionada = row.Cells["titulo"].Value?.ToString().Trim();
                    }

                    decimal califNumeric;
                    // The state is worked out for every row, before the key match. AC, or a number
                    // of 6 or more, gives A. Example: 07.5 gives A, while 05.0 and NP give R. A
                    // comma is replaced by a point before parsing.
                    string nuevoEstadoLab = (califSeleccionada == "AC" || (decimal.TryParse(califSeleccionada.Replace(',', '.'), out califNumeric) && califNumeric >= 6m)) ? "A" : "R";



                    if (claveUnicaFila == clave_unica)
                    {

                        // Verificar si el alumno está en Kardex o Kardex_PagosPendientes
                        string tablaDestinoLab = VerificarPagoPendiente(claveUnicaFila, claveCicloEscolar) ? "Kardex_PagosPendientes" : "Kardex";

                        // Buscar datos requeridos del alumno
                        DatosInscripcion datosInsc = ObtenerDatosAlumnoInscripcion(cn, claveUnicaFila);

                        if (datosInsc == null)
                        {
                            // No hay inscripción → saltar
                            continue;
                        }

                        foreach (decimal claveLab in laboratorios)
                        {
                            string grupoLab = ObtenerGrupoLaboratorio(cn, claveUnicaFila, claveLab);
                            if (grupoLab == "") continue;                           // sin inscripción al laboratorio

                            /* 1a. Verificar si en Kardex ya existe el registro del lab */
                            string califActualLab = null;
                            // Matches on student, lab subject and cycle only, without group or
                            // period, so ExecuteScalar returns the grade of the first matching
                            // row.
                            using (var cmdChk = new SqlCommand(
                                $@"
                    SELECT calificacion
                    FROM {tablaDestinoLab}
                    WHERE clave_unica = @cu
                      AND clave_materia = @lab
                      AND clave_ciclo_escolar = @ciclo
                      AND clave_tipo_examen = 1", cn))
                            {
                                cmdChk.Parameters.AddWithValue("@cu", claveUnicaFila);
                                cmdChk.Parameters.Add("@lab", SqlDbType.Decimal).Value = claveLab;
                                cmdChk.Parameters.AddWithValue("@ciclo", claveCicloEscolar);

                                var res = cmdChk.ExecuteScalar();
                                // A row whose grade is NULL returns DBNull, not null, so it still
                                // counts as existing and is updated.
                                if (res != null) califActualLab = res.ToString().Trim();
                            }

                            // Only estado_materia, modifico and fecha_modificacion change. The lab
                            // grade itself is kept, and no lab record is ever inserted here.
                            if (califActualLab != null)
                                // ---------- UPDATE ----------
                                using (var cmdUpd = new SqlCommand(
                                    $@"
                            UPDATE {tablaDestinoLab}
                            SET estado_materia = @estado,
                                fecha_modificacion = GETDATE(),
                                modifico = @modifico
                            WHERE clave_unica = @cu
                              AND clave_materia = @lab
                              AND clave_ciclo_escolar = @ciclo
                              AND clave_tipo_examen = 1", cn))
                                {
                                    cmdUpd.Parameters.AddWithValue("@estado", nuevoEstadoLab);
                                    cmdUpd.Parameters.AddWithValue("@modifico", modificadoPor ?? "0");
                                    cmdUpd.Parameters.AddWithValue("@cu", claveUnicaFila);
                                    cmdUpd.Parameters.Add("@lab", SqlDbType.Decimal).Value = claveLab;
                                    cmdUpd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);

                                    cmdUpd.ExecuteNonQuery();
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the student's lab group for this cycle and period, trimmed. It returns an empty
        /// string when there is no inscription or the group is NULL. It runs on the caller's open
        /// connection.
        /// </summary>
        private string ObtenerGrupoLaboratorio(SqlConnection cn, string claveUnica, decimal claveLab)
        {
            // TOP 1 without ORDER BY takes whichever row the server returns first if the student
            // has several groups in the same lab.
            using (var cmd = new SqlCommand(@"
        SELECT TOP 1 clave_grupo
        FROM   AlumnosInscripciones
        WHERE  clave_unica         = @cu
          AND  clave_materia       = @lab
          AND  clave_ciclo_escolar = @ciclo
          AND  periodo             = @periodo", cn))
            {
                cmd.Parameters.AddWithValue("@cu", claveUnica);
                cmd.Parameters.Add("@lab", SqlDbType.Decimal).Value = claveLab;
                cmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar ?? "");
                cmd.Parameters.AddWithValue("@periodo", Periodo ?? "");

                object val = cmd.ExecuteScalar();
                return val == null || val == DBNull.Value
                         ? ""
                         : val.ToString().Trim();
            }
        }

        /// <summary>
        /// Deletes the student's title records (clave_tipo_examen 3) for one group, subject key,
        /// cycle and period from Kardex and from Kardex_PagosPendientes. The two counts and the two
        /// deletes share one transaction on the caller's connection. Either both tables change, or
        /// on an error the rollback restores them and the exception is rethrown to
        /// btnCapturar_Click.
        /// </summary>
        private void eliminaCalifSiYaPaso(
                            SqlConnection conn,
                            string clave_unica,
                            string clave_ciclo_escolar,
                            string periodo,
                            string claveMateriaKardex,
                            string clave_grupo)
        {
            int existeRegistro = 0;         // número de filas en Kardex
            int existeRegistroOPP = 0;         // número de filas en Kardex_PagosPendientes

            // Every command below must be given this transaction, because SqlClient refuses
            // commands on a connection with a pending local transaction unless they are enlisted
            // in it.
            SqlTransaction transaction = conn.BeginTransaction();
            try
            {
                //
                // 1) Verificar existencia en Kardex
                //
                string sqlCheckK = @"
                SELECT COUNT(*)
                FROM Kardex
                WHERE clave_ciclo_escolar = @ClaveCiclo
                  AND periodo = @Periodo
                  AND clave_grupo = @ClaveGrupo
                  AND clave_materia = @ClaveMateria
                  AND clave_unica = @ClaveUnica
                  AND clave_tipo_examen IN (3)";

                using (SqlCommand cmdCheckK = new SqlCommand(sqlCheckK, conn, transaction))
                {
                    cmdCheckK.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                    cmdCheckK.Parameters.AddWithValue("@Periodo", periodo);
                    cmdCheckK.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                    cmdCheckK.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                    cmdCheckK.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                    existeRegistro = (int)cmdCheckK.ExecuteScalar();
                }

                //
                // 2) Verificar existencia en Kardex_PagosPendientes
                //
                string sqlCheckKPP = @"
                SELECT COUNT(*)
                FROM Kardex_PagosPendientes
                WHERE clave_ciclo_escolar = @ClaveCiclo
                  AND periodo = @Periodo
                  AND clave_grupo = @ClaveGrupo
                  AND clave_materia = @ClaveMateria
                  AND clave_unica = @ClaveUnica
                  AND clave_tipo_examen IN (3)";

                using (SqlCommand cmdCheckKPP = new SqlCommand(sqlCheckKPP, conn, transaction))
                {
                    cmdCheckKPP.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                    cmdCheckKPP.Parameters.AddWithValue("@Periodo", periodo);
                    cmdCheckKPP.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                    cmdCheckKPP.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                    cmdCheckKPP.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                    existeRegistroOPP = (int)cmdCheckKPP.ExecuteScalar();
                }

                //
                // 3) Si existe en Kardex, borrarlo
                //
                if (existeRegistro > 0)
                {
                    string sqlDelK = @"
                    DELETE FROM Kardex
                    WHERE clave_ciclo_escolar = @ClaveCiclo
                      AND periodo = @Periodo
                      AND clave_grupo = @ClaveGrupo
                      AND clave_materia = @ClaveMateria
                      AND clave_unica = @ClaveUnica
                      AND clave_tipo_examen IN (3)";

                    using (SqlCommand cmdDelK = new SqlCommand(sqlDelK, conn, transaction))
                    {
                        cmdDelK.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                        cmdDelK.Parameters.AddWithValue("@Periodo", periodo);
                        cmdDelK.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                        cmdDelK.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                        cmdDelK.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                        cmdDelK.ExecuteNonQuery();
                    }
                }

                //
                // 4) Si existe en Kardex_PagosPendientes, borrarlo
                //
                if (existeRegistroOPP > 0)
                {
                    string sqlDelKPP = @"
                    DELETE FROM Kardex_PagosPendientes
                    WHERE clave_ciclo_escolar = @ClaveCiclo
                      AND periodo = @Periodo
                      AND clave_grupo = @ClaveGrupo
                      AND clave_materia = @ClaveMateria
                      AND clave_unica = @ClaveUnica
                      AND clave_tipo_examen IN (3)";

                    using (SqlCommand cmdDelKPP = new SqlCommand(sqlDelKPP, conn, transaction))
                    {
                        cmdDelKPP.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                        cmdDelKPP.Parameters.AddWithValue("@Periodo", periodo);
                        cmdDelKPP.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                        cmdDelKPP.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                        cmdDelKPP.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                        cmdDelKPP.ExecuteNonQuery();
                    }
                }

                // Committing ends the transaction, so the caller can keep running plain commands
                // on the same connection for the next rows.
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }


        /// <summary>
        /// Reads the first inscription of the student in this group, period, cycle and grid
        /// subject, or returns null when there is none. TOP 1 has no ORDER BY, so with duplicates
        /// the server's first row wins.
        /// </summary>
        private DatosInscripcion ObtenerDatosAlumnoInscripcion(SqlConnection conn, string claveUnica)
        {
            using (SqlCommand cmd = new SqlCommand(@"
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
                                  AND  clave_unica         = @ClaveUnica",
                                    conn))
            {
                cmd.Parameters.AddWithValue("@Grupo", claveGrupo ?? "");
                cmd.Parameters.AddWithValue("@Periodo", Periodo ?? "");
                cmd.Parameters.AddWithValue("@Ciclo", claveCicloEscolar ?? "");
                cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria ?? "");
                cmd.Parameters.AddWithValue("@ClaveUnica", claveUnica);

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read()) return null;

                    // The numeric columns are read as decimals and truncated to int, and each NULL
                    // becomes 0. Activo is true only when the column holds exactly 1.
                    var d = new DatosInscripcion
                    {
                        CvePlanEstudios = dr.IsDBNull(0) ? 0m : dr.GetDecimal(0),
                        NumeroOportunidad = dr.IsDBNull(1) ? 0 : (int)dr.GetDecimal(1),
                        IdTipoModalidad = dr.IsDBNull(2) ? 0 : (int)dr.GetDecimal(2),
                        Activo = !dr.IsDBNull(3) && dr.GetDecimal(3) == 1m,
                        Generacion = dr.IsDBNull(4) ? 0 : (int)dr.GetDecimal(4)
                    };

                    // Convert.ToString reads the revalidation key whether the column is text or
                    // numeric. It and the career stay null when their columns are NULL.
                    if (!dr.IsDBNull(5))
                        d.ClaveMateriaRevalidacion = Convert.ToString(dr.GetValue(5)).Trim();
                    if (!dr.IsDBNull(6))
                        d.CveCarrera = dr.GetString(6).Trim();
                    return d;
                }
            }
        }


        /// <summary>
        /// Decides whether new records go to the pending-payments table. No row for clave_pago 2 or
        /// 10 in the cycle means pending. Otherwise rows are read until one is not current, and
        /// that row alone decides: pending unless it has an extension. Example: rows (current) then
        /// (not current, extension) give false; a single row (not current, no extension) gives
        /// true; all rows current give false.
        /// </summary>
        private bool VerificarPagoPendiente(string claveUnica, string cicloEscolar)
        {
            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                // Consulta para obtener pagos del alumno en el ciclo escolar actual
                string query = @"
            SELECT pagos_al_corriente, prorroga_pago 
            FROM AlumnosPagos 
            WHERE clave_unica   = @ClaveUnica 
              AND ciclo_escolar = @CicloEscolar
              AND clave_pago IN (2, 10); 
        ";

                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@ClaveUnica", claveUnica);
                cmd.Parameters.AddWithValue("@CicloEscolar", cicloEscolar);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // HasRows is checked before reading, so an empty result returns true without
                    // entering the loop.
                    if (!reader.HasRows)
                    {
                        // No se encontraron pagos → se considera pago pendiente
                        return true;
                    }

                    // Revisar cada pago encontrado
                    while (reader.Read())
                    {
                        // NULL flags count as false. The ordinal is looked up by name, so the
                        // column order in the SELECT does not matter.
                        bool pagosAlCorriente = !reader.IsDBNull(reader.GetOrdinal("pagos_al_corriente"))
                                                && reader.GetBoolean(reader.GetOrdinal("pagos_al_corriente"));
                        if (!pagosAlCorriente)
                        {
                            // pagos_al_corriente = false, verificar prorroga
                            bool prorroga = !reader.IsDBNull(reader.GetOrdinal("prorroga_pago"))
                                            && reader.GetBoolean(reader.GetOrdinal("prorroga_pago"));
                            // Si prorroga=false → sí debe
                            return !prorroga;
                        }
                    }
                }
            }

            // Si llegamos aquí → no debe
            return false;
        }

        // Mapeo simple a los valores de id_modalidad_sd:
        private int DeterminarIdModalidadSd(string regAdmFO, int numeroExamenes)
        {
            // Si estamos con 1 examen pero no es “EO”, hay que desbloquear
            if (numeroExamenes == 1 && !regAdmFO.Equals("EO", StringComparison.OrdinalIgnoreCase))
            {
                // With one exam, any reg_adm other than EO maps to 5. The publish loop passes 0,
                // so this branch does not apply there.
                return 5;
            }

            // ToUpper makes the match case-insensitive, and unknown or empty codes give 0. The
            // publish loop replaces a null reg_adm with an empty string before calling this.
            switch (regAdmFO.ToUpper())
            {
                case "EO": return 1; // Normal
                case "EE": return 2; // Desbloquear Extraordinario
                case "ET": return 3; // Desbloquear Título
                case "ER": return 4; // Desbloquear Reposición
                case "RM": return 5; // Desbloquear cualquier otro
                default: return 0;
            }
        }
        // Mapeo a los valores de clave_tipo_autorizacion:
        private int DeterminarClaveTipoAutorizacion(int idModalidadSd)
        {
            // Codes 4 and 5 and any unknown code all map to 0, so only 1 to 3 come back unchanged.
            switch (idModalidadSd)
            {
                case 1: return 1;  // Normal
                case 2: return 2;  // Desbloquear Extra
                case 3: return 3;  // Desbloquear Título
                case 4:            // Desbloquear Reposición
                case 5:            // Desbloquear Forzado
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Prefills the two date pickers from the saved Kardex records of this group and exam type,
        /// taking the earliest fecha_acta. The inscription join pairs the revalidation subject with
        /// the Kardex subject and filters on the grid subject. Kardex_PagosPendientes is not read.
        /// With no row the pickers keep the blank format set earlier.
        /// </summary>
        private void CargarFechaAplicacionExtraTitulo(int tipoExamen)
        {
            using (var cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();
                // TOP (1) PERCENT still returns at least one row when any match. With ORDER BY
                // fecha_acta, the reader's first row is the earliest record.
                string sql = @"
                SELECT     TOP (1) PERCENT k.fecha_acta, k.fecha_entrega_calificaciones, k.clave_unica
                FROM       dbo.Kardex AS k INNER JOIN
                           dbo.AlumnosInscripciones AS ai ON ai.clave_unica = k.clave_unica AND ai.clave_ciclo_escolar = k.clave_ciclo_escolar AND ai.periodo = k.periodo AND ai.clave_materia_revalidacion_normal = k.clave_materia
                WHERE      (k.clave_ciclo_escolar = @Ciclo) AND (k.periodo = @Periodo) AND (k.clave_grupo = @Grupo) AND (k.clave_tipo_examen = @Tipo) AND (ai.clave_materia = @Materia)
                ORDER BY k.fecha_acta;";
                using (var cmd = new SqlCommand(sql, cn))
                {
                    cmd.Parameters.AddWithValue("@Ciclo", claveCicloEscolar);
                    cmd.Parameters.AddWithValue("@Periodo", Periodo);
                    cmd.Parameters.AddWithValue("@Grupo", claveGrupo);
                    cmd.Parameters.AddWithValue("@Materia", claveMateria);
                    cmd.Parameters.AddWithValue("@Tipo", tipoExamen);
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // Dates are written as yyyy-MM-dd text, which the picker parses into
                            // its value. A new value raises ValueChanged, which shows the
                            // dd/MM/yyyy format.
                            dtFechaAplicacion.Text = dr["fecha_acta"] != DBNull.Value ? Convert.ToDateTime(dr["fecha_acta"]).ToString("yyyy-MM-dd") : "";
                            dtPFechaEntrega.Text = dr["fecha_entrega_calificaciones"] != DBNull.Value ? Convert.ToDateTime(dr["fecha_entrega_Calificaciones"]).ToString("yyyy-MM-dd") : "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds an empty table with the fixed columns first, so the grid has its named columns
        /// even when no student is found. It then reads the students and appends them to that same
        /// bound table. ValidarTipoEvaluacion runs before the type check, so esTP is set for any
        /// tipoExamen.
        /// </summary>
        private void CargarDatosExtraTitulo()
        {
            DataTable tablaFinal = CreaColumnasxCodigo();

            GridViewAlumnos.DataSource = tablaFinal;
            PreparaColumnasGridView(GridViewAlumnos);
            ValidarTipoEvaluacion();

            if (tipoExamen != 2 && tipoExamen != 3)
                return;

            using (var cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();

                // RegAll gathers the group's records from both tables, matching the subject
                // directly or through the revalidation key. Filtrado keeps records of the current
                // type, ordinary (type 1) records whose id_modalidad_sd equals tipoExamen, and,
                // for title captures, extraordinary records with modality 3. Example: a student
                // whose only record is an ordinary one with modality 2 appears in an extraordinary
                // capture with an empty grade and reg_adm EE.
                string sql = @"
            WITH RegAll AS
            (
                SELECT k.clave_unica, k.clave_tipo_examen, k.id_modalidad_sd, k.calificacion
                FROM   Kardex k
                JOIN   AlumnosInscripciones ai
                  ON k.clave_unica = ai.clave_unica
                 AND k.clave_ciclo_escolar = ai.clave_ciclo_escolar
                 AND k.periodo = ai.periodo
                 AND k.clave_grupo = ai.clave_grupo
                 AND (k.clave_materia = ai.clave_materia OR k.clave_materia = ai.clave_materia_revalidacion_normal)
                WHERE ai.clave_ciclo_escolar = @Ciclo
                  AND ai.periodo             = @Periodo
                  AND ai.clave_grupo         = @Grupo
                  AND (@Materia = ai.clave_materia OR @Materia = ai.clave_materia_revalidacion_normal)

                UNION ALL

                SELECT k.clave_unica, k.clave_tipo_examen, k.id_modalidad_sd, k.calificacion
                FROM   Kardex_PagosPendientes k
                JOIN   AlumnosInscripciones ai
                  ON k.clave_unica = ai.clave_unica
                 AND k.clave_ciclo_escolar = ai.clave_ciclo_escolar
                 AND k.periodo = ai.periodo
                 AND k.clave_grupo = ai.clave_grupo
                 AND (k.clave_materia = ai.clave_materia OR k.clave_materia = ai.clave_materia_revalidacion_normal)
                WHERE ai.clave_ciclo_escolar = @Ciclo
                  AND ai.periodo             = @Periodo
                  AND ai.clave_grupo         = @Grupo
                  AND (@Materia = ai.clave_materia OR @Materia = ai.clave_materia_revalidacion_normal)
            ),

            Filtrado AS
            (
                SELECT *
                FROM   RegAll r
                WHERE
                  r.clave_tipo_examen = @TipoCaptura
                  OR (r.clave_tipo_examen = 1 AND r.id_modalidad_sd = @IdModalidadSd)
                  OR (@TipoCaptura = 3
                      AND r.clave_tipo_examen = 2
                      AND r.id_modalidad_sd   = @IdModalidadSd)
            )

            SELECT
                ROW_NUMBER() OVER (ORDER BY a.apellido_paterno, a.apellido_materno, a.nombre) AS Num,
                ai.clave_unica                                            AS Clave,
                a.apellido_paterno + ' ' + a.apellido_materno + ' ' + a.nombre AS Nombre,

                -- solo la calificación del Extra/Título cuando lo capturó
                MAX(
                  CASE
                    WHEN f.clave_tipo_examen = @TipoCaptura
                    THEN LTRIM(RTRIM(f.calificacion))
                    ELSE NULL
                  END
                ) AS ExamenFinal,

                -- Reg‐Adm (EO/EE/ET/ER/RM) según la lógica que ya tenías
                MAX(
                  CASE
                    WHEN f.clave_tipo_examen = @TipoCaptura
                         THEN
                           CASE f.id_modalidad_sd
                             WHEN 1 THEN 'EO'
                             WHEN 2 THEN 'EE'
                             WHEN 3 THEN 'ET'
                             WHEN 4 THEN 'ER'
                             WHEN 5 THEN 'RM'
                           END

                    WHEN f.clave_tipo_examen = 1
                         AND f.id_modalidad_sd = @IdModalidadSd
                         THEN
                           CASE @IdModalidadSd
                             WHEN 2 THEN 'EE'
                             WHEN 3 THEN 'ET'
                           END
                  END
                ) AS RegAdmFinal,

                -- Aquí corregimos el nombre de la columna: es no_recibo, no NoRecibo
                ae.no_recibo AS NoRecibo

            FROM Filtrado f
            INNER JOIN AlumnosInscripciones ai
               ON ai.clave_unica         = f.clave_unica
              AND ai.clave_ciclo_escolar = @Ciclo
              AND ai.periodo             = @Periodo
              AND ai.clave_grupo         = @Grupo
              AND ai.clave_materia       = @Materia

            INNER JOIN Alumnos a
               ON a.clave_unica = f.clave_unica

            -- Este LEFT JOIN trae el “no_recibo” (asegúrate de usar el nombre exacto)
            LEFT JOIN AlumnosExamenes ae
              ON ae.clave_unica         = ai.clave_unica
             AND ae.clave_materia       = ai.clave_materia
             AND ae.clave_ciclo_escolar = ai.clave_ciclo_escolar
             AND ae.periodo             = ai.periodo
             AND ae.clave_tipo_examen   = @TipoCaptura

            GROUP BY 
                ai.clave_unica, 
                a.apellido_paterno, 
                a.apellido_materno, 
                a.nombre, 
                ae.no_recibo

            ORDER BY Num;
        ";


                // Students appear only if they have at least one filtered record. ExamenFinal and
                // RegAdmFinal take the alphabetically greatest value per student. The final join
                // requires the inscription's own subject to equal claveMateria. Grouping includes
                // no_recibo, so a student with two receipts for this exam gets two rows.
                using (var da = new SqlDataAdapter(sql, cn))
                {
                    // AddWithValue infers the SQL types from the .NET values, so strings go as
                    // nvarchar and tipoExamen as int.
                    var selCmd = da.SelectCommand;
                    selCmd.Parameters.AddWithValue("@Ciclo", claveCicloEscolar ?? "");
                    selCmd.Parameters.AddWithValue("@Periodo", Periodo ?? "");
                    selCmd.Parameters.AddWithValue("@Grupo", claveGrupo ?? "");
                    selCmd.Parameters.AddWithValue("@Materia", claveMateria ?? "");
                    selCmd.Parameters.AddWithValue("@TipoCaptura", tipoExamen);
                    // Both parameters are tipoExamen (2 or 3). The filter depends on the unlocked
                    // modality number matching the exam type number.
                    selCmd.Parameters.AddWithValue("@IdModalidadSd", tipoExamen);

                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    // cargaDatosAlumnos numbers the rows from 1 in the query's name order and
                    // fills the bound table, so the grid shows them at once.
                    cargaDatosAlumnos(tablaFinal, dt);

                    GridViewAlumnos.AllowUserToAddRows = false;
                }
            }
        }


        /// <summary>
        /// Defines the grid's seven columns. Their names are the keys used by every cell lookup on
        /// this form. Only extra_ordinario, titulo, reg_adm and recibo accept nulls.
        /// </summary>
        private DataTable CreaColumnasxCodigo()
        {

            DataTable tabla = new DataTable("Datos");

            // Crear las columnas

            DataColumn column = new DataColumn("numero", typeof(Int16));
            column.AllowDBNull = false;
            column.ReadOnly = false;
            tabla.Columns.Add(column);

            column = new DataColumn("clave_unica", typeof(Int64));
            column.AllowDBNull = false;
            column.ReadOnly = false;
            tabla.Columns.Add(column);

            column = new DataColumn("nombre_alumno", typeof(string));
            column.AllowDBNull = false;
            column.ReadOnly = false;
            tabla.Columns.Add(column);

            column = new DataColumn("extra_ordinario", typeof(string));
            column.AllowDBNull = true;
            column.ReadOnly = false;
            tabla.Columns.Add(column);

            column = new DataColumn("titulo", typeof(string));
            column.AllowDBNull = true;
            column.ReadOnly = false;
            tabla.Columns.Add(column);

            column = new DataColumn("reg_adm", typeof(string));
            column.AllowDBNull = true;
            column.ReadOnly = false;
            tabla.Columns.Add(column);

            column = new DataColumn("recibo", typeof(string));
            column.AllowDBNull = true;
            column.ReadOnly = false;
            tabla.Columns.Add(column);
            return tabla;
        }

        /// <summary>
        /// Makes every column read-only; pintaRenglon later opens only the grade column of the
        /// current exam type. The last argument of each call picks the sizing applied in
        /// Configura_Columna.
        /// </summary>
        private void PreparaColumnasGridView(DataGridView dgv_datos)
        {
            dgv_datos = Configura_Columna
                (dgv_datos, "numero", "Num.", true, true, true,
                    DataGridViewContentAlignment.NotSet, DataGridViewContentAlignment.MiddleCenter, Color.White, 0);

            dgv_datos = Configura_Columna
                (dgv_datos, "clave_unica", "Clave Única", true, true, false,
                    DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter, Color.LightGray, 1);

            dgv_datos = Configura_Columna(dgv_datos, "nombre_alumno", "Nombre de Alumno", true, true, false,
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, Color.White, 4);

            dgv_datos = Configura_Columna(dgv_datos, "extra_ordinario", "Extra Ordinario", true, true, false,
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter, Color.White, 1);

            dgv_datos = Configura_Columna(dgv_datos, "titulo", "Titulo", true, true, false,
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter, Color.White, 2);

            dgv_datos = Configura_Columna
                (dgv_datos, "reg_adm", "RegAdm", true, true, false,
                    DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter, Color.White, 1);

            dgv_datos = Configura_Columna
                (dgv_datos, "recibo", "Recibo", true, true, false,
                    DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleLeft, Color.White, 2);


        }

        /// <summary>
        /// When agregada is true, both alignments and ancho are ignored: cells are centred and
        /// sized to the displayed cells. Otherwise ancho 0 maps to Fill, 1 to the header width, 2
        /// to the displayed cells, 4 to 240 pixels and any other value to 72. Example:
        /// nombre_alumno passes 4 and gets 240 pixels.
        /// </summary>
        private DataGridView Configura_Columna(DataGridView dgv_datos, string col_nombre, string encabezado, bool visible, bool solo_lectura,
            bool agregada, DataGridViewContentAlignment align_header,
            DataGridViewContentAlignment align_cell, Color col_col, short ancho = 0)
        {
            if (agregada)
            {
                dgv_datos.Font = new System.Drawing.Font("ARIAL", 9F);
                dgv_datos.Columns[col_nombre].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgv_datos.Columns[col_nombre].Visible = visible;
                dgv_datos.Columns[col_nombre].HeaderText = encabezado;
                dgv_datos.Columns[col_nombre].ReadOnly = solo_lectura;
                dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                dgv_datos.Columns[col_nombre].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            else
            {
                dgv_datos.Font = new System.Drawing.Font("ARIAL", 9F);
                dgv_datos.Columns[col_nombre].HeaderCell.Style.Alignment = align_header;
                dgv_datos.Columns[col_nombre].DefaultCellStyle.Alignment = align_cell;
                dgv_datos.Columns[col_nombre].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgv_datos.Columns[col_nombre].Visible = visible;
                dgv_datos.Columns[col_nombre].HeaderText = encabezado;
                dgv_datos.Columns[col_nombre].ReadOnly = solo_lectura;
                if (ancho == 0)
                    dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                else if (ancho == 1)
                    dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
                else if (ancho == 2)
                    dgv_datos.Columns[col_nombre].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                else if (ancho == 4)
                    dgv_datos.Columns[col_nombre].Width = 240;
                else
                    dgv_datos.Columns[col_nombre].Width = 72;
            }
            return dgv_datos;
        } // termina configuracion de las columnas del gridview

        /// <summary>
        /// Any value change replaces the single-space format set in CargaDescripcionMateria, so the
        /// date becomes visible once it is picked or loaded.
        /// </summary>
        private void dtFechaAplicacion_ValueChanged(object sender, EventArgs e)
        {
            dtFechaAplicacion.CustomFormat = "dd/MM/yyyy";
        }

        private void dtPFechaEntrega_ValueChanged(object sender, EventArgs e)
        {
            dtPFechaEntrega.CustomFormat = "dd/MM/yyyy";
        }

        /// <summary>
        /// Every finished edit goes through Codigo_CellEndEdit, which rewrites the grade and its
        /// reg_adm code.
        /// </summary>
        private void GridViewAlumnos_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            Codigo_CellEndEdit(true, sender, e, true, parcialesxMateria, clavePlan.ToString(), claveCarrera);
        }
        /// <summary>
        /// Copies each query row into the bound table. The same ExamenFinal goes into both grade
        /// columns, and CargarVisualizacionExamen leaves only one of them visible. For title
        /// captures, a numeric grade under 6 forces reg_adm to ER whatever the query returned.
        /// Example: 05.0 stored with ET shows ER.
        /// </summary>
        private void cargaDatosAlumnos(DataTable tablaFinal, DataTable tablaAlumnos)
        {
            for (int i = 0; i < tablaAlumnos.Rows.Count; i++)
            {
                DataRow fila = tablaFinal.NewRow();
                // numero is an Int16 column, so the DataRow converts this text to a number on
                // assignment.
                fila["numero"] = (i + 1).ToString();
                fila["clave_unica"] = tablaAlumnos.Rows[i]["Clave"].ToString();
                fila["nombre_alumno"] = tablaAlumnos.Rows[i]["Nombre"].ToString();
                fila["extra_ordinario"] = tablaAlumnos.Rows[i]["ExamenFinal"].ToString();
                fila["titulo"] = tablaAlumnos.Rows[i]["ExamenFinal"].ToString();
                fila["recibo"] = tablaAlumnos.Rows[i]["NoRecibo"].ToString();
                string calificacion = tablaAlumnos.Rows[i]["ExamenFinal"].ToString();
                if (tipoExamen == 3)
                {
                    if (!string.IsNullOrWhiteSpace(calificacion) && decimal.TryParse(calificacion, out decimal calificacionNum) && calificacionNum < 6.0m)
                    {
                        fila["reg_adm"] = "ER";
                    }
                    else
                    {
                        fila["reg_adm"] = tablaAlumnos.Rows[i]["RegAdmFinal"].ToString();
                    }
                }
                else
                {
                    fila["reg_adm"] = tablaAlumnos.Rows[i]["RegAdmFinal"].ToString();
                }


                tablaFinal.Rows.Add(fila);
            }
        }
        /// <summary>
        /// Runs for every painted cell and caps typing in the two grade columns at four characters.
        /// </summary>
        private void GridViewAlumnos_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            Codigo_CellFormatting(true, sender, e);
        }

        /// <summary>
        /// Type 2 hides the title and receipt columns. Any other type hides only the extraordinary
        /// column.
        /// </summary>
        private void CargarVisualizacionExamen()
        {
            if (tipoExamen == 2)
            {
                GridViewAlumnos.Columns["titulo"].Visible = false;
                GridViewAlumnos.Columns["recibo"].Visible = false;
            }
            else
            {
                GridViewAlumnos.Columns["extra_ordinario"].Visible = false;
            }
        }
        /// <summary>
        /// Also fires for values assigned by code, such as the NP values pintaRenglon writes. The
        /// exit prompt may therefore warn even when the user typed nothing.
        /// </summary>
        private void GridViewAlumnos_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            modifico = true;
        }

        private void GridViewAlumnos_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            Codigo_EditingControlShowing(true, sender, e);
        }

        /// <summary>
        /// Runs once after loading to open the grade cells, mark rows and stripe the backgrounds,
        /// with even rows LightCyan and odd rows white. For title captures, a row with an empty
        /// receipt gets NP and ER and a locked cell. Publishing then writes that NP with
        /// tipo_registro_kardex 2 and state R. Rows with a receipt stay editable.
        /// </summary>
        private void pintaRenglon()
        {
            // CurrentCell is always set to row 0 inside the loop, so the cursor ends on the first
            // row whatever the row count.
            for (int i = 0; i <= (GridViewAlumnos.RowCount - 1); i++)
            {
                if (i == 0)
                {
                    GridViewAlumnos.Focus();
                    GridViewAlumnos.BeginEdit(true);
                    GridViewAlumnos.Refresh();
                }

                if (tipoExamen == 2)
                {
                    // The whole extraordinary column becomes editable, unlike title captures,
                    // where editing is granted cell by cell.
                    GridViewAlumnos.CurrentCell = GridViewAlumnos.Rows[0].Cells["extra_ordinario"];
                    GridViewAlumnos.Columns["extra_ordinario"].ReadOnly = false;
                }
                else if (tipoExamen == 3)
                {
                    GridViewAlumnos.CurrentCell = GridViewAlumnos.Rows[0].Cells["titulo"];
                    // recibo holds text produced by ToString in cargaDatosAlumnos, with an empty
                    // string for a missing receipt, so Value is not null here.
                    if (GridViewAlumnos.Rows[i].Cells["recibo"].Value.ToString() != "")
                        GridViewAlumnos.Rows[i].Cells["titulo"].ReadOnly = false;
                    else
                    {
                        // Marcar como "NP" y "ER" si no tiene recibo
                        GridViewAlumnos.Rows[i].Cells["titulo"].Value = "NP";
                        GridViewAlumnos.Rows[i].Cells["reg_adm"].Value = "ER";

                        GridViewAlumnos.Rows[i].Cells["titulo"].ReadOnly = true;
                    }
                }

                // resalta renglones alternos
                if (i % 2 == 0)
                    GridViewAlumnos.Rows[i].DefaultCellStyle.BackColor = Color.LightCyan;
                else
                    GridViewAlumnos.Rows[i].DefaultCellStyle.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Enter moves down one row in the same column instead of the grid's default handling. On
        /// the last row the cursor stays put.
        /// </summary>
        private void GridViewAlumnos_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;

                int actualRowIndex = GridViewAlumnos.CurrentCell.RowIndex;
                int nextRowIndex = actualRowIndex + 1;

                if (nextRowIndex < GridViewAlumnos.Rows.Count)
                {

                    GridViewAlumnos.CurrentCell = GridViewAlumnos.Rows[nextRowIndex].Cells[GridViewAlumnos.CurrentCell.ColumnIndex];
                }
            }
        }
        /// <summary>
        /// The only caller passes true. With the four-character limit, entries such as 10.00 cannot
        /// be typed, so Formatear_Calificacion_WEB sees at most four typed characters.
        /// </summary>
        private void Codigo_CellFormatting(bool iniciar_validacion, object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (iniciar_validacion)
            {
                var dataGridView = sender as DataGridView;
                var column = dataGridView?.Columns[e.ColumnIndex] as DataGridViewTextBoxColumn;
                string colName = GridViewAlumnos.Columns[e.ColumnIndex].Name;

                if (column != null)
                {
                    if (colName == "extra_ordinario" || colName == "titulo")
                        column.MaxInputLength = 4;
                }
            }
        }

        /// <summary>
        /// Normalises a typed grade and writes back both the grade and the reg_adm code; an invalid
        /// grade clears the cell and shows a warning. Empty cells are left alone, so clearing a
        /// grade keeps the previous reg_adm, and publishing still reads that code.
        /// </summary>
        private void Codigo_CellEndEdit(bool iniciar_validacion, object sender, DataGridViewCellEventArgs e, bool modifico, short parcialesxmateria, string clavePlanEstudios, string claveCarrera)
        {

            if (iniciar_validacion)
            {
                var dataGridView = sender as DataGridView;
                string colName = GridViewAlumnos.Columns[e.ColumnIndex].Name;
                var cellString = dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString();

                if (cellString != null && cellString != "")
                {

                    if (colName == "extra_ordinario" || colName == "titulo")
                    {
                        // The formatter returns -1 for any input it rejects.
                        string calificacionFormateada = Formatear_Calificacion_WEB(dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString());

                        if (calificacionFormateada != "-1")
                        {
                            dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = calificacionFormateada;
                            string nuevoRegAdm = recalculaRegAdm(calificacionFormateada);          // “EE”, “ER” o “ET”
                            dataGridView.Rows[e.RowIndex].Cells["reg_adm"].Value = nuevoRegAdm;
                        }
                        else
                        {
                            dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "";
                            MessageBox.Show("Por favor, ingrese una calificacion valida",
                            "Valor no válido", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }

                    dataGridView.RefreshEdit();
                }
            }
        }

        /// <summary>
        /// Maps a formatted grade to the reg_adm code that btnCapturar_Click turns into a state.
        /// Type 2: 6 or more gives EE; below 6, or any text such as NP or SD, gives ET. Type 3: 6
        /// or more gives ET, otherwise ER. Example: 08.0 in an extraordinary capture gives EE and
        /// so state A, while 05.0 gives ET and state R. Other types give an empty string.
        /// </summary>
        private string recalculaRegAdm(string calif)
        {
            // “EE”, “ER”, “ET”, etc. → depende de tipoExamen
            string resultado = "";
            if (tipoExamen == 2)
            {
                // Extraordinario
                if (double.TryParse(calif, out double gradeNumE))
                {
                    if (gradeNumE >= 6.0)
                        resultado = "EE";   // Acreditado por extraordinario
                    else
                        resultado = "ET";     // Reprobado en extraordinario
                }
                else
                {
                    resultado = "ET"; // “NP” o “SD”
                }
            }
            else if (tipoExamen == 3)
            {
                // Título
                if (double.TryParse(calif, out double gradeNumT))
                {
                    if (gradeNumT >= 6.0)
                        resultado = "ET";
                    else
                        resultado = "ER";
                }
                else
                {
                    resultado = "ER";
                }
            }
            return resultado;
        }
        private void Codigo_EditingControlShowing(bool iniciar_validacion, object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // The cast expects the text box editor that the grid's text columns supply. The style
            // change applies only while the cell is being edited.
            var editingControl = e.Control as DataGridViewTextBoxEditingControl;
            var cellStyle = e.CellStyle;
            editingControl.ReadOnly = false;
            cellStyle.Font = new Font(cellStyle.Font.FontFamily, 11, FontStyle.Bold);
            cellStyle.BackColor = Color.Beige;
            cellStyle.ForeColor = Color.Blue;
            editingControl.Refresh();
        }
        /// <summary>
        /// Normalises a grade to zero-padded XX.X text, returns NP or SD as they are, or returns -1
        /// when the input is rejected. Blank input comes back unchanged. Extra decimals are cut,
        /// not rounded. Examples: 8 gives 08.0, 10 gives 10.0, 9.99 gives 09.9, 0.00 gives 00.0,
        /// while 85 and 10.5 give -1.
        /// </summary>
        public string Formatear_Calificacion_WEB(string calificacion)
        {
            if (!string.IsNullOrWhiteSpace(calificacion))
            {
                calificacion = calificacion.ToUpper().Trim();
                if (calificacion == "NP" || calificacion == "SD")
                {
                    return calificacion;
                }
                else if (EsValida_Formatear(calificacion))
                {
                    if (calificacion.IndexOf(" ") != -1)
                    {
                        calificacion = calificacion.Replace(" ", "");
                    }
                    // Example: 7 becomes 07.0.
                    if (calificacion.Length == 1)
                    {
                        //  X  == 0X.0
                        calificacion = "0" + calificacion + ".0";
                    }
                    else if (calificacion.Length == 2)
                    {
                        // Example: 8. becomes 08.0 and .5 becomes 00.5. Without a point, 10
                        // becomes 10.0 and 05 becomes 05.0.
                        if (calificacion.Contains("."))
                        {
                            int puntoIndex = calificacion.IndexOf(".");
                            if (puntoIndex == 1)
                                calificacion = "0" + calificacion + "0";
                            else
                                calificacion = "00" + calificacion;
                        }
                        else
                        {
                            // XX
                            calificacion = calificacion + ".0";
                        }
                    }
                    else if (calificacion.Length == 3)
                    {

                        // Example: 10. becomes 10.0, 8.5 becomes 08.5, and .55 keeps one decimal
                        // as 00.5. Three digits without a point, such as 010, give -1.
                        if (calificacion.Contains(".") && calificacion == "10.") //10.
                        {
                            calificacion = calificacion + "0";
                        }
                        else if (calificacion.Contains("."))
                        {
                            //X.0 - XX.
                            int puntoIndex = calificacion.IndexOf(".");
                            if (puntoIndex == 0)
                                calificacion = "00" + calificacion.Remove(puntoIndex + 2, 1);
                            else
                                calificacion = "0" + calificacion;

                        }
                        else
                        {
                            calificacion = "-1";
                        }
                    }
                    else if (calificacion.Length == 4)
                    {
                        //X.00
                        int puntoIndex = calificacion.IndexOf(".");
                        // Example: 9.75 becomes 09.7 and .125 becomes 0.12. With the point in
                        // third place, 10.0 is kept as it is.
                        if (puntoIndex == 1 || puntoIndex == 0)
                        {
                            calificacion = "0" + calificacion.Remove(calificacion.Length - 1, 1);
                        }
                        else if (puntoIndex == 2)
                        {
                            //XX.0                                                                                     
                        }
                        else if (puntoIndex == 3)
                        {
                            //XXX.9 - XXX.00
                            calificacion = calificacion.Remove(calificacion.Length - 1, 1);
                            // With the point in fourth place, the last and the second characters
                            // are dropped and .0 is added. Example: 009. gives 09.0.
                            calificacion = calificacion.Remove(1, 1);
                            calificacion = calificacion + ".0";

                        }
                        try
                        {
                            // Any form of zero at this length, such as 0.00, ends as 00.0.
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
                    else if (calificacion.Length > 4)
                    {
                        // Example: 8.555 becomes 08.5, 10.00 becomes 10.0, and 09.50 is kept as it
                        // is unless it equals zero.
                        int puntoIndex = calificacion.IndexOf(".");
                        if (puntoIndex == 1)
                        {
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
        /// Returns true only for text that converts to a number from 0 to 10. NP, SD, blank and
        /// unparseable text give false. Example: 10 gives true, while 10.1 and -1 give false.
        /// </summary>
        public bool EsValida_Formatear(string calificacion)
        {

            double calif = 0;
            if (!string.IsNullOrEmpty(calificacion) &&
                     calificacion != System.DBNull.Value.ToString())
            {
                try
                {
                    // NP and SD are rejected here. Formatear_Calificacion_WEB handles them itself
                    // before calling this.
                    if (calificacion.Trim().ToUpper() == "SD" || calificacion.Trim().ToUpper() == "NP")
                    {
                        return false;
                    }
                    calif = Convert.ToDouble(calificacion);
                    if (calif < 0)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                if (calif > 10)
                {
                    return false;
                }
                else
                    return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks for confirmation before closing. With unsaved edits, the question adds a reminder
        /// to save first. Answering No keeps the form open.
        /// </summary>
        private void Codigo_b_salir(object sender, bool modifico)
        {
            //Verificar que no haya modificaciones sin guardar
            if (modifico == false)
            {
                if (MessageBox.Show("¿Está seguro que desea SALIR?", "AVISO", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    this.Close();
                }
            }
            else
            {
                if (MessageBox.Show("¿Está seguro que desea SALIR?" + Environment.NewLine + Environment.NewLine + "Recuerde que es necesario GUARDAR los cambios realizados," + Environment.NewLine + Environment.NewLine + "Antes de SALIR.",
                    "AVISO", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    this.Close();
                }
            }
        }
        /// <summary>
        /// Runs the two unlock procedures for this group before the grid is read. Their results are
        /// not used, and errors inside them are shown and return null. claveMateria and rpe_profesor must be
        /// numeric text, because Convert.ToInt32 runs before the try and throws otherwise.
        /// </summary>
        public void ActualizaCalifBloqueadas()
        {
            ActualizaCalificacionesParcialesBloqueadas_BD(claveCicloEscolar, Periodo, claveGrupo, claveMateria, false, cadenaConexion);
            ActualizaCalificacionesOrdinarioBloqueadas_BD(claveCicloEscolar, Periodo, claveGrupo, claveMateria, true, rpe_profesor, cadenaConexion);
        }
        /// <summary>
        /// Runs ActualizaCalificacionesBloqueadas through a data adapter. It returns the result
        /// sets when at least one table came back, and null when none did or the call failed.
        /// </summary>
        public DataSet ActualizaCalificacionesParcialesBloqueadas_BD(string ciclo,
                                                                string periodo,
                                                                string grupo,
                                                                string clave_materia,
                                                                bool ordinario, string cadena)
        {
            // The connection and adapter are closed and disposed by hand: inside the try on
            // success, and after the catch on every other path.
            SqlConnection conn = new SqlConnection(cadena);

            SqlDataAdapter da = new SqlDataAdapter("ActualizaCalificacionesBloqueadas", conn);
            DataSet dsResultado = null;


            da.SelectCommand.CommandType = CommandType.StoredProcedure;
            da.SelectCommand.Parameters.Add("@ciclo",
               SqlDbType.Char, 9).Value = ciclo;
            da.SelectCommand.Parameters.Add("@periodo",
               SqlDbType.Char, 2).Value = periodo;
            da.SelectCommand.Parameters.Add("@clave_grupo",
               SqlDbType.Char, 3).Value = grupo;
            da.SelectCommand.Parameters.Add("@clave_materia",
               SqlDbType.Int).Value = Convert.ToInt32(clave_materia);
            da.SelectCommand.Parameters.Add("@ordinario",
               SqlDbType.Bit).Value = ordinario ? 1 : 0;

            try
            {
                conn.Open();

                dsResultado = new DataSet();
                da.Fill(dsResultado);
                da.Dispose();
                conn.Close();
                // When Fill produced no table, control falls through to the shared cleanup and the
                // method returns null.
                if (dsResultado != null && dsResultado.Tables.Count > 0)
                {
                    return dsResultado;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudieron actualizar las calificaciones bloqueadas: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
            da.Dispose();
            return null;
        }
        public DataSet ActualizaCalificacionesOrdinarioBloqueadas_BD(string ciclo,
                                                            string periodo,
                                                            string grupo,
                                                            string clave_materia,
                                                            bool ordinario,
                                                            string rpe, string cadena)
        {
            SqlConnection conn = new SqlConnection(cadena);

            SqlDataAdapter da = new SqlDataAdapter("ActualizaCalificacionesOrdinarioBloqueadas", conn);
            DataSet dsResultado = null;


            da.SelectCommand.CommandType = CommandType.StoredProcedure;
            da.SelectCommand.Parameters.Add("@ciclo",
               SqlDbType.Char, 9).Value = ciclo;
            da.SelectCommand.Parameters.Add("@periodo",
               SqlDbType.Char, 2).Value = periodo;
            da.SelectCommand.Parameters.Add("@clave_grupo",
               SqlDbType.Char, 3).Value = grupo;
            da.SelectCommand.Parameters.Add("@clave_materia",
               SqlDbType.Int, 5).Value = Convert.ToInt32(clave_materia);
            da.SelectCommand.Parameters.Add("@rpe_profesor",
                SqlDbType.Int, 5).Value = Convert.ToInt32(rpe);
            da.SelectCommand.Parameters.Add("@ordinario",
               SqlDbType.Bit).Value = ordinario ? 1 : 0;
            try
            {
                conn.Open();

                dsResultado = new DataSet();
                da.Fill(dsResultado);
                da.Dispose();
                conn.Close();
                if (dsResultado != null && dsResultado.Tables.Count > 0)
                {
                    return dsResultado;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudieron actualizar las calificaciones bloqueadas: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (conn.State == ConnectionState.Open)
                conn.Close();

            da.Dispose();
            return null;
        }

        /// <summary>
        /// Releases the designer container's components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the controls and wires Load, the two buttons, the two date pickers and the grid
        /// events to the handlers above. The four date pickers and the grid are created as
        /// SelectorFecha and TablaCalificaciones, which must derive from DateTimePicker and
        /// DataGridView to fit these fields. The range pickers are disabled, so they only display
        /// dates.
        /// </summary>
        private void InitializeComponent()
        {
            this.gBPeriodoCaptura = new System.Windows.Forms.GroupBox();
            this.lblGuion = new System.Windows.Forms.Label();
            this.dtFechaFinCalendarioP = new SelectorFecha();
            this.dtFechaInicioCalendarioP = new SelectorFecha();
            this.lblEncabezado = new System.Windows.Forms.Label();
            this.gBInfoMateria = new System.Windows.Forms.GroupBox();
            this.btnCapturar = new System.Windows.Forms.Button();
            this.BtnMParciales = new System.Windows.Forms.Button();
            this.lblDescripcionHorario = new System.Windows.Forms.Label();
            this.gBFechas = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblFechaAplic = new System.Windows.Forms.Label();
            this.dtPFechaEntrega = new SelectorFecha();
            this.dtFechaAplicacion = new SelectorFecha();
            this.lblNombreProfesor = new System.Windows.Forms.Label();
            this.lblNombreMateria = new System.Windows.Forms.Label();
            this.GridViewAlumnos = new TablaCalificaciones();
            this.btnRegresar = new System.Windows.Forms.Button();
            this.gBPeriodoCaptura.SuspendLayout();
            this.gBInfoMateria.SuspendLayout();
            this.gBFechas.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewAlumnos)).BeginInit();
            this.SuspendLayout();
            // 
            // gBPeriodoCaptura
            // 
            this.gBPeriodoCaptura.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(205)))), ((int)(((byte)(229)))));
            this.gBPeriodoCaptura.Controls.Add(this.lblGuion);
            this.gBPeriodoCaptura.Controls.Add(this.dtFechaFinCalendarioP);
            this.gBPeriodoCaptura.Controls.Add(this.dtFechaInicioCalendarioP);
            this.gBPeriodoCaptura.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gBPeriodoCaptura.Location = new System.Drawing.Point(954, 11);
            this.gBPeriodoCaptura.Name = "gBPeriodoCaptura";
            this.gBPeriodoCaptura.Size = new System.Drawing.Size(315, 58);
            this.gBPeriodoCaptura.TabIndex = 66;
            this.gBPeriodoCaptura.TabStop = false;
            this.gBPeriodoCaptura.Text = "Programación de aplicación de examenes";
            // 
            // lblGuion
            // 
            this.lblGuion.AutoSize = true;
            this.lblGuion.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblGuion.Location = new System.Drawing.Point(133, 28);
            this.lblGuion.Name = "lblGuion";
            this.lblGuion.Size = new System.Drawing.Size(17, 24);
            this.lblGuion.TabIndex = 6;
            this.lblGuion.Text = "-";
            // 
            // dtFechaFinCalendarioP
            // 
            this.dtFechaFinCalendarioP.Checked = false;
            this.dtFechaFinCalendarioP.CustomFormat = "dd-MM-yyyy";
            this.dtFechaFinCalendarioP.Enabled = false;
            this.dtFechaFinCalendarioP.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtFechaFinCalendarioP.Location = new System.Drawing.Point(165, 30);
            this.dtFechaFinCalendarioP.Name = "dtFechaFinCalendarioP";
            this.dtFechaFinCalendarioP.Size = new System.Drawing.Size(111, 22);
            this.dtFechaFinCalendarioP.TabIndex = 5;
            // 
            // dtFechaInicioCalendarioP
            // 
            this.dtFechaInicioCalendarioP.CalendarMonthBackground = System.Drawing.SystemColors.MenuHighlight;
            this.dtFechaInicioCalendarioP.CustomFormat = "dd-MM-yyyy";
            this.dtFechaInicioCalendarioP.Enabled = false;
            this.dtFechaInicioCalendarioP.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtFechaInicioCalendarioP.Location = new System.Drawing.Point(16, 30);
            this.dtFechaInicioCalendarioP.Name = "dtFechaInicioCalendarioP";
            this.dtFechaInicioCalendarioP.Size = new System.Drawing.Size(111, 22);
            this.dtFechaInicioCalendarioP.TabIndex = 5;
            // 
            // lblEncabezado
            // 
            this.lblEncabezado.AutoSize = true;
            this.lblEncabezado.Font = new System.Drawing.Font("Arial", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEncabezado.ForeColor = System.Drawing.Color.Black;
            this.lblEncabezado.Location = new System.Drawing.Point(303, 18);
            this.lblEncabezado.Name = "lblEncabezado";
            this.lblEncabezado.Size = new System.Drawing.Size(127, 36);
            this.lblEncabezado.TabIndex = 65;
            this.lblEncabezado.Text = "Captura";
            // 
            // gBInfoMateria
            // 
            this.gBInfoMateria.BackColor = System.Drawing.Color.AliceBlue;
            this.gBInfoMateria.Controls.Add(this.btnCapturar);
            this.gBInfoMateria.Controls.Add(this.BtnMParciales);
            this.gBInfoMateria.Controls.Add(this.lblDescripcionHorario);
            this.gBInfoMateria.Controls.Add(this.gBFechas);
            this.gBInfoMateria.Controls.Add(this.lblNombreProfesor);
            this.gBInfoMateria.Controls.Add(this.lblNombreMateria);
            this.gBInfoMateria.Controls.Add(this.GridViewAlumnos);
            this.gBInfoMateria.Location = new System.Drawing.Point(52, 86);
            this.gBInfoMateria.Name = "gBInfoMateria";
            this.gBInfoMateria.Size = new System.Drawing.Size(1253, 704);
            this.gBInfoMateria.TabIndex = 64;
            this.gBInfoMateria.TabStop = false;
            // 
            // btnCapturar
            // 
            this.btnCapturar.BackColor = System.Drawing.Color.AliceBlue;
            this.btnCapturar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCapturar.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.btnCapturar.FlatAppearance.BorderSize = 3;
            this.btnCapturar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCapturar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCapturar.Location = new System.Drawing.Point(1076, 622);
            this.btnCapturar.Name = "btnCapturar";
            this.btnCapturar.Size = new System.Drawing.Size(121, 51);
            this.btnCapturar.TabIndex = 4;
            this.btnCapturar.Text = "Publicar ";
            this.btnCapturar.UseVisualStyleBackColor = false;
            this.btnCapturar.Click += new System.EventHandler(this.btnCapturar_Click);
            // 
            // BtnMParciales
            // 
            this.BtnMParciales.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BtnMParciales.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.BtnMParciales.FlatAppearance.BorderSize = 2;
            this.BtnMParciales.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnMParciales.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnMParciales.Location = new System.Drawing.Point(74, 622);
            this.BtnMParciales.Name = "BtnMParciales";
            this.BtnMParciales.Size = new System.Drawing.Size(91, 43);
            this.BtnMParciales.TabIndex = 10;
            this.BtnMParciales.Text = "Mostrar Parciales";
            this.BtnMParciales.UseVisualStyleBackColor = true;
            this.BtnMParciales.Visible = false;
            // 
            // lblDescripcionHorario
            // 
            this.lblDescripcionHorario.AutoSize = true;
            this.lblDescripcionHorario.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescripcionHorario.ForeColor = System.Drawing.Color.Black;
            this.lblDescripcionHorario.Location = new System.Drawing.Point(527, 57);
            this.lblDescripcionHorario.Name = "lblDescripcionHorario";
            this.lblDescripcionHorario.Size = new System.Drawing.Size(27, 15);
            this.lblDescripcionHorario.TabIndex = 2;
            this.lblDescripcionHorario.Text = "DH";
            // 
            // gBFechas
            // 
            this.gBFechas.BackColor = System.Drawing.Color.AliceBlue;
            this.gBFechas.Controls.Add(this.label1);
            this.gBFechas.Controls.Add(this.lblFechaAplic);
            this.gBFechas.Controls.Add(this.dtPFechaEntrega);
            this.gBFechas.Controls.Add(this.dtFechaAplicacion);
            this.gBFechas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gBFechas.Location = new System.Drawing.Point(693, 597);
            this.gBFechas.Name = "gBFechas";
            this.gBFechas.Size = new System.Drawing.Size(359, 102);
            this.gBFechas.TabIndex = 9;
            this.gBFechas.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(6, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(235, 15);
            this.label1.TabIndex = 15;
            this.label1.Text = "Fecha de entrega de calificaciones:";
            // 
            // lblFechaAplic
            // 
            this.lblFechaAplic.AutoSize = true;
            this.lblFechaAplic.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFechaAplic.Location = new System.Drawing.Point(6, 26);
            this.lblFechaAplic.Name = "lblFechaAplic";
            this.lblFechaAplic.Size = new System.Drawing.Size(219, 15);
            this.lblFechaAplic.TabIndex = 14;
            this.lblFechaAplic.Text = "Fecha de aplicación del examen:";
            // 
            // dtPFechaEntrega
            // 
            this.dtPFechaEntrega.Checked = false;
            this.dtPFechaEntrega.CustomFormat = "dd-MM-yyyy";
            this.dtPFechaEntrega.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtPFechaEntrega.Location = new System.Drawing.Point(242, 59);
            this.dtPFechaEntrega.Name = "dtPFechaEntrega";
            this.dtPFechaEntrega.Size = new System.Drawing.Size(111, 21);
            this.dtPFechaEntrega.TabIndex = 5;
            this.dtPFechaEntrega.UseWaitCursor = true;
            this.dtPFechaEntrega.Value = new System.DateTime(2026, 5, 21, 0, 0, 0, 0);
            this.dtPFechaEntrega.ValueChanged += new System.EventHandler(this.dtPFechaEntrega_ValueChanged);
            // 
            // dtFechaAplicacion
            // 
            this.dtFechaAplicacion.CalendarMonthBackground = System.Drawing.SystemColors.MenuHighlight;
            this.dtFechaAplicacion.CustomFormat = "dd-MM-yyyy";
            this.dtFechaAplicacion.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtFechaAplicacion.Location = new System.Drawing.Point(242, 21);
            this.dtFechaAplicacion.Name = "dtFechaAplicacion";
            this.dtFechaAplicacion.Size = new System.Drawing.Size(111, 21);
            this.dtFechaAplicacion.TabIndex = 5;
            this.dtFechaAplicacion.Value = new System.DateTime(2026, 5, 21, 0, 0, 0, 0);
            this.dtFechaAplicacion.ValueChanged += new System.EventHandler(this.dtFechaAplicacion_ValueChanged);
            // 
            // lblNombreProfesor
            // 
            this.lblNombreProfesor.AutoSize = true;
            this.lblNombreProfesor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNombreProfesor.ForeColor = System.Drawing.Color.Black;
            this.lblNombreProfesor.Location = new System.Drawing.Point(22, 56);
            this.lblNombreProfesor.Name = "lblNombreProfesor";
            this.lblNombreProfesor.Size = new System.Drawing.Size(29, 16);
            this.lblNombreProfesor.TabIndex = 1;
            this.lblNombreProfesor.Text = "NP";
            this.lblNombreProfesor.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblNombreMateria
            // 
            this.lblNombreMateria.AutoSize = true;
            this.lblNombreMateria.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNombreMateria.ForeColor = System.Drawing.Color.Black;
            this.lblNombreMateria.Location = new System.Drawing.Point(22, 25);
            this.lblNombreMateria.Name = "lblNombreMateria";
            this.lblNombreMateria.Size = new System.Drawing.Size(31, 16);
            this.lblNombreMateria.TabIndex = 0;
            this.lblNombreMateria.Text = "NM";
            // 
            // GridViewAlumnos
            // 
            this.GridViewAlumnos.AllowUserToAddRows = false;
            this.GridViewAlumnos.BackgroundColor = System.Drawing.Color.AliceBlue;
            this.GridViewAlumnos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridViewAlumnos.Location = new System.Drawing.Point(23, 103);
            this.GridViewAlumnos.Name = "GridViewAlumnos";
            this.GridViewAlumnos.Size = new System.Drawing.Size(1206, 488);
            this.GridViewAlumnos.TabIndex = 1;
            this.GridViewAlumnos.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridViewAlumnos_CellEndEdit);
            this.GridViewAlumnos.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.GridViewAlumnos_CellFormatting);
            this.GridViewAlumnos.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridViewAlumnos_CellValueChanged);
            this.GridViewAlumnos.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.GridViewAlumnos_EditingControlShowing);
            this.GridViewAlumnos.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GridViewAlumnos_KeyDown);
            // 
            // btnRegresar
            // 
            this.btnRegresar.BackColor = System.Drawing.SystemColors.Control;
            this.btnRegresar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRegresar.FlatAppearance.BorderColor = System.Drawing.Color.Red;
            this.btnRegresar.FlatAppearance.BorderSize = 2;
            this.btnRegresar.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Red;
            this.btnRegresar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRegresar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRegresar.ForeColor = System.Drawing.Color.Red;
            this.btnRegresar.Location = new System.Drawing.Point(630, 809);
            this.btnRegresar.Name = "btnRegresar";
            this.btnRegresar.Size = new System.Drawing.Size(112, 42);
            this.btnRegresar.TabIndex = 67;
            this.btnRegresar.Text = "Salir";
            this.btnRegresar.UseVisualStyleBackColor = false;
            this.btnRegresar.Click += new System.EventHandler(this.btnRegresar_Click);
            // 
            // FCExtraTitulo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(205)))), ((int)(((byte)(229)))));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(1377, 872);
            this.Controls.Add(this.btnRegresar);
            this.Controls.Add(this.gBPeriodoCaptura);
            this.Controls.Add(this.lblEncabezado);
            this.Controls.Add(this.gBInfoMateria);
            this.Location = new System.Drawing.Point(51, 87);
            this.MaximizeBox = false;
            this.Name = "FCExtraTitulo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Captura";
            this.Load += new System.EventHandler(this.FCExtraTitulo_Load);
            this.gBPeriodoCaptura.ResumeLayout(false);
            this.gBPeriodoCaptura.PerformLayout();
            this.gBInfoMateria.ResumeLayout(false);
            this.gBInfoMateria.PerformLayout();
            this.gBFechas.ResumeLayout(false);
            this.gBFechas.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewAlumnos)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

    // Clase auxiliar para guardar los datos de AlumnosInscripciones
    public class DatosInscripcion
    {
        /// <summary>
        /// Written to cve_plan_estudios. It is 0 when the inscription column is NULL.
        /// </summary>
        public decimal CvePlanEstudios { get; set; }
        /// <summary>
        /// Written to cve_carrera. It stays null when the column is NULL.
        /// </summary>
        public string CveCarrera { get; set; }
        /// <summary>
        /// Copied to numero_oportunidad on every insert and update. It is 0 when NULL.
        /// </summary>
        public int NumeroOportunidad { get; set; }
        /// <summary>
        /// The values 5 and 6 switch the Kardex subject key to ClaveMateriaRevalidacion.
        /// </summary>
        public int IdTipoModalidad { get; set; }
        /// <summary>
        /// True only when the column holds exactly 1. It is written back as 1 or 0.
        /// </summary>
        public bool Activo { get; set; }
        /// <summary>
        /// Written to generacion. It is 0 when NULL.
        /// </summary>
        public int Generacion { get; set; }
        /// <summary>
        /// Used as the Kardex subject key for modality types 5 and 6, trimmed when read.
        /// </summary>
        public string ClaveMateriaRevalidacion { get; set; }
    }
}
