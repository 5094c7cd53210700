/*
 * Drives the main window against the Escenario data: group search and its grid columns, the
 * capacity dialog, acta number capture, the photo sheet and the mail list. Dialogs are answered by
 * a Func<Form, bool> given to Dialogos; it fills the expected form through Escenario.Campo and
 * Llamar and returns false for any other form. Assertions then check grid cells, the last entry of
 * Mensajes, and values read back with Bd queries.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    /// <summary>La ventana principal: búsqueda de grupos, capacidad, número de acta, fotos y correos.</summary>
    public class VentanaTests
    {
        [Fact]
        public void BuscarGrupos_LlenaLaListaConLosDatosQueUsanLasAcciones()
        {
            Escenario.Crear();
            using (var d = new Dialogos())
            using (var frm = Ventana.Abrir())
            {
                // Crear loads a single schedule row, so the grid already holds exactly one row
                // when the window opens.
                var fila = Ventana.Grupos(frm).Rows.Cast<DataGridViewRow>().Single();
                Assert.Equal("CÁLCULO I", fila.Cells["colMateria"].Value);
                // colGrupo joins clave_habitat and the group, and colProfesor adds the Rpe in
                // parentheses after the name.
                Assert.Equal("ING - 001", fila.Cells["colGrupo"].Value);
                Assert.Equal("JUAN PÉREZ LÓPEZ (5001)", fila.Cells["colProfesor"].Value);
                Assert.Equal("001", fila.Cells["hid_clave_grupo"].Value);
                // hid_PP holds pp as the decimal 40, and colParciales holds the 3 taken from
                // numero_parciales.
                Assert.Equal(40m, fila.Cells["hid_PP"].Value);
                Assert.Equal(3, fila.Cells["colParciales"].Value);
                Assert.False(Ventana.Grupos(frm).Columns["hid_clave_materia"].Visible);

                ((ComboBox)Ventana.Control("cmbPeriodo", frm)).SelectedItem = "S2";
                // S2 has no schedule rows, so the grid is cleared and the message names the ciclo
                // and period.
                Ventana.Boton(frm, "Buscar grupos");
                Assert.Equal(0, Ventana.Grupos(frm).Rows.Count);
                Assert.Equal("No hay grupos en el ciclo 2024-2025 periodo S2. | BuscaGrupos", d.Mensajes.Last());
            }
        }

        [Fact]
        public void CapacidadDelGrupo_GuardaYMuestraLaNueva()
        {
            Escenario.Crear();
            // Starts as true so the assertion fails if the callback never runs.
            bool guardadoAlSoltar = true;
            Func<Form, bool> capturar = f =>
            {
                if (!(f is FrmAsignacionCapacidad c)) return false;
                // Digits 2 and 5 give an intermediate capacity of 25; 3 and 8 give a total of 38.
                foreach (var (caja, digito) in new[] { ("txtI1", "2"), ("txtI2", "5"), ("txtT1", "3"), ("txtT2", "8") })
                    Escenario.Campo<TextBox>(f, caja).Text = digito;
                // Enter guarda al bajar la tecla; soltarla (tras cerrar un aviso con Enter) no guarda.
                var enter = new KeyEventArgs(Keys.Return);
                // KeyUp goes first and GuardadoOK is read before KeyDown, to show that releasing
                // Enter alone saves nothing.
                Escenario.Llamar(f, "Digito_KeyUp", Escenario.Campo<TextBox>(f, "txtT2"), enter);
                guardadoAlSoltar = c.GuardadoOK;
                Escenario.Llamar(f, "Digito_KeyDown", Escenario.Campo<TextBox>(f, "txtT2"), enter);
                return true;
            };
            using (var d = new Dialogos(contestar: capturar))
            using (var frm = Ventana.Abrir())
            {
                Ventana.Seleccionar(frm, 0);
                Ventana.Boton(frm, "Capacidad del grupo");
                Assert.False(guardadoAlSoltar);
                // Both the grid and the table row hold the new values.
                Assert.Equal(25, Ventana.Grupos(frm).Rows[0].Cells["colCapIntermedia"].Value);
                Assert.Equal(38, Ventana.Grupos(frm).Rows[0].Cells["colCapacidad"].Value);
            }
            var pmh = Bd.Consultar("SELECT capacidad_intermedia, capacidad FROM dbo.ProfesoresMateriasHorario").Rows[0];
            Assert.Equal(25, pmh["capacidad_intermedia"]);
            Assert.Equal(38, pmh["capacidad"]);
        }

        [Fact]
        public void NumeroDeActa_SeGuardaEnElKardexDelTipoElegido()
        {
            Escenario.Crear();
            // Kardex rows of type 1 and type 2, neither with an acta number.
            Escenario.Kardex(100001, 1, "08.5", 1, "A");
            Escenario.Kardex(100002, 2, "07.0", 2, "A");
            Func<Form, bool> capturar = f =>
            {
                if (!(f is FrmCapturaActa)) return false;
                // The form has a single text box, and its first button accepts the entry.
                f.Controls.OfType<TextBox>().Single().Text = "E512";
                f.Controls.OfType<Button>().First().PerformClick();
                return true;
            };
            using (var d = new Dialogos(contestar: capturar))
            using (var frm = Ventana.Abrir())
            {
                // Index 1 of cmbTipoActa selects type 2, so only the type 2 row receives the acta.
                Ventana.Seleccionar(frm, 0);
                ((ComboBox)Ventana.Control("cmbTipoActa", frm)).SelectedIndex = 1;
                Ventana.Boton(frm, "Número de acta");
                Assert.Equal("Acta guardada. | BuscaGrupos", d.Mensajes.Last());
                // Sin calificaciones de título en el kárdex no hay dónde guardar el acta.
                ((ComboBox)Ventana.Control("cmbTipoActa", frm)).SelectedIndex = 2;
                Ventana.Boton(frm, "Número de acta");
                Assert.Equal("El grupo no tiene calificaciones de ese examen en el kárdex. | BuscaGrupos", d.Mensajes.Last());
            }
            // E512 is stored only on the type 2 row, and the type 1 row stays DBNull.
            Assert.Equal("E512", Bd.Escalar("SELECT numero_acta FROM dbo.Kardex WHERE clave_tipo_examen = 2"));
            Assert.Equal(DBNull.Value, Bd.Escalar("SELECT numero_acta FROM dbo.Kardex WHERE clave_tipo_examen = 1"));
        }

        [Fact]
        public void HojaDeFotografias_CincoAlumnosPorRenglonConSusFotosYElHorario()
        {
            Escenario.Crear();
            // Seis alumnos: fotos de colores distintos con los mismos índices de pixel.
            System.Drawing.Color[] colores = { System.Drawing.Color.Orange, System.Drawing.Color.Purple, System.Drawing.Color.Teal };
            for (int i = 0; i < colores.Length; i++)
            {
                // Students 100004 to 100006 only need enrollment and photo rows for the photo
                // sheet.
                Bd.Insertar("Alumnos", new { clave_unica = 100004 + i, apellido_paterno = "ZETA", apellido_materno = "ZETA", nombre = "N" + i, fotografia = Escenario.Png(colores[i]) });
                Bd.Insertar("AlumnosInscripciones", new { clave_unica = 100004 + i, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_materia = Escenario.Materia, clave_grupo = Escenario.Grupo });
            }
            Ventana.BorrarPdfs();
            using (var d = new Dialogos())
            using (var frm = Ventana.Abrir())
            {
                Ventana.Seleccionar(frm, 0);
                Ventana.Boton(frm, "Fotografías");
                string texto = Ventana.TextoPdfPlano();
                // The header joins dias, horario and salon with today's date in dd/MM/yyyy.
                Assert.Contains("dias: 135 horario: 07:00-08:00 salon: A1 fecha: " + DateTime.Today.ToString("dd/MM/yyyy"), texto);
                Assert.Contains("nombre_alumno1: 100001 - ALVAREZ BETA ANA", texto);
                // Five students fit in a row: 100005 takes the fifth slot and 100006 starts the
                // next row in slot 1.
                Assert.Contains("nombre_alumno5: 100005 - ZETA ZETA N1", texto);
                Assert.Contains("nombre_alumno1: 100006 - ZETA ZETA N2", texto);
                // Cada alumno con su foto, y el logotipo.
                Assert.Equal(7, Ventana.ImagenesPdf());

                // With no enrollments left, the second click reports that the group is empty.
                Bd.Ejecutar("DELETE FROM dbo.AlumnosInscripciones");
                Ventana.Boton(frm, "Fotografías");
                Assert.Equal("El grupo no tiene alumnos. | BuscaGrupos", d.Mensajes.Last());
            }
        }

        [Fact]
        public void ListaDeCorreos_AlumnosActivosNumeradosEntreGrupos()
        {
            Escenario.Crear();
            // A second schedule row for group 002, with only the columns the search needs.
            Bd.Insertar("ProfesoresMateriasHorario", new
            {
                clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_materia = Escenario.Materia, clave_grupo = "002",
                rpe_profesor = Escenario.Rpe, clave_plan_estudios = Escenario.Plan, clave_carrera = Escenario.Carrera, nivel = 1, clave_habitat = "ING",
            });
            // CARLOS moves to group 002, and BERTA is marked inactive through the @no parameter.
            Bd.Ejecutar("UPDATE dbo.AlumnosInscripciones SET clave_grupo = '002' WHERE clave_unica = 100003");
            Bd.Ejecutar("UPDATE dbo.AlumnosCarreras SET activo = @no WHERE clave_unica = 100002", ("@no", false));
            Ventana.BorrarPdfs();
            using (var d = new Dialogos())
            using (var frm = Ventana.Abrir())
            {
                // Both group rows are selected, so the list spans the two groups.
                Ventana.Seleccionar(frm, 0, 1);
                Ventana.Boton(frm, "Correos");
                string texto = Ventana.TextoPdfPlano();
                // ids keep counting across groups: ANA is 1 in 001 and CARLOS is 2 in 002.
                Assert.Contains("id: 1 nombre_materia: CÁLCULO I clave_grupo: 001 clave_unica: 100001 nombre_alumno: ALVAREZ BETA ANA correo_jalvivio: a100001@alumnos.mx", texto);
                Assert.Contains("id: 2 nombre_materia: CÁLCULO I clave_grupo: 002 clave_unica: 100003", texto);
                // BERTA is left out because she is inactive, even though she is still enrolled.
                Assert.DoesNotContain("BRAVO", texto);
            }
        }
    }
}
