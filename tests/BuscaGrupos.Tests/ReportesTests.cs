/*
 * Prints each report from the main window using the Escenario data plus kardex rows for three
 * outcomes, then checks the text taken from the resulting PDF. Every test starts with Crear, which
 * ends with Ventana.BorrarPdfs so that TextoPdf reads only what the click produced. Imprimir opens
 * the window, selects the first group, lets the test set a control, presses the button and returns
 * the text. Linea then isolates one student's line for the regex checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BuscaGrupos.ReportesBG;
using Xunit;

namespace BuscaGrupos.Tests
{
    /// <summary>Listas y actas en PDF impresas desde la ventana principal.</summary>
    public class ReportesTests
    {
        /// <summary>ANA aprobó el ordinario, BERTA va a extraordinario y CARLOS (con adeudo) a título.</summary>
        private static void Crear()
        {
            // Type 1 is added for all three students: BERTA fails it with 05.0 and passes type 2
            // with 07.0, and CARLOS has SD and passes type 3 with 06.0. Each type has its own acta
            // number, and the dates are the ones the acta test expects.
            Escenario.Crear();
            Escenario.Kardex(100001, 1, "08.5", 1, "A", "A100");
            Escenario.Kardex(100002, 1, "05.0", 2, "R", "A100");
            Escenario.Kardex(100002, 2, "07.0", 2, "A", "E200", fecha: new DateTime(2025, 1, 16));
            Escenario.Kardex(100003, 1, "SD", 3, "R", "A100");
            Escenario.Kardex(100003, 3, "06.0", 3, "A", "T300", fecha: new DateTime(2025, 1, 23));
            // This extra type 9 row gives ANA the 09.0 printed before her 08.5 in the ordinary and
            // complete lists.
            Bd.Insertar("AlumnosParciales", new { clave_unica = 100001, clave_ciclo_escolar = Escenario.Ciclo, periodo = Escenario.Periodo, clave_grupo = Escenario.Grupo, clave_materia = Escenario.Materia, clave_tipo_examen = 9, calificacion = "09.0" });
            Ventana.BorrarPdfs();
        }

        /// <summary>Imprime con el botón dado el primer grupo y devuelve el texto del PDF.</summary>
        private static string Imprimir(string boton, Action<FrmBuscaGrupos> preparar = null)
        {
            // Dialogos is created before the window and disposed after it, so it covers the whole
            // print.
            using (var d = new Dialogos())
            using (var frm = Ventana.Abrir())
            {
                Ventana.Seleccionar(frm, 0);
                // preparar runs after the row is selected and before the button is pressed, so any
                // control value it sets is used by the print.
                preparar?.Invoke(frm);
                Ventana.Boton(frm, boton);
                return Ventana.TextoPdf();
            }
        }

        /// <summary>
        /// Returns the first line that contains the name; First throws if the name is missing,
        /// which fails the test.
        /// </summary>
        private static string Linea(string texto, string nombre) => texto.Split('\n').First(l => l.Contains(nombre));

        [Fact]
        public void ListaDeParcial_ImprimeLaCalificacionDelParcialYOcultaLaRetenidaPorAdeudo()
        {
            Crear();
            // Partial 2 is chosen, which sets the "UNIDAD 2 (DOS)" header.
            string texto = Imprimir("Lista de parcial", f => ((NumericUpDown)Ventana.Control("nudParcial", f)).Value = 2);
            Assert.Contains("ASISTENCIA Y REPORTE DE CALIFICACIONES UNIDAD 2 (DOS)", texto);
            // ANA's 9.0 and BERTA's 7.0 come from Crear's 9 - 2*i grades; CARLOS's partials are in
            // the pending-payment table, so his line ends at his name.
            Assert.EndsWith("9.0", Linea(texto, "ALVAREZ BETA ANA").TrimEnd());
            Assert.EndsWith("7.0", Linea(texto, "BRAVO CASAS BERTA").TrimEnd());
            Assert.EndsWith("CRUZ DIAZ CARLOS", Linea(texto, "CRUZ DIAZ CARLOS").TrimEnd());
        }

        [Fact]
        public void ListaOrdinario_ImprimeCalificacionConLetraYColumnasPonderadas()
        {
            Crear();
            string texto = Imprimir("Lista ordinario");
            Assert.Contains("LISTA DE CALIFICACIONES DE EXAMEN: ORDINARIO", texto);
            // 40% and 60% are Crear's default pp and eo weights.
            Assert.Contains("40%", texto);
            Assert.Contains("60%", texto);
            // The line shows the 09.0 from the type 9 row, the 08.5 from the kardex, that grade in
            // words and the EO regime.
            Assert.Matches(@"ALVAREZ BETA ANA\s+09\.0\s+08\.5\s+OCHO\.CINCO\s+EO", Linea(texto, "ALVAREZ BETA ANA"));
            // SD is spelled out as SIN DERECHO, and the ET regime follows it.
            Assert.Matches(@"CRUZ DIAZ CARLOS\s+SD\s+SIN DERECHO\s+ET", Linea(texto, "CRUZ DIAZ CARLOS"));
        }

        [Fact]
        public void ListasExtraYTitulo_SoloLosAlumnosQueLesTocan()
        {
            Crear();
            string extra = Imprimir("Lista extraordinario");
            Assert.Contains("LISTA DE CALIFICACIONES DE EXAMEN: EXTRAORDINARIO", extra);
            // Numbering restarts at 1 because BERTA is the only student in the extraordinario
            // list.
            Assert.Matches(@"1\s+100002\s+BRAVO CASAS BERTA\s+07\.0\s+SIETE\.CERO", Linea(extra, "BRAVO"));
            Assert.DoesNotContain("ALVAREZ", extra);
            Assert.DoesNotContain("CRUZ", extra);

            string titulo = Imprimir("Lista título");
            Assert.Matches(@"1\s+100003\s+CRUZ DIAZ CARLOS\s+06\.0", Linea(titulo, "CRUZ"));
            Assert.DoesNotContain("BRAVO", titulo);

            // With chkSoloListado checked the list is printed without grades, so CARLOS's line
            // ends at his name.
            string lista = Imprimir("Lista título", f => ((CheckBox)Ventana.Control("chkSoloListado", f)).Checked = true);
            Assert.EndsWith("CRUZ DIAZ CARLOS", Linea(lista, "CRUZ").TrimEnd());
        }

        [Fact]
        public void Actas_CadaTipoConLaFechaDeSuActaYSusAlumnos()
        {
            Crear();
            // Dates and exam names follow types 1 to 3; the first date is Kardex's default and the
            // others are the dates given in Crear.
            string[] fechas = { "lunes, 9 de diciembre de 2024", "jueves, 16 de enero de 2025", "jueves, 23 de enero de 2025" };
            string[] examenes = { "FINAL ORDINARIO", "EXTRAORDINARIO", "a TÍTULO" };
            for (int tipo = 1; tipo <= 3; tipo++)
            {
                // t copies tipo so that the lambda reads this iteration's value.
                int t = tipo;
                // SelectedIndex t - 1 selects acta type t.
                string texto = Imprimir("Imprimir acta", f => ((ComboBox)Ventana.Control("cmbTipoActa", f)).SelectedIndex = t - 1);
                Assert.Contains("Acta del Examen " + examenes[t - 1], texto);
                // Whitespace is collapsed because the sentence can wrap across lines in the
                // extracted text.
                Assert.Contains("Efectuado el día " + fechas[t - 1], System.Text.RegularExpressions.Regex.Replace(texto, @"\s+", " "));
                Assert.Contains("Damos Fe", texto);
                if (t == 2) Assert.Matches(@"1\s+100002\s+BRAVO CASAS BERTA\s+07\.0\s+EE\s+Aprobado", Linea(texto, "BRAVO"));
            }
        }

        [Fact]
        public void ListaCompleta_ImprimeParcialesYFinalesDelGrupo()
        {
            Crear();
            string texto = Imprimir("Lista completa");
            Assert.Contains("REPORTE CONCENTRADO DE CALIFICACIONES", texto);
            Assert.Matches(@"1\s+100001\s+ALVAREZ BETA ANA\s+EO\s+08\.5\s+09\.0\s+9\.0\s+9\.0\s+9\.0", Linea(texto, "ALVAREZ"));
            Assert.Matches(@"BRAVO CASAS BERTA\s+EE\s+05\.0\s+07\.0\s+7\.0", Linea(texto, "BRAVO"));
        }

        [Fact]
        public void SinGruposOSinAlumnos_NoImprime()
        {
            Crear();
            using (var d = new Dialogos())
            using (var frm = Ventana.Abrir())
            {
                // The manager is built directly with empty tables, without using the window's
                // buttons.
                var gestor = new GestorReportesBG(Bd.Cadena, "F", "", "", new DataTable(), new DataTable());
                // With no rows selected it returns null.
                Assert.Null(gestor.ImprimirOrdinario(new List<DataGridViewRow>(), Escenario.Ciclo, Escenario.Periodo, false));
                Bd.Ejecutar("DELETE FROM dbo.AlumnosInscripciones");
                // With a real group row but no enrollments left it returns false instead of null.
                Assert.False(gestor.ImprimirOrdinario(new List<DataGridViewRow> { Ventana.Grupos(frm).Rows[0] }, Escenario.Ciclo, Escenario.Periodo, false));
            }
            // Neither call produced a PDF.
            Assert.Null(Ventana.TextoPdf());
        }
    }
}
