/*
 * Drives the ordinary-grade capture form as a user would and checks both the grid and the
 * database. The helpers here find the student grid, read a cell as text, type into a cell through
 * its editing control and publish with both dates set, and the extraordinary and title tests reuse
 * them. Each test seeds the scenario, adds or removes rows with Bd, opens the form while Dialogos
 * records the messages it shows, then asserts on cells, recorded messages and the rows that
 * publishing left behind.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    /// <summary>Captura de calificaciones ordinarias (FCCalifOrdinarios) del grupo del escenario.</summary>
    public class CapturaOrdinarioTests
    {
        internal static DataGridView Alumnos(Form frm) => Escenario.Campo<DataGridView>(frm, "GridViewAlumnos");

        /// <summary>
        /// Convert.ToString turns a null or DBNull cell into "", which is why empty cells are
        /// asserted as "".
        /// </summary>
        internal static string Celda(Form frm, int fila, string columna) => Convert.ToString(Alumnos(frm).Rows[fila].Cells[columna].Value);

        /// <summary>
        /// Teclea la calificación como el usuario: la celda entra en edición (el formulario deja ya en
        /// edición la primera que se captura), el texto va al control de edición y la edición termina.
        /// </summary>
        internal static void Teclear(Form frm, int fila, string columna, string valor)
        {
            var g = Alumnos(frm);
            g.CurrentCell = g.Rows[fila].Cells[columna];
            // BeginEdit is tried only when the cell is not already editing; if neither holds, the
            // test fails naming the column and row.
            Assert.True(g.IsCurrentCellInEditMode || g.BeginEdit(true), "No se puede editar " + columna + " de la fila " + fila);
            // Writing the editing control's text and then calling EndEdit commits it through the
            // grid's normal edit path, so the form's cell handlers normalize and check it as a
            // keyed value: "6.55" becomes "06.5" and "11" is refused.
            g.EditingControl.Text = valor;
            g.EndEdit();
        }

        internal static void Publicar(Form frm, DateTime aplicacion, DateTime entrega)
        {
            // Both pickers are set before the click handler runs, because it checks the
            // application date against the calendar and the delivery date against the application
            // date, as the date test shows.
            Escenario.Campo<DateTimePicker>(frm, "dtFechaAplicacion").Value = aplicacion;
            Escenario.Campo<DateTimePicker>(frm, "dtPFechaEntrega").Value = entrega;
            Escenario.Llamar(frm, "btnCapturar_Click", null, EventArgs.Empty);
        }

        private static FCCalifOrdinarios Abrir()
        {
            // DoEvents lets the form's load work, including the prompt for the number of classes,
            // run before the test reads the grid.
            var frm = Escenario.FormOrdinario();
            frm.Show();
            Application.DoEvents();
            return frm;
        }

        [Fact]
        public void AbrirGrupo_CargaAlumnosPromediosPonderacionesYAdeudos()
        {
            Escenario.Crear(literales: false);
            // El segundo alumno ya pagó: sus parciales retenidos se liberan al abrir.
            Bd.Insertar("AlumnosParciales_PagosPendientes", new { clave_unica = 100002, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_grupo = Escenario.Grupo, clave_materia = Escenario.Materia, cve_plan_estudios = Escenario.Plan, clave_tipo_examen = 14, calificacion = "06.0" });
            // Y no se presentó al examen ordinario.
            Bd.Insertar("AlumnosParciales", new { clave_unica = 100002, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_grupo = Escenario.Grupo, clave_materia = Escenario.Materia, cve_plan_estudios = Escenario.Plan, clave_tipo_examen = 10, calificacion = "NP", id_modalidad_sd = 1 });
            // El número de clases se pide al abrir: un texto pegado que no es número no se acepta.
            bool pegado = false;
            // Answers only the first FCNumeroClases window; after that pegado is true and the
            // function returns false for every form.
            Func<Form, bool> clases = f =>
            {
                if (!(f is FCNumeroClases) || pegado) return false;
                pegado = true;
                // Fuera del Tick, para que el Timer conteste el aviso.
                f.BeginInvoke((Action)(() =>
                {
                    // The non-numeric "diez" is what triggers the 1–25 range warning asserted
                    // below.
                    f.Controls.Find("txtBClases", true)[0].Text = "diez";
                    f.Controls.Find("btnAceptar", true).OfType<Button>().First().PerformClick();
                }));
                return true;
            };
            using (var d = new Dialogos(contestar: clases))
            using (var frm = Abrir())
            {
                var g = Alumnos(frm);
                Assert.Equal(new[] { "100001", "100002", "100003" }, g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["clave_unica"].Value.ToString()));
                // 100001's average of 09.0 gives EO in the partials status, while 100003, listed
                // third, gets EE.
                Assert.Equal("09.0", Celda(frm, 0, "promedio_parciales"));
                Assert.Equal("EO", Celda(frm, 0, "reg_adm_par"));
                // Con el promedio aprobado, el registro del ordinario queda EO antes del examen.
                Assert.Equal("EO", Celda(frm, 0, "reg_adm_ord"));
                // El NP en el examen deja el final en SD.
                Assert.Equal("SD", Celda(frm, 1, "ordinario"));
                Assert.Equal("EE", Celda(frm, 2, "reg_adm_par"));
                Assert.Contains("Número de clases debe ser entre 1-25 | Valor fuera de rango", d.Mensajes);
                Assert.Equal("10", Escenario.Campo<TextBox>(frm, "txtBClases").Text);
                // Al dar formato a la lista, el nombre del alumno con adeudo va en rojo y se muestra el aviso.
                Assert.Equal("CRUZ DIAZ CARLOS", g.Rows[2].Cells["nombre_alumno"].FormattedValue);
                Assert.True(Escenario.Campo<Label>(frm, "lblDEUDOR").Visible);
                var porcentajes = Escenario.Campo<DataGridView>(frm, "GridViewPorcentajes").Rows.Cast<DataGridViewRow>()
                    .ToDictionary(r => r.Cells[0].Value.ToString(), r => r.Cells[1].Value.ToString());
                Assert.Equal("40%", porcentajes["Prom. Parciales"]);
                Assert.Equal("100%", porcentajes["Total"]);
                Assert.Equal("1/3", Escenario.Campo<DataGridView>(frm, "GridViewPonderaciones").Rows[0].Cells["ponderacion"].Value);
                Assert.Equal(0, Convert.ToInt32(Bd.Escalar("SELECT COUNT(*) FROM dbo.AlumnosParciales_PagosPendientes WHERE clave_unica = 100002")));
                Assert.Equal("06.0", Bd.Escalar("SELECT calificacion FROM dbo.AlumnosParciales WHERE clave_unica = 100002 AND clave_tipo_examen = 14"));
            }
        }

        [Fact]
        public void TeclearCalificacion_LaNormalizaYRecalculaElFinal()
        {
            Escenario.Crear(literales: false);
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                // Se trunca a un decimal.
                Teclear(frm, 1, "examen_ordinario", "6.55");
                Assert.Equal("06.5", Celda(frm, 1, "examen_ordinario"));
                // The final column is recalculated as soon as the edit ends, before anything is
                // published.
                Assert.Equal("06.7", Celda(frm, 1, "ordinario"));
                Assert.Equal("EO", Celda(frm, 1, "reg_adm_ord"));

                // A grade of 11 is refused: the cell is left empty and a warning is recorded.
                Teclear(frm, 0, "examen_ordinario", "11");
                Assert.Equal("", Celda(frm, 0, "examen_ordinario"));
                Assert.Contains(d.Mensajes, m => m.StartsWith("Por favor, ingrese una calificacion valida"));
            }
        }

        [Fact]
        public void Publicar_GuardaKardexYParcialesEnLaTablaDeSuPago()
        {
            Escenario.Crear(literales: false);
            // Seeds an extraordinary row (type 2) for 100001, which the count of type-2 rows below
            // expects to be gone.
            Escenario.Kardex(100001, 2, "07.0", 2, "A");
            // BERTA ahora debe la inscripción; su ordinario anterior se guardó cuando estaba al corriente.
            Escenario.Kardex(100002, 1, "05.0", 2, "R");
            Bd.Ejecutar("UPDATE dbo.AlumnosPagos SET pagos_al_corriente = @no WHERE clave_unica = 100002", ("@no", false));
            var mensajes = Ventana.Capturar<FCCalifOrdinarios>("Capturar ordinario", frm =>
            {
                // La lista abre con los alumnos a la vista, sin desplazarse a lo ancho.
                Assert.True(Alumnos(frm).Columns["nombre_alumno"].Displayed);
                Teclear(frm, 0, "examen_ordinario", "8");
                Teclear(frm, 1, "examen_ordinario", "9");
                Publicar(frm, DateTime.Today, DateTime.Today);
            });
            Assert.Contains(mensajes, m => m.StartsWith("Las calificaciones se han guardado correctamente"));

            DataTable k = Bd.Consultar("SELECT clave_unica, calificacion, estado_materia FROM dbo.Kardex WHERE clave_tipo_examen = 1 ORDER BY clave_unica");
            // Only two type-1 rows end up in Kardex, the new one for 100001 and the corrected one
            // for 100002; 100003's goes to Kardex_PagosPendientes.
            Assert.Equal(2, k.Rows.Count);
            // 08.4 fits 0.4 × 09.0, the student's parcial average with parciales weighted 40%,
            // plus 0.6 × the typed 8: 3.6 + 4.8 = 8.4.
            Assert.Equal("08.4", k.Rows[0]["calificacion"]);
            Assert.Equal("A", k.Rows[0]["estado_materia"]);
            // El registro que ya existía se corrige en la tabla donde está.
            Assert.Equal("08.2", k.Rows[1]["calificacion"]);
            // Quien ahora aprueba el ordinario deja de tener extraordinario.
            Assert.Equal(0, Convert.ToInt32(Bd.Escalar("SELECT COUNT(*) FROM dbo.Kardex WHERE clave_tipo_examen = 2")));
            // The typed exam grade is also stored as an AlumnosParciales row of type 10.
            Assert.Equal("08.0", Bd.Escalar("SELECT calificacion FROM dbo.AlumnosParciales WHERE clave_unica = 100001 AND clave_tipo_examen = 10"));
            // El alumno con adeudo queda en las tablas de pagos pendientes.
            Assert.Equal("SD", Bd.Escalar("SELECT calificacion FROM dbo.Kardex_PagosPendientes WHERE clave_unica = 100003 AND clave_tipo_examen = 1"));
            Assert.Equal("05.0", Bd.Escalar("SELECT calificacion FROM dbo.AlumnosParciales_PagosPendientes WHERE clave_unica = 100003 AND clave_tipo_examen = 9"));
        }

        [Fact]
        public void AlumnosSinTodosSusParciales_CadaUnoSeCuentaUnaVezEnElAviso()
        {
            Escenario.Crear(literales: false);
            // ANA no tiene el tercer parcial; BERTA, ni el segundo ni el tercero.
            Bd.Ejecutar("DELETE FROM dbo.AlumnosParciales WHERE (clave_unica = 100001 AND numero_parcial = 3) OR (clave_unica = 100002 AND numero_parcial >= 2)");
            // Three partial grades are missing across two students, one for 100001 and two for
            // 100002, yet the warning counts students and says 2.
            using (var d = new Dialogos())
            using (var frm = Abrir())
                Assert.Contains("Existe 2 Alumnos que no tienen calificaciones completas | Advertencia", d.Mensajes);
        }

        [Fact]
        public void BorrarCalificacionDeAlumnoConAdeudo_LaQuitaDePagosPendientes()
        {
            Escenario.Crear(literales: false, pf: 20, eo: 40);
            // BERTA deja de estar al corriente.
            Bd.Ejecutar("UPDATE dbo.AlumnosPagos SET pagos_al_corriente = @no WHERE clave_unica = 100002", ("@no", false));
            using (var d = new Dialogos())
            {
                using (var frm = Abrir())
                {
                    Teclear(frm, 1, "proyecto_final", "9");
                    Teclear(frm, 1, "examen_ordinario", "8");
                    Publicar(frm, DateTime.Today, DateTime.Today);
                }
                // With 100002 behind on payments, the typed 9 is stored as 09.0 in the pending
                // table under exam type 16.
                Assert.Equal("09.0", Bd.Escalar("SELECT calificacion FROM dbo.AlumnosParciales_PagosPendientes WHERE clave_unica = 100002 AND clave_tipo_examen = 16"));
                using (var frm = Abrir())
                {
                    // El proyecto final se lee de vuelta del tipo con que se guardó.
                    Assert.Equal("09.0", Celda(frm, 1, "proyecto_final"));
                    // The cell is emptied by setting its value directly, and publishing must then
                    // delete the pending row rather than store an empty grade.
                    Alumnos(frm).Rows[1].Cells["proyecto_final"].Value = "";
                    Publicar(frm, DateTime.Today, DateTime.Today);
                }
                Assert.Equal(0, Convert.ToInt32(Bd.Escalar("SELECT COUNT(*) FROM dbo.AlumnosParciales_PagosPendientes WHERE clave_unica = 100002 AND clave_tipo_examen = 16")));
            }
        }

        [Fact]
        public void Publicar_SinFechaOConFechaFueraDelCalendario_AvisaYNoGuarda()
        {
            Escenario.Crear(literales: false);
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                Teclear(frm, 0, "examen_ordinario", "8");
                // Clicking before the pickers are set is refused for lack of an application date.
                Escenario.Llamar(frm, "btnCapturar_Click", null, EventArgs.Empty);
                Assert.StartsWith("Debe ingresar una fecha válida en el campo Fecha de Aplicación", d.Mensajes.Last());
                // An application date 30 days from today is refused as outside the calendar's
                // range.
                Publicar(frm, DateTime.Today.AddDays(30), DateTime.Today.AddDays(30));
                Assert.StartsWith("La fecha de aplicación del examen, debe estar dentro del rango", d.Mensajes.Last());
                // A delivery date one day before the application date is refused.
                Publicar(frm, DateTime.Today, DateTime.Today.AddDays(-1));
                Assert.StartsWith("La fecha de entrega de calificaciones del examen, debe ser igual o mayor", d.Mensajes.Last());
                // None of the three refused attempts saved anything, even with a grade already
                // typed.
                Assert.Equal(0, Convert.ToInt32(Bd.Escalar("SELECT COUNT(*) FROM dbo.Kardex")));
            }
        }

        [Fact]
        public void MostrarParciales_AlternaLasColumnasDeLosParcialesDeLaMateria()
        {
            Escenario.Crear();
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                var g = Alumnos(frm);
                // Partial columns start hidden; the button toggles them, and only as many appear
                // as the subject has partials, so parcial_3 shows but parcial_4 does not.
                Assert.False(g.Columns["parcial_1"].Visible);
                Escenario.Llamar(frm, "BtnMParciales_Click", null, EventArgs.Empty);
                Assert.True(g.Columns["parcial_3"].Visible);
                Assert.False(g.Columns["parcial_4"].Visible);
                Assert.Equal("07.0", Celda(frm, 1, "parcial_2"));
                Escenario.Llamar(frm, "BtnMParciales_Click", null, EventArgs.Empty);
                Assert.False(g.Columns["parcial_1"].Visible);
            }
        }

        /// <summary>Materia teórico-práctica con el laboratorio 1235, en cuyo grupo 101 está ANA con 08.0.</summary>
        private static void CrearConLaboratorio()
        {
            Escenario.Crear(pp: 60, eo: 20, lp: 20, tp: true, literales: false);
            // Registers 1235 in the plan as a subject of its own; the MateriasDetalleLaboratorio
            // row then makes it the laboratory of the scenario's subject.
            Bd.Insertar("MateriasxPlanEstudio", new { clave_materia = 1235, clave_plan_estudios = Escenario.Plan, clave_carrera = Escenario.Carrera, clave_tipo = 2, modular = false, numero_parciales = 1, acepta_literales = false, numero_examenes = 1 });
            Bd.Insertar("MateriasDetalleLaboratorio", new { clave_materia = Escenario.Materia, clave_carrera = Escenario.Carrera, clave_plan_estudios = Escenario.Plan, clave_laboratorio = 1235 });
            Bd.Insertar("AlumnosInscripciones", new { clave_unica = 100001, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_materia = 1235, clave_grupo = "101", cve_plan_estudios = Escenario.Plan, cve_carrera = Escenario.Carrera, num_oportunidad = 1, id_tipo_modalidad = 1, activo = 1, generacion = 2024 });
            // Lab grade for 100001 with 10 classes and 2 absences; the hover test expects "Cl: 10
            // - (A: 8 F: 2)", attendances being 10 − 2 = 8.
            Bd.Insertar("AlumnosParciales", new { clave_unica = 100001, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_grupo = "101", clave_materia = 1235, cve_plan_estudios = Escenario.Plan, clave_tipo_examen = 8, numero_parcial = 1, calificacion = "08.0", numero_clases = 10, numero_faltas = 2, id_modalidad_sd = 1 });
        }

        [Fact]
        public void PublicarConLaboratorio_ActualizaSuKardexAunSinOrdinarioPrevio()
        {
            CrearConLaboratorio();
            // BERTA también está en el laboratorio, con 10.0.
            Bd.Insertar("AlumnosInscripciones", new { clave_unica = 100002, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_materia = 1235, clave_grupo = "101", cve_plan_estudios = Escenario.Plan, cve_carrera = Escenario.Carrera, num_oportunidad = 1, id_tipo_modalidad = 1, activo = 1, generacion = 2024 });
            Bd.Insertar("AlumnosParciales", new { clave_unica = 100002, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_grupo = "101", clave_materia = 1235, cve_plan_estudios = Escenario.Plan, clave_tipo_examen = 8, numero_parcial = 1, calificacion = "10.0", numero_clases = 10, numero_faltas = 2, id_modalidad_sd = 1 });
            // Los laboratorios ya están en el kárdex con la calificación de la lista. La teoría de
            // BERTA, aún no; la de ANA sí, con el final que BERTA va a obtener.
            foreach (var (cu, lab) in new[] { (100001, "08.0"), (100002, "10.0") })
                Bd.Insertar("Kardex", new { clave_unica = cu, clave_materia = 1235, clave_grupo = "101", periodo = Escenario.Periodo, clave_ciclo_escolar = Escenario.Ciclo, estado_materia = "R", clave_tipo_examen = 1, calificacion = lab });
            Escenario.Kardex(100001, 1, "07.6", 1, "A");
            // Both lab rows were seeded with estado R in Kardex under group 101, so any A found at
            // the end can only come from publishing.
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                Teclear(frm, 0, "examen_ordinario", "9");
                Teclear(frm, 1, "examen_ordinario", "9");
                Assert.Equal("07.6", Celda(frm, 1, "ordinario"));
                Publicar(frm, DateTime.Today, DateTime.Today);
                Assert.Contains(d.Mensajes, m => m.StartsWith("Las calificaciones se han guardado correctamente"));
            }
            // Cada laboratorio toma el estado de la teoría aprobada de su alumno.
            Assert.Equal("A", Bd.Escalar("SELECT estado_materia FROM dbo.Kardex WHERE clave_unica = 100001 AND clave_materia = 1235"));
            Assert.Equal("A", Bd.Escalar("SELECT estado_materia FROM dbo.Kardex WHERE clave_unica = 100002 AND clave_materia = 1235"));
        }

        [Fact]
        public void PasarSobreElLaboratorio_MuestraElDetalleDeSusPracticas()
        {
            CrearConLaboratorio();
            // La práctica calificada no tiene modalidad de diferido.
            Bd.Ejecutar("UPDATE dbo.AlumnosParciales SET id_modalidad_sd = NULL WHERE clave_materia = 1235");
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                var g = Alumnos(frm);
                var detalle = Escenario.Campo<TextBox>(frm, "txtDetalles");
                Assert.False(detalle.Visible);
                // The handler is called directly with the laboratorio_practica column and row 0,
                // as the grid would on mouse entry.
                Escenario.Llamar(frm, "GridViewAlumnos_CellMouseEnter", g, new DataGridViewCellEventArgs(g.Columns["laboratorio_practica"].Index, 0));
                Assert.True(detalle.Visible);
                // Only the prefix is compared; the text after RA: is not checked.
                Assert.StartsWith("Lab:1235 - 08.0 - Cl: 10 - (A: 8 F: 2) RA: ", detalle.Text);
                Escenario.Llamar(frm, "GridViewAlumnos_MouseLeave", g, EventArgs.Empty);
                Assert.False(detalle.Visible);
            }
        }

        [Fact]
        public void MateriaTeoricoPracticaSinLaboratorios_SuLaboratorioEsSuPropioOrdinario()
        {
            Escenario.Crear(pp: 60, eo: 20, lp: 20, tp: true, literales: false);
            // The UPDATE has no WHERE, so every row of MateriasxPlanEstudio gets clave_tipo 10.
            Bd.Ejecutar("UPDATE dbo.MateriasxPlanEstudio SET clave_tipo = 10");
            // A type-1 grade for 100001 in the subject itself, with no laboratory rows at all;
            // this is what the laboratorio_practica cell must show.
            Bd.Insertar("AlumnosParciales", new { clave_unica = 100001, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_grupo = Escenario.Grupo, clave_materia = Escenario.Materia, cve_plan_estudios = Escenario.Plan, clave_tipo_examen = 1, calificacion = "08.0" });
            using (var d = new Dialogos())
            using (var frm = Abrir())
                Assert.Equal("08.0", Celda(frm, 0, "laboratorio_practica"));
        }

        [Fact]
        public void PromedioCapturadoAMano_SinCapturarQuedaSinRegistroYLosDemasSeClasifican()
        {
            Escenario.Crear(literales: false);
            // Turns on manual capture of the partial average for every evaluation-type row, so the
            // type-9 rows are read as the average itself.
            Bd.Ejecutar("UPDATE dbo.TiposEvaluacionOrdinario SET captura_manual_promedio_parcial = @si", ("@si", true));
            // ANA aún no tiene promedio; BERTA tiene 05.5.
            Bd.Insertar("AlumnosParciales", new { clave_unica = 100002, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_grupo = Escenario.Grupo, clave_materia = Escenario.Materia, cve_plan_estudios = Escenario.Plan, clave_tipo_examen = 9, calificacion = "05.5" });
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                // With no average, 100001 gets no status at all, while 100002's 05.5 puts its
                // partials and ordinary in EE and its final in SD.
                Assert.Equal("", Celda(frm, 0, "reg_adm_par"));
                Assert.Equal("EE", Celda(frm, 1, "reg_adm_par"));
                Assert.Equal("SD", Celda(frm, 1, "ordinario"));
                Assert.Equal("EE", Celda(frm, 1, "reg_adm_ord"));
            }
        }

        [Fact]
        public void Salir_PideConfirmacion()
        {
            Escenario.Crear();
            using (var d = new Dialogos(DialogResult.No))
            using (var frm = Abrir())
            {
                // The same exit check as the extraordinary form's test, here run against
                // FCCalifOrdinarios.
                Escenario.Llamar(frm, "btnRegresar_Click", null, EventArgs.Empty);
                Assert.False(frm.IsDisposed);
                d.Respuesta = DialogResult.Yes;
                Escenario.Llamar(frm, "btnRegresar_Click", null, EventArgs.Empty);
                Assert.Equal("¿Está seguro que desea SALIR? | AVISO", d.Mensajes.Last());
                Assert.True(frm.IsDisposed);
            }
        }
    }
}
