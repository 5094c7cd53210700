/*
 * Loads the roster and grades for one subject group into GridViewAlumnos, then decides row by row
 * which grade cells are editable and which receive SD. CargaGridAlumnos first builds the grid
 * columns. On one connection it then reads the enrolled students, the header dates and class
 * count, the evaluation percentages, and a generated query that pivots every grade row per student
 * into columns and derives a registration code. cargaDatosAlumnos merges these tables into the
 * grid. The rows are then post-processed from manually captured averages or, for esTP, from
 * laboratory results, and cells are enabled or cleared by completeness and by reg_adm_par. Form
 * fields such as claveMateria, Periodo, capProm and esTP must be set before the call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs in a fixed order: grid columns first, database reads next, row post-processing
        /// last. The later loops read cells such as promedio_parciales and reg_adm_par, which only
        /// hold data once cargaDatosAlumnos has filled the bound table.
        /// </summary>
        private void CargaGridAlumnos()
        {
            // Holds the enrolled-student list with its payment flag. The first query fills it, and
            // it is passed to cargaDatosAlumnos together with the grade table.
            DataTable dtInscritos = new DataTable();

            // The column set is built from parcialesxMateria, so the number of partial columns in
            // the grid follows that field and not numParciales, which is read from the database
            // later.
            DataTable tablaAlumnos = CreaColumnasxCodigo(parcialesxMateria);

            // Binding happens before any data arrives, so tablaAlumnos is the same DataTable that
            // the TP branch later gets back through GridViewAlumnos.DataSource. Columns and values
            // written to it there appear in the grid.
            GridViewAlumnos.DataSource = tablaAlumnos;


            // Column preparation comes after binding, once the DataGridView has generated its
            // columns from the table.
            PreparaColumnasGridView(GridViewAlumnos, parcialesxMateria); 

            // All reads in this block share one connection. Each reader must be closed before the
            // next command runs on it, because a plain SqlConnection allows one open reader at a
            // time.
            using (SqlConnection conexion = new SqlConnection(cadenaConexion))
            {
                conexion.Open();

                // Returns one row per enrolled student with the name built as paternal, maternal,
                // first. pagos_al_corriente is 1 when the matching AlumnosPagos row has either the
                // up-to-date flag or the extension flag set. The LEFT JOIN keeps students with no
                // payment row, and ISNULL turns that case into 0. DISTINCT drops identical rows
                // that arise when the join matches more than one payment row with the same result.
                string qryInscritos = @"
                       SELECT DISTINCT ai.clave_unica, ISNULL(a.apellido_paterno, '') + ' ' + ISNULL(a.apellido_materno, '') + ' ' + ISNULL(a.nombre, '') AS nombre_completo,
                                CASE 
                                    WHEN ISNULL(ap.pagos_al_corriente, 0) = 1 THEN 1
                                    WHEN ISNULL(ap.prorroga_pago, 0) = 1 THEN 1
                                    ELSE 0
                                END AS pagos_al_corriente
                        FROM dbo.AlumnosInscripciones ai
                        INNER JOIN dbo.Alumnos a 
                            ON ai.clave_unica = a.clave_unica
                        LEFT JOIN dbo.AlumnosPagos ap 
                            ON ai.clave_ciclo_escolar = ap.ciclo_escolar 
                           AND ai.clave_unica = ap.clave_unica
                           AND (ap.clave_pago = 2 OR ap.clave_pago = 10)
                        WHERE ai.periodo = @ClavePeriodo 
                          AND ai.clave_materia = @ClaveMateria 
                          AND ai.clave_grupo = @ClaveGrupo 
                          AND ai.clave_ciclo_escolar = @ClaveCicloEscolar
                        ORDER BY nombre_completo";

                // The four filters go in as parameters. AddWithValue infers each SQL type from the
                // .NET type of the field it is given.
                SqlCommand cmdInscritos = new SqlCommand(qryInscritos, conexion);
                cmdInscritos.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                cmdInscritos.Parameters.AddWithValue("@ClaveCicloEscolar", claveCicloEscolar);
                cmdInscritos.Parameters.AddWithValue("@ClaveGrupo", claveGrupo);
                cmdInscritos.Parameters.AddWithValue("@ClavePeriodo", Periodo);

                // The connection is already open, so Fill uses it as it is and leaves it open for
                // the commands that follow.
                SqlDataAdapter daInscritos = new SqlDataAdapter(cmdInscritos);
                daInscritos.Fill(dtInscritos);

                // Reads the group's header data from rows with exam type 9 in either the regular
                // or the pending-payments grade table. TOP 1 has no ORDER BY, so when several rows
                // match, the server decides which one supplies the dates and class count.
                string qryParciales = @"
                SELECT TOP 1 fecha_aplicacion_examen AS FechaAplicacion, fecha_entrega_calificaciones AS FechaEntrega, numero_clases AS NumeroClases
                FROM (
                SELECT fecha_aplicacion_examen, fecha_entrega_calificaciones, numero_clases
                FROM AlumnosParciales
                WHERE clave_materia = @ClaveMateria AND clave_ciclo_escolar = @Ciclo AND periodo = @Periodo AND clave_grupo = @ClaveGrupo AND clave_tipo_examen = 9
                UNION ALL
                SELECT fecha_aplicacion_examen, fecha_entrega_calificaciones, numero_clases
                FROM AlumnosParciales_PagosPendientes
                WHERE clave_materia = @ClaveMateria AND clave_ciclo_escolar = @Ciclo AND periodo = @Periodo AND clave_grupo = @ClaveGrupo AND clave_tipo_examen = 9             
                ) AS Resultados";

                // These parameter names (@Ciclo, @Periodo) differ from the first query's and must
                // match the text of qryParciales.
                SqlCommand cmdParciales = new SqlCommand(qryParciales, conexion);
                cmdParciales.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                cmdParciales.Parameters.AddWithValue("@Ciclo", claveCicloEscolar);
                cmdParciales.Parameters.AddWithValue("@Periodo", Periodo);
                cmdParciales.Parameters.AddWithValue("@ClaveGrupo", claveGrupo);

                // The using block disposes the reader, which frees the connection for
                // ObtenerNumeroParcialesYLiterales below.
                using (SqlDataReader rdr = cmdParciales.ExecuteReader())
                {
                    // Only the first row is read. A null column yields empty text, so one field
                    // can be blank even when the row exists.
                    if (rdr.Read())
                    {
                        // Dates are written into the picker's Text property as yyyy-MM-dd strings.
                        dtFechaAplicacion.Text = rdr["FechaAplicacion"] != DBNull.Value ? Convert.ToDateTime(rdr["FechaAplicacion"]).ToString("yyyy-MM-dd") : "";
                        dtPFechaEntrega.Text = rdr["FechaEntrega"] != DBNull.Value ? Convert.ToDateTime(rdr["FechaEntrega"]).ToString("yyyy-MM-dd") : "";
                        txtBClases.Text = rdr["NumeroClases"] != DBNull.Value ? rdr["NumeroClases"].ToString() : "";
                    }
                    else
                    {
                        // With no header row, a custom format of a single space makes each picker
                        // show blank instead of its current value. txtBClases is left untouched,
                        // so when it is empty the class-count prompt further down fires.
                        dtFechaAplicacion.Format = DateTimePickerFormat.Custom;
                        dtFechaAplicacion.CustomFormat = " ";

                        dtPFechaEntrega.Format = DateTimePickerFormat.Custom;
                        dtPFechaEntrega.CustomFormat = " ";
                    }
                }

                // Sets the form fields numParciales, aceptaLiterales and numExamenes using the
                // open connection. The grade query depends on all three, so this call must run
                // before that query is built.
                ObtenerNumeroParcialesYLiterales(conexion, out numParciales, out aceptaLiterales, out numExamenes);

                // Reads, for the chosen evaluation type, the weight of each ordinary-grade
                // component, whether partial averages are used, and clave_maestra. If no row is
                // found, the load stops after a message and the grid keeps its columns but gets no
                // data.
                string qryBase = @"
            SELECT 
                Porcentaje_examenordinario_en_calificacion_final_ordinaria,
                Porcentaje_promedioparciales_en_calificacion_final_ordinaria,
                Porcentaje_trabajo_final_en_calificacion_final_ordinaria,
                Porcentaje_proyecto_final_en_calificacion_final_ordinaria,
                Porcentaje_Laboratorio_practica_en_calificacion_final_ordinaria,
                utiliza_promedio_parcial,clave_maestra                                 -- 👈 NUEVO
            FROM TiposEvaluacionOrdinario
            WHERE clave_evaluacion_ordinario = @ClaveEvaluacion";

                // clave_evaluacion_ordinario is sent here as its own .NET type; further down it is
                // compared with the string "2" to decide whether the final recalculation pass
                // runs.
                SqlCommand cmd1 = new SqlCommand(qryBase, conexion);
                cmd1.Parameters.AddWithValue("@ClaveEvaluacion", clave_evaluacion_ordinario);
                SqlDataReader reader = cmd1.ExecuteReader();

                // Returning here skips the grade query, the class-count prompt and all row
                // processing below.
                if (!reader.Read())
                {
                    MessageBox.Show("No se encontró la información de evaluación ordinaria.");
                    return;
                }

                // The percentages are kept as strings. They are sent back as SQL parameters below
                // and parsed again to decimals in the TP block and in the recalculation pass.
                PorcentajeExamenOrdinario = reader["Porcentaje_examenordinario_en_calificacion_final_ordinaria"].ToString();
                PorcentajePromParciales = reader["Porcentaje_promedioparciales_en_calificacion_final_ordinaria"].ToString();
                PorcentajeTrabajoFinal = reader["Porcentaje_trabajo_final_en_calificacion_final_ordinaria"].ToString();
                PorcentajeProyectoFinal = reader["Porcentaje_proyecto_final_en_calificacion_final_ordinaria"].ToString();
                PorcentajeLaboratorio = reader["Porcentaje_Laboratorio_practica_en_calificacion_final_ordinaria"].ToString();
                // A null utiliza_promedio_parcial counts as false. UsaPromParc chooses between the
                // UsaPromParc = 1 and UsaPromParc = 0 branches of RegAdmP, and it also enables the
                // EO/EE overwrite in the final pass.
                UsaPromParc = !(reader["utiliza_promedio_parcial"] is DBNull) && Convert.ToBoolean(reader["utiliza_promedio_parcial"]);
                ClaveMaestra = Convert.ToInt32(reader["clave_maestra"].ToString());
                // The reader must be closed before the next command executes on the same
                // connection.
                reader.Close();



                // The grade query is assembled in three pieces: a fixed head, one pivot column per
                // partial, and a fixed tail with the aggregates, joins and GROUP BY.
                StringBuilder sqlBuilder = new StringBuilder();

                // The leading semicolon ends any prior statement so the WITH clause is parsed as a
                // CTE. Inscritos narrows AlumnosInscripciones to this group. Evaluacion turns the
                // five percentage parameters into a single row that is cross-joined later. Num
                // numbers students alphabetically, and PagoPendiente is 1 when any of a student's
                // grade rows came from the pending-payments table.
                sqlBuilder.Append(@";
                 WITH Inscritos AS (
                     SELECT  ai.clave_unica,
                             ai.num_oportunidad,
                             ai.id_tipo_modalidad,
                             ai.activo,
                             ai.generacion,
                             ai.clave_materia_revalidacion_normal,
                             ai.cve_plan_estudios,
                             ai.cve_carrera
                     FROM    AlumnosInscripciones ai
                     WHERE   ai.clave_ciclo_escolar = @CicloEscolar
                       AND   ai.periodo            = @Periodo
                       AND   ai.clave_grupo        = @ClaveGrupo
                       AND   ai.clave_materia      = @ClaveMateria
                      
                 ),
                 Evaluacion AS (
                     SELECT  @PorcentajeExamenOrdinario  AS PorcentajeExamenOrdinario,
                             @PorcentajePromParciales    AS PorcentajePromParciales,
                             @PorcentajeTrabajoFinal     AS PorcentajeTrabajoFinal,
                             @PorcentajeProyectoFinal    AS PorcentajeProyectoFinal,
                             @PorcentajeLaboratorio      AS PorcentajeLaboratorio
                 )
                 SELECT
                     ROW_NUMBER() OVER (ORDER BY a.apellido_paterno, a.apellido_materno, a.nombre) AS Num,
                     i.clave_unica  AS Clave,
                     a.apellido_paterno + ' ' + a.apellido_materno + ' ' + a.nombre AS Nombre,                   
                 MAX(CAST(ap.EsPendiente AS INT)) AS PagoPendiente");

                // Each pass appends a column ParcialN built from exam-type-8 rows whose
                // numero_parcial is N. AC, NA, NP and SD stay as text. Numeric text is cast
                // through FLOAT and back to VARCHAR, so 08 becomes 8 and 7.50 becomes 7.5.
                // Anything else is NULL, and MAX picks the one value per partial. numParciales = 3
                // yields Parcial1 to Parcial3; with 0 the loop adds no columns.
                StringBuilder parcialesCases = new StringBuilder();
                for (int i = 1; i <= numParciales; i++)
                {
                    // AppendFormat replaces every {0} in the template with the loop counter i,
                    // which ties the numero_parcial test and the column alias to the same number.
                    parcialesCases.AppendFormat(@",
                    MAX(
                        CASE 
                            -- 📌 Si la calificación es literal, mantenerla como texto
                            WHEN UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('AC', 'NA', 'NP', 'SD') 
                                 AND ap.numero_parcial = {0}
                                 AND ap.clave_tipo_examen = 8
                            THEN LTRIM(RTRIM(ap.calificacion))

                            -- 📌 Si la calificación es numérica, remover ceros a la izquierda antes de convertirla a FLOAT
                            WHEN ap.numero_parcial = {0}
                                 AND ap.clave_tipo_examen = 8
                                 AND LTRIM(RTRIM(ap.calificacion)) LIKE '[0-9]%' 
                                 AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL 
                            THEN CAST(CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) AS VARCHAR(10))

                            -- 📌 Si no es válida, devolver NULL
                            ELSE NULL
                        END
                    ) AS Parcial{0}", i);
                }
                // The per-partial columns go in after PagoPendiente, so their leading commas
                // continue the select list.
                sqlBuilder.Append(parcialesCases);

                // Pivots the remaining exam types into ExamenOrdinario, TrabajoFinal,
                // ProyectoFinal, LaboratorioPractica and FinalOrdinario. For RegAdmEO and RegAdmFO
                // it maps id_modalidad_sd 1 to 5 onto EO, EE, ET, ER and RM. RegAdmP is a CASE
                // checked from the top: no partials gives NULL. Under manual capture, a missing
                // type-9 row gives NULL, NP or SD gives RM, 6 or more gives EO, 5 or more gives
                // EE, and anything else ET. Otherwise @UsaPromParc and @NumExamenes pick the
                // branch.
                sqlBuilder.Append(@",
                -- Examen ordinario
                MAX(
                    CASE 
                        WHEN ap.clave_tipo_examen = 10
                        THEN LTRIM(RTRIM(ap.calificacion))
                    END
                ) AS ExamenOrdinario,

                MAX(
                    CASE 
                        WHEN ap.clave_tipo_examen = 14
                        THEN LTRIM(RTRIM(ap.calificacion))
                    END
                ) AS TrabajoFinal,

                MAX(
                    CASE 
                        WHEN ap.clave_tipo_examen = 16
                        THEN LTRIM(RTRIM(ap.calificacion))
                    END
                ) AS ProyectoFinal,

                MAX(
                    CASE 
                        WHEN ap.clave_tipo_examen = 15
                        THEN LTRIM(RTRIM(ap.calificacion))
                    END
                ) AS LaboratorioPractica,

                MAX(
                    CASE 
                        WHEN ap.clave_tipo_examen = 1
                        THEN LTRIM(RTRIM(ap.calificacion))
                    END
                ) AS FinalOrdinario,

                /*───────────────────────────────────────
                  RegAdmP   (Registro Adm. de Parcial)
                ───────────────────────────────────────*/
                CASE
                    /* 0) SIN parciales */
                    WHEN @NumParciales = 0 THEN NULL

                    /* 1) CAPTURA MANUAL (tipo-9) */
                    WHEN @CapturaPromParc = 1
                         AND MAX(CASE WHEN ap.clave_tipo_examen = 9 THEN 1 ELSE 0 END) = 0
                    THEN NULL         -- aún no capturan el tipo-9

                    WHEN @CapturaPromParc = 1 THEN
                        CASE
                            WHEN MAX(
                                     CASE
                                         WHEN ap.clave_tipo_examen = 9
                                         THEN UPPER(LTRIM(RTRIM(ap.calificacion)))
                                     END
                                   ) IN ('NP','SD')                        THEN 'RM'
                            WHEN TRY_CAST(
                                     MAX(
                                         CASE
                                             WHEN ap.clave_tipo_examen = 9
                                             THEN LTRIM(RTRIM(ap.calificacion))
                                         END
                                     ) AS FLOAT
                                 ) >= 6                                    THEN 'EO'
                            WHEN TRY_CAST(
                                     MAX(
                                         CASE
                                             WHEN ap.clave_tipo_examen = 9
                                             THEN LTRIM(RTRIM(ap.calificacion))
                                         END
                                     ) AS FLOAT
                                 ) >= 5                                    THEN 'EE'
                            ELSE 'ET'
                        END

                    /* 2) MATERIA con UN SOLO EXAMEN (sin derecho por promedio) */
                    WHEN @UsaPromParc = 0 AND @NumExamenes = 1 THEN

                    CASE
                    ------------------------------------------------------------------
                    -- 2-a) Hay al menos un parcial NP / SD
                    --      → usar el MISMO promedio ponderado que PromParcial
                    --        (NP/SD cuentan como 0 con su ponderación) y con eso
                    --        decidir EE / ET
                    ------------------------------------------------------------------

                    WHEN SUM(
                             CASE
                                 WHEN ap.clave_tipo_examen = 8
                                      AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                 THEN 1
                             END
                           ) > 0
                    THEN
                        CASE
                            WHEN ROUND(
                                     CAST(
                                         SUM(
                                             /* valor numérico: NP/SD = 0 */
                                             CASE
                                                 WHEN ap.clave_tipo_examen = 8
                                                      AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                                 THEN 0
                                                 WHEN ap.clave_tipo_examen = 8
                                                      AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL
                                                 THEN TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT)
                                                 ELSE 0
                                             END
                                             *
                                             /* ponderación, igual que en PromParcial */
                                             CASE
                                                 WHEN ap.clave_tipo_examen = 8
                                                      AND (COALESCE(mp.automatica,0) = 1
                                                           OR mp.clave_materia IS NULL)
                                                 THEN 1.0 / NULLIF(@NumParciales,0)
                                                 WHEN ap.clave_tipo_examen = 8
                                                 THEN COALESCE(mp.ponderacion,0) / 100.0
                                                 ELSE 0
                                             END
                                         ) AS DECIMAL(8,3)
                                     )
                                     ,1,1
                                 ) >= 5.0
                            THEN 'EE'
                            ELSE 'ET'
                        END

                    ------------------------------------------------------------------
                    -- 2-b) No hay NP/SD:
                    --      • Si TODOS los parciales están capturados → EO
                    --      • Si falta alguno → SD
                    ------------------------------------------------------------------
                    ELSE
                        CASE
                            WHEN COUNT(DISTINCT
                                       CASE
                                           WHEN ap.clave_tipo_examen = 8
                                                AND ap.calificacion IS NOT NULL
                                                AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                           THEN ap.numero_parcial
                                       END
                                     ) = @NumParciales
                            THEN 'EO'
                            ELSE 'SD'
                        END
                    END                                                                                                            

                    /* 3) UsaPromParc = 1  (derecho por promedio) */
                    WHEN @UsaPromParc = 1 THEN
                        CASE
                            /* ───────── 3-a-1) 100 % NP/SD ⇒ RM ───────── */
                            WHEN SUM(
                                     CASE 
                                       WHEN ap.clave_tipo_examen = 8
                                            AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                       THEN 1 
                                     END
                                   ) 
                                 = COUNT(
                                     CASE 
                                       WHEN ap.clave_tipo_examen = 8 
                                       THEN 1 
                                     END
                                   )
                                 AND COUNT(
                                       CASE 
                                         WHEN ap.clave_tipo_examen = 8 
                                         THEN 1 
                                       END
                                     ) > 0
                            THEN 'RM'

                            /* ───────── 3-a)  ≥ 66 % de NP/SD  →  RM ───────── */
                            WHEN ( 100.0 *
                                   SUM(
                                       CASE
                                           WHEN ap.clave_tipo_examen = 8
                                                AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                           THEN 1
                                       END
                                   )
                                   /
                                   NULLIF(
                                       COUNT(
                                           CASE
                                               WHEN ap.clave_tipo_examen = 8
                                               THEN 1
                                           END
                                       ),0
                                   )
                                 ) >= 66
                            THEN 'ER'

                            /* ───────── 3-b)  (<66 %  y  HAY NP/SD) ───────── */
                            WHEN SUM(
                                     CASE
                                         WHEN ap.clave_tipo_examen = 8
                                              AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                         THEN 1
                                     END
                                   ) > 0
                            THEN
                                CASE
                                    /* ► promedio TRUNCADO (ROUND … ,1,1) */
                                    WHEN ROUND(
                                             SUM(
                                                 CASE
                                                     WHEN ap.clave_tipo_examen = 8
                                                          AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL
                                                     THEN TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT)
                                                     ELSE 0
                                                 END
                                                 *
                                                 CASE
                                                     WHEN COALESCE(mp.automatica,0)=1 OR mp.clave_materia IS NULL
                                                     THEN 1.0/NULLIF(@NumParciales,0)
                                                     ELSE COALESCE(mp.ponderacion,0)/100.0
                                                 END
                                             ),1,1
                                         )  >= 5                            THEN 'EE'
                                    ELSE 'ET'
                                END

                            /* ───────── 3-c)  (0 NP/SD)  ───────── */
                            ELSE
                                CASE
                                    /* ► EO:  promedio ≥ 6.0 (TRUNCADO) */
                                    WHEN ROUND(
                                             SUM(
                                                 CASE
                                                     WHEN ap.clave_tipo_examen = 8
                                                          AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL
                                                     THEN TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT)
                                                     ELSE 0
                                                 END
                                                 *
                                                 CASE
                                                     WHEN COALESCE(mp.automatica,0)=1 OR mp.clave_materia IS NULL
                                                     THEN 1.0/NULLIF(@NumParciales,0)
                                                     ELSE COALESCE(mp.ponderacion,0)/100.0
                                                 END
                                             ),1,1
                                         )  >= 6                            THEN 'EO'

                                    /* ► EE:  5.0 ≤ promedio < 6.0  */
                                    WHEN ROUND(
                                             SUM(
                                                 CASE
                                                     WHEN ap.clave_tipo_examen = 8
                                                          AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL
                                                     THEN TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT)
                                                     ELSE 0
                                                 END
                                                 *
                                                 CASE
                                                     WHEN COALESCE(mp.automatica,0)=1 OR mp.clave_materia IS NULL
                                                     THEN 1.0/NULLIF(@NumParciales,0)
                                                     ELSE COALESCE(mp.ponderacion,0)/100.0
                                                 END
                                             ),1,1
                                         )  >= 5                            THEN 'EE'

                                    /* ► resto  (<5.0) → ET */
                                    ELSE 'ET'
                                END
                        END

                    /* 4) UsaPromParc = 0  (varios exámenes) */
                    WHEN @UsaPromParc = 0 THEN               
                        CASE

                              /* =========================================================
                               4-a) 100% NP/SD => RM
                               ========================================================= */
                            WHEN 
                                SUM(
                                    CASE 
                                        WHEN ap.clave_tipo_examen = 8
                                             AND ap.calificacion IS NOT NULL
                                             AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                             AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                        THEN 1 
                                    END
                                )
                                =
                                COUNT(
                                    DISTINCT CASE 
                                        WHEN ap.clave_tipo_examen = 8
                                             AND ap.calificacion IS NOT NULL
                                             AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                        THEN ap.numero_parcial
                                    END
                                )
                                AND COUNT(
                                    DISTINCT CASE 
                                        WHEN ap.clave_tipo_examen = 8
                                             AND ap.calificacion IS NOT NULL
                                             AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                        THEN ap.numero_parcial
                                    END
                                ) > 0
                            THEN 'RM'

                            /* =========================================================
                               4-b) 66% - 99% NP/SD => ER
                               ========================================================= */
                            WHEN (
                                    100.0 *
                                    SUM(
                                        CASE
                                            WHEN ap.clave_tipo_examen = 8
                                                 AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                            THEN 1
                                            ELSE 0
                                        END
                                    )
                                    /
                                    NULLIF(
                                        COUNT(
                                            DISTINCT CASE
                                                WHEN ap.clave_tipo_examen = 8
                                                     AND ap.calificacion IS NOT NULL
                                                     AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                                THEN ap.numero_parcial
                                            END
                                        ),
                                        0
                                    )
                                 ) >= 34
                            THEN 'ER'

                            /* =========================================================
                               4-c) Hay algunos NP/SD => EE / ET
                               ========================================================= */
                            WHEN SUM(
                                     CASE
                                         WHEN ap.clave_tipo_examen = 8
                                              AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                         THEN 1
                                     END
                                   ) > 0
                            THEN
                                CASE
                                    WHEN ROUND(
                                             CAST(
                                                 SUM(
                                                     CASE
                                                         WHEN ap.clave_tipo_examen = 8
                                                              AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                                         THEN 0
                                                         WHEN ap.clave_tipo_examen = 8
                                                              AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL
                                                         THEN TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT)
                                                         ELSE 0
                                                     END
                                                     *
                                                     CASE
                                                         WHEN ap.clave_tipo_examen = 8
                                                              AND (COALESCE(mp.automatica,0) = 1
                                                                   OR mp.clave_materia IS NULL)
                                                         THEN 1.0 / NULLIF(@NumParciales,0)
                                                         WHEN ap.clave_tipo_examen = 8
                                                         THEN COALESCE(mp.ponderacion,0) / 100.0
                                                         ELSE 0
                                                     END
                                                 ) AS DECIMAL(8,3)
                                             )
                                             ,1,1
                                         ) >= 5.0
                                    THEN 'EE'
                                    ELSE 'ET'
                                END

                            /* =========================================================
                               4-d) Sin NP/SD
                               ========================================================= */
                            ELSE
                                CASE
                                    WHEN COUNT(DISTINCT
                                               CASE
                                                   WHEN ap.clave_tipo_examen = 8
                                                        AND ap.calificacion IS NOT NULL
                                                        AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                                   THEN ap.numero_parcial
                                               END
                                             ) = @NumParciales
                                    THEN 'EO'
                                    ELSE 'SD'
                                END
                        END




                   /*     ------------------------------------------------------------------
                        -- 4-a) Hay al menos un parcial NP / SD
                        --      → mismo promedio ponderado que PromParcial para EE / ET
                        ------------------------------------------------------------------
                        
                                  /* ✅ NUEVO: TODOS NP/SD ⇒ RM */
                                WHEN 
                                    SUM(
                                        CASE 
                                            WHEN ap.clave_tipo_examen = 8
                                                 AND ap.calificacion IS NOT NULL
                                                 AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                                 AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                            THEN 1 
                                        END
                                    )
                                    =
                                    COUNT(
                                        DISTINCT CASE 
                                            WHEN ap.clave_tipo_examen = 8
                                                 AND ap.calificacion IS NOT NULL
                                                 AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                            THEN ap.numero_parcial
                                        END
                                    )
                                    AND COUNT(
                                        DISTINCT CASE 
                                            WHEN ap.clave_tipo_examen = 8
                                                 AND ap.calificacion IS NOT NULL
                                                 AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                            THEN ap.numero_parcial
                                        END
                                    ) > 0
                                THEN 'RM'



                                WHEN SUM(
                                 CASE
                                     WHEN ap.clave_tipo_examen = 8
                                          AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                     THEN 1
                                 END
                               ) > 0
                        THEN
                            CASE
                                WHEN ROUND(
                                         CAST(
                                             SUM(
                                                 CASE
                                                     WHEN ap.clave_tipo_examen = 8
                                                          AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('NP','SD')
                                                     THEN 0
                                                     WHEN ap.clave_tipo_examen = 8
                                                          AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL
                                                     THEN TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT)
                                                     ELSE 0
                                                 END
                                                 *
                                                 CASE
                                                     WHEN ap.clave_tipo_examen = 8
                                                          AND (COALESCE(mp.automatica,0) = 1
                                                               OR mp.clave_materia IS NULL)
                                                     THEN 1.0 / NULLIF(@NumParciales,0)
                                                     WHEN ap.clave_tipo_examen = 8
                                                     THEN COALESCE(mp.ponderacion,0) / 100.0
                                                     ELSE 0
                                                 END
                                             ) AS DECIMAL(8,3)
                                         )
                                         ,1,1
                                     ) >= 5.0
                                THEN 'EE'
                                ELSE 'ET'
                            END

                        ------------------------------------------------------------------
                        -- 4-b) No hay NP/SD en parciales
                        --      Si están TODOS los parciales capturados → EO
                        --      Si falta alguno → SD
                        ------------------------------------------------------------------
                        ELSE
                            CASE
                                WHEN COUNT(DISTINCT
                                           CASE
                                               WHEN ap.clave_tipo_examen = 8
                                                    AND ap.calificacion IS NOT NULL
                                                    AND LTRIM(RTRIM(ap.calificacion)) <> ''
                                               THEN ap.numero_parcial
                                           END
                                         ) = @NumParciales
                                THEN 'EO'
                                ELSE 'SD'
                            END
                    END     */                 
               

                END AS RegAdmP,

                -- Registro adm. del Examen Ordinario
                MAX(
                    CASE
                        WHEN ap.clave_tipo_examen = 10
                        THEN
                            CASE ap.id_modalidad_sd
                                WHEN 1 THEN 'EO'
                                WHEN 2 THEN 'EE'
                                WHEN 3 THEN 'ET'
                                WHEN 4 THEN 'ER'
                                WHEN 5 THEN 'RM'
                            END
                    END
                ) AS RegAdmEO,

                -- Registro adm. del Final Ordinario
                MAX(
                    CASE
                        WHEN ap.clave_tipo_examen = 1
                        THEN
                            CASE ap.id_modalidad_sd
                                WHEN 1 THEN 'EO'
                                WHEN 2 THEN 'EE'
                                WHEN 3 THEN 'ET'
                                WHEN 4 THEN 'ER'
                                WHEN 5 THEN 'RM'
                            END
                    END
                ) AS RegAdmFO,

                /*─────────────────────────────────────────────────────────────
                  🔥   PROMEDIO PARCIAL  (column PromParcial)
                  • Si CapturaManual = 1  →  toma DIRECTO la calificación tipo-9
                  • Si CapturaManual = 0  →  calcula como lo hacías antes
                ─────────────────────────────────────────────────────────────*/
                CASE
                    /* A) CAPTURA MANUAL ── traemos la calificación ya capturada */
                    WHEN @CapturaPromParc = 1 THEN
                        MAX(
                            CASE
                                WHEN ap.clave_tipo_examen = 9
                                THEN LTRIM(RTRIM(ap.calificacion))
                            END
                        )

                    /* B) CÁLCULO AUTOMÁTICO (lógica original adaptada a ap) */
                    ELSE
                        CASE
                            WHEN @AceptaLiterales = 0
                                 AND @NumParciales > 0
                            THEN
                               /* NULLIF( */
                                    ROUND(
                                        CAST(
                                            SUM(
                                                /* valor numérico */
                                                CASE
                                                    /* SD-NP ⇒ 0 */
                                                    WHEN ap.clave_tipo_examen = 8
                                                         AND UPPER(LTRIM(RTRIM(ap.calificacion))) IN ('SD','NP')
                                                    THEN 0

                                                    /* numérico válido ⇒ el número */
                                                    WHEN ap.clave_tipo_examen = 8
                                                         AND TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT) IS NOT NULL
                                                    THEN TRY_CAST(LTRIM(RTRIM(ap.calificacion)) AS FLOAT)

                                                    /* cualquier otro caso ⇒ 0 */
                                                    ELSE 0
                                                END
                                                *
                                                /* ponderación */
                                                CASE
                                                    /* 1) automática o SIN fila en mp ⇒ peso uniforme */
                                                    WHEN ap.clave_tipo_examen = 8
                                                         AND (COALESCE(mp.automatica,0) = 1
                                                              OR mp.clave_materia IS NULL)
                                                    THEN 1.0 / NULLIF(@NumParciales,0)

                                                    /* 2) ponderación registrada en MateriasPonderaciones */
                                                    WHEN ap.clave_tipo_examen = 8
                                                    THEN COALESCE(mp.ponderacion,0) / 100.0

                                                    /* 3) fuera de parciales ⇒ 0 */
                                                    ELSE 0
                                                END
                                            ) AS DECIMAL(8,3)
                                        )
                                    ,1,1)
                              /*  ,0)  */    -- si el resultado es 0 → NULL*/
                            ELSE
                                NULL
                        END
                END AS PromParcial,
                
                CASE
                    WHEN
                        SUM(
                            CASE
                                WHEN ap.clave_tipo_examen = 8
                                THEN COALESCE(ap.numero_clases,0)
                                ELSE 0
                            END
                        ) = 0
                    THEN 1
                    WHEN
                        (
                            (
                                SUM(
                                    CASE
                                        WHEN ap.clave_tipo_examen = 8
                                        THEN COALESCE(ap.numero_clases,0)
                                        ELSE 0
                                    END
                                )
                                -
                                SUM(
                                    CASE
                                        WHEN ap.clave_tipo_examen = 8
                                        THEN COALESCE(ap.numero_faltas,0)
                                        ELSE 0
                                    END
                                )
                            ) * 100.0
                        )
                        /
                        SUM(
                            CASE
                                WHEN ap.clave_tipo_examen = 8
                                THEN COALESCE(ap.numero_clases,0)
                                ELSE 0
                            END
                        )
                        >= 66
                    THEN 1
                    ELSE 0                
                END AS CumpleAsistencia,

                SUM(
                    CASE
                        WHEN ap.clave_tipo_examen = 8
                        THEN COALESCE(ap.numero_faltas, 0)
                        ELSE 0
                    END
                ) AS TotalFaltas,

                SUM(
                    CASE
                        WHEN ap.clave_tipo_examen = 8
                        THEN COALESCE(ap.numero_clases, 0)
                        ELSE 0
                    END
                ) AS TotalClases

                FROM      Inscritos               i
                JOIN      Alumnos                 a   ON a.clave_unica = i.clave_unica

                -- 👇 UNIFICAMOS calificaciones de ambas tablas en un solo alias ap
                LEFT JOIN(
                    -- Registros oficiales (pagados)
                    SELECT
                        ap.clave_unica,
                        ap.clave_ciclo_escolar,
                        ap.periodo,
                        ap.clave_grupo,
                        ap.clave_materia,
                        ap.numero_parcial,
                        ap.clave_tipo_examen,
                        ap.calificacion,
                        ap.numero_faltas,
                        ap.numero_clases,
                        ap.id_modalidad_sd,
                        CAST(0 AS bit) AS EsPendiente -- 0 = pagado
                    FROM AlumnosParciales ap

                    UNION ALL

                    -- Registros en pagos pendientes, SOLO si no existe ya el mismo examen en la tabla oficial
                    SELECT
                        appp.clave_unica,
                        appp.clave_ciclo_escolar,
                        appp.periodo,
                        appp.clave_grupo,
                        appp.clave_materia,
                        appp.numero_parcial,
                        appp.clave_tipo_examen,
                        appp.calificacion,
                        appp.numero_faltas,
                        appp.numero_clases,
                        appp.id_modalidad_sd,
                        CAST(1 AS bit) AS EsPendiente -- 1 = pago pendiente
                    FROM AlumnosParciales_PagosPendientes appp
                    WHERE NOT EXISTS(
                        SELECT 1
                        FROM AlumnosParciales ap2
                        WHERE ap2.clave_unica         = appp.clave_unica
                          AND ap2.clave_ciclo_escolar = appp.clave_ciclo_escolar
                          AND ap2.periodo             = appp.periodo
                          AND ap2.clave_grupo         = appp.clave_grupo
                          AND ap2.clave_materia       = appp.clave_materia
                          AND ap2.numero_parcial      = appp.numero_parcial
                          AND ap2.clave_tipo_examen   = appp.clave_tipo_examen
                    )
                ) ap
                    ON ap.clave_unica         = i.clave_unica
                   AND ap.clave_ciclo_escolar = @CicloEscolar
                   AND ap.periodo             = @Periodo
                   AND ap.clave_grupo         = @ClaveGrupo
                   AND ap.clave_materia       = @ClaveMateria

                LEFT JOIN MateriasPonderaciones mp
                       ON mp.clave_materia        = @ClaveMateria
                      AND mp.clave_plan_estudios  = i.cve_plan_estudios
                      AND mp.numero_parcial       = ap.numero_parcial
                      AND mp.clave_carrera        = i.cve_carrera

                CROSS JOIN Evaluacion
                CROSS JOIN (SELECT CAST(@UsaPromParc AS bit) AS UsaPromParc) UPP

                GROUP BY
                    i.clave_unica,
                    a.apellido_paterno,
                    a.apellido_materno,
                    a.nombre;
                ");

                // Single-exam branch (UsaPromParc = 0, NumExamenes = 1). With any NP or SD
                // partial, the weighted average is truncated to one decimal; 5 or more gives EE,
                // otherwise ET. Three automatic partials 8, NP and 9 give (8 + 0 + 9) / 3 = 5.666,
                // truncated to 5.6, so EE. With no NP or SD, EO needs as many distinct captured
                // partial numbers as @NumParciales; otherwise the result is SD.
                string sqlFinal = sqlBuilder.ToString();


                // UsaPromParc = 1 branch, measured over all type-8 rows. If every row is NP or SD
                // the result is RM; a share of 66 percent or more gives ER. For example, 2 of 3 is
                // 66.67 and gives ER, while 1 of 2 is 50 and falls through. With some NP or SD, a
                // truncated weighted average of 5 or more gives EE, otherwise ET. With none, 6 or
                // more gives EO, 5 or more EE, and anything else ET.
                SqlCommand cmd = new SqlCommand(sqlFinal, conexion);


                // UsaPromParc = 0 branch with several exams. The NP/SD share is measured against
                // the distinct captured partial numbers, and the ER threshold is 34 percent. With
                // 3 captured partials, one NP gives 33.3, which falls to the EE/ET average test;
                // two give 66.7, which is ER. When all of them are NP or SD the result is RM. With
                // none, every partial up to @NumParciales must be captured for EO; otherwise the
                // result is SD.
                cmd.Parameters.AddWithValue("@AceptaLiterales", aceptaLiterales ? 1 : 0);


                // PromParcial is the type-9 grade as text under manual capture. Otherwise it is
                // computed only when literals are not accepted and partials exist: each numeric
                // type-8 grade is multiplied by its weight and the products are summed. NP, SD and
                // non-numeric grades count as 0. The weight is 1/@NumParciales when the
                // MateriasPonderaciones row is automatic or missing, and ponderacion/100
                // otherwise. ROUND(x,1,1) truncates, so grades 7, 8 and 7 give 7.333, which
                // becomes 7.3.
                cmd.Parameters.AddWithValue("@CicloEscolar", claveCicloEscolar);
                // CumpleAsistencia is 1 when the type-8 rows record no classes at all. It is also
                // 1 when classes minus absences reach at least 66 percent of classes: 30 classes
                // with 10 absences gives 66.67 and passes, while 11 absences gives 63.3 and fails.
                // TotalFaltas and TotalClases are plain sums of the same two columns.
                cmd.Parameters.AddWithValue("@Periodo", Periodo);
                // The ap source is a UNION ALL of AlumnosParciales and
                // AlumnosParciales_PagosPendientes. A pending row is dropped when the regular
                // table already has the same student, cycle, period, group, subject, partial and
                // exam type, so a pending row never repeats a regular one. EsPendiente records
                // which table each row came from.
                cmd.Parameters.AddWithValue("@ClaveGrupo", claveGrupo);
                // Weights are matched per partial on each student's plan and career taken from
                // Inscritos. Students of different plans or careers in the same group can
                // therefore get different weights for the same partial.
                cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                // Evaluacion and UPP each produce exactly one row, so the cross joins add columns
                // without multiplying rows. The GROUP BY then folds each student's joined grade
                // rows into one output row. A student with no grade rows still appears through the
                // LEFT JOIN, with NULL pivot columns.
                cmd.Parameters.AddWithValue("@CvePlanEstudios",  clavePlan);
                // Several tests use SUM over a CASE with no ELSE. When no type-8 row is NP or SD
                // that SUM is NULL, so the RM, ER and "has NP/SD" comparisons are not true and the
                // later WHEN arms decide.
                cmd.Parameters.AddWithValue("@ClaveEvaluacion", clave_evaluacion_ordinario);
                cmd.Parameters.AddWithValue("@ClaveCarrera", claveCarrera);


                // The five percentages are sent as the strings read from TiposEvaluacionOrdinario
                // and only feed the Evaluacion CTE.
                cmd.Parameters.AddWithValue("@PorcentajeExamenOrdinario", PorcentajeExamenOrdinario);
                cmd.Parameters.AddWithValue("@PorcentajePromParciales", PorcentajePromParciales);
                cmd.Parameters.AddWithValue("@PorcentajeTrabajoFinal", PorcentajeTrabajoFinal);
                cmd.Parameters.AddWithValue("@PorcentajeProyectoFinal", PorcentajeProyectoFinal);
                cmd.Parameters.AddWithValue("@PorcentajeLaboratorio", PorcentajeLaboratorio);

                // @NumParciales comes from ObtenerNumeroParcialesYLiterales. A value of 0 makes
                // RegAdmP NULL. It also sets the uniform weight 1/@NumParciales and is the target
                // count in the all-partials-captured tests.
                cmd.Parameters.AddWithValue("@NumParciales", numParciales);
                // UsaPromParc is a bool, so AddWithValue sends it as bit, which the = 0 and = 1
                // tests in the CASE compare directly.
                cmd.Parameters.AddWithValue("@UsaPromParc", UsaPromParc);

                // @NumExamenes = 1 together with @UsaPromParc = 0 selects the single-exam branch,
                // which is tested before the UsaPromParc = 1 branch.
                cmd.Parameters.AddWithValue("@NumExamenes", numExamenes);
                // capProm switches on manual capture. RegAdmP and PromParcial then come only from
                // type-9 rows, and the post-processing below takes the capProm path instead of the
                // TP one.
                cmd.Parameters.AddWithValue("@CapturaPromParc", capProm ? 1 : 0);


                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dtCalifs = new DataTable();
                // One call runs the whole batch and returns one row per enrolled student.
                da.Fill(dtCalifs);

                // cargaDatosAlumnos receives the bound grid table, the pivoted grades and the
                // enrolled list. The steps below read grid columns such as promedio_parciales,
                // reg_adm_par and laboratorio_practica from what it fills.
                cargaDatosAlumnos(tablaAlumnos, dtCalifs, dtInscritos);


                // Removing the new-row placeholder keeps it out of the loops below; their IsNewRow
                // checks guard the same case.
                GridViewAlumnos.AllowUserToAddRows = false;

                // The using block also closes the connection on an exception or on the early
                // return above.
                conexion.Close();
            }

            // An empty class count means the header query found no row or a null numero_clases, so
            // the user is asked for it. If the dialog is cancelled, numeroClases keeps its
            // previous value, which is written to the textbox either way.
            if(txtBClases.Text=="")
            {
                using (FCNumeroClases dlgClases = new FCNumeroClases())
                    if (dlgClases.ShowDialog(this) == DialogResult.OK) numeroClases = dlgClases.numeroClases;
                txtBClases.Text = numeroClases;
            }

            /* ========================================================================
   CUANDO LOS PROMEDIOS SON CAPTURADOS MANUALMENTE
   (coloca EO / EE / ET en la columna reg_adm_par según promedio_parciales)
======================================================================== */
            if (capProm)
            {
                // Manual-capture path: each row's promedio_parciales sets reg_adm_par directly.
                // Rows below 6 have the ordinary exam locked and filled with SD.
                foreach (DataGridViewRow r in GridViewAlumnos.Rows)
                {
                    if (r.IsNewRow) continue;

                    /* 1) Leer y normalizar PromedioParciales → PROMMANUAL */
                    string cell = r.Cells["promedio_parciales"]?.Value?.ToString()?.Trim().ToUpper();
                    // Commas are turned into dots and the text is parsed with the invariant
                    // culture, so 7,5 and 7.5 both read as 7.5. A blank or literal value such as
                    // NP fails the parse and leaves the row untouched.
                    if (!decimal.TryParse(
                            cell?.Replace(",", "."),
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out decimal prom))
                        continue;                     // celda inválida – siguiente alumno

                    // Flooring to one decimal means 5.99 becomes 5.9 and lands in EE rather than
                    // EO, while 6.05 becomes 6.0 and is EO.
                    prom = Math.Floor(prom * 10) / 10;   // deja 0 – 10 tolerando redondeos

                    /* 2) Decidir la modalidad de parcial */
                    if (prom >= 6.0m)                     // EO
                    {
                        // EO keeps the ordinary exam editable and leaves its value and reg_adm_ord
                        // as loaded.
                        r.Cells["reg_adm_par"].Value = "EO";
                        r.Cells["examen_ordinario"].ReadOnly = false;
                    }
                    else if (prom >= 5.0m && prom < 6.0m) // EE
                    {
                        // EE writes SD into both the exam and the ordinario cells, copies the code
                        // into reg_adm_ord, and locks the exam cell so it cannot be typed over.
                        r.Cells["reg_adm_par"].Value = "EE";
                        r.Cells["examen_ordinario"].ReadOnly = true;
                        r.Cells["examen_ordinario"].Value = "SD";
                        r.Cells["ordinario"].Value = "SD";
                        r.Cells["reg_adm_ord"].Value = "EE";

                    }
                    else           // 0.0 – 4.9 (incluye casos cercanos a 5.0) → ET
                    {
                        // Anything below 5.0 after flooring is ET; for example 4.99 reads as 4.9
                        // and lands here.
                        r.Cells["reg_adm_par"].Value = "ET";
                        r.Cells["examen_ordinario"].ReadOnly = true;
                        r.Cells["examen_ordinario"].Value = "SD";
                        r.Cells["ordinario"].Value = "SD";
                        r.Cells["reg_adm_ord"].Value = "ET";

                    }
                }
            }
else
{                
      /* ================================================================
   ▸▸▸ CÁLCULO DEL LABORATORIO PARA ALUMNOS “TP” — TODAS LAS MODALIDADES
                     y adjuntar tooltip  __LabTip
   ================================================================ */
if (esTP)
{
    // BUFFER CENTRAL PARA TODOS LOS AVISOS DE TEORÍA/PRÁCTICA
    var auditTP = new System.Text.StringBuilder();
    // DataSource is the tablaAlumnos bound at the start. If the cast yields null, the whole TP
    // block is skipped.
    DataTable dtGrid = GridViewAlumnos.DataSource as DataTable;

    // The theory and lab weights are parsed from the same percentage strings used in the SQL, with
    // the invariant culture. An unparseable or null value becomes 0, so that component adds
    // nothing to the theory-practice grade.
    decimal pctTeo = decimal.TryParse(PorcentajePromParciales?.Replace(",", "."), System.Globalization.NumberStyles.Any,
        System.Globalization.CultureInfo.InvariantCulture, out var pT) ? pT : 0;
    decimal pctPrac = decimal.TryParse(PorcentajeLaboratorio?.Replace(",", "."), System.Globalization.NumberStyles.Any,
                       System.Globalization.CultureInfo.InvariantCulture, out var pP) ? pP : 0;

    if (dtGrid != null)
    {
        // Asegurar columnas auxiliares por si faltan
        if (!dtGrid.Columns.Contains("__LabTip")) dtGrid.Columns.Add("__LabTip", typeof(string));
        // The helper columns carry per-row state: tooltip text, a highlight flag, lab totals, the
        // highest RA found, a forcing flag, and two markers derived from reg_adm_par. They are
        // added only when absent, so repeated loads reuse them, and they are hidden at the end of
        // this block.
        if (!dtGrid.Columns.Contains("__LabColor")) dtGrid.Columns.Add("__LabColor", typeof(bool));
        if (!dtGrid.Columns.Contains("TotClases")) dtGrid.Columns.Add("TotClases", typeof(int));
        if (!dtGrid.Columns.Contains("TotFaltas")) dtGrid.Columns.Add("TotFaltas", typeof(int));
        if (!dtGrid.Columns.Contains("__IdModLab")) dtGrid.Columns.Add("__IdModLab", typeof(int));
        if (!dtGrid.Columns.Contains("__LabForzado")) dtGrid.Columns.Add("__LabForzado", typeof(bool));
        if (!dtGrid.Columns.Contains("__LabNoTDerecho")) dtGrid.Columns.Add("__LabNoTDerecho", typeof(bool));
        if (!dtGrid.Columns.Contains("__LabTSDParcial")) dtGrid.Columns.Add("__LabTSDParcial", typeof(string));

        // AcceptChanges commits the current row state, so only the values written in the loop
        // below are pending changes.
        dtGrid.AcceptChanges();

        GridViewAlumnos.Refresh();

        // A second connection serves the per-student lab lookups; the first one was closed when
        // its using block ended.
        using (var cnTP = new SqlConnection(cadenaConexion))
        {
            cnTP.Open();

            // Iterates the DataTable rows directly, so every value written lands in the bound
            // table.
            foreach (DataRow row in dtGrid.Rows)
            {
                /* ─────   Marcar la fila según reg_adm_par  ─────────
       • RM/ER → __LabNoTDerecho
       • EE/ET → __LabTSDParcial
   ─────────────────────────────────────────────────────*/
                string regPar = row["reg_adm_par"] == DBNull.Value ? "" : row["reg_adm_par"].ToString();

                // RM and ER set __LabNoTDerecho, and EE and ET store the code itself in
                // __LabTSDParcial. Any other code leaves both at DBNull.
                if (regPar == "RM" || regPar == "ER")
                {
                    row["__LabNoTDerecho"] = true;
                }
                if (regPar == "EE" || regPar == "ET")
                {
                    row["__LabTSDParcial"] = regPar;
                }


                /* ====== 1) Asistencias y faltas laboratorio ====== */
                decimal promLab = ObtenerPromedioLaboratorio(
                    cnTP,
                    row["clave_unica"].ToString(),
                    out int clasesLab,
                    out int faltLab,
                    auditTP);      // ← nuestro StringBuilder
                // ObtenerPromedioLaboratorio also returns the lab class and absence totals and may
                // append notices to auditTP. The totals go into the hidden TotClases and TotFaltas
                // columns.
                row["TotClases"] = clasesLab;
                row["TotFaltas"] = faltLab;

                /* ====== 1.1) Si viene -99 → NP ===== */
                if (promLab == -99)
                {                    
                    // A -99 result blanks the lab cell and sets __LabColor. promLab is reset to 0
                    // so the weighted sum below does not subtract 99 times the lab weight.
                    row["laboratorio_practica"] = "";
                    row["__LabColor"] = true;
                    promLab = 0;                            // evitar usar -99 más adelante
                }
                /* =======  mostrar lab solo si promedio ≥ 0  ======= */
                else if (promLab >= 0)
                {
                    // A non-negative average is shown with at least two integer digits and one
                    // decimal, so 8.4 shows as 08.4 and 10 as 10.0.
                    row["laboratorio_practica"] =
                        promLab.ToString("00.0",
                                         System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // Any other negative value also blanks the cell and counts as 0.
                    row["laboratorio_practica"] = "";
                    promLab = 0;
                }



                /* ====== 2) Detalle por laboratorio ====== */
                var dtLab = ObtenerDetallesLaboratorio(cnTP, row["clave_unica"].ToString());
                var tip = new System.Text.StringBuilder();

                // idModLab keeps the largest numeric IdModalidadSd across the student's lab rows.
                // A value of 5 later empties prom_teorico_practico.
                int idModLab = 0;      // mayor RA encontrado
                // totalSD counts SD rows; noAcreditados counts SD, NP, NA and numeric grades below
                // 6; totalFilasLab counts every lab row. When the last two are equal, no lab row
                // was passed.
                int totalSD = 0,      // contador de SD
                    noAcreditados = 0,      // SD + NP/NA + reprobados
                    totalFilasLab = 0,
                    numParc = 0;

                // modular and numParc are overwritten on every lab row, so after the loop they
                // hold the values from the last row.
                bool modular = false;      // flag ‘modular’

                // A lab is counted when its id differs from the last counted id and its grade is
                // non-empty. For example, rows L1, L1, L2, all graded, give 2.
                int labsConCalificacion = 0;
                string ultimoLab = "";

                // With no lab rows the tooltip says there are no grades. All counters stay 0, so
                // totalFilasLab equals noAcreditados, but numParc is 0 and nothing is forced.
                if (dtLab.Rows.Count == 0)
                {
                    tip.AppendLine("No tienes calificaciones");
                }
                else
                {
                    foreach (DataRow dl in dtLab.Rows)
                    {
                        totalFilasLab += 1;

                        /* ---- Dato básico de cada fila ---- */
                        string labId = dl["Laboratorio"].ToString();
                        // A DBNull grade converts to an empty string, which counts as not captured
                        // and shows as Sin captura in the tooltip.
                        string califTxt = (dl["Calificacion"] ?? "").ToString().Trim().ToUpper();

                        /* Contar laboratorios únicos que SÍ tienen registro */
                        if (labId != ultimoLab && !string.IsNullOrEmpty(califTxt))
                        {
                            labsConCalificacion++;
                            ultimoLab = labId;
                        }

                        // Null class or absence counts become 0. asist is classes minus absences
                        // and appears as A in the tooltip.
                        int clases = dl["NumeroClases"] != DBNull.Value
                                       ? Convert.ToInt32(dl["NumeroClases"]) : 0;
                        int flt = dl["NumeroFaltas"] != DBNull.Value
                                       ? Convert.ToInt32(dl["NumeroFaltas"]) : 0;

                        modular = dl["modular"] != DBNull.Value &&
                                  Convert.ToBoolean(dl["modular"]);

                        numParc = dl["NumeroParcial"] != DBNull.Value
                                       ? Convert.ToInt32(dl["NumeroParcial"]) : 0;

                        int asist = clases - flt;

                        /* ---------- tomar el mayor RA ---------- */
                        string raTxt = (dl["IdModalidadSd"] ?? "").ToString();
                        // Empty or non-numeric RA text is ignored when taking the largest value.
                        if (int.TryParse(raTxt, out int raVal) && raVal > idModLab)
                            idModLab = raVal;

                        /* ---------- sigue lógica SD/NP ---------- */
                        decimal tmpVal = 0;
                        // esNum lets a numeric grade below 6 count as not accredited; 5.5 counts,
                        // 6 does not.
                        bool esNum = decimal.TryParse(
                            califTxt.Replace(',', '.'),
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out tmpVal);

                        // SD counts toward both totals; NP, NA and failing numbers count only
                        // toward noAcreditados. Two SD rows are therefore enough to set the
                        // forcing flag on their own.
                        if (califTxt == "SD")
                        {
                            totalSD++;
                            noAcreditados++;
                        }
                        else if (califTxt == "NP" || califTxt == "NA" ||
                                 (esNum && tmpVal < 6))
                            noAcreditados++;

                        // Each lab row adds one tooltip line with lab, partial, grade, attendance,
                        // absences and RA. The separator is appended as the two characters
                        // backslash and n, not as a newline character.
                        tip.Append("Lab ").Append(labId)
                           .Append("—")
                           .Append("P:").Append(numParc)
                           .Append(" — ")
                           .Append(califTxt == "" ? "Sin captura" : califTxt)
                           .Append("  (A:").Append(asist).Append(" / F:").Append(flt).Append(")")
                           .Append("  RA:").Append(raTxt)
                           .Append("\\n");
                    }
                }

                /* ====== asignar tooltip y mayor RA ====== */
                row["__LabTip"] = tip.ToString();

                // The largest RA is stored here and may be replaced by 5 further down.
                row["__IdModLab"] = idModLab;

                /* ====== 3) Forzar EO si aplica ====== */
                bool forzar = (totalSD >= 2) || (noAcreditados == totalFilasLab && numParc != 0);
                // __LabForzado is set when at least two lab rows are SD, or when no lab row is
                // accredited and the last row's partial number is non-zero. Rows SD, 7 and 8 give
                // totalSD 1 and 1 of 3 not accredited, so no forcing. Rows NP and 4 with partial 2
                // give 2 of 2 and force it.
                row["__LabForzado"] = forzar;

                /* ===============    4)   CALIFICACION T-P   ================= */
                decimal rawValE = decimal.TryParse(Convert.ToString(row["promedio_parciales"]).Replace(',', '.'),
                                     System.Globalization.NumberStyles.Any,
                                     System.Globalization.CultureInfo.InvariantCulture,
                                     out var tmpE) ? tmpE : 0m;
                /* ===============  VISUALIZAR CALIFICACION T-P  ===============
                   • Cuando capProm == true  ⇒ ignoramos rawValE y usamos 0
                */
                decimal valE = (capProm ? 0m : rawValE) * pctTeo / 100;
                // Each component is scaled by its percentage. A partial average of 8.0 at 60
                // percent gives valE 4.8, and a lab average of 7.5 at 40 percent gives valP 3.0.
                decimal valP = promLab * pctPrac / 100;

                // Each part is truncated to two decimals before they are added, so 4.866 becomes
                // 4.86.
                decimal valETrunc = Math.Truncate(valE * 100) / 100;
                decimal valPTrunc = Math.Truncate(valP * 100) / 100;
                /* =============  ¿ESTA M/TP YA QUEDÓ COMPLETA?  =============
   Se considera completa cuando ninguno de los datos individuales
   (PromMan, Laboratorio) trae NULL
*/
                bool promManNull = (row["promedio_parciales"] == DBNull.Value ||
                                    string.IsNullOrWhiteSpace(Convert.ToString(row["promedio_parciales"]).Trim()));

                // The row is incomplete when either the partial average or the lab cell is blank.
                // A -99 or negative lab result was blanked above, so it also makes the row
                // incomplete.
                bool labNull = (row["laboratorio_practica"] == DBNull.Value ||
                                    string.IsNullOrWhiteSpace(Convert.ToString(row["laboratorio_practica"]).Trim()));


                /* ---------  CALCULO TEORICO PRACTICO ------------- */

                bool bloquearCalculo = false;

                // ObtenerTotalLaboratorios returns a count compared against labsConCalificacion.
                // Any difference, fewer or more, blocks the theory-practice computation.
                int totalLab = ObtenerTotalLaboratorios(cnTP, row["clave_unica"].ToString());

                if (labsConCalificacion != totalLab)
                    bloquearCalculo = true;


                bool incompleto = promManNull || labNull || (bloquearCalculo);

                // Unlike the other helper columns, this flag column is added on first need inside
                // the loop.
                if (!dtGrid.Columns.Contains("__TpIncompleto"))
                    dtGrid.Columns.Add("__TpIncompleto", typeof(bool));
                // __TpIncompleto records the outcome for each row.
                row["__TpIncompleto"] = incompleto;


                // Incomplete rows, rows where no lab row was accredited with a non-zero last
                // partial, and rows with RA 5 all get an empty theory-practice cell. The latter
                // two also get __IdModLab 5. Only incomplete rows skip the computation, so a
                // complete row set to 5 has its value written again below.
                if (incompleto || (noAcreditados == totalFilasLab && numParc != 0) || idModLab == 5)
                {
                    row["prom_teorico_practico"] = ""; // queda visible pero vacío
                    if ((noAcreditados == totalFilasLab && numParc != 0) || idModLab == 5)
                    {
                        row["__IdModLab"] = 5;
                    }

                    
                    if (incompleto)
                        continue; // <- se omite el cálculo principal del teórico‑práctico
                }
                /* -------------------------------------------------- */
                decimal teorPract = valETrunc + valPTrunc;
                // The truncated parts are added and the sum is truncated to one decimal: 4.86 +
                // 3.00 = 7.86, stored as 07.8.
                teorPract = Math.Truncate(teorPract * 10) / 10;
                row["prom_teorico_practico"] = teorPract.ToString("00.0", System.Globalization.CultureInfo.InvariantCulture);
                auditTP.AppendLine("⚠️ Error en laboratorio de " + row["clave_unica"].ToString() + ": ");              
                
            } // ← foreach filas
        } // ← end using cnTP


        /* ====== ocultar columnas auxiliares ====== */
        if (GridViewAlumnos.Columns.Contains("__LabTip")) GridViewAlumnos.Columns["__LabTip"].Visible = false;
        // These helper columns stay in the bound table but are hidden from view.
        if (GridViewAlumnos.Columns.Contains("__LabColor")) GridViewAlumnos.Columns["__LabColor"].Visible = false;
        if (GridViewAlumnos.Columns.Contains("TotClases")) GridViewAlumnos.Columns["TotClases"].Visible = false;
        if (GridViewAlumnos.Columns.Contains("TotFaltas")) GridViewAlumnos.Columns["TotFaltas"].Visible = false;
        if (GridViewAlumnos.Columns.Contains("__IdModLab")) GridViewAlumnos.Columns["__IdModLab"].Visible = false;
        if (GridViewAlumnos.Columns.Contains("__LabForzado")) GridViewAlumnos.Columns["__LabForzado"].Visible = false;
        if (GridViewAlumnos.Columns.Contains("__TpIncompleto")) GridViewAlumnos.Columns["__TpIncompleto"].Visible = false;
        if (GridViewAlumnos.Columns.Contains("__LabNoTDerecho")) GridViewAlumnos.Columns["__LabNoTDerecho"].Visible = false;
        if (GridViewAlumnos.Columns.Contains("__LabTSDParcial")) GridViewAlumnos.Columns["__LabTSDParcial"].Visible = false;                
        

    }                        
}

/* =========================================================
   ▼▼▼  RECÁLCULO Y HABILITACIÓN DE CELDAS
   ========================================================= */

if (clave_evaluacion_ordinario != "2")
{

                // This pass runs for every evaluation type except "2" and visits every grid row.
                // totalFilasIncompletas counts students with at least one empty partial for the
                // warning at the end.
                int totalFilasIncompletas = 0; // Contador de filas incompletas
                // Only the first editable cell found gets focus and edit mode; later rows are just
                // made editable.
                bool primeraCapturaHabilitada = false; // Control para habilitar la primera celda editable
                foreach (DataGridViewRow r in GridViewAlumnos.Rows)
                {
                    int totalIncompletasFila = 0;
                    if (!r.IsNewRow)
                    {
                        

                        // When partial averages count and were computed rather than captured,
                        // reg_adm_par is overwritten only for averages that floor to exactly 6.0
                        // or 5.0. For example, 6.04 gives EO and 5.09 gives EE, while other values
                        // keep the SQL code. A value that fails to parse skips the rest of this
                        // row, including the completeness check.
                        if (UsaPromParc && !capProm)
                        {
                            string cell = Convert.ToString(r.Cells["promedio_parciales"].Value).Trim();
                            if (!decimal.TryParse(cell, out decimal prom))
                            {
                                continue; // No es un número válido, saltamos
                            }
                            prom = Math.Floor(prom * 10) / 10;
                            if (prom == 6.0m)
                                r.Cells["reg_adm_par"].Value = "EO";
                            else if (prom == 5.0m)
                                r.Cells["reg_adm_par"].Value = "EE";                        
                        }

                        // algunaIncompleta marks any gap in the row. parcialesIncompletas is set
                        // only by the empty theory-practice case and is passed on to
                        // BorrarDatosRenglonTP.
                        bool algunaIncompleta = false;
                        bool parcialesIncompletas = false;
                        /* 1) Revisar parciales vacíos */
                        for (int i = 0; i <= parcialesxMateria - 1; i++)
                        {
                            // verificaVacioRenglon is called with 1-based partial numbers, and an
                            // empty result means that partial is missing. Each missing partial
                            // adds to totalIncompletasFila, but the student is counted only once
                            // in totalFilasIncompletas.
                            if (verificaVacioRenglon(r, i + 1) != "") continue;
                            if (!algunaIncompleta) totalFilasIncompletas++;
                            totalIncompletasFila++;
                            algunaIncompleta = true;
                        }

                        /* 2) ¿Hay columna T-P habilitada y está vacía? */
                        if (GridViewAlumnos.Columns.Contains("prom_teorico_practico")
                            && GridViewAlumnos.Columns["prom_teorico_practico"].Visible
                            && esTP
                            && r.Cells["prom_teorico_practico"]?.Value?.ToString()?.Trim().ToUpper() == "")
                        {
                            // The theory-practice check applies only to TP rows with the column
                            // visible. An empty value marks the row even when every partial is
                            // present.
                            algunaIncompleta = true;            // asegúrate de marcar la fila
                            parcialesIncompletas = true;
                        }

                        // Rows with any gap are cleared by the TP or the standard routine.
                        // Complete rows have their data built and the final grade recomputed.
                        if (algunaIncompleta)
                        {
                            if (esTP)
                                BorrarDatosRenglonTP(r, parcialesIncompletas, totalIncompletasFila);
                            else
                                BorrarDatosRenglon(r);
                        }
                        else
                        {
                            creaDatosRenglon(r);
                            // decimal.Parse reads the percentage strings with the current culture
                            // and throws FormatException on text that is not a number.
                            recalcularFinal(r, UsaPromParc,
                                decimal.Parse(PorcentajePromParciales),
                                decimal.Parse(PorcentajeExamenOrdinario),
                                decimal.Parse(PorcentajeTrabajoFinal),
                                decimal.Parse(PorcentajeProyectoFinal),
                                decimal.Parse(PorcentajeLaboratorio));

                            // Any code other than EO means no ordinary exam: SD goes into the
                            // exam, final work and project cells. It also goes into the lab cell
                            // for TP rows whose theory-practice cell is not visible.
                            if (r.Cells["reg_adm_par"]?.Value?.ToString()?.Trim().ToUpper() != "EO")
                            {
                                AplicarSDaColumna(r, GridViewAlumnos, "examen_ordinario");
                                AplicarSDaColumna(r, GridViewAlumnos, "trabajo_final");
                                AplicarSDaColumna(r, GridViewAlumnos, "proyecto_final");

                                if (!r.Cells["prom_teorico_practico"].Visible && esTP)
                                {
                                    AplicarSDaColumna(r, GridViewAlumnos, "laboratorio_practica");
                                }






                                // With a single exam, ordinario takes the partial average unless
                                // some cell in the row, in any column, reads SD or NP. With
                                // several exams it becomes SD through AplicarSDaColumna. A
                                // single-exam row then gets RM in reg_adm_ord.
                                if (numeroExamenes == 1)
                                {
                                    bool algunaSD = r.Cells
                                        .Cast<DataGridViewCell>()
                                        .Any(c => c.Value?.ToString().Trim().ToUpper() == "SD" ||
                                                  c.Value?.ToString().Trim().ToUpper() == "NP");
                                    if (!algunaSD)
                                    {
                                        r.Cells["ordinario"].Value = r.Cells["promedio_parciales"].Value;
                                    }
                                    else
                                        AplicarSDaColumna(r, GridViewAlumnos, "ordinario");
                                }
                                else
                                    AplicarSDaColumna(r, GridViewAlumnos, "ordinario");

                                if (numeroExamenes == 1)
                                    r.Cells["reg_adm_ord"].Value = "RM";
                            }
                            else
                            {
                                /* ---------------- EO = habilitar examen_ordinario ---------------- */
                                if (GridViewAlumnos.Columns.Contains("examen_ordinario")
                                    && GridViewAlumnos.Columns["examen_ordinario"].Visible)
                                {
                                    // For EO rows the exam stays locked when it already holds SD
                                    // and either reqLab is set or this is a TP row with a
                                    // theory-practice average below 6; otherwise it is unlocked. A
                                    // theory-practice value that fails to parse counts as 0, so a
                                    // TP row with SD and no value stays locked.
                                    string ordVal = Convert.ToString(r.Cells["examen_ordinario"].Value)?.Trim().ToUpper();

                                    decimal promTPVal = 0m;
                                    decimal.TryParse(r.Cells["prom_teorico_practico"].Value?.ToString(), out promTPVal);

                                    if ((esTP && ordVal == "SD" && promTPVal < 6m) || (reqLab && ordVal == "SD"))
                                    {
                                        r.Cells["examen_ordinario"].ReadOnly = true;
                                    }
                                    else
                                        r.Cells["examen_ordinario"].ReadOnly = false;

                                    // The first enabled cell in grid order receives focus and
                                    // starts editing, which places the user on the first row that
                                    // needs an ordinary grade.
                                    if (!primeraCapturaHabilitada)
                                    {
                                        GridViewAlumnos.Focus();
                                        GridViewAlumnos.CurrentCell = r.Cells["examen_ordinario"];
                                        GridViewAlumnos.BeginEdit(true);
                                        primeraCapturaHabilitada = true;
                                    }
                                }

                                /* ---------------- habilitar trabajo_final ---------------- */
                                if (GridViewAlumnos.Columns.Contains("trabajo_final")
                                    && GridViewAlumnos.Columns["trabajo_final"].Visible)
                                {
                                    // For EO rows the final-work and project cells are always
                                    // unlocked when their columns are visible.
                                    r.Cells["trabajo_final"].ReadOnly = false;

                                    if (!primeraCapturaHabilitada)
                                    {
                                        GridViewAlumnos.Focus();
                                        GridViewAlumnos.CurrentCell = r.Cells["trabajo_final"];
                                        GridViewAlumnos.BeginEdit(true);
                                        primeraCapturaHabilitada = true;
                                    }
                                }

                                if (GridViewAlumnos.Columns.Contains("proyecto_final")
                                    && GridViewAlumnos.Columns["proyecto_final"].Visible)
                                {
                                    r.Cells["proyecto_final"].ReadOnly = false;

                                    if (!primeraCapturaHabilitada)
                                    {
                                        GridViewAlumnos.Focus();
                                        GridViewAlumnos.CurrentCell = r.Cells["proyecto_final"];
                                        GridViewAlumnos.BeginEdit(true);
                                        primeraCapturaHabilitada = true;
                                    }
                                }

                                if (GridViewAlumnos.Columns.Contains("laboratorio_practica")
                                    && GridViewAlumnos.Columns["laboratorio_practica"].Visible)
                                {

                                    // The lab cell is unlocked only when reqLab is false. TP rows
                                    // lock it again right after, so for TP it ends up read-only
                                    // even if it has just taken the focus.
                                    if (!reqLab)
                                    {
                                        r.Cells["laboratorio_practica"].ReadOnly = false;
                                        if (!primeraCapturaHabilitada)
                                        {
                                            GridViewAlumnos.Focus();
                                            GridViewAlumnos.CurrentCell = r.Cells["laboratorio_practica"];
                                            GridViewAlumnos.BeginEdit(true);
                                            primeraCapturaHabilitada = true;
                                        }
                                    }
                                    if (esTP)
                                        r.Cells["laboratorio_practica"].ReadOnly = true;
                                }


                            }  // ← cierre: else (EO)
                        }

                    }
                }

                // One summary message reports how many students had at least one empty partial.
                // Rows flagged only by an empty theory-practice value are not in this count.
                if (totalFilasIncompletas != 0)
                {
                    MessageBox.Show(
                      "Existe " + totalFilasIncompletas.ToString() + " Alumnos que no tienen calificaciones completas",
                      "Advertencia",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Information);
                }

    }
}
}
    }
}
