using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    public class CapturaOrdinarioTests
    {
        [Fact]
        public void AbrirGrupo_MuestraAlumnosParcialesYPonderaciones()
        {
            Escenario.Crear();
            using (var d = new Dialogos())
            using (var frm = Escenario.FormOrdinario())
            {
                Application.ThreadException += (s, e) => Console.WriteLine("EXC " + e.Exception);
                frm.Show();
                Application.DoEvents();
                var grid = Escenario.Campo<DataGridView>(frm, "GridViewAlumnos");
                Assert.Equal(3, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
                Console.WriteLine(string.Join(",", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name + (c.Visible ? "" : "(h)"))));
                foreach (DataGridViewRow r in grid.Rows)
                    Console.WriteLine(string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value)));
                Console.WriteLine("MSG: " + string.Join("\n", d.Mensajes));
            }
        }
    }
}
