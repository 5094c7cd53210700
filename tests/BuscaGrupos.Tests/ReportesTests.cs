using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    public class ReportesTests
    {
        [Fact]
        public void ListaDeParcial_ImprimeAlumnosConSuCalificacion()
        {
            Escenario.Crear();
            Ventana.BorrarPdfs();
            using (var d = new Dialogos())
            using (var frm = Ventana.Abrir(d))
            {
                Ventana.Seleccionar(frm, 0);
                Ventana.Boton(frm, "Lista de parcial");
                string texto = Ventana.TextoPdf();
                Console.WriteLine(texto);
                Console.WriteLine(string.Join("\n", d.Mensajes));
                Assert.Contains("ALVAREZ BETA ANA", texto);
            }
        }
    }
}
