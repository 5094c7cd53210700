/*
 * Validates the exam application date and the grade delivery date chosen on the form, then walks
 * the student grid and writes each student's ordinary grade to Kardex or Kardex_PagosPendientes,
 * along with the matching partial-grade rows. For each row it gathers enrollment data, attendance,
 * modality and pending-payment state through helper methods on the same form. It then counts
 * existing records to choose between the update/delete path and the insert path. The handler
 * relies on form state set elsewhere: subject, group, cycle, period, the component percentages,
 * reqLab, esTP and numeroExamenes. All writes share one open connection, and a single message at
 * the end says whether anything was saved.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;


namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {

        /// <summary>
        /// Stops at the first failed date check with a warning and no database work; otherwise
        /// publishes every usable grid row and reports once at the end. The pickers, the schedule
        /// fields fechaInicial and fechaFinal, and the form's subject, group, cycle and period
        /// values must already be set when this runs.
        /// </summary>
        private void btnCapturar_Click(object sender, EventArgs e)
        {
            // Validar formato de fecha de aplicación del examen.
            bool esFechaValida = DateTime.TryParse(dtFechaAplicacion.Text, out DateTime fechaAplicacionExamenTemp);
            // TryParse reads the picker's displayed Text rather than its Value. The parsed value
            // is kept only for use in a later message; every comparison below uses Value.Date.
            if (!esFechaValida)
            {
                MessageBox.Show("Debe ingresar una fecha válida en el campo Fecha de Aplicación del examen", "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // This return, like every return before the cursor change, leaves the cursor and
                // the database untouched.
                return;
            }

            // Validar formato de fecha de entrega de calificaciones.
            bool esFechaValida2 = DateTime.TryParse(dtPFechaEntrega.Text, out DateTime fechaEntregaCalifTemp);
            // The delivery picker's text is checked the same way, with its own message.
            if (!esFechaValida2)
            {
                MessageBox.Show("Debe ingresar una fecha válida en el campo Fecha de Entrega del examen", "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Validar programación de fechas de aplicación del examen
            if (fechaInicial == DateTime.MinValue || fechaFinal == DateTime.MinValue)
            {
                // fechaInicial and fechaFinal are form fields. A MinValue in either one means no
                // exam schedule was loaded, so publishing stops before any range check.
                MessageBox.Show("No existen programación de fechas de aplicación de examen.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Valores capturados para fecha de aplicación y de entrega de calificaciones.
            DateTime fechaAplicacionExamen = dtFechaAplicacion.Value.Date;
            // Only the date parts are kept, so a time of day set on the controls never affects the
            // range checks below.
            DateTime fechaEntregaCalif = dtPFechaEntrega.Value.Date;

            // Fechas de inicio y fin de calendario para docentes
            DateTime fechaInicioProgramacion = dtFechaInicioCalendarioP.Value.Date;
            // The allowed range comes from the two calendar pickers, not from fechaInicial and
            // fechaFinal. Example: with a range of 01/06 to 15/06, an application on 20/06 fails
            // the upper-bound check, and an application on 10/06 with delivery on 09/06 fails the
            // ordering check.
            DateTime fechaFinProgramacion = dtFechaFinCalendarioP.Value.Date;

            // Validaciones de fechas.
            if (!string.IsNullOrEmpty(dtFechaAplicacion.ToString()) && !string.IsNullOrEmpty(dtPFechaEntrega.ToString()))
            {
                // The lower and upper bounds are tested separately but give the same message,
                // which lists the range in dd/MM/yyyy.
                if (fechaAplicacionExamen < fechaInicioProgramacion)
                {
                    MessageBox.Show("La fecha de aplicación del examen, debe estar dentro del rango de la programación del examen " + fechaInicioProgramacion.ToString("dd/MM/yyyy") + " - " + fechaFinProgramacion.ToString("dd/MM/yyyy"), "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // An application date equal to the last calendar day still passes, because the
                // test is strictly greater.
                if (fechaAplicacionExamen > fechaFinProgramacion)
                {
                    MessageBox.Show("La fecha de aplicación del examen, debe estar dentro del rango de la programación del examen " + fechaInicioProgramacion.ToString("dd/MM/yyyy") + " - " + fechaFinProgramacion.ToString("dd/MM/yyyy"), "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // Equal dates pass, so grades may be delivered on the same day the exam is
                // applied.
                if (fechaAplicacionExamen > fechaEntregaCalif)
                {
                    // The message shows the application date so the user can pick a delivery on or
                    // after it.
                    MessageBox.Show("La fecha de entrega de calificaciones del examen, debe ser igual o mayor que la fecha de aplicación del examen con fecha : " + fechaAplicacionExamen.ToString("dd/MM/yyyy"), "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }

            // This second group checks the delivery date against the calendar start and against
            // the application date, using the picker values directly.
            if (!string.IsNullOrEmpty(fechaInicial.ToString()))
            {
                // These checks compare the dates only, so two pickers on the same day are equal
                // whatever their time of day.
                if (dtFechaInicioCalendarioP.Value.Date > dtPFechaEntrega.Value.Date)
                {
                    // numParcialActual is a form field that is appended to the message text.
                    MessageBox.Show("La fecha de entrega de calificaciones, no puedes ser menor a la fecha de programación de captura del parcial " + numParcialActual, "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                if (dtFechaAplicacion.Value.Date > dtPFechaEntrega.Value.Date)
                {
                    // This message shows the date parsed from the picker text instead of the
                    // picker's Value.
                    MessageBox.Show("La fecha de entrega de calificaciones no puede ser menor a la fecha de aplicacion del examen con fecha: " + fechaAplicacionExamenTemp.ToString("dd/MM/yyyy"), "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }

            // The wait cursor is set only after every validation passes, and it is reset after the
            // connection block ends.
            Cursor = Cursors.WaitCursor;

            // One connection serves every row's lookups, counts, updates, inserts and helper
            // calls. This handler opens no transaction around the loop, so writes already made for
            // earlier rows stay in place if a later statement throws.
            using (SqlConnection conexion = new SqlConnection(cadenaConexion))
            {
                conexion.Open();

                // These two flags only drive the final message. A row that is skipped sets neither
                // of them.
                bool insertoAlguno = false;
                bool actualizoAlguno = false;

                // Declared outside the loop, so it stays null for every row when the lab-average
                // column is hidden or esTP is false. When the lookup runs, it is replaced on each
                // row.
                string promLab = null;

                // Rows are processed in grid order, and each one is written on its own; nothing is
                // batched.
                foreach (DataGridViewRow fila in GridViewAlumnos.Rows)
                {
                    // The grid's trailing new-row placeholder holds no student, so it is skipped.
                    if (fila.IsNewRow) continue;

                    // The key is trimmed, and a null cell gives null, which the next check treats
                    // as empty.
                    string claveUnica = fila.Cells["clave_unica"].Value?.ToString()?.Trim();
                    // Set only once a Kardex record has been inserted, updated or deleted for this
                    // row. It gates the call made after the branch.
                    bool yaRegistrado = false; // indica si ya se registró la calificación del alumno

                    // Validar que la clave única no esté vacía
                    if (string.IsNullOrEmpty(claveUnica))
                    {
                        // Rows without a key are skipped before any database work.
                        continue;
                    }

                    //obtiene el promedio de laboratorio registrado en Kardex
                    if (GridViewAlumnos.Columns.Contains("prom_teorico_practico") &&
                        GridViewAlumnos.Columns["prom_teorico_practico"].Visible && esTP)
                    {
                        // A second connection is opened for this lookup while the main one stays
                        // open, and it is disposed at the end of each row's lookup.
                        using (var conexion2 = new SqlConnection(cadenaConexion))
                        {
                            conexion2.Open();
                            // Reads the exam-type-1 Kardex grade for this student, group subject,
                            // group, cycle and period. Only the first row returned is used.
                            using (var cmd2 = new SqlCommand(@"
                                    SELECT calificacion
                                    FROM Kardex
                                    WHERE clave_unica = @claveUni
                                      AND clave_materia = @mat
                                      AND clave_grupo = @grup
                                      AND clave_ciclo_escolar = @ciclo
                                      AND periodo = @per
                                      AND clave_tipo_examen = 1", conexion2))
                            {
                                // The key and subject are converted to decimal, so a key that is
                                // not numeric makes Convert.ToDecimal throw. Group, cycle and
                                // period are sent as VarChar values of size 3, 9 and 2.
                                cmd2.Parameters.Add("@claveUni", SqlDbType.Decimal).Value = Convert.ToDecimal(claveUnica);
                                cmd2.Parameters.Add("@mat", SqlDbType.Decimal).Value = Convert.ToDecimal(claveMateria);
                                cmd2.Parameters.Add("@grup", SqlDbType.VarChar, 3).Value = claveGrupo;
                                cmd2.Parameters.Add("@ciclo", SqlDbType.VarChar, 9).Value = claveCicloEscolar;
                                cmd2.Parameters.Add("@per", SqlDbType.VarChar, 2).Value = Periodo;

                                // The reader and its connection are disposed before the main
                                // connection is used again for this row.
                                using (var rd2 = cmd2.ExecuteReader())
                                {
                                    // promLab is read again for each row, and is null when the
                                    // student has no record.
                                    promLab = rd2.Read() ? rd2["calificacion"].ToString().Trim() : null;
                                }
                            }
                        }
                    }

                    //obtiene score de calificaciones

                    string scoreExOrdinario = fila.Cells["examen_ordinario"].Value?.ToString();
                    // Cell values are read as text, and a null cell becomes null, which the
                    // required-grade checks below treat as empty.
                    string scoreTrabajoFinal = fila.Cells["trabajo_final"].Value?.ToString();
                    string scoreProyectoFinal = fila.Cells["proyecto_final"].Value?.ToString();
                    string scoreLaboratorioPractica = fila.Cells["laboratorio_practica"].Value?.ToString();
                    string ordinario = fila.Cells["ordinario"].Value?.ToString();

                    // Marks a row that is missing a grade the form's weights require. It only
                    // blocks the insert path, so an existing record is still updated or deleted.
                    bool requeridasVaciasEO = false;
                    // A component counts as required when its percentage is above zero. Example:
                    // PorcentajeTrabajoFinal "20" with an empty trabajo_final cell sets the flag,
                    // while "0" leaves that cell optional. Each percentage string must parse as a
                    // decimal, or decimal.Parse throws.
                    if (decimal.Parse(PorcentajeExamenOrdinario) > 0 && string.IsNullOrWhiteSpace(scoreExOrdinario))
                        requeridasVaciasEO = true;

                    if (decimal.Parse(PorcentajeTrabajoFinal) > 0 && string.IsNullOrWhiteSpace(scoreTrabajoFinal))
                        requeridasVaciasEO = true;

                    if (decimal.Parse(PorcentajeProyectoFinal) > 0 && string.IsNullOrWhiteSpace(scoreProyectoFinal))
                        requeridasVaciasEO = true;

                    if (decimal.Parse(PorcentajeLaboratorio) > 0 && string.IsNullOrWhiteSpace(scoreLaboratorioPractica))
                        requeridasVaciasEO = true;

                    // The ordinario total is required whatever the percentages say.
                    if (string.IsNullOrWhiteSpace(ordinario))
                        requeridasVaciasEO = true;


                    // Upper-cased and defaulted to empty, so a null cell gives "", which never
                    // equals "EO".
                    string valida_tipo_registro = fila.Cells["reg_adm_ord"].Value?.ToString()?.ToUpper() ?? "";

                    // Extrae el valor actual del campo (número)
                    string calificacion_num = (ordinario ?? "").Trim().ToUpper();

                    // The pending-payment state decides which tables are written. It is queried
                    // for every row.
                    bool bAlumnoPagoPendiente = VerificarPagoPendiente(claveUnica, claveCicloEscolar);
                    // The operating-system user name is stored as the modifier on every Kardex row
                    // this handler writes.
                    string usuario = Environment.UserName;

                    // --- Tomamos de Inscripcion los campos que no mapean en GridViewAlumnos ---                    
                    DatosInscripcion datosAlumno = ObtenerDatosAlumnoInscripcion(conexion, claveUnica);

                    // Without enrollment data the row is skipped before any count or write, so it
                    // sets neither save flag.
                    if (datosAlumno == null)
                    {
                        // Sin datos de inscripción -> omitir este alumno
                        continue;
                    }

                    // Only "EO" in reg_adm_ord gives status "A"; anything else, including an empty
                    // cell, gives "R". Example: a cell holding "eo" is upper-cased to "EO" and
                    // yields "A".
                    string estadoMateria = valida_tipo_registro == "EO" ? "A" : "R";
                    // The opportunity number comes from enrollment, not from the grid.
                    int numero_oportunidad = datosAlumno.NumeroOportunidad;

                    //calcular asistencias
                    int faltas = ObtenerSumaFaltas(conexion, claveUnica, bAlumnoPagoPendiente);
                    // Both sums take the pending-payment state, and the attendance count is their
                    // difference. Example: 30 classes given and 4 absences give 26 attendances.
                    int clasesDadas = ObtenerSumaNumeroClases(conexion, claveUnica, bAlumnoPagoPendiente);
                    int numero_asistencias = clasesDadas - faltas;


                    // Becomes true only on the delete path. It is then passed to
                    // PublicarLaboratorios so that method knows the Kardex record was removed.
                    bool yaEliminado = false;

                    //datos necesarios para insertar los datos de modelo de seguimiento
                    // The authorization type depends only on the modality computed here, so the
                    // two values always travel together.
                    int idModalidadSd = DeterminarIdModalidadSd(valida_tipo_registro, numeroExamenes);
                    // numeroExamenes is a form field, so rows with the same registration text get
                    // the same modality throughout one publication.
                    int claveTipoAutorizacion = DeterminarClaveTipoAutorizacion(idModalidadSd);
                    // For enrollment modality types 5 and 6 the revalidation subject key replaces
                    // the group's subject. This key is used in the Kardex count, update, insert
                    // and delete, in the partial deletes and in the final helper call, while the
                    // lab lookup uses claveMateria.
                    string claveMateriaKardex = (datosAlumno.IdTipoModalidad == 5 || datosAlumno.IdTipoModalidad == 6) ? datosAlumno.ClaveMateriaRevalidacion : claveMateria;


                    // The count spans Kardex and Kardex_PagosPendientes, so a record in either
                    // table sends the student down the update/delete path. The UPDATE and DELETE
                    // below touch the Kardex table that holds the record.
                    string verificarRegistroQuery = @"SELECT COUNT(*) AS total_registros FROM (
                        SELECT clave_unica FROM Kardex 
                        WHERE clave_unica = @clave_unica  AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia AND clave_ciclo_escolar = @ciclo AND periodo = @periodo  AND clave_tipo_examen = @clave_tipo_examen                             
                        UNION ALL
                        SELECT clave_unica FROM Kardex_PagosPendientes 
                        WHERE clave_unica = @clave_unica  AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia AND clave_ciclo_escolar = @ciclo AND periodo = @periodo  AND clave_tipo_examen = @clave_tipo_examen
                        ) AS union_tablas";

                    // The count query refers only to the key, subject, group, exam type, period
                    // and cycle parameters. The same command and parameter set are reused for the
                    // second count below.
                    SqlCommand verificarCmd = new SqlCommand(verificarRegistroQuery, conexion);
                    verificarCmd.Parameters.AddWithValue("@clave_unica", claveUnica);
                    verificarCmd.Parameters.AddWithValue("@clave_materia", claveMateriaKardex);
                    verificarCmd.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                    verificarCmd.Parameters.AddWithValue("@plan_estudios", datosAlumno.CvePlanEstudios);
                    verificarCmd.Parameters.AddWithValue("@cve_carrera", datosAlumno.CveCarrera);
                    verificarCmd.Parameters.AddWithValue("@clave_tipo_examen", 1);
                    verificarCmd.Parameters.AddWithValue("@periodo", Periodo);
                    verificarCmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                    verificarCmd.Parameters.AddWithValue("@fechaAplicacion", dtFechaAplicacion.Value);
                    verificarCmd.Parameters.AddWithValue("@numero_asistencias", numero_asistencias);
                    verificarCmd.Parameters.AddWithValue("@modifico", usuario);
                    verificarCmd.Parameters.AddWithValue("@fechaEntrega", dtPFechaEntrega.Value);
                    verificarCmd.Parameters.AddWithValue("@mesRegularizacion", dtFechaAplicacion.Value.Month);
                    verificarCmd.Parameters.AddWithValue("@idModalidadSd", idModalidadSd);
                    verificarCmd.Parameters.AddWithValue("@claveTipoAutorizacion", claveTipoAutorizacion);
                    verificarCmd.Parameters.AddWithValue("@rpeProfesor", rpe_profesor);
                    verificarCmd.Parameters.AddWithValue("@calificacion", calificacion_num);

                    // COUNT(*) returns an int, so the cast holds. Any count above zero, from
                    // either table, selects the update/delete path.
                    int numeroRegistros = (int)verificarCmd.ExecuteScalar();

                    if (numeroRegistros > 0)
                    {
                        // The Kardex record is changed where it is, even if the payment state has
                        // changed since; the partials follow the pending-payment state.
                        verificarCmd.CommandText = "SELECT COUNT(*) FROM Kardex_PagosPendientes WHERE clave_unica = @clave_unica AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia AND clave_ciclo_escolar = @ciclo AND periodo = @periodo AND clave_tipo_examen = @clave_tipo_examen";
                        // Reuses the command and its parameters with new text to find which table
                        // holds the record. Example: a record found only in Kardex gives 0 here,
                        // so the update targets Kardex even if the student now has a pending
                        // payment.
                        string tablaKardex = (int)verificarCmd.ExecuteScalar() > 0 ? "Kardex_PagosPendientes" : "Kardex";
                        // The partials table follows the current pending-payment state, so it can
                        // differ from the Kardex table chosen above.
                        string tablaParciales = bAlumnoPagoPendiente == true ? "AlumnosParciales_PagosPendientes" : "AlumnosParciales";
                        // Verificar si las columnas están visibles para validar las filas
                        if (GridViewAlumnos.Columns.Contains("examen_ordinario") && GridViewAlumnos.Columns["examen_ordinario"].Visible &&
                            Convert.ToString(fila.Cells["examen_ordinario"].Value) == "")
                        {
                            // Delete path: taken when the ordinary-exam column exists, is shown,
                            // and its cell is null or empty, since Convert.ToString gives "" for
                            // null. This statement removes the type-1 Kardex record from the table
                            // that holds it.
                            string updateQuery1 = $@"
                                    DELETE FROM {tablaKardex} 
                                    WHERE 
                                        clave_unica =@clave_unica AND clave_materia=@clave_materia AND clave_grupo=@clave_grupo AND
                                        periodo=@periodo AND clave_ciclo_escolar=@ciclo AND clave_tipo_examen=1";

                            using (SqlCommand updateCmd = new SqlCommand(updateQuery1, conexion))
                            {
                                updateCmd.Parameters.AddWithValue("@clave_unica", claveUnica);
                                updateCmd.Parameters.AddWithValue("@clave_materia", claveMateriaKardex);
                                updateCmd.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                                updateCmd.Parameters.AddWithValue("@periodo", Periodo);
                                updateCmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                                updateCmd.ExecuteNonQuery();

                            }
                            // Set right after the Kardex delete, so the lab publishing call below
                            // sees the record as removed.
                            yaEliminado = true;

                            // Clears every partial row for this student and subject in the chosen
                            // partials table, except rows with exam type 8.
                            string updateQuery1b = $@"
                                    DELETE FROM {tablaParciales} 
                                    WHERE 
                                        clave_unica =@clave_unica AND clave_materia=@clave_materia AND clave_grupo=@clave_grupo AND
                                        periodo=@periodo AND clave_ciclo_escolar=@ciclo AND clave_tipo_examen<>8";

                            using (SqlCommand updateCmd = new SqlCommand(updateQuery1b, conexion))
                            {
                                updateCmd.Parameters.AddWithValue("@clave_unica", claveUnica);
                                updateCmd.Parameters.AddWithValue("@clave_materia", claveMateriaKardex);
                                updateCmd.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                                updateCmd.Parameters.AddWithValue("@periodo", Periodo);
                                updateCmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                                updateCmd.ExecuteNonQuery();

                            }


                            // On this path, lab publishing also blanks the grid's registration and
                            // ordinario cells for the row. When the lab column is hidden or esTP
                            // is false, those cells keep their values.
                            if (GridViewAlumnos.Columns.Contains("prom_teorico_practico") &&
                                GridViewAlumnos.Columns["prom_teorico_practico"].Visible && esTP)
                            {
                                // promLab is the value read at the start of this row, or null if
                                // no record was found.
                                PublicarLaboratorios(claveUnica, fechaAplicacionExamen, promLab, yaEliminado);
                                fila.Cells["reg_adm_ord"].Value = "";
                                fila.Cells["ordinario"].Value = "";
                            }
                        }
                        else
                        {
                            //actualizar
                            string updateQuery1 = $@"
                                    UPDATE {tablaKardex}  SET 
                                        clave_unica = @clave_unica, clave_materia=@clave_materia, clave_grupo=@clave_grupo, cve_plan_estudios=@plan_estudios, cve_carrera=@cve_carrera,
                                        periodo=@periodo, clave_ciclo_escolar=@ciclo, numero_acta=NULL, fecha_acta=@fechaAplicacion, estado_materia=@estadoMateria,
                                        numero_oportunidad=@numeroOportunidad, numero_asistencias=@numero_asistencias, modifico=@modifico, fecha_modificacion=GETDATE(),
                                        id_tipo_modalidad=@idTipoModalidad, activo=@activo, generacion=@generacion, fecha_entrega_calificaciones=@fechaEntrega,
                                        tipo_registro_kardex=1, examen_acreditacion=0, mesregularizacion=@mesRegularizacion, modificado=NULL,
                                        id_modalidad_sd=@idModalidadSd, clave_tipo_autorizacion=@claveTipoAutorizacion, rpe_profesor=@rpeProfesor,
                                        clave_tipo_examen=1, calificacion = @calificacion
                                    WHERE 
                                        clave_unica =@clave_unica AND clave_materia=@clave_materia AND clave_grupo=@clave_grupo AND
                                        periodo=@periodo AND clave_ciclo_escolar=@ciclo AND clave_tipo_examen=1 ";

                            // Update path: the WHERE clause matches the same key columns used by
                            // the count, with exam type 1. The SET list writes the key columns
                            // back with the same values and refreshes dates, status, attendance,
                            // modality and grade.
                            using (SqlCommand updateCmd = new SqlCommand(updateQuery1, conexion))
                            {
                                updateCmd.Parameters.AddWithValue("@clave_unica", claveUnica);
                                updateCmd.Parameters.AddWithValue("@clave_materia", claveMateriaKardex);
                                updateCmd.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                                updateCmd.Parameters.AddWithValue("@plan_estudios", datosAlumno.CvePlanEstudios);
                                updateCmd.Parameters.AddWithValue("@cve_carrera", datosAlumno.CveCarrera);
                                updateCmd.Parameters.AddWithValue("@periodo", Periodo);
                                updateCmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                                // The application and delivery dates are stored as the picker
                                // values, time of day included, although validation compared only
                                // their dates.
                                updateCmd.Parameters.AddWithValue("@fechaAplicacion", dtFechaAplicacion.Value);
                                updateCmd.Parameters.AddWithValue("@estadoMateria", estadoMateria);
                                updateCmd.Parameters.AddWithValue("@numeroOportunidad", numero_oportunidad);
                                updateCmd.Parameters.AddWithValue("@numero_asistencias", numero_asistencias);
                                updateCmd.Parameters.AddWithValue("@modifico", usuario);
                                updateCmd.Parameters.AddWithValue("@idTipoModalidad", datosAlumno.IdTipoModalidad);
                                updateCmd.Parameters.AddWithValue("@activo", datosAlumno.Activo ? 1 : 0);
                                updateCmd.Parameters.AddWithValue("@generacion", datosAlumno.Generacion);
                                updateCmd.Parameters.AddWithValue("@fechaEntrega", dtPFechaEntrega.Value);
                                // The regularization month is the application month, from 1 to 12.
                                // Example: an application on 10/06 gives 6.
                                updateCmd.Parameters.AddWithValue("@mesRegularizacion", dtFechaAplicacion.Value.Month);
                                updateCmd.Parameters.AddWithValue("@idModalidadSd", idModalidadSd);
                                updateCmd.Parameters.AddWithValue("@claveTipoAutorizacion", claveTipoAutorizacion);
                                updateCmd.Parameters.AddWithValue("@rpeProfesor", rpe_profesor);
                                // The stored grade is the trimmed, upper-cased ordinario text, or
                                // "" when the cell is null.
                                updateCmd.Parameters.AddWithValue("@calificacion", calificacion_num);

                                updateCmd.ExecuteNonQuery();

                            }

                            //actualiza en la tabla de parciales ordinario
                            if (GridViewAlumnos.Columns.Contains("ordinario") && GridViewAlumnos.Columns["ordinario"].Visible)
                            {
                                // Every grade type below follows one rule: a non-empty value
                                // upserts its partial row, and an empty value deletes it. The
                                // pending-payment state is passed so each helper works on the
                                // matching partials table.
                                var cell = fila.Cells["ordinario"];
                                if (cell != null && cell.Visible)
                                {
                                    // The ordinario value is trimmed but not upper-cased, unlike
                                    // the computed columns handled below.
                                    string val = cell.Value?.ToString().Trim();

                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        // The ordinario total (type 1) and the ordinary exam (type
                                        // 10) take their modality from IdModalidadDesdePromedio.
                                        // The partial-average (type 9) uses CalcularIdModalidadSd,
                                        // and the final project, final work and laboratory (types
                                        // 16, 14, 15) always store 0.
                                        int idModalidadCurrent = IdModalidadDesdePromedio(fila, claveTipoExamen: 1);
                                        // Exam type 1 holds the ordinario total, stored with the
                                        // exam application date.
                                        UpsertAlumnosParciales(conexion, claveUnica, val, 1, bAlumnoPagoPendiente, dtFechaAplicacion.Value, idModalidadCurrent);
                                    }
                                    else
                                    {
                                        // An empty ordinario cell removes the type-1 partial row.
                                        DeleteAlumnosParciales(conexion, claveUnica, 1, bAlumnoPagoPendiente);
                                    }
                                }
                            }

                            //actualiza en la tabla de parciales promedio 
                            if (GridViewAlumnos.Columns.Contains("promedio_parciales") && GridViewAlumnos.Columns["promedio_parciales"].Visible)
                            {
                                // Placeholder texts are compared after upper-casing, so "Promedio
                                // incompleto" also counts as no value and deletes the type-9 row.
                                string val = fila.Cells["promedio_parciales"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                                if (!string.IsNullOrEmpty(val) &&
                                    val != "PROMEDIO INCOMPLETO" &&
                                    val != "NO CALCULABLE")
                                {
                                    // The partial-average modality comes from
                                    // CalcularIdModalidadSd, not from IdModalidadDesdePromedio.
                                    int idModalidadActual = CalcularIdModalidadSd(fila, claveTipoExamen: 9);
                                    UpsertAlumnosParciales(conexion, claveUnica, val, 9, bAlumnoPagoPendiente, dtFechaAplicacion.Value, idModalidadActual);
                                }
                                else
                                {
                                    DeleteAlumnosParciales(conexion, claveUnica, 9, bAlumnoPagoPendiente);
                                }
                            }

                            //actualiza en la tabla de parciales examen ordinario 
                            if (GridViewAlumnos.Columns.Contains("examen_ordinario") && GridViewAlumnos.Columns["examen_ordinario"].Visible)
                            {
                                // The ordinary exam follows the ordinario pattern under exam type
                                // 10. Its text is trimmed but not upper-cased.
                                var cell = fila.Cells["examen_ordinario"];
                                if (cell != null && cell.Visible)
                                {
                                    string val = cell.Value?.ToString().Trim();

                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        int idModalidadCurrent = IdModalidadDesdePromedio(fila, claveTipoExamen: 10);
                                        UpsertAlumnosParciales(conexion, claveUnica, val, 10, bAlumnoPagoPendiente, dtFechaAplicacion.Value, idModalidadCurrent);
                                    }
                                    else
                                    {
                                        DeleteAlumnosParciales(conexion, claveUnica, 10, bAlumnoPagoPendiente);
                                    }
                                }
                            }

                            //actualiza en la tabla de parciales proyecto Final
                            if (GridViewAlumnos.Columns.Contains("proyecto_final") && GridViewAlumnos.Columns["proyecto_final"].Visible)
                            {
                                // The final project is stored as exam type 16 with modality 0. An
                                // empty cell or a placeholder text deletes it.
                                string val = fila.Cells["proyecto_final"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                                if (!string.IsNullOrEmpty(val) &&
                                    val != "PROMEDIO INCOMPLETO" &&
                                    val != "NO CALCULABLE")
                                {
                                    UpsertAlumnosParciales(conexion, claveUnica, val, 16, bAlumnoPagoPendiente, dtFechaAplicacion.Value, 0);
                                }
                                else
                                {
                                    DeleteAlumnosParciales(conexion, claveUnica, 16, bAlumnoPagoPendiente);
                                }
                            }

                            //actualiza en la tabla de parciales trabajoo Final
                            if (GridViewAlumnos.Columns.Contains("trabajo_final") && GridViewAlumnos.Columns["trabajo_final"].Visible)
                            {
                                // The final work uses exam type 14, with the same placeholder
                                // rules and modality 0.
                                string val = fila.Cells["trabajo_final"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                                if (!string.IsNullOrEmpty(val) &&
                                    val != "PROMEDIO INCOMPLETO" &&
                                    val != "NO CALCULABLE")
                                {
                                    UpsertAlumnosParciales(conexion, claveUnica, val, 14, bAlumnoPagoPendiente, dtFechaAplicacion.Value, 0);
                                }
                                else
                                {
                                    DeleteAlumnosParciales(conexion, claveUnica, 14, bAlumnoPagoPendiente);
                                }
                            }

                            //actualiza en la tabla de parciales laboratorio practica
                            if (!reqLab)
                            {
                                // Only reached when reqLab is false. Otherwise the lab-practice
                                // partial row, exam type 15, is left untouched on this path.
                                if (GridViewAlumnos.Columns.Contains("laboratorio_practica") && GridViewAlumnos.Columns["laboratorio_practica"].Visible)
                                {
                                    // The lab-practice text is upper-cased before the placeholder
                                    // comparison and is passed upper-cased to the upsert.
                                    string val = fila.Cells["laboratorio_practica"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                                    if (!string.IsNullOrEmpty(val) &&
                                        val != "PROMEDIO INCOMPLETO" &&
                                        val != "NO CALCULABLE")
                                    {

                                        UpsertAlumnosParciales(conexion, claveUnica, val, 15, bAlumnoPagoPendiente, dtFechaAplicacion.Value, 0);
                                    }
                                    else
                                    {
                                        DeleteAlumnosParciales(conexion, claveUnica, 15, bAlumnoPagoPendiente);
                                    }
                                }
                            }

                            //actualiza el laboratorio si existe
                            if (GridViewAlumnos.Columns.Contains("prom_teorico_practico") &&
                                GridViewAlumnos.Columns["prom_teorico_practico"].Visible && esTP)
                            {
                                // On the update branch yaEliminado is still false here, because
                                // only the delete branch sets it.
                                PublicarLaboratorios(claveUnica, fechaAplicacionExamen, promLab, yaEliminado);
                            }
                        }

                        // actualizoAlguno records that an existing record was updated or deleted,
                        // while insertoAlguno records a new insert. Either one counts as a save for
                        // the final message.
                        actualizoAlguno = true;
                        // Set on both the update and delete branches, so a deleted record also
                        // counts as a save and can trigger the call after the branch.
                        yaRegistrado = true;
                    }
                    else
                    {
                        // Si faltan calificaciones requeridas no se inserta; saltamos.
                        if (requeridasVaciasEO)
                        {
                            // Insert path: a row missing any required grade is skipped entirely,
                            // with no Kardex or partial writes and no save flag.
                            continue;
                        }

                        // Insert en Kardex_PagosPendientes o Kardex
                        string tablaKardex = bAlumnoPagoPendiente == true ? "Kardex_PagosPendientes" : "Kardex";

                        // Insert simple y válido para SQL Server
                        string insertKardex = $@"
                                    INSERT INTO {tablaKardex} (
                                        clave_unica, clave_materia, clave_grupo, cve_plan_estudios, cve_carrera,
                                        periodo, clave_ciclo_escolar, numero_acta, fecha_acta, estado_materia,
                                        numero_oportunidad, numero_asistencias, modifico, fecha_modificacion,
                                        id_tipo_modalidad, activo, generacion, fecha_entrega_calificaciones,
                                        tipo_registro_kardex, examen_acreditacion, mesregularizacion, modificado,
                                        id_modalidad_sd, clave_tipo_autorizacion, rpe_profesor,
                                        clave_tipo_examen, calificacion)
                                    VALUES (
                                        @clave_unica, @clave_materia, @clave_grupo, @plan_estudios, @cve_carrera,
                                        @periodo, @ciclo, NULL, @fechaAplicacion, @estadoMateria,
                                        @numeroOportunidad, @numero_asistencias, @modifico, GETDATE(),
                                        @idTipoModalidad, @activo, @generacion, @fechaEntrega,
                                        1, 0, @mesRegularizacion, NULL,
                                        @idModalidadSd, @claveTipoAutorizacion, @rpeProfesor,
                                        1, @calificacion);";


                        // The insert chooses the Kardex table from the current pending-payment
                        // state, while the update path follows the table where the record already
                        // exists. The fixed values are no act number, registration type 1, no
                        // accreditation exam and exam type 1.
                        using (SqlCommand cmd = new SqlCommand(insertKardex, conexion))
                        {
                            cmd.Parameters.AddWithValue("@clave_unica", claveUnica);
                            cmd.Parameters.AddWithValue("@clave_materia", claveMateriaKardex);
                            cmd.Parameters.AddWithValue("@clave_grupo", claveGrupo);
                            cmd.Parameters.AddWithValue("@plan_estudios", datosAlumno.CvePlanEstudios);
                            cmd.Parameters.AddWithValue("@cve_carrera", datosAlumno.CveCarrera);
                            cmd.Parameters.AddWithValue("@periodo", Periodo);
                            cmd.Parameters.AddWithValue("@ciclo", claveCicloEscolar);
                            cmd.Parameters.AddWithValue("@fechaAplicacion", dtFechaAplicacion.Value);
                            cmd.Parameters.AddWithValue("@estadoMateria", estadoMateria);
                            cmd.Parameters.AddWithValue("@numeroOportunidad", numero_oportunidad);
                            cmd.Parameters.AddWithValue("@numero_asistencias", numero_asistencias);
                            cmd.Parameters.AddWithValue("@modifico", usuario);
                            cmd.Parameters.AddWithValue("@idTipoModalidad", datosAlumno.IdTipoModalidad);
                            cmd.Parameters.AddWithValue("@activo", datosAlumno.Activo ? 1 : 0);
                            cmd.Parameters.AddWithValue("@generacion", datosAlumno.Generacion);
                            cmd.Parameters.AddWithValue("@fechaEntrega", dtPFechaEntrega.Value);
                            cmd.Parameters.AddWithValue("@mesRegularizacion", dtFechaAplicacion.Value.Month);
                            cmd.Parameters.AddWithValue("@idModalidadSd", idModalidadSd);
                            cmd.Parameters.AddWithValue("@claveTipoAutorizacion", claveTipoAutorizacion);
                            cmd.Parameters.AddWithValue("@rpeProfesor", rpe_profesor);
                            // The same trimmed, upper-cased ordinario text as on the update path,
                            // or "" for a null cell.
                            cmd.Parameters.AddWithValue("@calificacion", calificacion_num);

                            cmd.ExecuteNonQuery();
                        }

                        //inserta en modelo insertar el tipo de calificacion ordinario
                        if (GridViewAlumnos.Columns.Contains("ordinario") && GridViewAlumnos.Columns["ordinario"].Visible)
                        {
                            // Partial rows are synced with the same helpers and rules as on the
                            // update path. Here too an empty value calls the delete helper.
                            var cell = fila.Cells["ordinario"];
                            if (cell != null && cell.Visible)
                            {
                                string val = cell.Value?.ToString().Trim();

                                if (!string.IsNullOrEmpty(val))
                                {
                                    // The type-1 modality is computed from the row exactly as on
                                    // the update path.
                                    int idModalidadCurrent = IdModalidadDesdePromedio(fila, claveTipoExamen: 1);
                                    UpsertAlumnosParciales(conexion, claveUnica, val, 1, bAlumnoPagoPendiente, dtFechaAplicacion.Value, idModalidadCurrent);
                                }
                                else
                                {
                                    DeleteAlumnosParciales(conexion, claveUnica, 1, bAlumnoPagoPendiente);
                                }
                            }
                        }

                        //inserta en modelo insertar el tipo de calificacion promedio
                        if (GridViewAlumnos.Columns.Contains("promedio_parciales") && GridViewAlumnos.Columns["promedio_parciales"].Visible)
                        {
                            // The partial average is stored as exam type 9. Placeholder texts or
                            // an empty cell call the delete helper.
                            string val = fila.Cells["promedio_parciales"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                            if (!string.IsNullOrEmpty(val) &&
                                val != "PROMEDIO INCOMPLETO" &&
                                val != "NO CALCULABLE")
                            {
                                int idModalidadActual = CalcularIdModalidadSd(fila, claveTipoExamen: 9);
                                UpsertAlumnosParciales(conexion, claveUnica, val, 9, bAlumnoPagoPendiente, dtFechaAplicacion.Value, idModalidadActual);
                            }
                            else
                            {
                                DeleteAlumnosParciales(conexion, claveUnica, 9, bAlumnoPagoPendiente);
                            }
                        }

                        //inserta en modelo insertar el tipo de calificacion examen ordinario
                        if (GridViewAlumnos.Columns.Contains("examen_ordinario") && GridViewAlumnos.Columns["examen_ordinario"].Visible)
                        {
                            // The ordinary exam is stored as exam type 10, with its modality taken
                            // from IdModalidadDesdePromedio.
                            var cell = fila.Cells["examen_ordinario"];
                            if (cell != null && cell.Visible)
                            {
                                string val = cell.Value?.ToString().Trim();

                                if (!string.IsNullOrEmpty(val))
                                {
                                    int idModalidadCurrent = IdModalidadDesdePromedio(fila, claveTipoExamen: 10);
                                    UpsertAlumnosParciales(conexion, claveUnica, val, 10, bAlumnoPagoPendiente, dtFechaAplicacion.Value, idModalidadCurrent);
                                }
                                else
                                {
                                    DeleteAlumnosParciales(conexion, claveUnica, 10, bAlumnoPagoPendiente);
                                }
                            }
                        }

                        //inserta en modelo insertar el tipo de calificacion Proyecto Final
                        if (GridViewAlumnos.Columns.Contains("proyecto_final") && GridViewAlumnos.Columns["proyecto_final"].Visible)
                        {
                            // The final project is stored as exam type 16 with modality 0.
                            string val = fila.Cells["proyecto_final"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                            if (!string.IsNullOrEmpty(val) &&
                                    val != "PROMEDIO INCOMPLETO" &&
                                    val != "NO CALCULABLE")
                            {
                                UpsertAlumnosParciales(conexion, claveUnica, val, 16, bAlumnoPagoPendiente, dtFechaAplicacion.Value, 0);
                            }
                            else
                            {
                                DeleteAlumnosParciales(conexion, claveUnica, 16, bAlumnoPagoPendiente);
                            }
                        }

                        //inserta en modelo insertar el tipo de calificacion Trabajo Final
                        if (GridViewAlumnos.Columns.Contains("trabajo_final") && GridViewAlumnos.Columns["trabajo_final"].Visible)
                        {
                            // The final work is stored as exam type 14 with modality 0.
                            string val = fila.Cells["trabajo_final"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                            if (!string.IsNullOrEmpty(val) &&
                                    val != "PROMEDIO INCOMPLETO" &&
                                    val != "NO CALCULABLE")
                            {
                                UpsertAlumnosParciales(conexion, claveUnica, val, 14, bAlumnoPagoPendiente, dtFechaAplicacion.Value, 0);
                            }
                            else
                            {
                                DeleteAlumnosParciales(conexion, claveUnica, 14, bAlumnoPagoPendiente);
                            }
                        }

                        //inserta en modelo insertar el tipo de calificacion Laboratorio Practica
                        if (!reqLab)
                        {
                            // As on the update path, the lab-practice row is synced only when
                            // reqLab is false.
                            if (GridViewAlumnos.Columns.Contains("laboratorio_practica") && GridViewAlumnos.Columns["laboratorio_practica"].Visible)
                            {
                                string val = fila.Cells["laboratorio_practica"]?.Value?.ToString()?.Trim().ToUpperInvariant() ?? "";
                                if (!string.IsNullOrEmpty(val) &&
                                    val != "PROMEDIO INCOMPLETO" &&
                                    val != "NO CALCULABLE")
                                {

                                    UpsertAlumnosParciales(conexion, claveUnica, val, 15, bAlumnoPagoPendiente, dtFechaAplicacion.Value, 0);
                                }
                                else
                                {
                                    DeleteAlumnosParciales(conexion, claveUnica, 15, bAlumnoPagoPendiente);
                                }
                            }


                        }

                        //actualiza el laboratorio si existe
                        if (GridViewAlumnos.Columns.Contains("prom_teorico_practico") &&
                            GridViewAlumnos.Columns["prom_teorico_practico"].Visible && esTP)
                        {
                            // A fresh insert passes false, because nothing was deleted for this
                            // row.
                            PublicarLaboratorios(claveUnica, fechaAplicacionExamen, promLab, false);
                        }

                        // Marks the row as saved, both for the final message and for the call
                        // after the branch.
                        insertoAlguno = true;
                        yaRegistrado = true;
                    }
                    // Runs for each saved row whose status is "A", using the Kardex subject key
                    // and the same open connection. Skipped rows never reach it.
                    if (yaRegistrado && estadoMateria == "A")
                        eliminaCalifSiYaPaso(conexion, claveUnica, claveCicloEscolar, Periodo, claveMateriaKardex, claveGrupo);

                }

                // The two conditions are complementary, so once the loop finishes without
                // throwing, exactly one of the two messages is shown.
                if (!insertoAlguno && !actualizoAlguno)
                {
                    // Esto mostrará un mensaje informativo si las calificaciones no fueron actualizadas
                    MessageBox.Show("No se publicó ninguna calificación.", "Calificaciones", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // A single saved row, whether inserted, updated or deleted, is enough for the
                // success message.
                if (insertoAlguno || actualizoAlguno)
                {
                    // Esto mostrará un mensaje informativo si las calificaciones se guardaron
                    MessageBox.Show("Las calificaciones se han guardado correctamente.", "Calificaciones", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

            }

            // The cursor is restored only after the connection block has finished and its message
            // has been closed.
            Cursor = Cursors.Default;

        }


    }
}
