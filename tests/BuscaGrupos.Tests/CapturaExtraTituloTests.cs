/*
 * Checks the extraordinary and title capture form end to end: each test seeds three students'
 * kardex rows, opens the form, types grades through CapturaOrdinarioTests' helpers and publishes,
 * then reads the tables back to see which rows were updated, deleted or left alone.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    /// <summary>Captura de extraordinario (tipo 2) y título (tipo 3) con FCExtraTitulo.</summary>
    public class CapturaExtraTituloTests
    {
        private static FCExtraTitulo Abrir(int tipo)
        {
            // Show plus DoEvents lets the form's load and shown handlers finish before the test
            // reads the grid.
            var frm = Escenario.FormExtraTitulo(tipo);
            frm.Show();
            Application.DoEvents();
            return frm;
        }

        /// <summary>ANA aprobó el ordinario, BERTA va a extraordinario y CARLOS (con adeudo) a título.</summary>
        private static void Crear()
        {
            // Only 100003's ordinary goes to Kardex_PagosPendientes, and only 100003 has an
            // AlumnosExamenes row, whose receipt R-77 the title test expects in the recibo column.
            Escenario.Crear();
            Escenario.Kardex(100001, 1, "08.4", 1, "A");
            Escenario.Kardex(100002, 1, "05.0", 2, "R");
            Escenario.Kardex(100003, 1, "SD", 3, "R", tabla: "Kardex_PagosPendientes");
            Bd.Insertar("AlumnosExamenes", new { clave_unica = 100003, clave_materia = Escenario.Materia, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_tipo_examen = 3, no_recibo = "R-77" });
        }

        [Fact]
        public void Extraordinario_CapturaYPublica()
        {
            Crear();
            Escenario.Kardex(100002, 3, "NP", 3, "R");
            // BERTA ahora debe la inscripción; su extraordinario anterior se guardó cuando estaba al corriente.
            Escenario.Kardex(100002, 2, "05.0", 2, "R");
            Bd.Ejecutar("UPDATE dbo.AlumnosPagos SET pagos_al_corriente = @no WHERE clave_unica = 100002", ("@no", false));
            var mensajes = Ventana.Capturar<FCExtraTitulo>("Capturar extraordinario", frm =>
            {
                var g = CapturaOrdinarioTests.Alumnos(frm);
                // Only 100002, who failed the ordinary, is listed for extraordinary; 100001 passed
                // and 100003 is headed to title.
                Assert.Equal(new[] { "100002" }, g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["clave_unica"].Value.ToString()));
                Assert.Equal("EE", CapturaOrdinarioTests.Celda(frm, 0, "reg_adm"));
                // A bare "7" comes back formatted with a leading zero and one decimal, and being a
                // pass it turns the Kardex row to A.
                CapturaOrdinarioTests.Teclear(frm, 0, "extra_ordinario", "7");
                Assert.Equal("07.0", CapturaOrdinarioTests.Celda(frm, 0, "extra_ordinario"));
                CapturaOrdinarioTests.Publicar(frm, DateTime.Today, DateTime.Today);
            });
            Assert.Contains(mensajes, m => m.StartsWith("Las calificaciones se han guardado correctamente"));
            // El registro que ya existía se corrige en la tabla donde está.
            DataTable k = Bd.Consultar("SELECT calificacion, estado_materia FROM dbo.Kardex WHERE clave_unica = 100002 AND clave_tipo_examen = 2");
            Assert.Equal("07.0", k.Rows[0]["calificacion"]);
            Assert.Equal("A", k.Rows[0]["estado_materia"]);
            // Aprobado el extraordinario, su registro de título se elimina.
            Assert.Equal(0, Convert.ToInt32(Bd.Escalar("SELECT COUNT(*) FROM dbo.Kardex WHERE clave_unica = 100002 AND clave_tipo_examen = 3")));
        }

        [Fact]
        public void Titulo_ConReciboSeCapturaYSinReciboQuedaNP()
        {
            Crear();
            Escenario.Kardex(100002, 1, "SD", 3, "R");
            // Removes 100002's type-1 rows with id_modalidad_sd 2, so of that student's ordinaries
            // only the SD row just added is meant to remain.
            Bd.Ejecutar("DELETE FROM dbo.Kardex WHERE clave_unica = 100002 AND clave_tipo_examen = 1 AND id_modalidad_sd = 2");
            Ventana.Capturar<FCExtraTitulo>("Capturar título", frm =>
            {
                var g = CapturaOrdinarioTests.Alumnos(frm);
                // 100002 has no exam receipt and is shown NP, while 100003, with receipt R-77, can
                // be given a grade.
                Assert.Equal(new[] { "100002", "100003" }, g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["clave_unica"].Value.ToString()));
                Assert.Equal("NP", CapturaOrdinarioTests.Celda(frm, 0, "titulo"));
                Assert.Equal("R-77", CapturaOrdinarioTests.Celda(frm, 1, "recibo"));
                CapturaOrdinarioTests.Teclear(frm, 1, "titulo", "9.5");
                CapturaOrdinarioTests.Publicar(frm, DateTime.Today, DateTime.Today);
            });
            Assert.Equal("NP", Bd.Escalar("SELECT calificacion FROM dbo.Kardex WHERE clave_unica = 100002 AND clave_tipo_examen = 3"));
            // 100003's 9.5 is stored as "09.5" in Kardex_PagosPendientes, the table Crear seeded
            // that student's ordinary in.
            Assert.Equal("09.5", Bd.Escalar("SELECT calificacion FROM dbo.Kardex_PagosPendientes WHERE clave_unica = 100003 AND clave_tipo_examen = 3"));
        }

        [Fact]
        public void Salir_PideConfirmacion()
        {
            Crear();
            // The first click is answered No, so the form stays open; switching Respuesta to Yes
            // lets the second click close and dispose it.
            using (var d = new Dialogos(DialogResult.No))
            using (var frm = Abrir(2))
            {
                Escenario.Llamar(frm, "btnRegresar_Click", null, EventArgs.Empty);
                Assert.False(frm.IsDisposed);
                d.Respuesta = DialogResult.Yes;
                Escenario.Llamar(frm, "btnRegresar_Click", null, EventArgs.Empty);
                // The recorded text joins message and caption with " | ".
                Assert.Equal("¿Está seguro que desea SALIR? | AVISO", d.Mensajes.Last());
                Assert.True(frm.IsDisposed);
            }
        }
    }
}
