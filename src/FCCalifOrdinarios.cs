/*
 * Sets up a form for the ordinary-exam grades of one subject group, using the connection string
 * and the subject, group, cycle, period and professor values passed to the constructor. The Load
 * handler runs a fixed sequence of setup steps. The steps shown fill the header labels and the
 * capture-period dates, and build a grid of per-partial weightings from MateriasPonderaciones.
 * They also build a summary grid of global percentages and evaluation flags. Last, they compare
 * stored partial averages against the student grid and highlight the rows that differ. The steps
 * share state only through the form's fields, so the fields a step reads must already be set by
 * the steps before it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        //Variables Globales*********************************************************
        private int NUMMAXIMOPARCIALES = 10;
        private int numParcialActual = 0;
        /// <summary>
        /// Shown in the summary grid: 1 displays "Ordinario", 3 displays the three exam names, and
        /// any other value displays the number itself.
        /// </summary>
        private int numeroExamenes = 0;
        string clave_evaluacion_ordinario = "";
        string claveMateria = "";
        string cadenaConexion = "";
        string claveCarrera = "";
        string nombreMateria = "";
        string nombreProfesor = "";
        string descripciónHorario = "";
        string claveCicloEscolar = "";
        string claveGrupo = "";
        string Periodo = "";
        string numeroClases = "";
        string rpe_profesor = "";

        /// <summary>
        /// Read as text and parsed with decimal.TryParse in CargarTablaPorcentajesGlobales, where
        /// empty or unparsable text counts as 0 and that component gets no row.
        /// </summary>
        string PorcentajeExamenOrdinario = "";
        string PorcentajePromParciales = "";
        string PorcentajeTrabajoFinal = "";
        string PorcentajeProyectoFinal = "";
        string PorcentajeLaboratorio = "";

        short clavePlan;
        short parcialesxMateria = 0;
        bool modifico = false;//Indica si existen modificaciones para mandar un mensaje al cerrar
        bool capProm = false;// Indica si se captura promedio parcial
        /// <summary>
        /// These flags appear in the summary grid only as "Sí" or "No".
        /// </summary>
        bool reqEOap = false;
        bool esTP = false;
        bool aceptaLiterales = true;
        bool reqLab = false;
        bool muestraParciales = false;
        bool UsaPromParc = false;
        int ClaveMaestra = 0;
        int numParciales;
        int numExamenes;
        /// <summary>
        /// Filled through the out parameters of ValidarFechasOrdinario and copied into the period
        /// pickers when it returns true.
        /// </summary>
        DateTime fechaInicial;
        DateTime fechaFinal;

        private IContainer components = null;
        private GroupBox gBPeriodoCaptura;
        private Label lblGuion;
        private DateTimePicker dtFechaFinCalendarioP;
        private DateTimePicker dtFechaInicioCalendarioP;
        private Label lblEncabezado;
        private GroupBox gBInfoMateria;
        private Button btnCapturar;
        private GroupBox gBClases;
        private TextBox txtBClases;
        private Button BtnMParciales;
        private Label lblDescripcionHorario;
        private GroupBox gBFechas;
        private Label label1;
        private Label lblFechaAplic;
        private DateTimePicker dtPFechaEntrega;
        private DateTimePicker dtFechaAplicacion;
        private Label lblNombreProfesor;
        private Label lblNombreMateria;
        private DataGridView GridViewAlumnos;
        private Button btnRegresar;
        private TextBox txtDetalles;
        private Label lblDEUDOR;
        private DataGridView GridViewPorcentajes;
        private DataGridView GridViewPonderaciones;

        /// <summary>
        /// Leaves every field at its initializer, including an empty connection string; only the
        /// other constructor supplies the connection string and the keys the queries use.
        /// </summary>
        public FCCalifOrdinarios()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the arguments into fields before InitializeComponent; the Load steps later read
        /// these fields for their queries and labels.
        /// </summary>
        public FCCalifOrdinarios(string CADENA_CONEXION, string _clave_materia, string _clave_grupo, string _clave_ciclo_escolar, string _periodo,  
                                    string _rpe_profesor, short _nivel, short _clave_plan_estudios, string _clave_carrera, string _clave_grado, 
                                    short parciales_x_materia, string _nombre_materia, string _nombre_profesor, string _descripcion_horario)
        {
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
            rpe_profesor = _rpe_profesor;
            InitializeComponent();
        }

        /// <summary>
        /// Steps run in this order: CargaGridAlumnos runs before actualizaCalifPromParcial, which
        /// walks the rows of GridViewAlumnos, and CargarTablaPorcentajesGlobales only reads fields
        /// that earlier steps may set.
        /// </summary>
        private void FCCalifOrdinarios_Load(object sender, EventArgs e)
        {
            DefineTamañoVentana();
            CargaDescripcionMateria();
            CargarPonderaciones();
            ActualizaCalifBloqueadas();
            ValidarTipoEvaluacion();
            CargaGridAlumnos();
            CargarTablaPorcentajesGlobales();
            muestraocultaParciales();
            pintaRenglon();
            pintaCalificacionDeudor();
            informeRA();
            actualizaCalifPromParcial();
        }

        // Cambios por resolución.
        private void DefineTamañoVentana()
        {
            // Measures the display that contains the point (0,0).
            int res_pantalla_Ancho = Screen.GetBounds(new Point(0, 0)).Width;
            int res_pantalla_Alto = Screen.GetBounds(new Point(0, 0)).Height;

            // Below 1024 pixels of screen height, the window is resized to fit. For a 768 high
            // screen, Height becomes 715 and Width becomes Math.Round(715 × 1.65) = 1180, with a
            // sizable border. At 1024 or taller, the designer size is kept.
            if (res_pantalla_Alto < 1024)
            {
                this.Height = res_pantalla_Alto - 53;
                this.Width = (int)Math.Round(this.Height * 1.65M);
                this.FormBorderStyle = FormBorderStyle.Sizable;
            }
        }

        private void CargaDescripcionMateria()
        {
            // A name that starts with a digit after trimming is shown as is. Any other name gets
            // the subject key and group as a prefix, e.g. key "1234", group "05" and name
            // "Cálculo" give "1234-05 Cálculo".
            if (!string.IsNullOrEmpty(nombreMateria) && Char.IsDigit(nombreMateria.Trim()[0]))
                lblNombreMateria.Text = nombreMateria;
            else
                lblNombreMateria.Text = claveMateria + "-" + claveGrupo + " " + nombreMateria;
            lblNombreProfesor.Text = nombreProfesor;
            lblDescripcionHorario.Text = descripciónHorario;

            // Obtiene fechas de inicio y fin de captura de calif para ORDINARIO.
            if (ValidarFechasOrdinario(out fechaInicial, out fechaFinal))
            {
                dtFechaInicioCalendarioP.Text = fechaInicial.ToString();
                dtFechaFinCalendarioP.Text = fechaFinal.ToString();
            }
            else
            {
                // With no capture dates, the period group box and both of its pickers and the dash
                // are hidden after the message.
                MessageBox.Show("No existen fechas de captura de calificaciones de el ordinario");
                gBPeriodoCaptura.Visible = false;
                dtFechaInicioCalendarioP.Visible = false;
                dtFechaFinCalendarioP.Visible = false;
                lblGuion.Visible = false;
            }
            // Ocultar contenido de DateTimePicker
            dtFechaAplicacion.Format = DateTimePickerFormat.Custom;
            // A single-space custom format makes the picker show blank text while it still holds a
            // Value.
            dtFechaAplicacion.CustomFormat = " ";

            dtPFechaEntrega.Format = DateTimePickerFormat.Custom;
            dtPFechaEntrega.CustomFormat = " ";
        }

        private void CargarPonderaciones()
        {
            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                // Filters by subject, career and study plan; the plan is passed as text through
                // clavePlan.ToString().
                string query = @"
               SELECT numero_parcial, ponderacion, automatica
               FROM MateriasPonderaciones
               WHERE clave_materia = @ClaveMateria AND clave_carrera = @ClaveCarrera AND clave_plan_estudios = @ClavePlanEstudios";

                SqlCommand command = new SqlCommand(query, conn);
                command.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                command.Parameters.AddWithValue("@ClaveCarrera", claveCarrera);
                command.Parameters.AddWithValue("@ClavePlanEstudios", clavePlan.ToString());

                SqlDataAdapter adapter = new SqlDataAdapter(command);
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);

                dataTable.Columns.Add("PonderacionFraccion", typeof(string));
                dataTable.Columns.Add("TipoPonderacion", typeof(string));

                // Automatic weightings are labelled as an equal share of all rows returned, manual
                // ones included, e.g. four rows give "1/4". The fallback of 1 keeps the
                // denominator from being zero.
                int totalParciales = dataTable.Rows.Count > 0 ? dataTable.Rows.Count : 1;

                foreach (DataRow row in dataTable.Rows)
                {
                    bool automatica = Convert.ToBoolean(row["automatica"]);
                    int ponderacion = Convert.ToInt32(row["ponderacion"]);

                    if (automatica)
                    {
                        row["PonderacionFraccion"] = $"1/{totalParciales}";
                        row["TipoPonderacion"] = $"Automática (Fracción: 1/{totalParciales})";
                    }
                    else
                    {
                        // Manual weightings are converted to an integer and shown as a whole
                        // percentage, e.g. 30 becomes "30%".
                        row["PonderacionFraccion"] = $"{ponderacion}%";
                        row["TipoPonderacion"] = $"Manual ({ponderacion}%)";
                    }
                }

                // Carga columnas para el panel
                DataTable tablaPonderaciones = CreaColumnaPonderacion();
                GridViewPonderaciones.DataSource = tablaPonderaciones;
                GridViewPonderaciones.Rows[GridViewPonderaciones.Rows.Count - 1].DefaultCellStyle.Font =
                      new Font(GridViewPonderaciones.Font, FontStyle.Bold);
                GridViewPonderaciones = Configura_Columna(GridViewPonderaciones, "parcial", "Parcial", true, true, true, DataGridViewContentAlignment.NotSet, DataGridViewContentAlignment.MiddleCenter, Color.White, 1);
                GridViewPonderaciones = Configura_Columna(GridViewPonderaciones, "ponderacion", "Ponderacion", true, true, true, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter, Color.LightGray, 1);

                // Carga Datos de las ponderaciones
                cargaDatosPonderacion(tablaPonderaciones, dataTable);
                // Clearing the selection leaves no cell highlighted at first. Turning off
                // AllowUserToAddRows removes the empty input row at the bottom.
                GridViewPonderaciones.ClearSelection();
                GridViewPonderaciones.AllowUserToAddRows = false;
            }
        }

        private void CargarTablaPorcentajesGlobales()
        {
            // Each component falls back to 0 when its text does not parse, so it is left out of
            // both the rows and the total.
            decimal porcentajeParciales = decimal.TryParse(PorcentajePromParciales, out var p1) ? p1 : 0;
            decimal porcentajeExamenOrdinario = decimal.TryParse(PorcentajeExamenOrdinario, out var p2) ? p2 : 0;
            decimal porcentajeTrabajoFinal = decimal.TryParse(PorcentajeTrabajoFinal, out var p3) ? p3 : 0;
            decimal porcentajeProyectoFinal = decimal.TryParse(PorcentajeProyectoFinal, out var p4) ? p4 : 0;
            decimal porcentajeLaboratorio = decimal.TryParse(PorcentajeLaboratorio, out var p5) ? p5 : 0;

            decimal total = 0;

            // Rows and columns are both cleared, so a repeat call rebuilds the grid from scratch
            // instead of appending.
            GridViewPorcentajes.Rows.Clear();
            GridViewPorcentajes.Columns.Clear();
            GridViewPorcentajes.Columns.Add("Componente", "Componente");
            GridViewPorcentajes.Columns.Add("Porcentaje", "%");

            // The local function captures total, so each row it adds also adds to the sum. The sum
            // uses the unrounded values and is only rounded by N0 for display. For example, 33.4 +
            // 66.4 shows as "33%" and "66%" but totals "100%".
            void AgregarFila(string componente, decimal porcentaje)
            {
                GridViewPorcentajes.Rows.Add(componente, $"{porcentaje:N0}%");
                total += porcentaje;
            }

            // Only components above zero get a row, in this fixed order.
            if (porcentajeParciales > 0) AgregarFila("Prom. Parciales", porcentajeParciales);
            if (porcentajeExamenOrdinario > 0) AgregarFila("Examen Ordinario", porcentajeExamenOrdinario);
            if (porcentajeTrabajoFinal > 0) AgregarFila("Trabajo Final", porcentajeTrabajoFinal);
            if (porcentajeProyectoFinal > 0) AgregarFila("Proyecto Final", porcentajeProyectoFinal);
            if (porcentajeLaboratorio > 0) AgregarFila("Laboratorio", porcentajeLaboratorio);

            // Se agrega la fila de Total ANTES de las demás reglas
            GridViewPorcentajes.Rows.Add("Total", $"{total:N0}%");
            GridViewPorcentajes.Rows[GridViewPorcentajes.Rows.Count - 1].DefaultCellStyle.Font =
                new Font(GridViewPorcentajes.Font, FontStyle.Bold);

            // Continúa el resto de filas normalmente
            GridViewPorcentajes.Rows.Add("Núm. Parciales", numParciales.ToString());
            // Maps the exam count to a label for the "Exámenes Finales" row.
            string ordinario = numeroExamenes == 1 ?
                "Ordinario" :
                numeroExamenes == 3 ?
                "Ordinario, Extraordinario, Título" :
                numeroExamenes.ToString();
            GridViewPorcentajes.Rows.Add("Exámenes Finales", ordinario);
            GridViewPorcentajes.Rows.Add("Utiliza Promedio Parcial para Otorgar Derecho a Examen Ordinario", UsaPromParc ? "Sí" : "No");
            GridViewPorcentajes.Rows.Add("Acepta Literales", aceptaLiterales ? "Sí" : "No");
            GridViewPorcentajes.Rows.Add("Requiere Laboratorio", reqLab ? "Sí" : "No");
            GridViewPorcentajes.Rows.Add("Requiere Examen Ordinario Aprobado", reqEOap ? "Sí" : "No");
            GridViewPorcentajes.Rows.Add("Materia Teórico-Práctica", esTP ? "Sí" : "No");

            GridViewPorcentajes.ClearSelection();
            GridViewPorcentajes.AllowUserToAddRows = false;
            // Only vertical scrolling is allowed, so the long flag descriptions stay within the
            // grid width.
            GridViewPorcentajes.ScrollBars = ScrollBars.Vertical;
        }
        //Actualiza si fue modificada la Calif Prom parcial antes de las calificaciones de los parciales
        void actualizaCalifPromParcial() 
        {
            // Loads the stored partial-average rows so they can be compared with the values
            // already shown in GridViewAlumnos.
            DataTable promediosGuardados = new DataTable();
            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();
                // Selects rows with clave_tipo_examen = 9 for this cycle, period, subject and
                // group, ordered by full name. ISNULL turns a missing name part into an empty
                // string, so the concatenation is never null.
                string Query = " " +
                                " SELECT dbo.AlumnosParciales.clave_unica, ISNULL(dbo.Alumnos.apellido_paterno, '') + ' ' + ISNULL(dbo.Alumnos.apellido_materno, '') + ' ' + ISNULL(dbo.Alumnos.nombre, '') AS nombre_completo,\r\n                                        dbo.AlumnosParciales.calificacion, dbo.AlumnosParciales.id_modalidad_sd\r\n                                 FROM dbo.AlumnosParciales INNER JOIN dbo.Alumnos ON dbo.AlumnosParciales.clave_unica = dbo.Alumnos.clave_unica\r\n                                 WHERE(dbo.AlumnosParciales.clave_ciclo_escolar = @ClaveCicloEscolar) AND(dbo.AlumnosParciales.periodo = @ClavePeriodo) AND(dbo.AlumnosParciales.clave_materia = @ClaveMateria) AND \r\n                                      (dbo.AlumnosParciales.clave_tipo_examen = 9) AND (dbo.AlumnosParciales.clave_grupo = @ClaveGrupo)\r\n                                 ORDER BY nombre_completo";
                SqlCommand cmd = new SqlCommand(Query, conn);
                cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                cmd.Parameters.AddWithValue("@ClaveCicloEscolar", claveCicloEscolar);
                cmd.Parameters.AddWithValue("@ClaveGrupo", claveGrupo);
                cmd.Parameters.AddWithValue("@ClavePeriodo", Periodo);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(promediosGuardados);
                conn.Close();
            }

            // With no stored rows, nothing is compared, nothing is coloured and no message
            // appears.
            if (promediosGuardados.Rows.Count > 0)
            {
                // Counts only real rows; because the input row is always last, this count matches
                // the row's own index.
                int indiceFila = 0;
                bool avisoBol = false;
                foreach (DataGridViewRow r in GridViewAlumnos.Rows)
                {
                    if (!r.IsNewRow)
                    {
                        // Only the grid side is trimmed and upper-cased. A stored key therefore
                        // matches only if it already equals that normalised text.
                        string promedioGrid = r.Cells["promedio_parciales"]?.Value?.ToString()?.Trim().ToUpper();
                        string claveGrid = r.Cells["clave_unica"]?.Value?.ToString()?.Trim().ToUpper();
                        // Each grid row is checked against every stored row, so each stored row
                        // with the same key is compared in turn.
                        for (int i = 0; i <= promediosGuardados.Rows.Count - 1; i++)
                        {
                            string claveAlumno = promediosGuardados.Rows[i]["clave_unica"].ToString();
                            if (claveGrid == claveAlumno)
                            {
                                string nuevaCalif = promediosGuardados.Rows[i]["calificacion"].ToString();
                                // The grades are compared as text, not as numbers. A grid value of
                                // "8" against a stored "8.0" counts as changed, and so does an
                                // empty grid cell against any stored grade.
                                if (promedioGrid != nuevaCalif)
                                {
                                    // Changes the default style of the whole row, so every cell in
                                    // a changed student's row turns green.
                                    GridViewAlumnos.Rows[indiceFila].DefaultCellStyle.BackColor = Color.LawnGreen;
                                    avisoBol = true;
                                    GridViewAlumnos.Refresh();  // Fuerza el repintado
                                }
                            }
                        }
                        indiceFila++;
                    }
                }
                // Only one warning is shown after the loop, however many rows were marked.
                if (avisoBol) MessageBox.Show("Existe modificaciones en la calificacion de promedio parcial de Alumnos", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

        }
    }
}
