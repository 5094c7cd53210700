/*
 * Starts the program: fixes the es-MX culture for this thread and for later ones, reads the
 * BuscaGrupos connection string and runs the group window with it until that window closes.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace BuscaGrupos
{
    static class Program
    {
        /// <summary>
        /// Inicio: cultura es-MX (fechas dd/MM/yyyy y punto decimal) y la ventana de grupos.
        /// </summary>
        [STAThread]
        static void Main()
        {
            CultureInfo cultura = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentCulture = cultura;
            Thread.CurrentThread.CurrentUICulture = cultura;
            // These defaults make threads started later use es-MX too, not only this one.
            CultureInfo.DefaultThreadCurrentCulture = cultura;
            CultureInfo.DefaultThreadCurrentUICulture = cultura;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // If the configuration file has no BuscaGrupos entry, this line throws before any
            // window opens.
            string cadenaConexion = ConfigurationManager.ConnectionStrings["BuscaGrupos"].ConnectionString;
            Application.Run(new FrmBuscaGrupos(cadenaConexion));
        }
    }
}
