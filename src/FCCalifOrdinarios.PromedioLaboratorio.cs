/*
 * Computes a student's laboratory average from the rows returned by ObtenerDetallesLaboratorio,
 * summing class and absence counts along the way, and counts the student's enrolled laboratories
 * with a SQL query. If no row has Automatica equal to 0, the average method averages every grade
 * it can decode; otherwise it groups rows by laboratory name, checks for duplicates and that the
 * weights total 100, and returns a weighted sum. Both paths truncate to one decimal. Problems are
 * appended to the caller's errores builder and signalled by returning -1 (no data or no valid
 * grades) or -99 (duplicates, wrong weight total, any exception). The count query reads the form
 * fields claveMateria, claveCicloEscolar, Periodo and clavePlan, and runs on the caller's open
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        // Obtiene el promedio del laboratorio y los totales de clases y faltas
        private decimal ObtenerPromedioLaboratorio(SqlConnection cn, string claveUnica, out int totalClases, out int totalFaltas, StringBuilder errores)
        {
            // Out parameters must be assigned before any return, including the early -1 and the
            // catch path, so they start at zero.
            totalClases = 0;
            totalFaltas = 0;

            try
            {
                // Obtenemos los datos del laboratorio del alumno
                var datosLaboratorio = ObtenerDetallesLaboratorio(cn, claveUnica);

                // No rows yields -1 with nothing appended to errores, unlike the other -1 path,
                // and both totals stay 0.
                if (datosLaboratorio.Rows.Count == 0) return -1;

                // Sumamos valores correctamente (si es NULL, convertir a 0)
                foreach (DataRow row in datosLaboratorio.Rows)
                {
                    // NULL counts are skipped rather than converted, so a row with NULL classes
                    // still adds its absences.
                    if (row["NumeroClases"] != DBNull.Value)
                        totalClases += Convert.ToInt32(row["NumeroClases"]);

                    if (row["NumeroFaltas"] != DBNull.Value)
                        totalFaltas += Convert.ToInt32(row["NumeroFaltas"]);
                }
                // 1. Conteo de SD
                int sdCount = datosLaboratorio.Rows
                .Cast<DataRow>()
                .Count(r => (r["Calificacion"] ?? "")
                                    .ToString().Trim().ToUpper() == "SD");
                // Two or more SD grades only log a warning; the calculation goes on and SD still
                // counts as 0.
                if (sdCount >= 2)
                {
                    errores.AppendLine(
                        $"⚠️ {claveUnica}: Tiene 2 o más SD en laboratorio.");
                }
                // Despite the name, esAutomatica is true when at least one row has Automatica
                // equal to 0, and that selects the weighted path below. A NULL Automatica throws
                // here and ends in the catch with -99.
                bool esAutomatica = datosLaboratorio.Rows
                .Cast<DataRow>()
                .Any(r => Convert.ToInt32(r["Automatica"]) == 0);

                if (!esAutomatica)
                {
                    // lógica antigua: promedio de todas las filas válidas
                    var vals = new List<decimal>();
                    foreach (DataRow row in datosLaboratorio.Rows)
                    {
                        string raw = (row["Calificacion"] ?? "")
                                          .ToString().Trim().ToUpper();
                        // Empty grades are left out entirely, so they do not lower the average;
                        // unparseable text is skipped the same way.
                        if (string.IsNullOrEmpty(raw)) continue;
                        decimal val;
                        // SD and NP count as 0 and AC as 10; anything else must parse as an
                        // invariant-culture number.
                        if (raw == "SD" || raw == "NP") val = 0m;
                        else if (raw == "AC") val = 10m;
                        else if (!decimal.TryParse(raw,
                                      System.Globalization.NumberStyles.Any,
                                      System.Globalization.CultureInfo.InvariantCulture,
                                      out val))
                            continue;
                        vals.Add(val);
                    }
                    if (vals.Count == 0)
                    {
                        errores.AppendLine(
                            $"⚠️ {claveUnica}: No tiene calificaciones válidas.");
                        return -1m;
                    }
                    // Example: grades 8, 9 and SD average 5.666..., times 10 is 56.66, truncated
                    // to 56, divided by 10 gives 5.6, so the value is cut down, not rounded.
                    return Math.Truncate(vals.Average() * 10) / 10m;
                }

                // -- lógica nueva: hay filas con Automatica = 0 --
                // 1) Agrupar por nombre de laboratorio y comprobar repetidos (excepto si la primera ponderación == 0)
                var gruposPorNombre = datosLaboratorio.Rows
                    .Cast<DataRow>()
                    .GroupBy(r => r["Laboratorio"].ToString(), StringComparer.OrdinalIgnoreCase);

                // A laboratory name may appear more than once only if the weight on its first row
                // is 0 or less; otherwise the result is -99.
                foreach (var g in gruposPorNombre)
                {
                    var muestra = g.First();
                    decimal pond = Convert.ToDecimal(muestra["Ponderacion"]);
                    if (pond > 0m && g.Count() > 1)
                    {
                        errores.AppendLine(
                            $"⚠️ {claveUnica}: laboratorio '{g.Key}' repetido con ponderación {pond}%.");
                        return -99m;
                    }
                }

                // 2) Suma de ponderaciones debe ser 100%
                decimal totalPond = gruposPorNombre.Sum(g => Convert.ToDecimal(g.First()["Ponderacion"]));
                // Only the first row of each name group adds its weight. Example: weights 60 and
                // 40 pass, while 60 and 30 total 90 and return -99.
                if (totalPond != 100m)
                {
                    errores.AppendLine(
                        $"⚠️ {claveUnica}: la suma de ponderaciones es {totalPond}% (debe ser 100%).");
                    return -99m;
                }

                // Si llega aquí, CALIFICAR NORMALMENTE. EL ALUMNO NO TIENE LABORATORIO REPETIDO, Y LA SUMA DE LAS PONDERACIONES ES 100
                // 3) Calcular período con los laboratorios seleccionados
                decimal resultado = 0m;

                // Only the first row per laboratory is graded, matching the weights checked above.
                foreach (var g in gruposPorNombre)
                {
                    DataRow row = g.First();

                    // extraemos calificación y ponderación
                    string raw = (row["Calificacion"] ?? "").ToString().Trim().ToUpper();
                    decimal val;

                    // decodificamos como antes
                    if (raw == "SD" || raw == "NP") val = 0m;
                    else if (raw == "AC") val = 10m;
                    else if (!decimal.TryParse(raw,
                                  System.Globalization.NumberStyles.Any,
                                  System.Globalization.CultureInfo.InvariantCulture,
                                  out val))
                        continue; // saltamos si no es válido

                    // A grade that fails to parse is skipped along with its weight, so it adds 0
                    // even though the weights total 100. Example: 8 at 60% plus AC at 40% gives
                    // 4.8 + 4.0 = 8.8.
                    decimal peso = Convert.ToDecimal(row["Ponderacion"]) / 100m;
                    resultado += val * peso;
                }
                return Math.Truncate(resultado * 10) / 10m;

            }
            catch (Exception ex)
            {
                // Any failure, such as a missing column or a Ponderacion that cannot be converted,
                // is logged with its message; by then the totals may hold partial sums.
                errores.AppendLine($"❌ Error en {claveUnica}: {ex.Message}");
                return -99m;
            }
        }



        // Obtiene el total de laboratorios del alumno
        private int ObtenerTotalLaboratorios(SqlConnection cn, string claveUnica)
        {
            // The query takes the student's career from the first matching enrollment in the
            // subject, lists the distinct laboratory keys defined for that subject, career and
            // plan, and counts the student's enrollments in the same cycle, period and plan whose
            // subject is one of those keys. With no such enrollment the career subquery yields
            // NULL and the count is 0.
            using (SqlCommand cmd = new SqlCommand(@"
                        DECLARE
                    @Materia    INT         = @MateriaParam,
                    @ClaveUnica VARCHAR(10) = @ClaveUnicaParam,
                    @Ciclo      VARCHAR(10) = @CicloParam,
                    @Periodo    VARCHAR(10) = @PeriodoParam,
                    @Plan       INT         = @PlanParam;

                WITH Labs AS (
                    SELECT DISTINCT mdl.clave_laboratorio
                    FROM dbo.MateriasDetalleLaboratorio mdl
                    WHERE mdl.clave_materia       = @Materia
                      AND mdl.clave_carrera       = (
                            SELECT TOP 1 ai.cve_carrera
                            FROM dbo.AlumnosInscripciones ai
                            WHERE ai.clave_unica         = @ClaveUnica
                              AND ai.clave_materia       = @Materia
                              AND ai.cve_plan_estudios   = @Plan
                              AND ai.periodo             = @Periodo
                              AND ai.clave_ciclo_escolar = @Ciclo )
                      AND mdl.clave_plan_estudios = @Plan
                ),

                StudentLabs AS (
                    SELECT ai.clave_materia
                    FROM dbo.AlumnosInscripciones ai
                    WHERE ai.clave_unica         = @ClaveUnica
                      AND ai.periodo             = @Periodo
                      AND ai.clave_ciclo_escolar = @Ciclo
                      AND ai.cve_plan_estudios   = @Plan
                      AND ai.clave_materia IN (SELECT clave_laboratorio FROM Labs)
                )

                SELECT COUNT(*) AS TotalLaboratorios
                FROM StudentLabs;", cn))
            {
                // Convert.ToInt32 throws here, before the query runs, if claveMateria or clavePlan
                // is not numeric.
                cmd.Parameters.AddWithValue("@MateriaParam", Convert.ToInt32(claveMateria));
                cmd.Parameters.AddWithValue("@ClaveUnicaParam", claveUnica);
                cmd.Parameters.AddWithValue("@CicloParam", claveCicloEscolar);
                cmd.Parameters.AddWithValue("@PeriodoParam", Periodo);
                cmd.Parameters.AddWithValue("@PlanParam", Convert.ToInt32(clavePlan));


                // COUNT(*) always returns one row, so ExecuteScalar yields a number; repeated
                // enrollments in the same laboratory are counted separately.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
