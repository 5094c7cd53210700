using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    public class CapturaOrdinarioTests
    {
        private static DataGridView Alumnos(Form frm) => Escenario.Campo<DataGridView>(frm, "GridViewAlumnos");

        /// <summary>Escribe en una celda y termina la edición, como al teclear la calificación.</summary>
        private static void Teclear(Form frm, int fila, string columna, string valor)
        {
            var g = Alumnos(frm);
            g.Rows[fila].Cells[columna].Value = valor;
            Escenario.Llamar(frm, "GridViewAlumnos_CellEndEdit", g, new DataGridViewCellEventArgs(g.Columns[columna].Index, fila));
        }

        private static void Fechas(Form frm, DateTime aplicacion, DateTime entrega)
        {
            Escenario.Campo<DateTimePicker>(frm, "dtFechaAplicacion").Value = aplicacion;
            Escenario.Campo<DateTimePicker>(frm, "dtPFechaEntrega").Value = entrega;
        }

        private static FCCalifOrdinarios Abrir()
        {
            var frm = Escenario.FormOrdinario();
            Application.ThreadException += (s, e) => Console.WriteLine("EXC " + e.Exception);
            frm.Show();
            Application.DoEvents();
            return frm;
        }

        [Fact]
        public void AbrirGrupo_MuestraAlumnosParcialesYPonderaciones()
        {
            Escenario.Crear(literales: false);
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                var g = Alumnos(frm);
                Dump(g);
                Console.WriteLine("MSG: " + string.Join("\n", d.Mensajes));
                foreach (DataGridViewRow r in Escenario.Campo<DataGridView>(frm, "GridViewPorcentajes").Rows) Console.WriteLine(r.Cells[0].Value + " = " + r.Cells[1].Value);
                foreach (DataGridViewRow r in Escenario.Campo<DataGridView>(frm, "GridViewPonderaciones").Rows) Console.WriteLine(r.Cells[0].Value + " = " + r.Cells[1].Value);
                Assert.Equal(3, g.Rows.Count);
            }
        }

        [Fact]
        public void TeclearYPublicar()
        {
            Escenario.Crear(literales: false);
            using (var d = new Dialogos())
            using (var frm = Abrir())
            {
                Teclear(frm, 0, "examen_ordinario", "8");
                Teclear(frm, 1, "examen_ordinario", "6.55");
                Teclear(frm, 1, "examen_ordinario", "11");
                Dump(Alumnos(frm));
                Fechas(frm, DateTime.Today, DateTime.Today);
                Escenario.Llamar(frm, "btnCapturar_Click", null, EventArgs.Empty);
                Console.WriteLine("MSG: " + string.Join("\n", d.Mensajes));
                foreach (var t in new[] { "Kardex", "Kardex_PagosPendientes", "AlumnosParciales", "AlumnosParciales_PagosPendientes" })
                {
                    Console.WriteLine("== " + t);
                    foreach (DataRow r in Bd.Consultar("SELECT * FROM dbo." + t + " WHERE clave_tipo_examen <> 8").Rows)
                        Console.WriteLine(string.Join(" | ", r.ItemArray));
                }
            }
        }

        internal static void Dump(DataGridView g)
        {
            Console.WriteLine(string.Join(",", g.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.Name)));
            foreach (DataGridViewRow r in g.Rows)
                Console.WriteLine(string.Join(" | ", g.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => r.Cells[c.Index].Value)));
        }
    }
}
