using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BuscaGrupos.Tests
{
    /// <summary>La ventana principal con los grupos del escenario buscados, y los PDF que deja.</summary>
    public static class Ventana
    {
        public static FrmBuscaGrupos Abrir()
        {
            var frm = new FrmBuscaGrupos(Bd.Cadena);
            frm.Show();
            Application.DoEvents();
            Control("txtCiclo", frm).Text = Escenario.Ciclo;
            ((ComboBox)Control("cmbPeriodo", frm)).SelectedItem = Escenario.Periodo;
            Boton(frm, "Buscar grupos");
            return frm;
        }

        /// <summary>
        /// Como el usuario: selecciona el grupo en la ventana principal y pulsa el botón que abre el
        /// formulario T; ya cargado (sin otra ventana sobre él), le aplica la acción y lo cierra.
        /// Devuelve los mensajes que se mostraron.
        /// </summary>
        public static System.Collections.Generic.List<string> Capturar<T>(string boton, Action<T> accion) where T : Form
        {
            Exception error = null;
            bool hecho = false;
            using (var d = new Dialogos(contestar: f =>
            {
                if (!(f is T t) || hecho || Application.OpenForms[Application.OpenForms.Count - 1] != f) return false;
                hecho = true;
                // Fuera del Tick, para que el Timer conteste los mensajes que la acción muestre.
                f.BeginInvoke((Action)(() =>
                {
                    Application.DoEvents(); // ya pintado, como lo ve el usuario
                    try { accion(t); } catch (Exception e) { error = e; }
                    f.Close();
                }));
                return true;
            }))
            {
                using (var frm = Abrir())
                {
                    Seleccionar(frm, 0);
                    Boton(frm, boton);
                }
                if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                Assert.True(hecho, boton + " no abrió " + typeof(T).Name);
                return d.Mensajes;
            }
        }

        public static Control Control(string nombre, Form frm) => frm.Controls.Find(nombre, true)[0];

        public static DataGridView Grupos(Form frm) => (DataGridView)Control("dgvGrupos", frm);

        /// <summary>Selecciona las filas dadas de la lista de grupos (ninguna si no se dan).</summary>
        public static void Seleccionar(Form frm, params int[] filas)
        {
            var g = Grupos(frm);
            g.ClearSelection();
            foreach (int f in filas) g.Rows[f].Selected = true;
        }

        public static void Boton(Form frm, string texto)
        {
            frm.Controls.OfType<Button>().First(b => b.Text == texto).PerformClick();
            Application.DoEvents();
        }

        /// <summary>Borra los PDF que dejaron pruebas anteriores.</summary>
        public static void BorrarPdfs()
        {
            foreach (string d in Directory.GetDirectories(Path.GetTempPath(), "BuscaGrupos_*")) Directory.Delete(d, true);
        }

        /// <summary>Texto del PDF final que dejó la impresión (pdftotext), o null si no hay.</summary>
        public static string TextoPdf() => Poppler("pdftotext", "-enc UTF-8 -layout", " -");

        /// <summary>El texto del PDF en un renglón, con los espacios y saltos de línea reducidos a uno.</summary>
        public static string TextoPdfPlano() => System.Text.RegularExpressions.Regex.Replace(TextoPdf() ?? "", @"\s+", " ");

        /// <summary>Cuántas imágenes distintas (objetos) dibuja el PDF final (pdfimages -list).</summary>
        public static int ImagenesPdf() => Poppler("pdfimages", "-list", "").Split('\n')
            .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length > 10 && c[2] == "image")
            .Select(c => c[10]).Distinct().Count();

        private static string Poppler(string programa, string opcion, string salida)
        {
            string pdf = Directory.GetDirectories(Path.GetTempPath(), "BuscaGrupos_*")
                .SelectMany(d => Directory.GetFiles(d, "Reporte_*.pdf")).OrderBy(File.GetLastWriteTime).LastOrDefault();
            if (pdf == null) return null;
            var p = Process.Start(new ProcessStartInfo(programa, opcion + " \"" + pdf + "\"" + salida) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 });
            string texto = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return texto;
        }
    }
}
