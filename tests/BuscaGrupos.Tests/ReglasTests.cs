/*
 * Calls the grade-formatting, grade-to-words, status, row-filtering and schedule-merging methods
 * directly with literal inputs and compares their return values; GeneradorPDF_BG is built with
 * fixed strings and null for its last two arguments.
 */
using System;
using System.Data;
using System.Linq;
using BuscaGrupos.ReportesBG;
using Xunit;

namespace BuscaGrupos.Tests
{
    /// <summary>Reglas sin base de datos: formato de calificaciones y armado de los reportes.</summary>
    public class ReglasTests
    {
        [Fact]
        public void Calificacion_SeNormalizaANNpuntoN()
        {
            // The parameterless constructor is enough to call the formatter.
            var frm = new FCCalifOrdinarios();
            // The integer part is padded to two digits, "10" gains ".0", and NP is trimmed and
            // uppercased.
            Assert.Equal("09.5", frm.Formatear_Calificacion_WEB("9.5"));
            Assert.Equal("10.0", frm.Formatear_Calificacion_WEB("10"));
            Assert.Equal("NP", frm.Formatear_Calificacion_WEB(" np "));
        }

        [Fact]
        public void CalificacionConLetraYEstatus()
        {
            var g = new GeneradorPDF_BG("F", "", "", null, null);
            Assert.Equal("DIEZ", g.ConvertirCalificacionANombre("10.0"));
            Assert.Equal("NO PRESENTÓ", g.ConvertirCalificacionANombre("np"));
            // "5.9" gives No aprobado and AC counts as passed; SD still gives Aprobado when the
            // first argument is "A".
            Assert.Equal("No aprobado", g.ObtenerEstatusDeMateria("", "5.9"));
            Assert.Equal("Aprobado", g.ObtenerEstatusDeMateria("", "AC"));
            Assert.Equal("Aprobado", g.ObtenerEstatusDeMateria("A", "SD"));
        }

        [Fact]
        public void ListasDeExtraYTitulo_FiltranPorRegimenYRenumeran()
        {
            var g = new GeneradorPDF_BG("F", "", "", null, null);
            var dt = new DataTable();
            foreach (string c in new[] { "clave_materia", "clave_grupo", "NumLista", "RegAdmFO", "RegAdmExtra", "RegAdmTitulo" }) dt.Columns.Add(c);
            // Columns are clave_materia, clave_grupo, NumLista, RegAdmFO, RegAdmExtra and
            // RegAdmTitulo, with three rows in group 001 and one in 002.
            dt.Rows.Add("1234", "001", "1", "EO", null, null);
            dt.Rows.Add("1234", "001", "2", "EE", "ET", null);
            dt.Rows.Add("1234", "001", "3", "ee", null, null);
            dt.Rows.Add("1234", "002", "1", "EE", null, null);
            // Keeps the group 001 rows whose RegAdmFO is EE in any case, drops EO and group 002,
            // and renumbers NumLista from 1, so original rows 2 and 3 become 1 and 2.
            var extra = g.FiltrarAlumnosPorTipoDeReporte(dt, "1234", "001", "EXTRAORDINARIO", 2);
            Assert.Equal(new[] { "1", "2" }, extra.Select(r => r["NumLista"].ToString()));
            Assert.Equal(new[] { "EE", "ee" }, extra.Select(r => r["RegAdmFO"].ToString()));
            // The título filter selects by RegAdmExtra "ET", so only the second row qualifies.
            var titulo = g.FiltrarAlumnosPorTipoDeReporte(dt, "1234", "001", "ACTA", 3);
            Assert.Equal("ET", titulo.Single()["RegAdmExtra"]);
            // The ordinary filter keeps all three group 001 rows whatever their regime.
            Assert.Equal(3, g.FiltrarAlumnosPorTipoDeReporte(dt, "1234", "001", "ORDINARIO", 1).Length);
        }

        [Fact]
        public void HorarioUnificadoDeLasActas()
        {
            // Each day line pairs with the same line of times and rooms: "123" collapses into the
            // range Lun–Mié, and the lone "5" takes the singular "el día".
            Assert.Equal("los días Lun–Mié 07:00-08:00 aula A1 y el día Vie 09:00-10:00 aula B2",
                UtilidadesBG.UnificarHorario("123\n5", "07:00-08:00\n09:00-10:00", "A1\nB2"));
            // Days that are not consecutive are listed with commas instead of a range.
            Assert.Equal("los días Lun, Mié, Vie 07:00 aula A1", UtilidadesBG.UnificarHorario("135", "07:00", "A1"));
            // Empty days give an empty string even when times and rooms are given.
            Assert.Equal("", UtilidadesBG.UnificarHorario("", "07:00", "A1"));
        }
    }
}
