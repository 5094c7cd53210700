/*
 * Loads, for one student, the laboratory grade rows tied to a theory subject, and styles single
 * grid cells as "SD". ObtenerDetallesLaboratorio runs one T-SQL batch over the connection it is
 * given. It uses the student key passed in, plus subject, cycle, period, plan and career values
 * read from form members. The result is a DataTable with one row per captured or expected partial,
 * each carrying its weighting, lab settings and attendance counts. AplicarSDaColumna does not
 * depend on the query: it takes a row and its grid and locks one named cell, setting its text and
 * colours. Neither method keeps state between calls, and the caller owns both the connection and
 * the returned table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        /// <summary>
        /// Devuelve un DataTable con TODOS los laboratorios (parciales y ponderaciones)
        /// para el alumno dado, según AlumnosParciales.
        /// </summary>
        private DataTable ObtenerDetallesLaboratorio(
            SqlConnection cn,
            string claveUnica            // clave única del alumno
        )
        {
            /* ----------------------------------------------------------
               1) Tabla destino que se va llenando fila por fila
               ----------------------------------------------------------*/
            var dt = new DataTable();

            /* ----------------------------------------------------------
               2) Comando SQL
               ----------------------------------------------------------*/
            const string SQL = @"
        /* ═══════════════════════════════════════════════════════
           0) Variables de trabajo
           ═══════════════════════════════════════════════════════*/
        DECLARE
            @Materia    INT         = @MateriaParam,
            @ClaveUnica VARCHAR(10) = @ClaveUnicaParam,
            @Ciclo      VARCHAR(10) = @CicloParam,
            @Periodo    VARCHAR(10) = @PeriodoParam,
            @Plan       INT         = @PlanParam,
            @Carrera    VARCHAR(10) = @CarreraParam;

        /* ═══════════════════════════════════════════════════════
           1) Labs-hijo de la teoría (sin grupo)
           ═══════════════════════════════════════════════════════*/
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

        /* 2) Configuración de cada laboratorio asignado ------------------*/
        LabCfg AS (
            SELECT
                mxp.clave_materia              AS Laboratorio,
                mxp.clave_tipo                 AS ClaveTipoLab,
                ISNULL(mxp.modular,0)          AS Modular,
                ISNULL(mxp.numero_parciales,0) AS NumeroParcialesCfg
            FROM Labs l
            JOIN dbo.MateriasxPlanEstudio mxp
                 ON mxp.clave_materia = l.clave_laboratorio
            WHERE mxp.clave_plan_estudios = @Plan
        ),

        /* 2-bis) Parcial asignado y ponderación configurada para cada lab */
        PondsRaw AS (
            SELECT
                mp.clave_materia        AS Laboratorio,
                mp.numero_parcial       AS ParcialAsignado,
                mp.ponderacion,
                ISNULL(mp.automatica,1) AS Automatica,
                ROW_NUMBER() OVER (
                   PARTITION BY mp.clave_materia
                   ORDER BY mp.numero_parcial) AS rn
            FROM dbo.MateriasPonderaciones mp
            WHERE mp.clave_plan_estudios = @Plan
              AND mp.clave_carrera       = @Carrera
              AND mp.clave_materia IN (SELECT Laboratorio FROM LabCfg)
        ),
        LabCfgOrden AS (
            SELECT
                lc.*,
                ROW_NUMBER() OVER (ORDER BY lc.Laboratorio) AS LabOrdinal
            FROM LabCfg lc
        ),
        LabAsignado AS (
            SELECT
                lc.Laboratorio,
                lc.ClaveTipoLab,
                lc.Modular,
                lc.NumeroParcialesCfg,
                lc.LabOrdinal,
                COALESCE(pr.ParcialAsignado, 1) AS ParcialAsignado,
                pr.ponderacion,
                ISNULL(pr.Automatica,1) AS Automatica
            FROM LabCfgOrden lc
            LEFT JOIN PondsRaw pr
                   ON pr.Laboratorio = lc.Laboratorio
                  AND pr.rn          = 1
        ),

        /* 2-ter) total number of labs (for modular=1 weighting/display) */
        TotLabs AS (
            SELECT COUNT(*) AS TotalLabs
            FROM LabAsignado
        ),

        /* 2-quater) números de parcial esperados para TP-10 no modular */
        Nums AS (
            SELECT 1 AS NumeroParcial UNION ALL
            SELECT 2 UNION ALL
            SELECT 3 UNION ALL
            SELECT 4 UNION ALL
            SELECT 5 UNION ALL
            SELECT 6 UNION ALL
            SELECT 7 UNION ALL
            SELECT 8 UNION ALL
            SELECT 9 UNION ALL
            SELECT 10
        ),

        /* ═══════════════════════════════════════════════════════
           3) Capturas (¡sin clave_grupo!)
           ═══════════════════════════════════════════════════════*/
        Parciales AS (

            /* 3-a) capturas existentes en labs que no son TP-10 ------------*/
            SELECT
                        ap.clave_materia     AS Laboratorio,
                        ap.numero_parcial    AS NumeroParcial,
                        ap.clave_tipo_examen AS ClaveTipoExamen,
                        ap.calificacion      AS Calificacion,
                        ap.numero_clases     AS NumeroClases,
                        ap.numero_faltas     AS NumeroFaltas,
                        ap.id_modalidad_sd   AS IdModalidadSd
                    FROM LabCfg lc
                    JOIN dbo.AlumnosParciales ap
                         ON ap.clave_materia       = lc.Laboratorio
                        AND ap.clave_unica         = @ClaveUnica
                        AND ap.clave_ciclo_escolar = @Ciclo
                        AND ap.periodo             = @Periodo
                        AND ap.cve_plan_estudios   = @Plan
                        AND lc.ClaveTipoLab <> 10

            UNION ALL

                    /* 3-a-bis) TP-10 modular: solo el parcial asignado en MateriasPonderaciones */
                    SELECT
                        la.Laboratorio,
                        la.ParcialAsignado              AS NumeroParcial,
                        8                               AS ClaveTipoExamen,
                        ap2.calificacion                AS Calificacion,
                        ISNULL(ap2.numero_clases,0)     AS NumeroClases,
                        ISNULL(ap2.numero_faltas,0)     AS NumeroFaltas,
                        ap2.id_modalidad_sd             AS IdModalidadSd
                    FROM LabAsignado la
                    OUTER APPLY (
                        SELECT TOP 1 *
                        FROM (
                         /*     SELECT
                                  ccp.calificacion,
                                  ccp.numero_clases,
                                  ccp.numero_faltas,
                                  ccp.id_modalidad_sd,
                                  ccp.fecha_modificacion,
                                  1 AS prioridad
                              FROM dbo.CapturaCalificacionesParciales ccp
                              WHERE ccp.clave_materia          = la.Laboratorio
                                AND ccp.clave_unica            = @ClaveUnica
                                AND ccp.clave_tipo_examen      = 8
                                AND ccp.numero_parcial         = la.ParcialAsignado
                                AND ccp.clave_ciclo_escolar    = @Ciclo
                                AND ccp.periodo                = @Periodo
                                AND ccp.clave_plan_estudios    = @Plan

                              UNION ALL   */

                              SELECT
                                  ap.calificacion,
                                  ap.numero_clases,
                                  ap.numero_faltas,
                                  ap.id_modalidad_sd,
                                  ap.fecha_modificacion,
                                  2 AS prioridad
                              FROM dbo.AlumnosParciales ap
                              WHERE ap.clave_materia       = la.Laboratorio
                                AND ap.clave_unica         = @ClaveUnica
                                AND ap.clave_tipo_examen   = 8
                                AND ap.numero_parcial      = la.ParcialAsignado
                                AND ap.clave_ciclo_escolar = @Ciclo
                                AND ap.periodo             = @Periodo
                                AND ap.cve_plan_estudios   = @Plan

                              UNION ALL

                              SELECT
                                  app.calificacion,
                                  app.numero_clases,
                                  app.numero_faltas,
                                  app.id_modalidad_sd,
                                  app.fecha_modificacion,
                                  3 AS prioridad
                              FROM dbo.AlumnosParciales_PagosPendientes app
                              WHERE app.clave_materia       = la.Laboratorio
                                AND app.clave_unica         = @ClaveUnica
                                AND app.clave_tipo_examen   = 8
                                AND app.numero_parcial      = la.ParcialAsignado
                                AND app.clave_ciclo_escolar = @Ciclo
                                AND app.periodo             = @Periodo
                                AND app.cve_plan_estudios   = @Plan
                        ) x
                        ORDER BY x.prioridad, x.fecha_modificacion DESC
                    ) ap2
                    WHERE la.ClaveTipoLab = 10
                      AND la.Modular      = 1

            UNION ALL

                    /* 3-a-ter) TP-10 no modular: cada parcial de la práctica es un rol */
                    SELECT
                        la.Laboratorio,
                        n.NumeroParcial                  AS NumeroParcial,
                        8                                AS ClaveTipoExamen,
                        ap2.calificacion                 AS Calificacion,
                        ISNULL(ap2.numero_clases,0)      AS NumeroClases,
                        ISNULL(ap2.numero_faltas,0)      AS NumeroFaltas,
                        ap2.id_modalidad_sd              AS IdModalidadSd
                    FROM LabAsignado la
                    JOIN Nums n
                      ON n.NumeroParcial <= la.NumeroParcialesCfg
                    OUTER APPLY (
                        SELECT TOP 1 *
                        FROM (
                         /*     SELECT
                                  ccp.calificacion,
                                  ccp.numero_clases,
                                  ccp.numero_faltas,
                                  ccp.id_modalidad_sd,
                                  ccp.fecha_modificacion,
                                  1 AS prioridad
                              FROM dbo.CapturaCalificacionesParciales ccp
                              WHERE ccp.clave_materia          = la.Laboratorio
                                AND ccp.clave_unica            = @ClaveUnica
                                AND ccp.clave_tipo_examen      = 8
                                AND ccp.numero_parcial         = n.NumeroParcial
                                AND ccp.clave_ciclo_escolar    = @Ciclo
                                AND ccp.periodo                = @Periodo
                                AND ccp.clave_plan_estudios    = @Plan

                              UNION ALL  */

                              SELECT
                                  ap.calificacion,
                                  ap.numero_clases,
                                  ap.numero_faltas,
                                  ap.id_modalidad_sd,
                                  ap.fecha_modificacion,
                                  2 AS prioridad
                              FROM dbo.AlumnosParciales ap
                              WHERE ap.clave_materia       = la.Laboratorio
                                AND ap.clave_unica         = @ClaveUnica
                                AND ap.clave_tipo_examen   = 8
                                AND ap.numero_parcial      = n.NumeroParcial
                                AND ap.clave_ciclo_escolar = @Ciclo
                                AND ap.periodo             = @Periodo
                                AND ap.cve_plan_estudios   = @Plan

                              UNION ALL

                              SELECT
                                  app.calificacion,
                                  app.numero_clases,
                                  app.numero_faltas,
                                  app.id_modalidad_sd,
                                  app.fecha_modificacion,
                                  3 AS prioridad
                              FROM dbo.AlumnosParciales_PagosPendientes app
                              WHERE app.clave_materia       = la.Laboratorio
                                AND app.clave_unica         = @ClaveUnica
                                AND app.clave_tipo_examen   = 8
                                AND app.numero_parcial      = n.NumeroParcial
                                AND app.clave_ciclo_escolar = @Ciclo
                                AND app.periodo             = @Periodo
                                AND app.cve_plan_estudios   = @Plan
                        ) x
                        ORDER BY x.prioridad, x.fecha_modificacion DESC
                    ) ap2
                    WHERE la.ClaveTipoLab      = 10
                      AND la.Modular           = 0
                      AND la.NumeroParcialesCfg > 0   

            UNION ALL                                               

                /* 3-a-cuater) TP-10 no modular SIN parciales:
                   obtener desde AlumnosParciales */
                SELECT
                    la.Laboratorio,
                    NULL                             AS NumeroParcial,
                    10                               AS ClaveTipoExamen,
                    ap2.calificacion                 AS Calificacion,
                    ISNULL(ap2.numero_clases,0)      AS NumeroClases,
                    ISNULL(ap2.numero_faltas,0)      AS NumeroFaltas,
                    ap2.id_modalidad_sd              AS IdModalidadSd
                FROM LabAsignado la

                OUTER APPLY (
                    SELECT TOP 1
                           ap.calificacion,
                           ap.numero_clases,
                           ap.numero_faltas,
                           ap.id_modalidad_sd,
                           ap.fecha_modificacion
                    FROM dbo.AlumnosParciales ap
                    WHERE ap.clave_materia       = la.Laboratorio
                      AND ap.clave_unica         = @ClaveUnica
                      AND ap.clave_tipo_examen   = 10
                      AND ap.clave_ciclo_escolar = @Ciclo
                      AND ap.periodo             = @Periodo
                      AND ap.cve_plan_estudios   = @Plan
                    ORDER BY ap.fecha_modificacion DESC
                ) ap2

                WHERE la.ClaveTipoLab      = 10
                  AND la.Modular           = 0
                  AND la.NumeroParcialesCfg = 0 

            UNION ALL

            /* 3-b) fallback para la teoría TP-10 no-modular --------*/
            SELECT TOP 1
                   @Materia                        AS Laboratorio,
                   1                               AS NumeroParcial,
                   1                               AS ClaveTipoExamen,
                   COALESCE(k.calificacion , ap2.calificacion)       AS Calificacion,
                   0                               AS NumeroClases,
                   0                               AS NumeroFaltas,
                   COALESCE(k.id_modalidad_sd , ap2.id_modalidad_sd) AS IdModalidadSd
            FROM dbo.MateriasxPlanEstudio mxp
            OUTER APPLY (
                SELECT TOP 1 *
                FROM dbo.AlumnosParciales ap2
                WHERE ap2.clave_materia       = @Materia
                  AND ap2.clave_unica         = @ClaveUnica
                  AND ap2.clave_tipo_examen   = 1
                  AND ap2.clave_ciclo_escolar = @Ciclo
                  AND ap2.periodo             = @Periodo
                  AND ap2.cve_plan_estudios   = @Plan
                ORDER BY ap2.fecha_modificacion DESC
            ) ap2
            OUTER APPLY (
                SELECT TOP 1 *
                FROM (
                      SELECT k.calificacion,
                             k.id_modalidad_sd,
                             k.fecha_modificacion
                      FROM dbo.Kardex k
                      WHERE k.clave_unica         = @ClaveUnica
                        AND k.clave_tipo_examen   = 1
                        AND k.clave_ciclo_escolar = @Ciclo
                        AND k.periodo             = @Periodo
                        AND k.cve_plan_estudios   = @Plan
                        AND k.clave_materia       = @Materia

                      UNION ALL

                      SELECT kp.calificacion,
                             kp.id_modalidad_sd,
                             kp.fecha_modificacion
                      FROM dbo.Kardex_PagosPendientes kp
                      WHERE kp.clave_unica         = @ClaveUnica
                        AND kp.clave_tipo_examen   = 1
                        AND kp.clave_ciclo_escolar = @Ciclo
                        AND kp.periodo             = @Periodo
                        AND kp.cve_plan_estudios   = @Plan
                        AND kp.clave_materia       = @Materia
                ) k
                ORDER BY k.fecha_modificacion DESC
            ) k
            WHERE mxp.clave_materia       = @Materia
              AND mxp.clave_plan_estudios = @Plan
              AND mxp.clave_tipo          = 10
              AND ISNULL(mxp.modular,0)   = 0
              AND NOT EXISTS (
                    SELECT 1
                    FROM LabCfg )          /* si hay labs-hijo, no duplica */
        ),

        /* ═══════════════════════════════════════════════════════
           4) Ponderaciones
           ═══════════════════════════════════════════════════════*/


/*
        PonderacionLab AS (
            SELECT
                lc.Laboratorio,
                CAST(CASE
                         /* Para TP-10 no modular el laboratorio único pesa 100 */
                         WHEN lc.ClaveTipoLab = 10 AND lc.Modular = 0 THEN 100
                         /* Si la ponderación es manual, úsala; si es automática, divide entre labs. */
                         WHEN lc.Automatica = 0
                              AND lc.ponderacion IS NOT NULL
                              AND lc.ponderacion <> 0
                              THEN lc.ponderacion
                         /*
                            Automática: se muestra el peso repartido, pero el cálculo
                            usa promedio simple entre los parciales asignados.
                         */
                         WHEN t.TotalLabs > 0 AND lc.LabOrdinal = t.TotalLabs
                              THEN 100.0
                                   - ((FLOOR((100.0 / NULLIF(t.TotalLabs,0)) * 100.0) / 100.0)
                                      * (t.TotalLabs - 1))
                         WHEN t.TotalLabs > 0
                              THEN FLOOR((100.0 / NULLIF(t.TotalLabs,0)) * 100.0) / 100.0
                         /* Valor por defecto */
                         ELSE 0
                     END AS DECIMAL(9,2)) AS Ponderacion,
                CASE
                     WHEN lc.ClaveTipoLab = 10 AND lc.Modular = 0 THEN 1
                     WHEN lc.Automatica = 0
                          AND lc.ponderacion IS NOT NULL
                          AND lc.ponderacion <> 0 THEN 0
                     ELSE 1
                END AS Automatica
            FROM LabAsignado lc
            /* número de laboratorios (para modular=1) */
            CROSS JOIN TotLabs t
        )
        */

        PonderacionLab AS (
    SELECT
        lc.Laboratorio,

        CAST(
            CASE

                /* PRIORIDAD 1:
                   Si existe ponderación manual configurada,
                   respetarla siempre */
                WHEN lc.Automatica = 0
                     AND lc.ponderacion IS NOT NULL
                     AND lc.ponderacion <> 0
                THEN lc.ponderacion

                /* TP no modular sin configuración manual */
                WHEN lc.ClaveTipoLab = 10
                     AND lc.Modular = 0
                THEN 100

                /* Distribución automática */
                WHEN t.TotalLabs > 0
                     AND lc.LabOrdinal = t.TotalLabs
                THEN
                    100.0 -
                    (
                        (
                            FLOOR(
                                (100.0 / NULLIF(t.TotalLabs,0))
                                * 100.0
                            ) / 100.0
                        ) * (t.TotalLabs - 1)
                    )

                WHEN t.TotalLabs > 0
                THEN
                    FLOOR(
                        (100.0 / NULLIF(t.TotalLabs,0))
                        * 100.0
                    ) / 100.0

                ELSE 0

            END
            AS DECIMAL(9,2)
        ) AS Ponderacion,

        CASE

            /* Si existe ponderación manual,
               marcar como NO automática */
            WHEN lc.Automatica = 0
                 AND lc.ponderacion IS NOT NULL
                 AND lc.ponderacion <> 0
            THEN 0

            /* Caso heredado TP no modular */
            WHEN lc.ClaveTipoLab = 10
                 AND lc.Modular = 0
            THEN 1

            ELSE 1

        END AS Automatica

    FROM LabAsignado lc
    CROSS JOIN TotLabs t
)
        

        /* ═══════════════════════════════════════════════════════
           5) Salida final
           ═══════════════════════════════════════════════════════*/
        SELECT
            pa.Laboratorio,
            ISNULL(pl.Ponderacion, 100) AS Ponderacion,
            ISNULL(pl.Automatica, 1)    AS Automatica,
            lc.ClaveTipoLab,
            lc.Modular,
            lc.NumeroParcialesCfg,
            pa.NumeroParcial,
            pa.ClaveTipoExamen,
            pa.Calificacion,
            pa.NumeroClases,
            pa.NumeroFaltas,
            (pa.NumeroClases - pa.NumeroFaltas) AS NumeroAsistencias,
            pa.IdModalidadSd
        FROM Parciales      pa
        LEFT JOIN LabCfg         lc ON lc.Laboratorio = pa.Laboratorio   /* la fila 3-b no tiene lab-hijo */
        LEFT JOIN PonderacionLab pl ON pl.Laboratorio = pa.Laboratorio
        ORDER BY pa.Laboratorio, pa.NumeroParcial;";

            /* ----------------------------------------------------------
               3) Ejecución y llenado
               ----------------------------------------------------------*/
            using (var cmdLab = new SqlCommand(SQL, cn))
            {
                // The subject key must convert to an integer; if it can't, Convert.ToInt32 throws
                // before anything is sent. In the batch this value is the theory subject. Its
                // child laboratories are looked up in MateriasDetalleLaboratorio for the same
                // plan. It also becomes the Laboratorio value of the fallback row that is emitted
                // when no child lab is configured.
                cmdLab.Parameters.AddWithValue("@MateriaParam", Convert.ToInt32(claveMateria));
                // AddWithValue sends strings as NVarChar, and the batch copies them into
                // VARCHAR(10) variables, so only their first ten characters take part in matching.
                // The student key also picks the career used to find child labs. That career is
                // read from the student's AlumnosInscripciones row for this subject, plan, period
                // and cycle through TOP 1 with no ordering. Without such an inscription the
                // comparison is against NULL and no labs are found.
                cmdLab.Parameters.AddWithValue("@ClaveUnicaParam", claveUnica);
                // Cycle and period, together with plan and student, filter every grade lookup in
                // AlumnosParciales, AlumnosParciales_PagosPendientes, Kardex and
                // Kardex_PagosPendientes, so captures from other terms never appear. For labs
                // whose type is not 10, the batch returns every AlumnosParciales capture for that
                // lab under these filters. It keeps any exam type and partial number, and leaves
                // clases and faltas exactly as stored.
                cmdLab.Parameters.AddWithValue("@CicloParam", claveCicloEscolar);
                // Each lab's assigned partial is the lowest numero_parcial among its
                // MateriasPonderaciones rows, chosen by ROW_NUMBER ordered by partial. A lab with
                // no such row defaults to partial 1, a NULL weighting and Automatica 1. Each
                // type-10 modular lab yields exactly one row, at that partial and with exam type
                // 8, even when no grade exists. In that case Calificacion is NULL and clases and
                // faltas become 0.
                cmdLab.Parameters.AddWithValue("@PeriodoParam", Periodo);
                // Plan narrows the labs, their configuration in MateriasxPlanEstudio and the
                // ponderations. When type-10 labs look up a grade, AlumnosParciales wins over
                // AlumnosParciales_PagosPendientes through the prioridad column (2 before 3);
                // within one source the newest fecha_modificacion wins. A type-10 non-modular lab
                // with numero_parciales above zero gets one row per partial, from 1 up to that
                // count, capped at 10 by the fixed Nums list. A count of 3 yields partials 1, 2
                // and 3.
                cmdLab.Parameters.AddWithValue("@PlanParam", Convert.ToInt32(clavePlan));
                // Career filters only MateriasPonderaciones, while the lab list uses the career
                // from the inscription. Weighting is chosen in order. A non-zero ponderation with
                // automatica 0 is kept. Otherwise a type-10 non-modular lab gets 100. Otherwise
                // 100 is split by the lab count, truncated to two decimals, and the lab with the
                // highest code takes the remainder. With 3 labs, the first two get
                // FLOOR(3333.33)/100 = 33.33 and the last gets 100 − 2×33.33 = 33.34.
                cmdLab.Parameters.AddWithValue("@CarreraParam", claveCarrera);

                // Two more cases add rows. A type-10 non-modular lab configured with zero partials
                // yields one row with NULL NumeroParcial and exam type 10, holding its newest
                // exam-type-10 capture. When the subject has no configured child labs and is
                // itself type 10 and non-modular, one row for the subject is added with partial 1
                // and exam type 1. Its grade comes from the newest Kardex or
                // Kardex_PagosPendientes record, and if that gives none, from the newest
                // AlumnosParciales capture of exam type 1.
                using (var da = new SqlDataAdapter(cmdLab))
                {
                    // Fill opens the connection if it is closed and closes it again afterwards; an
                    // already open connection stays open. Rows arrive sorted by Laboratorio, then
                    // NumeroParcial, so the NULL partial of a zero-partial lab comes first within
                    // its lab. NumeroAsistencias is clases minus faltas. For labs that are not
                    // type 10 those counts are not defaulted, so a NULL on either side gives a
                    // NULL attendance. Any SQL error surfaces here as an exception.
                    da.Fill(dt);
                }
            }

            // The table's columns follow the aliases of the final SELECT. The fallback subject row
            // matches neither LabCfg nor PonderacionLab, so its ClaveTipoLab, Modular and
            // NumeroParcialesCfg are NULL, while Ponderacion defaults to 100 and Automatica to 1.
            // Automatica is 0 only when a manual ponderation was applied. The table is empty when
            // no case produces a row, for example when no child lab is found and the subject is
            // not type 10 non-modular.
            return dt;
        }

        /// <summary>
        /// Marca como “SD” la celda indicada de la fila, si la columna existe y está visible.
        /// </summary>
        private void AplicarSDaColumna(DataGridViewRow row, DataGridView grid, string nombreColumna)
        {
            // Checking Contains first avoids the exception that indexing Columns with an unknown
            // name would raise. A hidden column is left untouched, so that cell keeps whatever
            // value and style it already had.
            if (grid.Columns.Contains(nombreColumna) && grid.Columns[nombreColumna].Visible)
            {
                // Locking the cell stops the user from typing over the SD mark; other cells in the
                // row keep their own ReadOnly setting.
                row.Cells[nombreColumna].ReadOnly = true;
                // The value is always the string "SD", whatever the column's value type, so later
                // code that reads this cell must allow for text instead of a number.
                row.Cells[nombreColumna].Value = "SD";
                // The colours are per-cell style overrides and leave the column's default style as
                // it was, so only this cell shows the red mark.
                row.Cells[nombreColumna].Style.BackColor = Color.Red;
                // The foreground is set together with the background so the text stays readable on
                // red.
                row.Cells[nombreColumna].Style.ForeColor = Color.White;
            }
        }

    }
}
