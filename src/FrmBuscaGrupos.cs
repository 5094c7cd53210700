/*
 * Queries the course groups of a school cycle and period from SQL Server and lists them in a grid.
 * From the selected rows it opens grade capture, capacity and record-number dialogs and prints
 * lists, records, photos and emails. The grid rows are the state every action shares: each one
 * reads cell values by column name through Celda and Entero, so the column names declared in
 * ConstruirInterfaz must match those lookups. The faculty name and logo are read once on Load and
 * passed to each report manager. Each print click builds a fresh GestorReportesBG whose progress
 * events drive the progress bar and label.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BuscaGrupos.ReportesBG;
using BuscaGrupos.ReportesPDF;

namespace BuscaGrupos
{
    /// <summary>
    /// Ventana principal: busca los grupos de un ciclo y periodo, y desde los grupos seleccionados
    /// abre las capturas, los cambios de capacidad y acta, y las impresiones.
    /// </summary>
    public class FrmBuscaGrupos : Form
    {
        /// <summary>
        /// Each query opens and disposes its own connection from this string, so no connection is
        /// kept between actions.
        /// </summary>
        private readonly string cadenaConexion;
        /// <summary>
        /// Set by CargarFacultad on Load; until then reports would receive an empty name and an
        /// empty logo table.
        /// </summary>
        private string nombreFacultad = "";
        private DataTable logoFacultad = new DataTable();

        private TextBox txtCiclo;
        private ComboBox cmbPeriodo;
        private Button btnBuscar;
        private DataGridView dgvGrupos;
        private NumericUpDown nudParcial;
        private CheckBox chkSoloListado;
        private ComboBox cmbTipoActa;
        private CheckBox chkValidaPagos;
        private CheckBox chkFormatoNuevo;
        private ProgressBar pbImpresion;
        private Label lblProgreso;

        /// <summary>
        /// Index 0 and 1 are the defaults picked by month in ConstruirInterfaz, so their positions
        /// matter.
        /// </summary>
        private static readonly string[] Periodos = { "S1", "S2", "VE", "IV", "AN", "C1", "C2", "C3" };
        /// <summary>
        /// The position gives the exam type code through TipoActa (index + 1): Ordinario 1,
        /// Extraordinario 2, Título 3. These match the literals passed to CapturarExtraTitulo and
        /// the clave_tipo_examen filter, so reordering changes what is saved.
        /// </summary>
        private static readonly string[] TiposActa = { "Ordinario", "Extraordinario", "Título" };

        public FrmBuscaGrupos(string cadenaConexion)
        {
            this.cadenaConexion = cadenaConexion;
            ConstruirInterfaz();
        }

        private void ConstruirInterfaz()
        {
            Text = "BuscaGrupos";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1240, 720);
            BackColor = Color.FromArgb(192, 205, 229);
            Font = new Font("Microsoft Sans Serif", 9F);

            // The cycle starts in August. In March 2024 anio is 2023 and the text is "2023-2024";
            // in September 2024 it is "2024-2025".
            int anio = DateTime.Today.Month >= 8 ? DateTime.Today.Year : DateTime.Today.Year - 1;
            Controls.Add(new Label { Text = "Ciclo escolar:", Location = new Point(12, 16), AutoSize = true });
            txtCiclo = new TextBox { Name = "txtCiclo", Text = anio + "-" + (anio + 1), Location = new Point(100, 12), Width = 90 };
            Controls.Add(txtCiclo);
            Controls.Add(new Label { Text = "Periodo:", Location = new Point(205, 16), AutoSize = true });
            cmbPeriodo = new ComboBox { Name = "cmbPeriodo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(262, 12), Width = 60 };
            cmbPeriodo.Items.AddRange(Periodos);
            // From August on this picks S1, otherwise S2, matching the cycle chosen above.
            cmbPeriodo.SelectedIndex = DateTime.Today.Month >= 8 ? 0 : 1;
            Controls.Add(cmbPeriodo);
            btnBuscar = new Button { Name = "btnBuscar", Text = "Buscar grupos", Location = new Point(335, 10), Size = new Size(110, 26) };
            btnBuscar.Click += (s, e) => BuscarGrupos();
            Controls.Add(btnBuscar);

            // AutoGenerateColumns is off, so only the declared columns appear, each bound by
            // DataPropertyName to an alias in the BuscarGrupos query.
            dgvGrupos = new DataGridView
            {
                Name = "dgvGrupos",
                Location = new Point(12, 46),
                Size = new Size(1216, 470),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                MultiSelect = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoGenerateColumns = false,
                BackgroundColor = Color.AliceBlue,
                RowHeadersWidth = 24,
            };
            AgregarColumna("colMateria", "Materia", "nombre_materia", 230);
            AgregarColumna("colGrupo", "Grupo", "grupo", 80);
            AgregarColumna("colProfesor", "Profesor", "profesor", 220);
            AgregarColumna("colDias", "Días", "dias", 70);
            AgregarColumna("colHorario", "Horario", "horario", 100);
            AgregarColumna("colSalon", "Salón", "salon", 70);
            AgregarColumna("colCapIntermedia", "Cap. intermedia", "capacidad_intermedia", 70);
            AgregarColumna("colCapacidad", "Capacidad", "capacidad", 70);
            AgregarColumna("colCapAula", "Cap. aula", "capacidad_aula", 60);
            AgregarColumna("colParciales", "Parciales", "numero_parciales", 60);
            // Hidden columns bind to the name without the four-character "hid_" prefix, so
            // "hid_clave_materia" binds to clave_materia and "hid_PP" to PP. They carry the keys
            // and plan data that capture and report actions read.
            foreach (string oculta in new[] { "hid_clave_materia", "hid_clave_grupo", "hid_rpe_profesor", "hid_abrev_profesor",
                                              "hid_PP", "hid_TF", "hid_PF", "hid_LP", "hid_TP", "hid_EO",
                                              "hid_plan", "hid_carrera", "hid_nivel", "hid_grado", "hid_nombre_profesor" })
                AgregarColumna(oculta, oculta, oculta.Substring(4), 10).Visible = false;
            Controls.Add(dgvGrupos);

            int y = 526;
            AgregarBoton("Capturar ordinario", 12, y, (s, e) => CapturarOrdinario());
            AgregarBoton("Capturar extraordinario", 180, y, (s, e) => CapturarExtraTitulo(2));
            AgregarBoton("Capturar título", 348, y, (s, e) => CapturarExtraTitulo(3));
            AgregarBoton("Capacidad del grupo", 516, y, (s, e) => CambiarCapacidad());
            AgregarBoton("Número de acta", 684, y, (s, e) => CapturarNumeroActa());

            y += 40;
            Controls.Add(new Label { Text = "Parcial:", Location = new Point(12, y + 6), AutoSize = true });
            nudParcial = new NumericUpDown { Name = "nudParcial", Minimum = 1, Maximum = 10, Value = 1, Location = new Point(62, y + 3), Width = 45 };
            Controls.Add(nudParcial);
            // These lambdas read nudParcial and chkSoloListado only when clicked, so it does not
            // matter that chkSoloListado is created after this line.
            AgregarBoton("Lista de parcial", 112, y, (s, e) => Imprimir(g => g.ImprimirParcial(FilasSeleccionadas(), Ciclo, Periodo, (int)nudParcial.Value, chkSoloListado.Checked)));
            AgregarBoton("Lista ordinario", 280, y, (s, e) => Imprimir(g => g.ImprimirOrdinario(FilasSeleccionadas(), Ciclo, Periodo, chkSoloListado.Checked)));
            AgregarBoton("Lista extraordinario", 448, y, (s, e) => Imprimir(g => g.ImprimirExtraordinario(FilasSeleccionadas(), Ciclo, Periodo, chkSoloListado.Checked)));
            AgregarBoton("Lista título", 616, y, (s, e) => Imprimir(g => g.ImprimirTitulo(FilasSeleccionadas(), Ciclo, Periodo, chkSoloListado.Checked)));
            chkSoloListado = new CheckBox { Name = "chkSoloListado", Text = "Solo el listado", Location = new Point(784, y + 5), AutoSize = true };
            Controls.Add(chkSoloListado);

            y += 40;
            Controls.Add(new Label { Text = "Acta:", Location = new Point(12, y + 6), AutoSize = true });
            cmbTipoActa = new ComboBox { Name = "cmbTipoActa", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(50, y + 3), Width = 110 };
            cmbTipoActa.Items.AddRange(TiposActa);
            cmbTipoActa.SelectedIndex = 0;
            Controls.Add(cmbTipoActa);
            AgregarBoton("Imprimir acta", 172, y, (s, e) => Imprimir(g => g.ImprimirActa(FilasSeleccionadas(), Ciclo, Periodo, TipoActa, chkValidaPagos.Checked, chkFormatoNuevo.Checked)));
            chkValidaPagos = new CheckBox { Name = "chkValidaPagos", Text = "Validar pagos", Checked = true, Location = new Point(345, y + 5), AutoSize = true };
            chkFormatoNuevo = new CheckBox { Name = "chkFormatoNuevo", Text = "Formato nuevo", Location = new Point(460, y + 5), AutoSize = true };
            Controls.Add(chkValidaPagos);
            Controls.Add(chkFormatoNuevo);

            y += 40;
            AgregarBoton("Lista completa", 12, y, (s, e) => ImprimirListaCompleta());
            AgregarBoton("Fotografías", 180, y, (s, e) => ImprimirFotos());
            AgregarBoton("Correos", 348, y, (s, e) => ImprimirCorreos());
            pbImpresion = new ProgressBar { Name = "pbImpresion", Location = new Point(520, y + 4), Size = new Size(300, 20) };
            lblProgreso = new Label { Name = "lblProgreso", Location = new Point(830, y + 6), AutoSize = true };
            Controls.Add(pbImpresion);
            Controls.Add(lblProgreso);

            Load += (s, e) => CargarFacultad();
        }

        /// <summary>
        /// The column is returned so the caller can hide it.
        /// </summary>
        private DataGridViewColumn AgregarColumna(string nombre, string encabezado, string propiedad, int ancho)
        {
            var col = new DataGridViewTextBoxColumn { Name = nombre, HeaderText = encabezado, DataPropertyName = propiedad, Width = ancho };
            dgvGrupos.Columns.Add(col);
            return col;
        }

        private void AgregarBoton(string texto, int x, int y, EventHandler accion)
        {
            // The control name is the text without spaces, so "Lista de parcial" becomes
            // "btnListadeparcial".
            var b = new Button { Name = "btn" + texto.Replace(" ", ""), Text = texto, Location = new Point(x, y), Size = new Size(160, 32) };
            b.Click += accion;
            Controls.Add(b);
        }

        /// <summary>
        /// Trimmed so stray spaces typed around the cycle do not fail the SQL equality match.
        /// </summary>
        private string Ciclo => txtCiclo.Text.Trim();
        private string Periodo => (string)cmbPeriodo.SelectedItem;
        /// <summary>
        /// The exam type code is 1-based, from the position in TiposActa.
        /// </summary>
        private int TipoActa => cmbTipoActa.SelectedIndex + 1;

        /// <summary>
        /// The whole first row, including the Logotipo column, stays in logoFacultad and is handed
        /// to the report managers. Only the name is extracted here; with no row the name stays
        /// empty.
        /// </summary>
        private void CargarFacultad()
        {
            using (var cn = new SqlConnection(cadenaConexion))
            using (var da = new SqlDataAdapter("SELECT TOP (1) nombre_facultad, Logotipo FROM dbo.Facultad", cn))
            {
                // A new table is used so that loading again replaces the row instead of appending
                // to it.
                logoFacultad = new DataTable();
                da.Fill(logoFacultad);
            }
            nombreFacultad = logoFacultad.Rows.Count > 0 ? logoFacultad.Rows[0]["nombre_facultad"].ToString() : "";
        }

        /// <summary>Llena la lista con los grupos del ciclo y periodo.</summary>
        public void BuscarGrupos()
        {
            // Returns one row per ProfesoresMateriasHorario entry of the cycle and period. The
            // inner joins drop entries with no matching subject or professor. The left joins leave
            // the percentages and room capacity null, and numero_parciales becomes 0 through
            // ISNULL. The grupo text is the habitat key (or empty) plus " - " plus the group, so
            // with no habitat it reads " - " followed by the group key. TP is always NULL.
            const string sql = @"
SELECT m.nombre_materia,
       ISNULL(pmh.clave_habitat, '') + ' - ' + pmh.clave_grupo AS grupo,
       p.nombre + ' (' + CONVERT(VARCHAR, pmh.rpe_profesor) + ')' AS profesor,
       pmh.dias, pmh.horario, pmh.salon, pmh.capacidad_intermedia, pmh.capacidad, au.capacidad AS capacidad_aula,
       ISNULL(mxp.numero_parciales, 0) AS numero_parciales,
       pmh.clave_materia, pmh.clave_grupo, pmh.rpe_profesor, p.abreviatura AS abrev_profesor, p.nombre AS nombre_profesor,
       teo.Porcentaje_promedioparciales_en_calificacion_final_ordinaria AS PP,
       teo.Porcentaje_trabajo_final_en_calificacion_final_ordinaria AS TF,
       teo.Porcentaje_proyecto_final_en_calificacion_final_ordinaria AS PF,
       teo.Porcentaje_Laboratorio_practica_en_calificacion_final_ordinaria AS LP,
       NULL AS TP,
       teo.Porcentaje_examenordinario_en_calificacion_final_ordinaria AS EO,
       pmh.clave_plan_estudios AS plan, pmh.clave_carrera AS carrera, pmh.nivel, pmh.clave_grado AS grado
FROM dbo.ProfesoresMateriasHorario pmh
INNER JOIN dbo.Materias m ON m.clave_materia = pmh.clave_materia
INNER JOIN dbo.Profesores p ON p.rpe_profesor = pmh.rpe_profesor
LEFT JOIN dbo.MateriasxPlanEstudio mxp ON mxp.clave_materia = pmh.clave_materia
      AND mxp.clave_plan_estudios = pmh.clave_plan_estudios AND mxp.clave_carrera = pmh.clave_carrera
LEFT JOIN dbo.MateriasDetalleEvaluacionOrdinario mdo ON mdo.clave_materia = pmh.clave_materia
      AND mdo.clave_plan_estudios = pmh.clave_plan_estudios
LEFT JOIN dbo.TiposEvaluacionOrdinario teo ON teo.clave_evaluacion_ordinario = mdo.clave_evaluacion_ordinario
LEFT JOIN dbo.Aulas au ON au.salon = pmh.salon
WHERE pmh.clave_ciclo_escolar = @Ciclo AND pmh.periodo = @Periodo
ORDER BY m.nombre_materia, pmh.clave_grupo";
            var dt = new DataTable();
            using (var cn = new SqlConnection(cadenaConexion))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cmd.Parameters.AddWithValue("@Ciclo", Ciclo);
                cmd.Parameters.AddWithValue("@Periodo", Periodo);
                new SqlDataAdapter(cmd).Fill(dt);
            }
            // Binding replaces any earlier result. Clearing the selection the grid makes on bind
            // means single-group actions never run on a row the user did not pick.
            dgvGrupos.DataSource = dt;
            dgvGrupos.ClearSelection();
            if (dt.Rows.Count == 0)
                MessageBox.Show("No hay grupos en el ciclo " + Ciclo + " periodo " + Periodo + ".", "BuscaGrupos");
        }

        /// <summary>
        /// SelectedRows follows the order in which rows were selected; sorting by Index makes
        /// reports follow the grid order.
        /// </summary>
        private List<DataGridViewRow> FilasSeleccionadas()
        {
            return dgvGrupos.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).ToList();
        }

        /// <summary>El único grupo seleccionado, o null con el aviso al usuario.</summary>
        private DataGridViewRow GrupoSeleccionado()
        {
            // Exactly one selected row is required; zero or several give the matching message and
            // null.
            if (dgvGrupos.SelectedRows.Count == 1) return dgvGrupos.SelectedRows[0];
            MessageBox.Show(dgvGrupos.SelectedRows.Count == 0 ? "Seleccione un grupo." : "Seleccione un solo grupo.", "BuscaGrupos");
            return null;
        }

        private static string Celda(DataGridViewRow fila, string columna)
        {
            object v = fila.Cells[columna].Value;
            // Both null and DBNull become "", so callers never see a null string.
            return v == null || v == DBNull.Value ? "" : v.ToString();
        }

        private static int Entero(DataGridViewRow fila, string columna)
        {
            // TryParse leaves n at 0 on empty or non-numeric text, so a null capacidad_aula or
            // plan becomes 0.
            int.TryParse(Celda(fila, columna), out int n);
            return n;
        }

        private static string DescripcionHorario(DataGridViewRow f)
        {
            // Empty cells still keep their separators, leaving extra spaces.
            return Celda(f, "colDias") + " " + Celda(f, "colHorario") + " " + Celda(f, "colSalon");
        }

        private void CapturarOrdinario()
        {
            DataGridViewRow f = GrupoSeleccionado();
            if (f == null) return;
            // nivel, plan and parciales are narrowed to short; values outside the short range
            // wrap, and non-numeric text arrives as 0.
            using (var frm = new FCCalifOrdinarios(cadenaConexion, Celda(f, "hid_clave_materia"), Celda(f, "hid_clave_grupo"), Ciclo, Periodo,
                Celda(f, "hid_rpe_profesor"), (short)Entero(f, "hid_nivel"), (short)Entero(f, "hid_plan"), Celda(f, "hid_carrera"),
                Celda(f, "hid_grado"), (short)Entero(f, "colParciales"), Celda(f, "colMateria"), Celda(f, "hid_nombre_profesor"), DescripcionHorario(f)))
                frm.ShowDialog(this);
        }

        private void CapturarExtraTitulo(int tipoExa)
        {
            DataGridViewRow f = GrupoSeleccionado();
            if (f == null) return;
            // tipoExa comes from the buttons as 2 or 3, the same codes as TiposActa.
            using (var frm = new FCExtraTitulo(cadenaConexion, Celda(f, "hid_clave_materia"), Celda(f, "hid_clave_grupo"), Ciclo, Periodo,
                Celda(f, "hid_rpe_profesor"), (short)Entero(f, "hid_nivel"), (short)Entero(f, "hid_plan"), Celda(f, "hid_carrera"),
                Celda(f, "hid_grado"), (short)Entero(f, "colParciales"), Celda(f, "colMateria"), Celda(f, "hid_nombre_profesor"), DescripcionHorario(f), tipoExa))
                frm.ShowDialog(this);
        }

        private void CambiarCapacidad()
        {
            DataGridViewRow f = GrupoSeleccionado();
            if (f == null) return;
            // The connection is opened here and handed to the dialog already open; it is closed
            // only after the dialog returns.
            using (var cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();
                using (var frm = new FrmAsignacionCapacidad(cn, Celda(f, "colMateria"), Ciclo, Periodo, Celda(f, "hid_clave_materia"),
                    Celda(f, "hid_clave_grupo"), Celda(f, "hid_rpe_profesor"), Entero(f, "colCapIntermedia"), Entero(f, "colCapacidad"),
                    Celda(f, "colSalon"), Entero(f, "colCapAula")))
                {
                    frm.ShowDialog(this);
                    // On a save the cells are updated in place, so the grid and its bound row show
                    // the new capacities without querying again.
                    if (!frm.GuardadoOK) return;
                    f.Cells["colCapIntermedia"].Value = frm.NuevaIntermedia;
                    f.Cells["colCapacidad"].Value = frm.NuevaTotal;
                }
            }
        }

        /// <summary>Guarda el número de acta del tipo elegido en el kárdex del grupo.</summary>
        private void CapturarNumeroActa()
        {
            DataGridViewRow f = GrupoSeleccionado();
            if (f == null) return;
            // The SELECT and the UPDATE share this filter, so the number shown and the rows
            // updated are the same Kardex rows.
            const string filtro = " WHERE clave_ciclo_escolar = @Ciclo AND periodo = @Periodo AND clave_materia = @Materia" +
                                  " AND clave_grupo = @Grupo AND clave_tipo_examen = @Tipo";
            using (var cn = new SqlConnection(cadenaConexion))
            {
                cn.Open();
                // Builds a fresh command on the open connection with the same five parameters each
                // time. It captures f and the current cycle, period and type.
                Func<string, SqlCommand> comando = sql =>
                {
                    var cmd = new SqlCommand(sql + filtro, cn);
                    cmd.Parameters.AddWithValue("@Ciclo", Ciclo);
                    cmd.Parameters.AddWithValue("@Periodo", Periodo);
                    cmd.Parameters.AddWithValue("@Materia", Celda(f, "hid_clave_materia"));
                    cmd.Parameters.AddWithValue("@Grupo", Celda(f, "hid_clave_grupo"));
                    cmd.Parameters.AddWithValue("@Tipo", TipoActa);
                    return cmd;
                };
                // MAX returns DBNull when no row matches or all numbers are null; the dialog then
                // starts empty.
                object actual = comando("SELECT MAX(numero_acta) FROM dbo.Kardex").ExecuteScalar();
                string contexto = "Materia " + Celda(f, "hid_clave_materia") + " - Grupo " + Celda(f, "hid_clave_grupo") + " - " + Ciclo + " " + Periodo;
                // TipoActa - 1 maps the code back to its name, for example code 2 to
                // "Extraordinario".
                using (var frm = new FrmCapturaActa(TiposActa[TipoActa - 1], contexto, actual == DBNull.Value ? "" : Convert.ToString(actual)))
                {
                    frm.ShowDialog(this);
                    if (!frm.GuardadoOK) return;
                    // Every Kardex row of the group and exam type receives the same number. The
                    // affected count tells whether any existed, and 0 gives the "no grades"
                    // message.
                    SqlCommand upd = comando("UPDATE dbo.Kardex SET numero_acta = @NumeroActa");
                    upd.Parameters.AddWithValue("@NumeroActa", frm.NumeroActa);
                    int n = upd.ExecuteNonQuery();
                    MessageBox.Show(n == 0 ? "El grupo no tiene calificaciones de ese examen en el kárdex." : "Acta guardada.", "BuscaGrupos");
                }
            }
        }

        /// <summary>
        /// Reloads the whole MateriasPonderaciones table on every print. Missing CargoAutoridad or
        /// NombreAutoridad settings become empty strings.
        /// </summary>
        private GestorReportesBG CrearGestor()
        {
            var ponderaciones = new DataTable();
            using (var cn = new SqlConnection(cadenaConexion))
            using (var da = new SqlDataAdapter("SELECT clave_materia, clave_carrera, clave_plan_estudios, numero_parcial, ponderacion, automatica FROM dbo.MateriasPonderaciones", cn))
                da.Fill(ponderaciones);
            var g = new GestorReportesBG(cadenaConexion, nombreFacultad, ConfigurationManager.AppSettings["CargoAutoridad"] ?? "",
                                         ConfigurationManager.AppSettings["NombreAutoridad"] ?? "", logoFacultad, ponderaciones);
            // Math.Max keeps Maximum at least 1 even when the manager announces a total of 0.
            g.ImpresionComenzada += (s, e) => { pbImpresion.Maximum = Math.Max(1, e.Total); pbImpresion.Value = 0; };
            g.ImpresionProgreso += (s, e) =>
            {
                // The Maximum grows if a later event reports a larger total, and Value is clamped
                // because a ProgressBar rejects a Value above its Maximum.
                pbImpresion.Maximum = Math.Max(pbImpresion.Maximum, e.Total);
                pbImpresion.Value = Math.Min(e.Actual, pbImpresion.Maximum);
                lblProgreso.Text = e.Mensaje + " " + e.Actual + "/" + e.Total;
                // Refresh redraws the label at once, since printing runs on the UI thread and
                // normal repaints would wait.
                lblProgreso.Refresh();
            };
            g.ImpresionTerminada += (s, e) => { pbImpresion.Value = 0; lblProgreso.Text = ""; };
            return g;
        }

        /// <summary>
        /// The delegate's three-way result is read as: null means no report was produced, false
        /// means no students, true shows nothing.
        /// </summary>
        private void Imprimir(Func<GestorReportesBG, bool?> impresion)
        {
            // Checked before building the manager, so an empty selection never loads the
            // weightings table.
            if (dgvGrupos.SelectedRows.Count == 0)
            {
                MessageBox.Show("Seleccione al menos un grupo.", "BuscaGrupos");
                return;
            }
            bool? r = impresion(CrearGestor());
            if (r == null) MessageBox.Show("No se generó ningún reporte.", "BuscaGrupos");
            else if (r == false) MessageBox.Show("Los grupos seleccionados no tienen alumnos para este reporte.", "BuscaGrupos");
        }

        /// <summary>
        /// Maps detail-table column names to headers. Any column that is neither here nor named
        /// "Parcial" plus a number is hidden in ImprimirListaCompleta.
        /// </summary>
        private static readonly Dictionary<string, string> EncabezadosLista = new Dictionary<string, string>
        {
            { "NumLista", "No." }, { "Clave", "Clave" }, { "Nombre", "Nombre" }, { "PromParcial", "Promedio Parcial" },
            { "TrabajoFinal", "Trabajo Final" }, { "ProyectoFinal", "Proyecto Final" }, { "LaboratorioPractica", "Laboratorio" },
            { "TeoricoPractico", "Teórico Práctico" }, { "ExamenOrdinario", "Examen Ordinario" }, { "FinalOrdinario", "Ordinario" },
            { "RegAdm", "Reg. Adm." }, { "Extra", "Extra" }, { "Titulo", "Título" },
        };

        /// <summary>Carga la lista completa del grupo en una tabla y la imprime.</summary>
        private void ImprimirListaCompleta()
        {
            DataGridViewRow f = GrupoSeleccionado();
            if (f == null) return;
            var filas = new List<DataGridViewRow> { f };
            // Sin parcial ni tipo de examen: la consulta trae el registro completo del grupo.
            DataTable dt = new GestorReportesDatos(cadenaConexion).CargarDetalleDesdeBaseDeDatos(filas, Ciclo, Periodo, null, null, false, chkValidaPagos.Checked);

            // The window shows the raw detail table with readable headers before the PDF is built
            // from that grid.
            using (var frm = new Form { Text = "Lista completa - " + Celda(f, "colMateria"), Size = new Size(1000, 500), StartPosition = FormStartPosition.CenterParent })
            {
                var dgvLista = new DataGridView { Name = "dgvLista", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
                frm.Controls.Add(dgvLista);
                frm.Show(this);
                dgvLista.DataSource = dt;
                int parciales = Entero(f, "colParciales");
                foreach (DataGridViewColumn c in dgvLista.Columns)
                {
                    string campo = c.DataPropertyName;
                    // "Parcial3" gives Substring(7) "3", header "Parcial 3", visible only if 3 is
                    // not above the group's parciales. "PromParcial" does not start with
                    // "Parcial", so it falls through to the header map.
                    if (campo.StartsWith("Parcial") && int.TryParse(campo.Substring(7), out int p))
                    {
                        c.HeaderText = "Parcial " + p;
                        c.Visible = p <= parciales;
                    }
                    else if (EncabezadosLista.TryGetValue(campo, out string h)) c.HeaderText = h;
                    else c.Visible = false;
                }
                // With no students the method returns before any PDF is built.
                if (dt.Rows.Count == 0)
                {
                    MessageBox.Show("El grupo no tiene alumnos.", "BuscaGrupos");
                    return;
                }
                // The PDF is built from dgvLista after the header and visibility changes above,
                // together with the group row f.
                byte[] pdf = new GestorListaCompleta(cadenaConexion, nombreFacultad, logoFacultad).ImprimirListaCompleta(dgvLista, f, Ciclo, Periodo);
                // A GUID in the temporary path keeps each run's working location separate. A false
                // result from GetFinalPdf gives the "not generated" message.
                using (var acumulador = new PdfBatchAccumulator(1, Path.Combine(Path.GetTempPath(), "BuscaGrupos_" + Guid.NewGuid().ToString("N"))))
                {
                    acumulador.Add(pdf);
                    if (!acumulador.GetFinalPdf()) MessageBox.Show("No se generó el reporte.", "BuscaGrupos");
                }
            }
        }

        private void ImprimirFotos()
        {
            DataGridViewRow f = GrupoSeleccionado();
            if (f == null) return;
            // False from ImprimirFotos is shown as the group having no students.
            if (!new GestorReportesRdlc(cadenaConexion, nombreFacultad).ImprimirFotos(f, Ciclo, Periodo))
                MessageBox.Show("El grupo no tiene alumnos.", "BuscaGrupos");
        }

        private void ImprimirCorreos()
        {
            // Unlike the photos, the emails accept several groups, passed in grid order.
            if (dgvGrupos.SelectedRows.Count == 0)
            {
                MessageBox.Show("Seleccione al menos un grupo.", "BuscaGrupos");
                return;
            }
            // False is shown as no active students in the selected groups.
            if (!new GestorReportesRdlc(cadenaConexion, nombreFacultad).ImprimirCorreos(FilasSeleccionadas(), Ciclo, Periodo))
                MessageBox.Show("Los grupos seleccionados no tienen alumnos activos.", "BuscaGrupos");
        }
    }
}
