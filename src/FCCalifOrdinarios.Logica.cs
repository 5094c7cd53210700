/*
 * Writes and removes grade records in SQL Server for students of the form's current cycle, period,
 * group and subject, often choosing between a regular table and its _PagosPendientes counterpart.
 * eliminaCalifSiYaPaso deletes exam-type 2 and 3 rows from Kardex and Kardex_PagosPendientes
 * inside one transaction; UpsertAlumnosParciales and DeleteAlumnosParciales write and remove
 * AlumnosParciales rows identified by a seven-column key; PublicarLaboratorios inserts, updates or
 * deletes one Kardex row per linked laboratory the student is enrolled in.
 * IdModalidadDesdePromedio and CalcularIdModalidadSd turn grid cells into small integer codes
 * through MapaRaAId, and RegresaRegistroAdm turns codes back into text. The methods share the form
 * fields claveCicloEscolar, Periodo, claveGrupo, claveMateria, clavePlan and cadenaConexion; a
 * method that receives a SqlConnection expects it already open, while ObtenerDatosAlumnoCarrera,
 * VerificarPagoPendiente and PublicarLaboratorios open their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        /// <summary>
        /// Removes a student's exam-type 2 and 3 rows for one cycle, period, group and subject from
        /// both Kardex and Kardex_PagosPendientes. Each table is counted first and deleted from
        /// only when its count is above zero. All four statements run in one local transaction on
        /// the caller's open connection, so either both deletes take effect or neither does.
        /// SqlConnection does not allow a second local transaction, so the connection must not
        /// already have one pending.
        /// </summary>
        private void eliminaCalifSiYaPaso(
            SqlConnection conn,
            string clave_unica,
            string clave_ciclo_escolar,
            string periodo,
            string claveMateriaKardex,
            string clave_grupo)
        {

            int countKardex = 0, countPagos = 0;
            // Iniciamos transacción
            SqlTransaction tran = conn.BeginTransaction();

            // Every command below is built with tran, because ADO.NET refuses to execute a command
            // on a connection that has a pending local transaction unless the command is enlisted
            // in it.
            try
            {
                // -- 1) Verificar si existe en la tabla Kardex 
                //    con las condiciones:
                //    - clave_ciclo_escolar = @clave_ciclo_escolar
                //    - periodo = @periodo
                //    - clave_grupo = @clave_grupo
                //    - clave_materia = @claveMateriaKardex
                //    - clave_unica = @clave_unica
                //    - clave_tipo_examen IN (2,3) POSIBLE PASO NORMAL/ESPECIAL
                string qKardex = @"
                SELECT COUNT(*)
                FROM Kardex
                WHERE clave_ciclo_escolar = @ClaveCiclo
                  AND periodo = @Periodo
                  AND clave_grupo = @ClaveGrupo
                  AND clave_materia = @ClaveMateria
                  AND clave_unica = @ClaveUnica
                  AND clave_tipo_examen IN (2,3)";

                using (SqlCommand cmd = new SqlCommand(qKardex, conn, tran))
                {
                    cmd.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                    cmd.Parameters.AddWithValue("@Periodo", periodo);
                    cmd.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                    cmd.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                    cmd.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                    // COUNT(*) returns a SQL int, which arrives boxed as Int32, so the direct
                    // (int) cast holds; switching to COUNT_BIG would make it throw.
                    countKardex = (int)cmd.ExecuteScalar();
                }

                // -- 2) Verificar lo mismo en Kardex_PagosPendientes
                string qPago = @"
                SELECT COUNT(*)
                FROM Kardex_PagosPendientes
                WHERE clave_ciclo_escolar = @ClaveCiclo
                  AND periodo = @Periodo
                  AND clave_grupo = @ClaveGrupo
                  AND clave_materia = @ClaveMateria
                  AND clave_unica = @ClaveUnica
                  AND clave_tipo_examen IN (2,3)";

                // The same five filters and exam types as the Kardex count, so a student can be
                // counted in both tables at once.
                using (SqlCommand cmd2 = new SqlCommand(qPago, conn, tran))
                {
                    cmd2.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                    cmd2.Parameters.AddWithValue("@Periodo", periodo);
                    cmd2.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                    cmd2.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                    cmd2.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                    countPagos = (int)cmd2.ExecuteScalar();
                }

                // -- 3) Borrar según resultados
                if (countKardex > 0)
                {
                    string deleteK = @"
                    DELETE FROM Kardex
                    WHERE clave_ciclo_escolar = @ClaveCiclo
                      AND periodo = @Periodo
                      AND clave_grupo = @ClaveGrupo
                      AND clave_materia = @ClaveMateria
                      AND clave_unica = @ClaveUnica
                      AND clave_tipo_examen IN (2,3)";

                    // The DELETE repeats the WHERE clause of the count exactly, so it removes
                    // precisely the rows counted above.
                    using (SqlCommand cmdDel = new SqlCommand(deleteK, conn, tran))
                    {
                        cmdDel.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                        cmdDel.Parameters.AddWithValue("@Periodo", periodo);
                        cmdDel.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                        cmdDel.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                        cmdDel.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                        cmdDel.ExecuteNonQuery();
                    }
                }
                // Checked independently of countKardex, so rows in both tables are removed in the
                // same call.
                if (countPagos > 0)
                {
                    string deleteP = @"
                    DELETE FROM Kardex_PagosPendientes
                    WHERE clave_ciclo_escolar = @ClaveCiclo
                      AND periodo = @Periodo
                      AND clave_grupo = @ClaveGrupo
                      AND clave_materia = @ClaveMateria
                      AND clave_unica = @ClaveUnica
                      AND clave_tipo_examen IN (2,3)";

                    using (SqlCommand cmdDelP = new SqlCommand(deleteP, conn, tran))
                    {
                        cmdDelP.Parameters.AddWithValue("@ClaveCiclo", clave_ciclo_escolar);
                        cmdDelP.Parameters.AddWithValue("@Periodo", periodo);
                        cmdDelP.Parameters.AddWithValue("@ClaveGrupo", clave_grupo);
                        cmdDelP.Parameters.AddWithValue("@ClaveMateria", claveMateriaKardex);
                        cmdDelP.Parameters.AddWithValue("@ClaveUnica", clave_unica);

                        cmdDelP.ExecuteNonQuery();
                    }
                }

                // -- 4) Commit si todo OK
                tran.Commit();
            }
            catch
            {
                // Any exception from a count or a delete lands here; rollback undoes a Kardex
                // delete already executed, so the pending-payments table is never left out of step
                // with Kardex.
                tran.Rollback();
                // Rethrown unchanged so the caller still sees the original error after the
                // rollback.
                throw;
            }
        }



        /// <summary>
        /// Writes one AlumnosParciales row (or its _PagosPendientes variant) for a student and exam
        /// type: it counts rows matching student, cycle, period, group, subject, plan and exam
        /// type, then UPDATEs them when the count is above zero and INSERTs a new row otherwise.
        /// The check, update and insert run on the caller's open connection with no transaction,
        /// while career, generation and plan come from ObtenerDatosAlumnoCarrera over a separate
        /// connection.
        /// </summary>
        private void UpsertAlumnosParciales(
        SqlConnection conn,
        string claveUnica,
        string calificacion,
        int claveTipoExamen,
        bool esPagoPendiente,
        DateTime fechaAplicacion,
        int idModalidadSd)
        {
            // The table name is built into the SQL text rather than passed as a parameter, since
            // SQL Server does not allow parameterised table names; it is always one of these two
            // literals.
            string tabla = (esPagoPendiente == true)
                ? "AlumnosParciales_PagosPendientes"
                : "AlumnosParciales";

            // Obtenemos info de la tabla AlumnosCarreras
            DatosAlumnoCarrera datos = ObtenerDatosAlumnoCarrera(claveUnica);
            // A student with no active AlumnosCarreras row gets no write at all, and the caller is
            // not told.
            if (datos == null)
            {
                //No se encontraron datos en la tabla alumnoscarreras correspondientes a este estudiante
                return;
            }

            // Preparamos variables para la inserción/actualización
            // Null form context collapses to an empty string, so the match below then looks for
            // rows with empty ciclo, periodo, grupo or materia rather than failing.
            string cicloEscolar = (this.claveCicloEscolar != null) ? this.claveCicloEscolar : "";
            string periodo = (this.Periodo != null) ? this.Periodo : "";
            string grupo = (this.claveGrupo != null) ? this.claveGrupo : "";
            string materia = (this.claveMateria != null) ? this.claveMateria : "";
            // The operating-system login of the person running the form, stored in modifico.
            string modificador = Environment.UserName;

            // Both totals are computed before the existence check so the same values serve the
            // UPDATE and the INSERT branch.
            int sumaFaltas = ObtenerSumaFaltas(conn, claveUnica, esPagoPendiente);
            int sumaClases = ObtenerSumaNumeroClases(conn, claveUnica, esPagoPendiente);

            // Stored in fecha_captura from the client clock, whereas fecha_modificacion is set
            // with GETDATE() on the server, so the two columns can differ slightly.
            DateTime fechaModificacion = DateTime.Now;

            // Determinar fechaEntrega
            DateTime fechaEntrega = dtPFechaEntrega.Value;

            // Mes según la fecha de aplicación
            int mesCalculado = fechaAplicacion.Month;

            // === REVISAR SI EXISTE EL REGISTRO ===
            string sqlCheck = $@"
                                                SELECT COUNT(*)
                                                FROM {tabla}
                                                WHERE clave_unica         = @clave_unica
                                                  AND clave_ciclo_escolar = @ciclo
                                                  AND periodo             = @periodo
                                                  AND clave_grupo         = @grupo
                                                  AND clave_materia       = @materia
                                                  AND cve_plan_estudios   = @plan
                                                  AND clave_tipo_examen   = @tipo;
                                            ";
            // The count uses the same seven columns as the UPDATE's WHERE clause, so if more than
            // one row matches, all of them are updated together.
            using (SqlCommand cmdCheck = new SqlCommand(sqlCheck, conn))
            {
                cmdCheck.Parameters.AddWithValue("@clave_unica", claveUnica);
                cmdCheck.Parameters.AddWithValue("@ciclo", cicloEscolar);
                cmdCheck.Parameters.AddWithValue("@periodo", periodo);
                cmdCheck.Parameters.AddWithValue("@grupo", grupo);
                cmdCheck.Parameters.AddWithValue("@materia", materia);
                // The plan in the key comes from AlumnosCarreras, whereas DeleteAlumnosParciales
                // matches on the form's clavePlan; the two methods address the same row only when
                // these values agree.
                cmdCheck.Parameters.AddWithValue("@plan", datos.ClavePlanEstudios);
                cmdCheck.Parameters.AddWithValue("@tipo", claveTipoExamen);

                // Convert.ToInt32 accepts the boxed Int32 that COUNT(*) returns.
                int existe = Convert.ToInt32(cmdCheck.ExecuteScalar());
                if (existe > 0)
                {
                    // === UPDATE ===
                    string sqlUpdate = $@"
                UPDATE {tabla}
                   SET calificacion                 = @calificacion,
                       numero_faltas                = @numeroFaltas,
                       numero_clases               = @numeroClases,
                       fecha_modificacion          = GETDATE(),
                       modifico                    = @modifico,
                       cve_carrera                 = @cveCarrera,
                       generacion                  = @generacion,
                       cve_plan_estudios           = @planEstudiosSession,
                       fecha_aplicacion_examen     = @fechaAplicacion,
                       fecha_captura               = @fechaCaptura,
                       fecha_entrega_calificaciones= @fechaEntrega,
                       mes                         = @mes,
                       id_modalidad_sd             = @idModalidadSd
                 WHERE clave_unica         = @clave_unica
                   AND clave_ciclo_escolar = @ciclo
                   AND periodo             = @periodo
                   AND clave_grupo         = @grupo
                   AND clave_materia       = @materia
                   AND cve_plan_estudios   = @plan
                   AND clave_tipo_examen   = @tipo;
            ";
                    // The update leaves activo untouched, so a row previously set inactive keeps
                    // that state, and cve_plan_estudios is rewritten with the same value it was
                    // matched on.
                    using (SqlCommand cmdUp = new SqlCommand(sqlUpdate, conn))
                    {
                        cmdUp.Parameters.AddWithValue("@calificacion", calificacion);
                        cmdUp.Parameters.AddWithValue("@numeroFaltas", sumaFaltas);
                        cmdUp.Parameters.AddWithValue("@numeroClases", sumaClases);
                        cmdUp.Parameters.AddWithValue("@modifico", modificador);
                        cmdUp.Parameters.AddWithValue("@cveCarrera", datos.ClaveCarrera);
                        cmdUp.Parameters.AddWithValue("@generacion", datos.Generacion);
                        cmdUp.Parameters.AddWithValue("@planEstudiosSession", datos.ClavePlanEstudios);
                        cmdUp.Parameters.AddWithValue("@fechaAplicacion", fechaAplicacion);
                        cmdUp.Parameters.AddWithValue("@fechaCaptura", fechaModificacion);
                        cmdUp.Parameters.AddWithValue("@fechaEntrega", fechaEntrega);
                        cmdUp.Parameters.AddWithValue("@mes", mesCalculado);
                        cmdUp.Parameters.AddWithValue("@idModalidadSd", idModalidadSd);

                        cmdUp.Parameters.AddWithValue("@clave_unica", claveUnica);
                        cmdUp.Parameters.AddWithValue("@ciclo", cicloEscolar);
                        cmdUp.Parameters.AddWithValue("@periodo", periodo);
                        cmdUp.Parameters.AddWithValue("@grupo", grupo);
                        cmdUp.Parameters.AddWithValue("@materia", materia);
                        cmdUp.Parameters.AddWithValue("@plan", datos.ClavePlanEstudios);
                        cmdUp.Parameters.AddWithValue("@tipo", claveTipoExamen);

                        // Each column named in the SET list is overwritten on every call, whether
                        // or not the grade changed.
                        cmdUp.ExecuteNonQuery();
                    }
                }
                else
                {
                    // === INSERT ===
                    string sqlInsert = $@"
                INSERT INTO {tabla}(
                    clave_unica,
                    clave_ciclo_escolar,
                    periodo,
                    clave_grupo,
                    clave_materia,
                    cve_plan_estudios,
                    clave_tipo_examen,
                    calificacion,
                    numero_faltas,
                    numero_clases,
                    fecha_modificacion,
                    modifico,
                    activo,
                    cve_carrera,
                    generacion,
                    fecha_aplicacion_examen,
                    fecha_captura,
                    fecha_entrega_calificaciones,
                    mes,
                    id_modalidad_sd
                )
                VALUES(
                    @clave_unica,
                    @ciclo,
                    @periodo,
                    @grupo,
                    @materia,
                    @plan,
                    @tipo,
                    @calificacion,
                    @numeroFaltas,
                    @numeroClases,
                    GETDATE(),
                    @modifico,
                    1,
                    @cveCarrera,
                    @generacion,
                    @fechaAplicacion,
                    @fechaCaptura,
                    @fechaEntrega,
                    @mes,
                    @idModalidadSd
                );
            ";
                    // New rows are created with activo = 1 and a server-side fecha_modificacion;
                    // the parameters match the UPDATE's apart from the plan, which is bound once
                    // as @plan.
                    using (SqlCommand cmdIns = new SqlCommand(sqlInsert, conn))
                    {
                        cmdIns.Parameters.AddWithValue("@clave_unica", claveUnica);
                        cmdIns.Parameters.AddWithValue("@ciclo", cicloEscolar);
                        cmdIns.Parameters.AddWithValue("@periodo", periodo);
                        cmdIns.Parameters.AddWithValue("@grupo", grupo);
                        cmdIns.Parameters.AddWithValue("@materia", materia);
                        cmdIns.Parameters.AddWithValue("@plan", datos.ClavePlanEstudios);
                        cmdIns.Parameters.AddWithValue("@tipo", claveTipoExamen);
                        cmdIns.Parameters.AddWithValue("@calificacion", calificacion);
                        cmdIns.Parameters.AddWithValue("@numeroFaltas", sumaFaltas);
                        cmdIns.Parameters.AddWithValue("@numeroClases", sumaClases);
                        cmdIns.Parameters.AddWithValue("@modifico", modificador);
                        cmdIns.Parameters.AddWithValue("@cveCarrera", datos.ClaveCarrera);
                        cmdIns.Parameters.AddWithValue("@generacion", datos.Generacion);
                        cmdIns.Parameters.AddWithValue("@fechaAplicacion", fechaAplicacion);
                        cmdIns.Parameters.AddWithValue("@fechaCaptura", fechaModificacion);
                        cmdIns.Parameters.AddWithValue("@fechaEntrega", fechaEntrega);
                        cmdIns.Parameters.AddWithValue("@mes", mesCalculado);
                        cmdIns.Parameters.AddWithValue("@idModalidadSd", idModalidadSd);

                        cmdIns.ExecuteNonQuery();
                    }
                }
            }
        }



        /// <summary>
        /// Publishes a student's laboratory practice grade to Kardex (or Kardex_PagosPendientes)
        /// for every laboratory linked to the form's theory subject, career and plan. A first
        /// connection loads the laboratory keys; a second walks the grid rows of that student and,
        /// per laboratory the student is enrolled in, deletes the type-1 row when borrarRegistro is
        /// true, updates it when either grade changed, or inserts it when missing. Statements run
        /// without a transaction, so each write is kept even if a later one fails.
        /// </summary>
        private void PublicarLaboratorios(string clave_unica, DateTime fechaAplicacion, string califOrdiActual, bool borrarRegistro)
        {
            // Quién modificó
            string modificador = Environment.UserName;

            // Consultar cuántos registros hay en el GridView para este clave_unica
            //    Por cada fila del teórico, se generan N inserciones en Kardex
            //    donde N = número de laboratorios en MateriasDetalleLaboratorio
            //    que pertenecen a (clave_materia, clave_carrera, clave_plan_estudios)

            // Obtener los laboratorios del plan
            //       en la tabla MateriasDetalleLaboratorio
            var listaLab = new List<decimal>();
            // This connection is disposed before the grid loop, so the laboratory list is fully
            // read first and the second connection carries no open reader.
            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                string sqlBuscarLab = @"
            SELECT clave_laboratorio
            FROM MateriasDetalleLaboratorio
            WHERE clave_materia = @mat
              AND clave_carrera = @car
              AND clave_plan_estudios = @plan";

                using (SqlCommand cmd = new SqlCommand(sqlBuscarLab, conn))
                {
                    // Convert.ToDecimal turns a null claveMateria into 0 and throws
                    // FormatException on text that is not a number.
                    cmd.Parameters.Add("@mat", SqlDbType.Decimal).Value =
                        Convert.ToDecimal(this.claveMateria);         // materia teórica
                    // A null career becomes an empty string, which then matches only rows with an
                    // empty clave_carrera.
                    cmd.Parameters.Add("@car", SqlDbType.VarChar, 3).Value =
                        Convert.ToString(this.claveCarrera ?? "");    // carrera
                    cmd.Parameters.Add("@plan", SqlDbType.Decimal).Value =
                        Convert.ToDecimal(this.clavePlan);            // plan

                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                            listaLab.Add(rd.GetDecimal(0)); // p. ej., 24, 31, 48, ...
                    }
                }
            }

            // With no linked laboratories nothing is written, not even deletions when
            // borrarRegistro is true.
            if (listaLab.Count == 0)
                return; // no hay laboratorios asociados

            // Abrir conexión y barrer filas del GridView
            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                // Every grid row is visited, but only rows whose trimmed clave_unica equals the
                // argument are processed; if the student appears in several rows, each one writes
                // in turn and the last row's values remain.
                foreach (DataGridViewRow dgvRow in GridViewAlumnos.Rows)
                {
                    // Skips the blank placeholder row that a DataGridView shows for adding new
                    // entries.
                    if (dgvRow.IsNewRow) continue;

                    // Tomamos los datos de esa fila:
                    string cu = dgvRow.Cells["clave_unica"].Value?.ToString().Trim();
                    // The cell value is trimmed but the argument is compared as given and with
                    // case-sensitive equality, so a key carrying spaces or differing in case
                    // matches no row.
                    if (cu != clave_unica)
                    {
                        continue; // Saltar esta fila, no pertenece al alumno actual
                    }
                    // Practice grade and theory ordinary grade come from fixed column names; a
                    // missing column makes the cell lookup throw.
                    string califPrac = dgvRow.Cells["laboratorio_practica"].Value?.ToString().Trim();
                    string califOrdi = dgvRow.Cells["ordinario"].Value?.ToString().Trim();
                    // Saltar si falta información esencial
                    if (string.IsNullOrEmpty(cu) ||
                        string.IsNullOrEmpty(califPrac))
                    {
                        // An empty practice grade skips the row entirely, so an existing
                        // laboratory record is neither updated nor deleted, even with
                        // borrarRegistro true.
                        continue;
                    }

                    // Normalizamos
                    string calPrac = califPrac.ToUpper();

                    // Ver si la calificación final teórica "ordinario" ≥6
                    bool teorAprobada = (califOrdi == "AC" ||
                                         (decimal.TryParse(califOrdi?.Replace(',', '.'), out decimal vOrdi) && vOrdi >= 6.0m)
                                         );
                    // Determinar el estado a grabar en Kardex: el registro del laboratorio sigue
                    // a la teoría.
                    string estado_materia = teorAprobada ? "A" : "R";

                    // Verificamos si tiene pago pendiente que no se haya cumplido
                    bool esPagoPendiente = VerificarPagoPendiente(cu, claveCicloEscolar);
                    // At this point estado_materia is "A" when ordinario is "AC" or parses, after
                    // comma becomes dot, to 6 or more: "7,5" gives 7.5 and "A", while "5.9", "NP"
                    // or an empty cell give "R". The payment check opens its own connection for
                    // every processed row, and its result picks the table used by the lookup,
                    // delete, update and insert below.
                    string tablaDestino = esPagoPendiente ? "Kardex_PagosPendientes" : "Kardex";

                    // Buscar datos en la tabla AlumnosInscripciones para esa fila
                    DatosInscripcion datosInsc = ObtenerDatosAlumnoInscripcion(conn, cu);
                    // Without an inscription row there is no plan, career, modality or generation
                    // for an INSERT, so every laboratory of this row is skipped.
                    if (datosInsc == null)
                    {
                        // No encontramos la inscripción => se omite
                        continue;
                    }

                    // === Para CADA LABORATORIO en la lista (listaLab), insertar/actualizar en la misma tabla Kardex ===
                    foreach (decimal labClave in listaLab)
                    {
                        // Buscar si el alumno está inscrito en ese laboratorio
                        string grupoLab = ObtenerGrupoLaboratorio(conn, cu, labClave);
                        // An empty group means no AlumnosInscripciones row for this laboratory in
                        // the form's cycle and period, or a NULL group.
                        if (grupoLab == "")
                        {
                            // No está inscrito en este lab => skip
                            continue;
                        }

                        // Verificar en la tabla kardex(o Kardex_PagosPendientes) si ya existe el registro de laboratorio(labClave, cu, ciclo, tipo=1)

                        string calificacionExistente = null;
                        // The lookup matches on student, laboratory, cycle and exam type 1 only,
                        // ignoring group and period; ExecuteScalar yields null with no row, while
                        // a NULL calificacion arrives as DBNull and becomes an empty existing
                        // grade.
                        using (SqlCommand cmd = new SqlCommand($@"
                        SELECT calificacion
                        FROM {tablaDestino}
                        WHERE clave_unica = @cu
                          AND clave_materia = @lab
                          AND clave_ciclo_escolar = @ciclo
                          AND clave_tipo_examen = 1", conn))
                        {
                            cmd.Parameters.AddWithValue("@cu", cu);
                            cmd.Parameters.Add("@lab", SqlDbType.Decimal).Value = labClave;
                            cmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);

                            object result = cmd.ExecuteScalar();
                            if (result != null)
                                calificacionExistente = result.ToString().Trim();
                        }

                        // Si ya existe la calificación
                        if (calificacionExistente != null)
                        {
                            // Si borrarRegistro es false y la nueva califPrac difiere de la existente, hacemos update
                            if (borrarRegistro == true)
                            {
                                // Removes every type-1 row for this laboratory and cycle
                                // regardless of group or period, matching the lookup's scope.
                                string sqlDel = $@"
                                      DELETE FROM {tablaDestino}
                                      WHERE clave_unica = @cu
                                        AND clave_materia = @lab
                                        AND clave_ciclo_escolar = @ciclo
                                        AND clave_tipo_examen = 1";
                                using (SqlCommand cmdDel = new SqlCommand(sqlDel, conn))
                                {
                                    cmdDel.Parameters.AddWithValue("@cu", cu);
                                    cmdDel.Parameters.Add("@lab", SqlDbType.Decimal).Value = labClave;
                                    cmdDel.Parameters.AddWithValue("@ciclo", claveCicloEscolar);

                                    cmdDel.ExecuteNonQuery();
                                }
                            }
                            else if (!calificacionExistente.Equals(calPrac, StringComparison.OrdinalIgnoreCase) ||
                                !string.Equals(califOrdiActual, califOrdi, StringComparison.OrdinalIgnoreCase))
                            {
                                // Hacemos un UPDATE (SI PASARIA OTRA VEZ O VENIA DE PASO)
                                string sqlUpdLab = $@"
                                    UPDATE {tablaDestino}
                                    SET calificacion = @calif,
                                        estado_materia = @estado,
                                        fecha_modificacion = GETDATE(),
                                        modifico = @modifico
                                    WHERE clave_unica = @cu
                                      AND clave_materia = @lab
                                      AND clave_ciclo_escolar = @ciclo
                                      AND clave_tipo_examen = 1";
                                // Runs only when the stored grade differs, ignoring case, from the
                                // grid's practice grade, or when califOrdiActual differs from the
                                // grid's ordinario: stored "8", grid "8" and an unchanged
                                // ordinario write nothing, whereas ordinario moving from "5" to
                                // "7" rewrites the row with estado "A". The WHERE clause has the
                                // same scope as the lookup.
                                using (SqlCommand cmdUpd = new SqlCommand(sqlUpdLab, conn))
                                {
                                    cmdUpd.Parameters.AddWithValue("@calif", calPrac);
                                    cmdUpd.Parameters.AddWithValue("@estado", estado_materia);
                                    // Environment.UserName normally has a value; the "0" fallback
                                    // keeps the parameter non-null.
                                    cmdUpd.Parameters.AddWithValue("@modifico", modificador ?? "0");
                                    cmdUpd.Parameters.AddWithValue("@cu", cu);
                                    cmdUpd.Parameters.Add("@lab", SqlDbType.Decimal).Value = labClave;
                                    cmdUpd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);

                                    cmdUpd.ExecuteNonQuery();
                                }
                            }
                        }
                        else
                        {
                            // No existe, hacemos INSERT
                            string sqlIns = $@"
                            INSERT INTO {tablaDestino} (
                                clave_unica, clave_materia, clave_grupo,
                                cve_plan_estudios, cve_carrera, periodo, clave_ciclo_escolar,
                                fecha_acta, estado_materia, numero_oportunidad, numero_asistencias,
                                modifico, fecha_modificacion,
                                id_tipo_modalidad, activo, generacion,
                                fecha_entrega_calificaciones,
                                id_modalidad_sd, clave_tipo_autorizacion,
                                rpe_profesor, clave_tipo_examen, calificacion
                            )
                            VALUES (
                                @cu, @lab, @grupo,
                                @plan, @carrera, @periodo, @ciclo,
                                @fechaAp, @estado, 1, 0,
                                @modifico, GETDATE(),
                                @idTipoModalidad, @activo, @generacion,
                                GETDATE(),
                                1, 1,
                                @rpe, 1, @calif
                            );";

                            // Inserts with fixed values numero_oportunidad 1, numero_asistencias
                            // 0, id_modalidad_sd 1, clave_tipo_autorizacion 1 and
                            // clave_tipo_examen 1; fecha_acta takes the application date,
                            // clave_grupo the laboratory group, and plan and career come from the
                            // inscription rather than from the form's clavePlan.
                            using (SqlCommand cmdIns = new SqlCommand(sqlIns, conn))
                            {
                                cmdIns.Parameters.AddWithValue("@cu", cu);
                                cmdIns.Parameters.Add("@lab", SqlDbType.Decimal).Value = labClave;
                                cmdIns.Parameters.AddWithValue("@grupo", grupoLab);
                                cmdIns.Parameters.AddWithValue("@plan", datosInsc.CvePlanEstudios);
                                cmdIns.Parameters.AddWithValue("@carrera", datosInsc.CveCarrera);
                                cmdIns.Parameters.AddWithValue("@periodo", Periodo);
                                cmdIns.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                                cmdIns.Parameters.AddWithValue("@fechaAp", fechaAplicacion);
                                cmdIns.Parameters.AddWithValue("@estado", estado_materia);
                                cmdIns.Parameters.AddWithValue("@modifico", modificador ?? "0");
                                cmdIns.Parameters.AddWithValue("@idTipoModalidad", datosInsc.IdTipoModalidad);
                                // The inscription's boolean flag is sent as 1 or 0 for the activo
                                // column.
                                cmdIns.Parameters.AddWithValue("@activo", datosInsc.Activo ? 1 : 0);
                                cmdIns.Parameters.AddWithValue("@generacion", datosInsc.Generacion);
                                cmdIns.Parameters.AddWithValue("@rpe", rpe_profesor ?? "0");
                                cmdIns.Parameters.AddWithValue("@calif", calPrac);

                                cmdIns.ExecuteNonQuery();
                            }
                        }
                    } // fin foreach laboratorio
                } // fin foreach gridview row
            } // fin using conn
        }

        /// <summary>
        /// Returns the student's group in one laboratory for the form's cycle and period, or an
        /// empty string when no row matches or the group is NULL. With several matches the row
        /// returned is whichever the server yields first, since the query has no ORDER BY.
        /// </summary>
        private string ObtenerGrupoLaboratorio(SqlConnection cn, string claveUnica, decimal claveLab)
        {
            using (SqlCommand cmd = new SqlCommand(@"
        SELECT TOP 1 clave_grupo
        FROM   AlumnosInscripciones
        WHERE  clave_unica         = @cu
          AND  clave_materia       = @lab
          AND  clave_ciclo_escolar = @ciclo
          AND  periodo             = @periodo", cn))
            {
                cmd.Parameters.AddWithValue("@cu", claveUnica);
                cmd.Parameters.Add("@lab", SqlDbType.Decimal).Value = claveLab;
                // A null cycle or period is sent as an empty string, so it matches only rows
                // holding empty values.
                cmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar ?? "");
                cmd.Parameters.AddWithValue("@periodo", Periodo ?? "");

                object r = cmd.ExecuteScalar();
                return (r == null || r == DBNull.Value) ? "" : r.ToString().Trim();
            }
        }


        /// <summary>
        /// Derives a modality code from a grid row and exam type. When UsaPromParc is false and the
        /// type is 10, only examen_ordinario counts; otherwise a reg_adm_par value other than blank
        /// or EO wins through MapaRaAId, and failing that the grade picks a band. Example with
        /// reg_adm_par blank and type 10: "6" gives 1, "5,5" becomes 5.5 and gives 2, "4" gives 3,
        /// "NP" gives 2, "abc" gives 0.
        /// </summary>
        private int IdModalidadDesdePromedio(DataGridViewRow row, int claveTipoExamen)
        {
            if (!UsaPromParc && claveTipoExamen == 10)
            {
                var objC = row.Cells["examen_ordinario"].Value;
                string califC = (objC != null ? objC.ToString() : "").Trim().ToUpper();
                // NP and SD both give 2, the same code MapaRaAId assigns to EE.
                if (califC == "NP" || califC == "SD") return 2;
                decimal d;
                // In this branch any parseable number gives 1, even a failing one such as "3".
                if (decimal.TryParse(califC.Replace(",", "."), out d))
                    return 1;
                return 0;
            }
            else
            {
                var objRA = row.Cells["reg_adm_par"].Value;
                var objC = row.Cells["examen_ordinario"].Value;
                var objO = row.Cells["ordinario"].Value;
                string regAdm = (objRA != null) ? objRA.ToString().Trim().ToUpper() : "";

                if (claveTipoExamen == 1)
                {
                    string califO = (objO != null ? objO.ToString() : "").Trim().ToUpper();
                    if (califO == "SD")
                    {
                        // With a single exam configured, SD in ordinario on an extraordinary
                        // attempt returns 5, the RM code, before reg_adm_par is consulted.
                        if (numeroExamenes == 1)
                        {
                            return 5;
                        }
                    }
                }
                // Any non-EO administrative code takes precedence over the grade; an unrecognised
                // code maps to 0.
                if (!(string.IsNullOrEmpty(regAdm) || regAdm == "EO"))
                    return MapaRaAId(regAdm);

                // Evaluar en base a calificación
                string califStr = "";
                // Type 10 reads examen_ordinario and type 1 reads ordinario, both with the same
                // bands: 6 or more gives 1, 5 up to 6 gives 2, below 5 gives 3.
                if (claveTipoExamen == 10)
                {
                    // Examen ordinario
                    califStr = (objC != null ? objC.ToString() : "").Trim().ToUpper();
                    if (califStr == "NP" || califStr == "SD") return 2; // Se quedó debiendo
                    decimal valorC;
                    if (decimal.TryParse(califStr.Replace(",", "."), out valorC))
                    {
                        if (valorC >= 6) return 1;   // Acreditado
                        if (valorC >= 5) return 2;   // Se quedó debiendo
                        return 3;                    // Estará debiendo
                    }
                }
                else if (claveTipoExamen == 1)
                {
                    // Examen extraordinario
                    califStr = (objO != null ? objO.ToString() : "").Trim().ToUpper();
                    if (califStr == "NP" || califStr == "SD") return 2; // Se quedó debiendo
                    decimal valorO;
                    if (decimal.TryParse(califStr.Replace(",", "."), out valorO))
                    {
                        if (valorO >= 6) return 1;
                        if (valorO >= 5) return 2;
                        return 3;
                    }
                }
                else if (claveTipoExamen == 9)
                {
                    // Reached only when regAdm is blank or EO, so this yields 0 for blank and 1
                    // for EO.
                    return MapaRaAId(regAdm);
                }
                // Other exam types, and grades that neither parse nor read NP or SD, give 0.
                return 0;
            }
        }

        /// <summary>
        /// Computes the modality code stored as id_modalidad_sd. Type 9 maps reg_adm_par directly;
        /// type 10 prefers a non-EO reg_adm_par, then NP or SD, then the examen_ordinario bands;
        /// type 1 uses only ordinario; any other type gives 0. Unlike IdModalidadDesdePromedio it
        /// never looks at UsaPromParc or numeroExamenes, and reg_adm_par has no effect on type 1.
        /// </summary>
        private int CalcularIdModalidadSd(DataGridViewRow row, int claveTipoExamen)
        {
            // adm stays null when the cell is empty; both IsNullOrEmpty and MapaRaAId accept null,
            // the latter returning 0.
            string adm = row.Cells["reg_adm_par"]?.Value?.ToString()?.Trim().ToUpper();
            string examenO = row.Cells["examen_ordinario"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? ""; // NP/SD/num
            string ordinario = row.Cells["ordinario"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? ""; // NP/SD/num

            // === REGLA 1: ADM (si viene EO/EE/ET/ER/RM) ===
            if (claveTipoExamen == 9) // Extraordinario
                return MapaRaAId(adm);
            else if (claveTipoExamen == 10)// Ordinario
            {
                // 1) ADM (blank falls back to the grade bands, as EO does)
                if (!string.IsNullOrEmpty(adm) && !string.Equals(adm, "EO", StringComparison.OrdinalIgnoreCase))
                    return MapaRaAId(adm);

                // 3) SD-EE (extra es obligatorio)
                if (examenO == "NP" || examenO == "SD")
                    return MapaRaAId("EE");


                // 4) Calificación numérica ordinario
                if (decimal.TryParse(examenO.Replace(",", "."), out var califOrd))
                {
                    // Bands on examen_ordinario: "6.0" gives 1, "5,9" becomes 5.9 and gives 2,
                    // "4.99" gives 3; NP and SD were already sent to code 2 through EE.
                    if (califOrd >= 6m) return 1; // Acreditado
                    if (califOrd >= 5m) return 2; // Debe extraordinario
                    return 3;                      // Debe temario
                }
                return 0;
            }
            else if (claveTipoExamen == 1)// Extraordinario
            {
                // For extraordinary attempts NP and SD in ordinario map to EE, which is 2.
                if (ordinario == "SD" || ordinario == "NP")
                    return MapaRaAId("EE");

                // Same bands as the ordinary branch, applied to the ordinario column: "7" gives 1,
                // "5" gives 2, "2" gives 3, and unparseable text gives 0.
                if (decimal.TryParse(ordinario.Replace(",", "."), out var califExt))
                {
                    if (califExt >= 6m) return 1; // Acreditado
                    if (califExt >= 5m) return 2; // Extemporáneo
                    return 3;                      // Debe temario
                }
                return 0;
            }
            else
                return 0;
        }


        /// <summary>
        /// Convierte una cadena de texto a un entero según el mapeo
        /// EO->1, EE->2, ET->3, ER->4, RM->5
        /// </summary>
        private static int MapaRaAId(string ra)
        {
            if (ra == null) return 0;
            // Trimmed and upper-cased first, so " ee" gives 2; null and any text outside the five
            // codes, including an empty string, give 0.
            switch (ra.Trim().ToUpperInvariant())
            {
                case "EO": return 1; // Acreditado / Ord.
                case "EE": return 2;          // Se quedó / Ext.
                case "ET": return 3;           // Debiendo / Temario
                case "ER": return 4;
                case "RM": return 5;
            }
            return 0;
        }

        /// <summary>
        /// Turns codes 1 to 5 back into EO, EE, ET, ER and RM; any other number comes back as its
        /// decimal text, so 0 returns "0". RegresaRegistroAdm(MapaRaAId(x)) reproduces x only for
        /// the five known codes.
        /// </summary>
        private string RegresaRegistroAdm(int indice)
        {
            if (indice == 1)
                return "EO";
            else if (indice == 2)
                return "EE";
            else if (indice == 3)
                return "ET";
            else if (indice == 4)
                return "ER";
            else if (indice == 5)
                return "RM";
            return indice.ToString();
        }

        // Para borrar si existe...
        private void DeleteAlumnosParciales(
             SqlConnection conn,
             string claveUnica,
             int claveTipoExamen,
             bool esPagoPendiente)
        {
            // Deletes the student's rows for one exam type using the same seven-column key as
            // UpsertAlumnosParciales, with null form fields sent as empty strings, on the caller's
            // open connection and without a transaction. Matching no row is not an error. The plan
            // comes from the form's clavePlan, not from AlumnosCarreras.
            string tabla = (esPagoPendiente == true)
                ? "AlumnosParciales_PagosPendientes"
                : "AlumnosParciales";

            string sql = $@"
        DELETE FROM {tabla}
        WHERE clave_unica         = @clave_unica
          AND clave_ciclo_escolar = @ciclo
          AND periodo             = @periodo
          AND clave_grupo         = @grupo
          AND clave_materia       = @materia
          AND cve_plan_estudios   = @plan
          AND clave_tipo_examen   = @tipo;
    ";
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@clave_unica", claveUnica);
                cmd.Parameters.AddWithValue("@ciclo", this.claveCicloEscolar ?? "");
                cmd.Parameters.AddWithValue("@periodo", this.Periodo ?? "");
                cmd.Parameters.AddWithValue("@grupo", this.claveGrupo ?? "");
                cmd.Parameters.AddWithValue("@materia", this.claveMateria ?? "");
                // The explicit (decimal) cast makes AddWithValue infer a decimal parameter for the
                // plan column.
                cmd.Parameters.AddWithValue("@plan", (decimal)clavePlan);
                cmd.Parameters.AddWithValue("@tipo", claveTipoExamen);

                cmd.ExecuteNonQuery();
            }
        }



        /// <summary>
        /// Consulta datos en AlumnosCarreras para el alumno.
        /// Devuelve un objeto con plan, carrera, generación, etc.
        /// Retorna null si no se encontró info.
        /// </summary>
        private DatosAlumnoCarrera ObtenerDatosAlumnoCarrera(string claveUnica)
        {
            // Reads plan, career and generation from the student's active AlumnosCarreras row over
            // a new connection. Only the first row read is used, so with several active rows the
            // choice depends on server order. A NULL in any of the three columns makes its typed
            // getter throw, and generacion is read as a decimal and truncated, so 12.7 would
            // become 12.
            DatosAlumnoCarrera datos = null;
            using (SqlConnection c2 = new SqlConnection(cadenaConexion))
            {
                c2.Open();

                string sqlCarr = @"
            SELECT clave_plan_estudios, clave_carrera, generacion
            FROM dbo.AlumnosCarreras
            WHERE clave_unica = @ClaveUnica
              AND activo = 1;";

                using (SqlCommand cmdCarr = new SqlCommand(sqlCarr, c2))
                {
                    cmdCarr.Parameters.AddWithValue("@ClaveUnica", claveUnica);

                    using (SqlDataReader dr2 = cmdCarr.ExecuteReader())
                    {
                        if (dr2.Read())
                        {
                            datos = new DatosAlumnoCarrera
                            {
                                ClavePlanEstudios = dr2.GetDecimal(dr2.GetOrdinal("clave_plan_estudios")),
                                ClaveCarrera = dr2.GetString(dr2.GetOrdinal("clave_carrera")),
                                Generacion = (int)dr2.GetDecimal(dr2.GetOrdinal("generacion"))
                            };
                        }
                    }
                }
            }
            return datos;
        }

        /// <summary>
        /// Verifica si el alumno tiene algún pago con (clave_pago=2 o 10) de este ciclo
        /// pendiente.
        /// Si no hay registro => se toma como pago pendiente (true).
        /// En el primer registro que no está al corriente (pagos_al_corriente = 0):
        /// sin prórroga => pago pendiente (true); con prórroga => al corriente (false).
        /// Si todos están al corriente => false.
        /// </summary>
        private bool VerificarPagoPendiente(string claveUnica, string cicloEscolar)
        {
            // Opens a new connection on each call. A NULL pagos_al_corriente counts as not current
            // and a NULL prorroga_pago as no extension, so rows (1,0) then (0,1) return false, a
            // single row (0,0) returns true, and a row (NULL,NULL) returns true; rows after the
            // first non-current one are never read.
            using (SqlConnection conn = new SqlConnection(cadenaConexion))
            {
                conn.Open();

                // Obtenemos TODOS los pagos (de 2 o 10) del alumno y ciclo.
                string sql = @"
            SELECT pagos_al_corriente, prorroga_pago 
            FROM AlumnosPagos 
            WHERE clave_unica   = @ClaveUnica 
              AND ciclo_escolar = @CicloEscolar
              AND clave_pago IN (2, 10); 
        ";

                using SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@ClaveUnica", claveUnica);
                cmd.Parameters.AddWithValue("@CicloEscolar", cicloEscolar);

                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    // Si no hay registros, no pagó => está pendiente
                    if (!rd.HasRows)
                    {
                        return true; // pago pendiente
                    }

                    // Si hay registros, evaluamos uno a uno
                    while (rd.Read())
                    {
                        // Obtenemos el campo pagos_al_corriente
                        bool alCorriente = !rd.IsDBNull(rd.GetOrdinal("pagos_al_corriente"))
                                           && rd.GetBoolean(rd.GetOrdinal("pagos_al_corriente"));

                        // Si NO está al corriente, revisamos la prórroga
                        if (!alCorriente)
                        {
                            // Returning inside the using blocks still disposes the reader and
                            // connection.
                            bool prorroga = !rd.IsDBNull(rd.GetOrdinal("prorroga_pago"))
                                            && rd.GetBoolean(rd.GetOrdinal("prorroga_pago"));

                            // Sin prórroga => pago pendiente; con prórroga => al corriente
                            return !prorroga;
                        }
                    }
                }
            }

            // Si llegamos aquí, todos los pagos están al corriente
            return false;
        }
    }

    // Datos del alumno en AlumnosCarreras que usa el cálculo de la calificación final
    public class DatosAlumnoCarrera
    {
        public decimal ClavePlanEstudios { get; set; }
        public string ClaveCarrera { get; set; }
        /// <summary>
        /// Filled only by ObtenerDatosAlumnoCarrera; the three values feed the key and the carrera
        /// and generacion columns written by UpsertAlumnosParciales.
        /// </summary>
        public int Generacion { get; set; }
    }
}
