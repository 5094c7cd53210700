using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    public class CapturaExtraTituloTests
    {
        private static DataGridView Alumnos(Form frm) => Escenario.Campo<DataGridView>(frm, "GridViewAlumnos");

        private static FCExtraTitulo Abrir(int tipo)
        {
            var frm = Escenario.FormExtraTitulo(tipo);
            Application.ThreadException += (s, e) => Console.WriteLine("EXC " + e.Exception);
            frm.Show();
            Application.DoEvents();
            return frm;
        }

        [Fact]
        public void Extraordinario()
        {
            Escenario.Crear();
            Escenario.Kardex(100001, 1, "08.4", 1, "A");
            Escenario.Kardex(100002, 1, "05.0", 2, "R");
            Escenario.Kardex(100003, 1, "SD", 3, "R", tabla: "Kardex_PagosPendientes");
            using (var d = new Dialogos())
            using (var frm = Abrir(2))
            {
                var g = Alumnos(frm);
                CapturaOrdinarioTests.Dump(g);
                Console.WriteLine("MSG: " + string.Join("\n", d.Mensajes));
                g.Rows[0].Cells[g.Columns.Cast<DataGridViewColumn>().First(c => c.Visible && !c.ReadOnly).Index].Value = "7";
                Escenario.Llamar(frm, "GridViewAlumnos_CellEndEdit", g, new DataGridViewCellEventArgs(g.Columns.Cast<DataGridViewColumn>().First(c => c.Visible && !c.ReadOnly).Index, 0));
                CapturaOrdinarioTests.Dump(g);
                Escenario.Campo<DateTimePicker>(frm, "dtFechaAplicacion").Value = DateTime.Today;
                Escenario.Campo<DateTimePicker>(frm, "dtPFechaEntrega").Value = DateTime.Today;
                Escenario.Llamar(frm, "btnCapturar_Click", null, EventArgs.Empty);
                Console.WriteLine("MSG: " + string.Join("\n", d.Mensajes));
                foreach (DataRow r in Bd.Consultar("SELECT clave_unica, clave_tipo_examen, calificacion, estado_materia, id_modalidad_sd FROM dbo.Kardex").Rows)
                    Console.WriteLine(string.Join(" | ", r.ItemArray));
            }
        }
    }
}
