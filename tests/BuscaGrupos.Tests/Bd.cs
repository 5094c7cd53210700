/*
 * Gives the tests one way to reach the test database: each helper opens its own connection to the
 * fixed address, binds the given name/value pairs as parameters and runs one statement, while
 * Limpiar empties every listed table so each test starts from nothing. The culture is pinned to
 * es-MX, and the assembly attribute makes xUnit run tests one at a time, since they all share the
 * same tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuscaGrupos.Tests
{
    /// <summary>Acceso a la base de pruebas (el reemplazo de SQL Server que arranca .ci/run).</summary>
    public static class Bd
    {
        /// <summary>
        /// Pooling=false makes every helper call open and close a real connection, so no session
        /// state carries from one call to the next.
        /// </summary>
        public const string Cadena = "Data Source=127.0.0.1,14330;Initial Catalog=BuscaGrupos;User ID=sa;Password=local;Encrypt=false;Pooling=false";

        /// <summary>
        /// Limpiar deletes from exactly these tables, in this order; a table left out keeps its
        /// rows between tests.
        /// </summary>
        private static readonly string[] Tablas =
        {
            "Facultad", "Materias", "Profesores", "Aulas", "ProfesoresMateriasHorario", "MateriasxPlanEstudio",
            "MateriasPonderaciones", "MateriasDetalleLaboratorio", "TiposEvaluacionOrdinario", "MateriasDetalleEvaluacionOrdinario",
            "CalendarioProcesos", "Alumnos", "AlumnosCarreras", "Aspirantes", "AlumnosPagos", "AlumnosInscripciones",
            "AlumnosExamenes", "AlumnosParciales", "AlumnosParciales_PagosPendientes", "Kardex", "Kardex_PagosPendientes",
        };

        static Bd()
        {
            var cultura = new CultureInfo("es-MX");
            CultureInfo.DefaultThreadCurrentCulture = cultura;
            CultureInfo.DefaultThreadCurrentUICulture = cultura;
        }

        /// <summary>Deja todas las tablas vacías y la cultura del hilo en es-MX.</summary>
        public static void Limpiar()
        {
            // Set on the running thread too, since the static constructor only changes the
            // defaults.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            foreach (string t in Tablas) Ejecutar("DELETE FROM dbo." + t);
        }

        public static int Ejecutar(string sql, params (string nombre, object valor)[] parametros)
        {
            using (var cn = new SqlConnection(Cadena))
            using (var cmd = Comando(cn, sql, parametros))
                return cmd.ExecuteNonQuery();
        }

        public static DataTable Consultar(string sql, params (string nombre, object valor)[] parametros)
        {
            var dt = new DataTable();
            using (var cn = new SqlConnection(Cadena))
            using (var cmd = Comando(cn, sql, parametros))
                new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        public static object Escalar(string sql, params (string nombre, object valor)[] parametros)
        {
            using (var cn = new SqlConnection(Cadena))
            using (var cmd = Comando(cn, sql, parametros))
                return cmd.ExecuteScalar();
        }

        /// <summary>INSERT de una fila con sus valores como parámetros.</summary>
        public static void Insertar(string tabla, object fila)
        {
            // Each property of the anonymous object names both a column and a parameter: new { a =
            // 1, b = (string)null } gives INSERT INTO dbo.T (a, b) VALUES (@a, @b), with b sent as
            // DBNull.
            var props = fila.GetType().GetProperties();
            string sql = "INSERT INTO dbo." + tabla + " (" + string.Join(", ", props.Select(p => p.Name)) + ") VALUES ("
                         + string.Join(", ", props.Select(p => "@" + p.Name)) + ")";
            Ejecutar(sql, props.Select(p => (p.Name, p.GetValue(fila) ?? DBNull.Value)).ToArray());
        }

        private static SqlCommand Comando(SqlConnection cn, string sql, (string nombre, object valor)[] parametros)
        {
            // The connection is opened before the command exists; the callers' using blocks
            // dispose both.
            cn.Open();
            var cmd = new SqlCommand(sql, cn);
            foreach (var (n, v) in parametros) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
            return cmd;
        }
    }
}
