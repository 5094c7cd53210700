/*
 * Works out the grades and status codes for each student row in the ordinary-grades grid.
 * creaDatosRenglon normalizes the partial cells and colors the literal marks. It then derives the
 * three status codes reg_adm_par, reg_adm_exa_ord and reg_adm_ord, and forces SD and read-only on
 * the final exam and ordinary columns when failed partials, attendance, lab or theory-practice
 * data block them. recalcularFinal weighs the partial average, ordinary exam, final work, project
 * and lab by the percentages it receives, and has its own formula for theory-practice courses.
 * Both methods read and write the same named cells as trimmed text and share form fields such as
 * esTP, aceptaLiterales and the exam counts. ObtenerCalifLaboratorio fills an empty lab cell from
 * the database, and the small helpers format, force or lock cells.
 */
using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Globalization;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        /// <summary>
        /// Procesa cada una de las filas del DataGridView de calificaciones.
        /// Aplica reglas de negocio para calcular el promedio, estado final y forzar los valores de evaluación.
        /// </summary>
        /// <param name="rowView">Fila de la vista de datos que se desea procesar.</param>
        private void creaDatosRenglon(DataGridViewRow rowView)
        {
            // Validación inicial
            int cumpleAsistencia = Convert.ToInt32(rowView.Cells["cumple_asistencia"].Value);
            // cumple_asistencia is read as an integer, and every later rule only tests it for 0.
            // The trimmed clave_unica is the student key passed to ObtenerCalifLaboratorio for the
            // lab lookup.
            string claveUnica = rowView.Cells["clave_unica"].Value.ToString().Trim();

            // Bandera: Indica si alguna calificación parcial está vacía
            bool promedioIncompleto = false;

            // Para la bandera de reprobación
            int reprobadas = 0;

            // Limpieza y formato de parciales
            for (int p = 1; p <= numParciales; p++)
            {
                // Partials are the columns parcial_1 up to parcial_{numParciales}. A missing
                // column is skipped, so it neither counts as failed nor marks the average as
                // incomplete.
                string nombreCol = $"parcial_{p}";
                if (!GridViewAlumnos.Columns.Contains(nombreCol))
                    continue;
                // Limpia estilos (como color de NP o AC)
                var parcialCell = rowView.Cells[nombreCol];
                // The value is compared in upper case, so np and NP count the same. A null cell
                // becomes an empty string, which is treated below as a missing grade.
                string raw = Convert.ToString(parcialCell.Value)?.Trim().ToUpper() ?? "";
                // calif is the text written back to the cell. It stays empty when the cell was
                // empty, so a missing partial stays visibly blank.
                string calif = "";

                // Normalización
                if (!string.IsNullOrEmpty(raw))
                {
                    switch (raw)
                    {
                        // AC is painted green and is not counted as failed.
                        case "AC":
                            parcialCell.Style.BackColor = Color.Green;
                            parcialCell.Style.ForeColor = Color.White;
                            calif = "AC";
                            break;

                        // NP, SD and NA are each painted red and add one to reprobadas. That count
                        // feeds recBajo, the lab block and the percentage rules further down.
                        case "NP":
                            parcialCell.Style.BackColor = Color.Red;
                            parcialCell.Style.ForeColor = Color.White;
                            calif = "NP";
                            reprobadas++;
                            break;
                        case "SD":
                            parcialCell.Style.BackColor = Color.Red;
                            parcialCell.Style.ForeColor = Color.White;
                            calif = "SD";
                            reprobadas++;
                            break;
                        case "NA":
                            parcialCell.Style.BackColor = Color.Red;
                            parcialCell.Style.ForeColor = Color.White;
                            calif = "NA";
                            reprobadas++;
                            break;

                        default:
                            // Any other text is parsed as a number with the current culture and
                            // rewritten with one decimal, so 8 becomes 8.0. A numeric grade, even
                            // a low one, never adds to reprobadas and keeps the cell's current
                            // colors. Text that does not parse is replaced by the Formato Inválido
                            // marker.
                            if (decimal.TryParse(raw, out decimal num))
                                calif = num.ToString("0.0"); // 8.0, 9.5, etc
                            else
                                calif = "Formato Inválido";
                            break;
                    }
                }
                else
                {
                    // An empty partial only raises promedioIncompleto. Later that flag turns
                    // promedioParciales into Promedio incompleto, which locks the final inputs
                    // when the partials carry a weight.
                    promedioIncompleto = true;
                }

                // The normalized text is written back on every pass, so a cell holding only spaces
                // ends up truly empty.
                parcialCell.Value = calif;
            }
            // Formateo de columnas calculadas (examen ordinario, trabajo, proyecto)
            var examenOrd = rowView.Cells["examen_ordinario"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            // Together with examenOrd, these are snapshots taken before any cell changes below.
            // The three reg_adm values are working copies of the status codes, changed as locals
            // and written to the cells only at specific points.
            var ordinario = rowView.Cells["ordinario"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var trabajoFinal = rowView.Cells["trabajo_final"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var proyectoFinal = rowView.Cells["proyecto_final"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var labp = rowView.Cells["laboratorio_practica"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            // registroAdmPar keeps the partial code as it was on entry. It is not refreshed when
            // the theory-practice branch rewrites reg_adm_par, so the later rules still see the
            // original code.
            var registroAdmPar = rowView.Cells["reg_adm_par"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var registroAdmExaOrd = rowView.Cells["reg_adm_exa_ord"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var registroAdmOrd = rowView.Cells["reg_adm_ord"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            // promedioParciales may later be replaced by a text marker and then only serves as a
            // flag. The numeric average is parsed again from the cell itself.
            var promedioParciales = rowView.Cells["promedio_parciales"]?.Value?.ToString()?.Trim().ToUpper() ?? "";

            // Formateo de Examen Ordinario
            FormatearValorCelda(rowView, "examen_ordinario", examenOrd);
            // Formateo de Trabajo Final
            FormatearValorCelda(rowView, "trabajo_final", trabajoFinal);
            // Formateo de Proyecto Final
            FormatearValorCelda(rowView, "proyecto_final", proyectoFinal);
            // Formateo de Laboratorio/Práctica Final
            FormatearValorCelda(rowView, "laboratorio_practica", labp);

            // Asignación del laboratorio precargado
            string califLabExistente = rowView.Cells["laboratorio_practica"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            // The lab is looked up only when its column is visible, its cell is empty and the
            // course is not theory-practice, so a lab grade already typed in the grid is never
            // replaced by the database value.
            if (califLabExistente != null && rowView.Cells["laboratorio_practica"].Visible && string.IsNullOrWhiteSpace(califLabExistente) && !esTP)
            {
                // Obtener la calificación de laboratorio actualizada de Kardex o pagos pendientes
                string califLab = ObtenerCalifLaboratorio(claveUnica);

                // An empty result means no lab is configured for the course or no usable grade was
                // found, and the row continues unchanged.
                if (!string.IsNullOrEmpty(califLab))
                {
                    // Asignamos el nuevo valor al valor a usar
                    califLabExistente = califLab;

                    // Actualizamos la celda de laboratorio
                    rowView.Cells["laboratorio_practica"].Value = califLab;

                    // La seguimos pintando de rojo para notificar
                    if (califLab == "SD" || califLab == "NA" || cumpleAsistencia == 0)
                    {
                        // A lab of SD or NA, or missing attendance, ends the row here. Both the
                        // ordinary and the ordinary exam get SD with RM, the exam is locked, and
                        // none of the rules below run, including the ordinario formatting. An AC
                        // lab with attendance falls through.
                        rowView.Cells["laboratorio_practica"].Style.BackColor = Color.Red;
                        rowView.Cells["laboratorio_practica"].Style.ForeColor = Color.White;

                        AplicarSDaColumna(rowView, GridViewAlumnos, "ordinario");
                        rowView.Cells["reg_adm_ord"].Value = "RM";

                        rowView.Cells["examen_ordinario"].ReadOnly = true;
                        AplicarSDaColumna(rowView, GridViewAlumnos, "examen_ordinario");
                        rowView.Cells["reg_adm_exa_ord"].Value = "RM";
                        return;
                    }
                }
            }

            // The ordinary is formatted like the other final columns. Numeric text goes through
            // Formatear_Calificacion_WEB, and any other text is kept trimmed and upper-cased.
            FormatearValorCelda(rowView, "ordinario", ordinario);


            // LOGICA PARA MATERIAS TP 
            // asignar el reca del parcial
            // SD SD en los finales
            // asignar el reca del ordinario
            if (esTP == true)
            {
                // Theory-practice rows read hidden helper fields (__TpIncompleto, __LabForzado,
                // __IdModLab) from the bound DataRowView, so a row without a bound item is left as
                // it is.
                if (rowView.DataBoundItem == null) return;

                // Los datos crudos vienen del DataRowView
                var drv = rowView.DataBoundItem as DataRowView;

                // 1. DETECCIÓN DE INCOMPLETO
                bool esIncompleto = drv.Row.Table.Columns.Contains("__TpIncompleto") &&
                                                       drv["__TpIncompleto"] != DBNull.Value &&
                                                       Convert.ToBoolean(drv["__TpIncompleto"]);

                // An incomplete theory-practice record only clears prom_teorico_practico and
                // returns. It skips every status rule below, including the write-back at the end
                // of the method.
                if (esIncompleto)
                {
                    // --- CASO 1: CALIFICACIÓN VACÍA ---
                    // En este caso, dejamos todo intacto.
                    // No ponemos 00.0, no ponemos estilo rojo.
                    if (rowView.Cells["prom_teorico_practico"] != null)
                        rowView.Cells["prom_teorico_practico"].Value = "";

                    return;
                }

                // 2. ANÁLISIS DEL LABORATORIO
                bool labForzado = false;
                // Each helper field is optional. A missing column or DBNull keeps the default: not
                // forced and lab mode 0.
                if (drv.Row.Table.Columns.Contains("__LabForzado") && drv["__LabForzado"] != DBNull.Value)
                    labForzado = (bool)drv["__LabForzado"];

                int idLab = 0;
                if (drv.Row.Table.Columns.Contains("__IdModLab") && drv["__IdModLab"] != DBNull.Value)
                    idLab = Convert.ToInt32(drv["__IdModLab"]);

                // Solo forzamos con modalidad de laboratorio 2 o mayor
                if (idLab >= 2)
                {
                    // The lab mode maps to a forced code: 2 gives EE, 3 gives ET, 4 gives ER, and
                    // 5 or more gives RM. Modes 0 and 1 force nothing.
                    string valorForzado = idLab == 2 ? "EE" : idLab == 3 ? "ET" : idLab == 4 ? "ER" : "RM";

                    // With a forced mode, both final columns are set to SD and locked, and the
                    // same code goes to all three status cells. The final-code locals are synced
                    // so later writes keep it.
                    ForzarSD(rowView.Cells["examen_ordinario"], true);
                    ForzarSD(rowView.Cells["ordinario"], true);

                    rowView.Cells["reg_adm_par"].Value = valorForzado;
                    rowView.Cells["reg_adm_ord"].Value = valorForzado;
                    rowView.Cells["reg_adm_exa_ord"].Value = valorForzado;

                    registroAdmOrd = registroAdmExaOrd = valorForzado;
                }

                // 3. LÓGICA DE FALTAS O LAB FORZADO
                if (labForzado || cumpleAsistencia == 0)
                {
                    // A forced lab or missing attendance puts RM on the partial and ordinary
                    // codes, over any mode code. reg_adm_exa_ord keeps what the mode set above.
                    ForzarSD(rowView.Cells["ordinario"], true);
                    rowView.Cells["reg_adm_ord"].Value = registroAdmOrd = "RM";
                    rowView.Cells["reg_adm_par"].Value = "RM";
                }

                // 4. FILTRO DE CÁLCULO VÁLIDO
                string nuevoReca = "";
                // An empty or SD theory-practice average is shown as 00.0. That parses to 0 and
                // yields ET below.
                var celdaProm = rowView.Cells["prom_teorico_practico"];

                string val = celdaProm.Value?.ToString().Trim().ToUpper() ?? "";
                if (val == "" || val == "SD") celdaProm.Value = "00.0";

                // The average is parsed with the invariant culture after turning a comma into a
                // dot, so 5,5 and 5.5 both read as 5.5 and give EE. A value of 6 or more gives EO.
                decimal notaDecimal;

                // ¿Es un número válido?
                if (decimal.TryParse(celdaProm.Value.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out notaDecimal))
                {
                    // Reglas de Negocio: 
                    // >= 6.0 -> EO
                    // >= 5.0 -> EE
                    // < 5.0  -> ET
                    if (notaDecimal >= 6.0m) nuevoReca = "EO";
                    else if (notaDecimal >= 5.0m) nuevoReca = "EE";
                    else nuevoReca = "ET";
                }
                else
                {
                    // Si no es número (SD, NA), limpiamos el reca calculado
                    // PERO ojo: si labForzado es TRUE, NO borramos nada (ahí ya se puso RM arriba)
                    if (!labForzado && cumpleAsistencia != 0) rowView.Cells["reg_adm_par"].Value = "";
                }

                // LÓGICA MAXIMIZADORA (LA "M" GANA A TODO)
                string recaActual = rowView.Cells["reg_adm_par"].Value?.ToString();

                // IMPORTANTE: Si ya se forzó "RM" (por faltas o lab), no permitimos que baje con las notas nuevas
                if (DebeActualizarRA(recaActual, nuevoReca))
                {
                    // nuevoReca replaces the final codes only when DebeActualizarRA accepts it, so
                    // a forced RM is not lowered by the grade. Whenever it applies, both final
                    // columns are also forced to SD and locked. reg_adm_par itself keeps its value
                    // here.
                    rowView.Cells["reg_adm_ord"].Value = registroAdmOrd = nuevoReca;
                    rowView.Cells["reg_adm_exa_ord"].Value = registroAdmExaOrd = nuevoReca;
                    ForzarSD(rowView.Cells["examen_ordinario"], true);
                    ForzarSD(rowView.Cells["ordinario"], true);
                }
            }

            //logica cuando solo hay un examen ordinario y acepta literales
            if (numExamenes == 1 && aceptaLiterales)
            {
                // PASO ÚNICO: según AC / lo que sea
                if (examenOrd.Trim().ToUpper() == "AC")
                {
                    // In the single-exam, literal-grade case, only an AC ordinary exam gives EO.
                    // Any other exam value, including an empty one, makes both final codes RM.
                    // Only the locals change here, and they reach the cells through a later
                    // write-back if one runs.
                    if (registroAdmOrd != null) registroAdmOrd = "EO";
                }
                else
                {
                    if (registroAdmExaOrd != null) registroAdmExaOrd = "RM";

                    if (registroAdmOrd != null) registroAdmOrd = "RM";
                }
            }

            var noHayRecIncorporacion = registroAdmPar == null || string.IsNullOrWhiteSpace(registroAdmPar);
            var esEO = registroAdmPar != null && registroAdmPar.Trim().Equals("EO", StringComparison.OrdinalIgnoreCase);
            // recBajo holds when the partials carry a code other than EO and at least one partial
            // was NP, SD or NA.
            var recBajo = (noHayRecIncorporacion == false && esEO == false && reprobadas > 0);
            if (recBajo)
            {
                // In that case both final columns become SD, and both final codes copy the
                // upper-cased partial code. For example, a partial code EE with one NP partial
                // sets both finals to EE, in the locals only.
                ForzarSD(rowView.Cells["examen_ordinario"], true);
                ForzarSD(rowView.Cells["ordinario"], true);

                var registroAdmX = "";

                if (registroAdmPar != null)
                    registroAdmX = registroAdmPar.Trim().ToUpper();
                if (registroAdmExaOrd != null)
                    registroAdmExaOrd = registroAdmX;

                if (registroAdmOrd != null)
                    registroAdmOrd = registroAdmX;

            }
            // --- Flags: SD en laboratorio y re_inc bloqueado por SD ---
            bool isLabSD = califLabExistente != null
                     && rowView.Cells["laboratorio_practica"].Visible
                     && (califLabExistente.Trim().ToUpper() == "NA" || califLabExistente.Trim().ToUpper() == "SD");

            // The block applies when a partial failed or a visible lab holds NA or SD.
            // califLabExistente includes any value fetched from the database above.
            var bloqueoRecInc = reprobadas > 0 || isLabSD;
            // For courses with a partial average and no literal grades, a partial code of EE, ET
            // or RM forces the ordinary to SD and writes that code to reg_adm_ord at once. Other
            // codes, EO included, fall through.
            if (UsaPromParc && !aceptaLiterales && bloqueoRecInc)
            {
                string recaBloqueo = registroAdmPar != null ? registroAdmPar.Trim().ToUpper() : "";
                if (recaBloqueo == "EE" || recaBloqueo == "ET" || recaBloqueo == "RM")
                {
                    ForzarSD(rowView.Cells["ordinario"], true);
                    if (registroAdmOrd != null) rowView.Cells["reg_adm_ord"].Value = registroAdmOrd = recaBloqueo;
                }
            }

            // Materias sin promedio de parciales: se decide según el porcentaje de parciales reprobados
            if (!UsaPromParc && numParciales > 0 && !esTP)
            {
                // Without a partial average, the failed share decides. With 3 partials, 2 failed
                // is 66.7 percent and gives ER, also on reg_adm_par. All 3 failed, or missing
                // attendance, gives RM. 1 of 3, or 2 of 4 at 50 percent, gives EE or ET by the
                // average. Each case forces the ordinary to SD.
                double porcReprobadas = numParciales > 0 ? reprobadas * 100d / numParciales : 0d;
                if (porcReprobadas == 100d || cumpleAsistencia == 0)
                {
                    ForzarSD(rowView.Cells["ordinario"], true);
                    SetRegAdm(ref registroAdmExaOrd, ref registroAdmOrd, "RM");
                }
                else if (porcReprobadas >= 66d)
                {
                    ForzarSD(rowView.Cells["ordinario"], true);
                    SetRegAdm(ref registroAdmExaOrd, ref registroAdmOrd, "ER");
                    rowView.Cells["reg_adm_par"].Value = "ER";
                }
                else if (reprobadas > 0)
                {
                    ForzarSD(rowView.Cells["ordinario"], true);
                    decimal promReprobado = 0m;
                    // The average comes from the snapshot and is parsed with the current culture.
                    // An empty or unparsable average counts as below 5 and gives ET.
                    bool promReprobadoValido = promedioParciales != null && decimal.TryParse(promedioParciales, out promReprobado);
                    string recaReprobado = promReprobadoValido && promReprobado >= 5m ? "EE" : "ET";
                    SetRegAdm(ref registroAdmExaOrd, ref registroAdmOrd, recaReprobado);
                }
            }

            // --- Promedio de parciales ---
            decimal promParc = 0m;
            // promParc is parsed from the live cell, not the upper-cased snapshot, and is reused
            // by the EO rules below. An unparsable cell leaves it at 0 with promParcValido false.
            bool promParcValido = promedioParciales != null && decimal.TryParse(Convert.ToString(rowView.Cells["promedio_parciales"].Value), out promParc);
            if (promedioParciales != null)
            {
                // An empty partial wins over a valid number. The Promedio incompleto and No
                // calculable markers stay in the local only, while a valid average is written back
                // to the cell in web format.
                if (promedioIncompleto)
                    promedioParciales = "Promedio incompleto";
                else if (promParcValido)
                    rowView.Cells["promedio_parciales"].Value = Formatear_Calificacion_WEB(promParc.ToString());
                else
                    promedioParciales = "No calculable";
            }

            // PorcentajePromParciales is text. A value that does not parse, or is 0 or less, means
            // the partials carry no weight, and the incomplete-average lock below never applies.
            decimal porcPromParc = decimal.TryParse(PorcentajePromParciales, out var pp) ? pp : 0m;
            if (porcPromParc > 0m && promedioParciales != null && promedioParciales.Equals("Promedio incompleto", StringComparison.OrdinalIgnoreCase))
            {
                // With weighted partials still incomplete, all five final inputs are locked and
                // both final codes copy the partial code, so no ordinary can be entered until
                // every partial is filled.
                BloquearInputsFinales(rowView);
                if (registroAdmExaOrd != null) rowView.Cells["reg_adm_exa_ord"].Value = registroAdmExaOrd = registroAdmPar;
                if (registroAdmOrd != null) rowView.Cells["reg_adm_ord"].Value = registroAdmOrd = registroAdmPar;
            }
            else
            {
                string recaParciales = registroAdmPar != null ? registroAdmPar.Trim().ToUpper() : "";
                // Under a partial average, a partial code of EE or ET sends the student straight
                // to those finals. Both final columns are forced to SD, and both final codes take
                // that code in the locals and the cells.
                if (UsaPromParc && (recaParciales == "EE" || recaParciales == "ET"))
                {
                    ForzarSD(rowView.Cells["examen_ordinario"], true);
                    ForzarSD(rowView.Cells["ordinario"], true);
                    SetRegAdm(ref registroAdmExaOrd, ref registroAdmOrd, recaParciales);
                    rowView.Cells["reg_adm_exa_ord"].Value = registroAdmExaOrd;
                    rowView.Cells["reg_adm_ord"].Value = registroAdmOrd;
                }
                else
                {
                    // A partial code of EO, under a partial average, derives the final code again
                    // from the failed partials, the ordinary exam and the average.
                    if (UsaPromParc && esEO)
                    {
                        string examen = examenOrd != null ? examenOrd.Trim().ToUpper() : "";
                        // An NP or SD ordinary exam, or any failed partial, blocks the ordinary,
                        // which is forced to SD.
                        bool examenSD = examen == "NP" || examen == "SD";
                        int parcialesReprobados = reprobadas;
                        bloqueoRecInc = parcialesReprobados > 0 || examenSD;
                        if (bloqueoRecInc) ForzarSD(rowView.Cells["ordinario"], true);

                        string recaCalculado;
                        // With one exam the result is EO only when nothing blocks and the average
                        // is at least 6; otherwise it is RM.
                        if (numExamenes == 1)
                        {
                            recaCalculado = bloqueoRecInc ? "RM" : (promParcValido && promParc >= 6m ? "EO" : "RM");
                        }
                        else
                        {
                            // With several exams, two or more failed partials give RM, and exactly
                            // one gives EE for an average of at least 5, else ET. With none
                            // failed, an NP or SD exam gives EE; otherwise the average gives EO,
                            // EE or ET at 6, 5 or below. Example: no failed partials, average 5.5
                            // and a numeric exam give EE.
                            if (parcialesReprobados >= 2)
                                recaCalculado = "RM";
                            else if (parcialesReprobados == 1)
                                recaCalculado = promParcValido && promParc >= 5m ? "EE" : "ET";
                            else
                                recaCalculado = examenSD ? "EE"
                                    : promParcValido && promParc >= 6m ? "EO"
                                    : promParcValido && promParc >= 5m ? "EE" : "ET";
                        }

                        // The cells are touched only when their code differs from recaCalculado,
                        // compared case-insensitively.
                        if (registroAdmExaOrd != null && !registroAdmExaOrd.Equals(recaCalculado, StringComparison.OrdinalIgnoreCase))
                            rowView.Cells["reg_adm_exa_ord"].Value = recaCalculado;
                        if (registroAdmOrd != null && !registroAdmOrd.Equals(recaCalculado, StringComparison.OrdinalIgnoreCase))
                            rowView.Cells["reg_adm_ord"].Value = recaCalculado;
                        // The write-back below then keeps the codes just written.
                        SetRegAdm(ref registroAdmExaOrd, ref registroAdmOrd, recaCalculado);

                        // Any result other than EO locks the ordinary exam without putting SD in
                        // it, so its current value stays visible.
                        if (recaCalculado != "EO")
                        {
                            var celdaExamen = rowView.Cells["examen_ordinario"];
                            if (celdaExamen != null && !celdaExamen.ReadOnly)
                            {
                                celdaExamen.ReadOnly = true;
                            }
                        }
                    }

                    // This write-back runs only when the branch above did not handle an EE or ET
                    // partial code under a partial average. Codes set earlier only as locals
                    // (literal case, recBajo, percentage rules) reach the cells from here, and
                    // only when no lab is required.
                    if (!reqLab)
                    {
                        rowView.Cells["reg_adm_exa_ord"].Value = registroAdmExaOrd;
                        rowView.Cells["reg_adm_ord"].Value = registroAdmOrd;
                    }
                    else
                    {
                        // When a lab is required, the locals are not written back. Only an NP or
                        // SD lab, or missing attendance, sets reg_adm_ord to RM and the ordinary
                        // to SD, here without locking or painting the cell.
                        if (rowView.Cells["laboratorio_practica"].Value.ToString() == "NP" || rowView.Cells["laboratorio_practica"].Value.ToString() == "SD" || cumpleAsistencia == 0)
                        {
                            rowView.Cells["reg_adm_ord"].Value = "RM";
                            rowView.Cells["ordinario"].Value = "SD";
                        }
                    }
                }
            }
        }

        // Orden priorizado: nunca baja y usa "SD" si no hay recomendación anterior
        private static bool DebeActualizarRA(string actual, string nuevo)
        {
            // MapaRaAId turns each status code into a number. The update is allowed when the
            // current code maps to 0 or the new code maps strictly higher, so an equal code is not
            // rewritten.
            int ra = MapaRaAId(actual);
            int na = MapaRaAId(nuevo);
            return (ra == 0 || na > ra);
        }

        // Bloquea la edición de las columnas finales del renglón
        private void BloquearInputsFinales(DataGridViewRow r)
        {
            // Only the read-only flag changes. Values and colors stay, so a locked cell still
            // shows what was entered.
            foreach (string col in new[] { "examen_ordinario", "trabajo_final", "proyecto_final", "laboratorio_practica", "ordinario" })
            {
                if (!r.Cells[col].ReadOnly) r.Cells[col].ReadOnly = true;
            }
        }
        /// <summary>
        /// Each ref is overwritten only when it is not null, so passing null leaves that code
        /// alone. In creaDatosRenglon both codes start as empty strings, so both are set there.
        /// </summary>
        private void SetRegAdm(ref string eo, ref string fo, string valor)
        {
            if (eo != null) eo = valor;
            if (fo != null) fo = valor;
        }
        // ------------------------------------------------------------------------
        // HELPERS COMPLEMENTARIOS
        // ------------------------------------------------------------------------
        private void FormatearValorCelda(DataGridViewRow fila, string nombreColumna, object valor)
        {
            // The cell is looked up by column name. A value that parses as a decimal goes through
            // Formatear_Calificacion_WEB, any other text is stored trimmed, and null or DBNull
            // clears the cell. For example, 9 is reformatted while NP stays NP.
            if (fila.Cells[nombreColumna] == null) return;

            var celda = fila.Cells[nombreColumna];
            if (valor != DBNull.Value && valor != null)
            {
                string sVal = valor.ToString().Trim();
                if (decimal.TryParse(sVal, out decimal decVal))
                {
                    celda.Value = Formatear_Calificacion_WEB(decVal.ToString());
                }
                else
                {
                    celda.Value = sVal;
                }
            }
            else
            {
                celda.Value = "";
            }
        }

        private void AsignarValorCelda(DataGridViewRow fila, string nombreColumna, object valor)
        {
            // Unlike FormatearValorCelda, the value is stored as plain text with no numeric
            // formatting, and null or DBNull becomes an empty string.
            if (fila == null || !fila.Cells.Contains(fila.Cells[nombreColumna])) return;
            var celda = fila.Cells[nombreColumna];
            if (valor != DBNull.Value && valor != null)
            {
                celda.Value = valor.ToString();
            }
            else
            {
                celda.Value = "";
            }
        }

        // =======================================================
        // HELPERS PARA TP (FORZADOS Y ESTILO)
        // =======================================================

        /// <summary>
        /// Pone SD en una celda y la bloquea, aplicando el estilo rojo de sistema.
        /// </summary>
        private void ForzarSD(DataGridViewCell celda, bool paint = true)
        {
            // The paint flag only controls the red style; the SD value and the read-only lock are
            // always applied. Every call in this file passes true.
            if (celda == null) return;
            celda.Value = "SD";
            celda.ReadOnly = true;
            if (paint)
            {
                celda.Style.BackColor = Color.Red;
                celda.Style.ForeColor = Color.White;
            }
        }

        // -----------------------------------------------------------------
        //   Helpers auxiliares para mayor legibilidad
        // -----------------------------------------------------------------
        private string verificaVacioRenglon(DataGridViewRow row, int parcial)
        {
            // Returns the partial's trimmed, upper-cased text, or null when the cell value is
            // null.
            return row.Cells["parcial_" + parcial]?.Value?.ToString()?.Trim().ToUpper();
        }
        // Auxiliar: devuelve AC / NA / SD / "" según lo que haya en Kardex y Kardex_PagosPendientes
        private string ObtenerCalifLaboratorio(string claveUnica)
        {
            // Each call opens its own connection from cadenaConexion and disposes it at the end.
            // creaDatosRenglon calls this for each row whose lab cell is empty, so two queries run
            // per such row.
            using (var cnx = new SqlConnection(cadenaConexion))
            {
                cnx.Open();

                // 1) Buscar la clave del laboratorio para esta materia
                string claveLab = null;
                using (var cmdCL = new SqlCommand(@"
                SELECT TOP 1 clave_laboratorio
                FROM   MateriasDetalleLaboratorio
                WHERE  clave_materia       = @ClaveMateria
                  AND  clave_plan_estudios = @Plan
                  AND  clave_carrera       = @Carrera", cnx))
                {
                    // claveMateria, clavePlan and claveCarrera are form fields, so the lab key
                    // depends on the course loaded in the form. Only the student key comes from
                    // the row.
                    cmdCL.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                    cmdCL.Parameters.AddWithValue("@Plan", clavePlan);
                    cmdCL.Parameters.AddWithValue("@Carrera", claveCarrera);

                    object res = cmdCL.ExecuteScalar();
                    // ExecuteScalar gives null when no lab row matches, and the method then
                    // returns an empty string.
                    if (res == null) return "";                 // sin lab configurado
                    claveLab = res.ToString().Trim();
                }

                // 2) Tomar la calificación más reciente del laboratorio,
                //    favoreciendo filas aprobadas (estado_materia = 'A') antes que las NP/NA.
                using (var cmdCalif = new SqlCommand(@"
                WITH K AS (
                    SELECT calificacion, estado_materia,
                           clave_ciclo_escolar, periodo,
                           0 AS src
                    FROM   Kardex
                    WHERE  clave_unica   = @Clave
                      AND  clave_materia = @Lab

                    UNION ALL
                    SELECT calificacion, estado_materia,
                           clave_ciclo_escolar, periodo,
                           1 AS src
                    FROM   Kardex_PagosPendientes
                    WHERE  clave_unica   = @Clave
                      AND  clave_materia = @Lab
                )
                SELECT TOP 1 calificacion
                FROM   K
                ORDER BY
                     CASE WHEN estado_materia = 'A' THEN 0 ELSE 1 END,  -- primero aprobados
                     clave_ciclo_escolar DESC,
                     periodo DESC,
                     src;", cnx))
                {
                    // The union tags Kardex rows 0 and pending-payment rows 1. After approved rows
                    // and the newest cycle and period, a tie goes to the Kardex row because src
                    // sorts ascending.
                    cmdCalif.Parameters.AddWithValue("@Clave", claveUnica);
                    cmdCalif.Parameters.AddWithValue("@Lab", claveLab);

                    object res = cmdCalif.ExecuteScalar();
                    // No grade row for the student also gives an empty string.
                    if (res == null) return "";

                    string raw = res.ToString().Trim().ToUpper();

                    // A numeric grade is reduced to a literal: 6 or more gives AC and anything
                    // lower gives NA, so 8 gives AC and 5 gives NA. The comma is turned into a dot
                    // before parsing with the current culture.
                    if (decimal.TryParse(raw.Replace(",", "."), out decimal vDec))
                        return vDec >= 6m ? "AC" : "NA";

                    // Literal AC, NA and SD pass through unchanged. Any other text, NP included,
                    // returns an empty string, which the caller treats as no grade found.
                    if (raw == "AC" || raw == "NA" || raw == "SD")
                        return raw;

                    return "";
                }
            }
        }

        /// <summary>
        /// Cálculo final de calificación tomando en cuenta parciales,
        /// extraordinario, trabajo, proyecto y laboratorio/práctica,
        /// según los porcentajes configurados.
        /// </summary>
        /// <param name="row">Fila en edición</param>
        /// <param name="usaPromParc">Si la materia usa promedio de parciales</param>
        /// <param name="porcPromParc">Porcentaje de parciales</param>
        /// <param name="porcExOrd">Porcentaje de examen ordinario</param>
        /// <param name="porcTrab">Porcentaje de trabajo final</param>
        /// <param name="porcProy">Porcentaje de proyecto final</param>
        /// <param name="porcLab">Porcentaje de laboratorio/práctica</param>
        public void recalcularFinal(DataGridViewRow row, bool usaPromParc, decimal porcPromParc,
                            decimal porcExOrd, decimal porcTrab, decimal porcProy, decimal porcLab)
        {  // Leer datos de la fila
            // The status codes are read upper-cased with an empty default. ordinario stays null
            // when the cell has no value, and the null checks below depend on that. The work,
            // project and lab texts default to 0 and are not upper-cased.
            var registroAdmPar = row.Cells["reg_adm_par"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var registroAdmExaOrd = row.Cells["reg_adm_exa_ord"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var registroAdmOrd = row.Cells["reg_adm_ord"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var ordinario = row.Cells["ordinario"]?.Value?.ToString()?.Trim().ToUpper();
            var extOrdx = row.Cells["examen_ordinario"]?.Value?.ToString()?.Trim().ToUpper() ?? "";
            var tFinalx = row.Cells["trabajo_final"]?.Value?.ToString()?.Trim() ?? "0";
            var pFinalx = row.Cells["proyecto_final"]?.Value?.ToString()?.Trim() ?? "0";
            var labpx = row.Cells["laboratorio_practica"]?.Value?.ToString()?.Trim() ?? "0";

            var extA = !string.IsNullOrWhiteSpace(extOrdx) ? extOrdx.Trim().ToUpper() : "";

            // Puntos de bloqueo bajo acreditación del plan
            bool bloqueoRecInc = new[] { "NP", "SD" }.Contains(extA) || new[] { "NA", "SD" }.Contains(labpx.Trim().ToUpper())
                                 || Enumerable.Range(1, 3).Any(i =>
                                    row.Cells[$"parcial_{i}"] is DataGridViewTextBoxCell dc &&
                                    new[] { "NP", "SD" }.Contains(dc.Value?.ToString().Trim().ToUpper()));

            // if lab visible y NO esTP (solo afecta MateriasEspeciales)
            if (labpx != null && row.Cells["laboratorio_practica"].Visible && esTP == false)
            {

                // bloqueoRecInc is raised by an NP or SD exam, an NA or SD lab, or an NP or SD in
                // any of parcial_1 to parcial_3 when that cell is a text cell, whatever
                // numParciales is. Outside theory-practice courses, a visible lab other than AC
                // stops the method with SD and RM, whether empty, numeric or literal.
                string labX = labpx.Trim().ToUpper();
                if (labX != "AC")
                {
                    row.Cells["ordinario"].Value = "SD";
                    row.Cells["reg_adm_ord"].Value = "RM";
                    row.Cells["ordinario"].ReadOnly = true;
                    return;
                }
            }

            // Si materia usa promedio de parciales y NO aceptaLiterales → bloqueo directo
            if (usaPromParc == true && aceptaLiterales == false && (registroAdmPar == "EE" || registroAdmPar == "ET" || registroAdmPar == "RM")
                && (bloqueoRecInc == true))
            {
                // The ordinary takes SD and the partials status, written to the cells here.
                if (ordinario != null) row.Cells["ordinario"].Value = ordinario = "SD";
                // The direct lock needs both a partial code of EE, ET or RM and a blocking mark.
                // It then skips the whole calculation that follows.
                if (registroAdmExaOrd != null) row.Cells["reg_adm_exa_ord"].Value = registroAdmExaOrd = registroAdmPar;
                if (registroAdmOrd != null) row.Cells["reg_adm_ord"].Value = registroAdmOrd = registroAdmPar;
            }
            else
            {
                // CASO LITERALES: numeroExamenes == 1 y aceptaLiterales == true
                if (numeroExamenes == 1 && aceptaLiterales == true)
                {
                    // Si el examen ordinario es AC o NA, permanece intacto
                    if (new[] { "AC", "NA" }.Contains(extA))
                        return;
                }

                // Ordinario en SD → restablecer según el examen ordinario
                if (ordinario?.Trim().ToUpper() == "SD" && registroAdmPar != "EO")
                {
                    // For a non-TP row whose ordinary is SD and whose partial code is not EO, a
                    // missing, NP or SD exam copies the partial code to reg_adm_ord and stops. A
                    // real exam value clears ordinario so it is computed again. TP rows keep the
                    // SD for the blocking check further down.
                    if (esTP == false)
                    {
                        string examenActual = extOrdx.Trim().ToUpper();
                        if (examenActual == "" || new[] { "NP", "SD" }.Contains(examenActual))
                        {
                            row.Cells["reg_adm_ord"].Value = registroAdmPar;
                            return; // NO seguir con el cálculo normal.
                        }
                        else
                        {
                            // Clearing the local lets the comparison with calFinal below treat the
                            // ordinary as new.
                            ordinario = "";
                        }
                    }

                }

                // Si examen, trabajo, proyecto o lab visibles están vacíos → neutralizar ordinario
                if ((row.Cells["examen_ordinario"].Visible && extOrdx == "")
                    || (row.Cells["trabajo_final"].Visible && tFinalx == "")
                    || (row.Cells["proyecto_final"].Visible && pFinalx == "")
                    || (row.Cells["laboratorio_practica"].Visible && labpx == ""))
                {
                    // Solo vaciar ordinario, sin mostrar alerta:
                    ordinario = "";
                }
                else
                {
                    // Verificar si hay parciales incompletos
                    var promedio = row.Cells["promedio_parciales"].Value.ToString();
                    // Reaching this point means no visible final input is empty; when one is, the
                    // branch above only clears the local and no cell is written. The average is
                    // compared as cell text, and the Promedio incompleto marker shows a message
                    // and also writes nothing.
                    if (promedio == "Promedio incompleto") { MessageBox.Show("Promedio incompleto"); ordinario = ""; }
                    else
                    {
                        // The inputs are read again from the cells and parsed with the current
                        // culture. Text that does not parse, such as AC, NP or SD, counts as 0 in
                        // the weighted sums.
                        var extOrdx1 = (row.Cells["examen_ordinario"]?.Value.ToString() ?? "").Trim().ToUpper();
                        var trabajoFinalx = (row.Cells["trabajo_final"]?.Value?.ToString() ?? "0").Trim();
                        var proyectoFinalx = (row.Cells["proyecto_final"]?.Value?.ToString() ?? "0").Trim();
                        var labpx1 = (row.Cells["laboratorio_practica"]?.Value?.ToString() ?? "0").Trim();


                        decimal califOrd;

                        var calif1parcial = decimal.TryParse(promedio, out var pa) ? pa : 0m;
                        var extOrd = decimal.TryParse(extOrdx1, out var eo) ? eo : 0m;
                        var trabajoFin = decimal.TryParse(trabajoFinalx, out var tf) ? tf : 0m;
                        var proyectoFin = decimal.TryParse(proyectoFinalx, out var pf) ? pf : 0m;
                        var labp = decimal.TryParse(labpx1, out var lb) ? lb : 0m;

                        // --- Nuevo cálculo para materias teórico-prácticas ---
                        if (esTP)
                        {
                            // EXCEPCIÓN BLOQUEANTE: ordinario y examen ordinario en SD → no calcular
                            if (ordinario?.Trim().ToUpper() == "SD" &&
                                row.Cells["prom_teorico_practico"].Visible &&
                                extOrdx == "SD")
                            {
                                // This TP block runs when both the ordinary and its exam are SD
                                // and the theory-practice average is visible. It only decides
                                // reg_adm_ord and always returns at its end, even when the average
                                // does not parse.
                                object val2 = row.Cells["prom_teorico_practico"].Value;

                                if (val2 != null && decimal.TryParse(val2.ToString(), out decimal promTeoPrac))
                                {
                                    // Recuperación de los datos de laboratorio
                                    string recaExamenOrd = "";
                                    bool aplicaNoLabSD = false;

                                    // __LabNoTDerecho and __LabTSDParcial are read from row cells.
                                    // A null value, or text that is not a boolean, keeps false and
                                    // an empty code.
                                    if (row.Cells["__LabNoTDerecho"].Value != null)
                                    {
                                        bool.TryParse(row.Cells["__LabNoTDerecho"].Value.ToString(), out aplicaNoLabSD);
                                    }
                                    string recaLabParcial = "";
                                    if (row.Cells["__LabTSDParcial"].Value != null)
                                    {
                                        recaLabParcial = row.Cells["__LabTSDParcial"].Value.ToString();
                                    }
                                    // Determinación del resultado
                                    if (aplicaNoLabSD == true)
                                    {
                                        // With that flag set, the result is the current
                                        // reg_adm_ord, after reg_adm_par is copied into it when
                                        // reg_adm_par is RM.
                                        if (row.Cells["reg_adm_par"].Value.ToString() == "RM")
                                        {
                                            row.Cells["reg_adm_ord"].Value = row.Cells["reg_adm_par"].Value;
                                            recaExamenOrd = row.Cells["reg_adm_ord"].Value.ToString();
                                        }
                                        else
                                        {
                                            recaExamenOrd = row.Cells["reg_adm_ord"].Value.ToString();
                                        }

                                    }
                                    else
                                    {
                                        // Otherwise the theory-practice average decides: 5.0 or
                                        // more gives EE and anything below gives ET, so 4.9 gives
                                        // ET.
                                        if (promTeoPrac >= 5.0M) recaExamenOrd = "EE";
                                        else if (promTeoPrac < 5.0M) recaExamenOrd = "ET";
                                        else recaExamenOrd = "SD";
                                    }

                                    // With the flag set, the ranking steps below are skipped, and
                                    // reg_adm_ord keeps what was chosen above.
                                    if (aplicaNoLabSD == false)
                                    {
                                        if (recaLabParcial == "EE" || recaLabParcial == "ET")
                                        {
                                            var recaExamenParc = (row.Cells["reg_adm_par"].Value?.ToString() ?? "").Trim().ToUpper();

                                            // When the lab's partial code equals the partial code,
                                            // the average-based code is written without any
                                            // ranking.
                                            if (recaLabParcial == recaExamenParc)
                                            {
                                                row.Cells["reg_adm_ord"].Value = recaExamenOrd;


                                            }
                                            else
                                            {
                                                var recaExamenOrdx = (row.Cells["reg_adm_ord"].Value?.ToString() ?? "").Trim().ToUpper();
                                                // The new code replaces the current one when the
                                                // current code is not in the ranking, such as an
                                                // empty one, or ranks lower. Current EE (2) with new
                                                // ET (3) becomes ET. Current RM (5) with new EE is
                                                // kept, unless the current code is SD or reg_adm_par
                                                // is RM or ER, which copies reg_adm_par instead.
                                                var ranking = new Dictionary<string, int>
                                              {
                                                { "SD", 0 }, { "EO", 1 }, { "EE", 2 }, { "ET", 3 }, { "ER", 4 }, { "RM", 5 }
                                              };
                                                if (!ranking.ContainsKey(recaExamenOrdx) || ranking[recaExamenOrd] > ranking[recaExamenOrdx])
                                                    // GANA: Curso/Título SIEMPRE vence a Extra Ordinario
                                                    row.Cells["reg_adm_ord"].Value = recaExamenOrd; // "EE" o "ET"
                                                else if (row.Cells["reg_adm_ord"].Value.ToString() == "SD" || row.Cells["reg_adm_par"].Value.ToString() == "RM" || row.Cells["reg_adm_par"].Value.ToString() == "ER")
                                                    // GANA: la nota práctica si conserva RE_INC de curso
                                                    row.Cells["reg_adm_ord"].Value = row.Cells["reg_adm_par"].Value;

                                                int idModLab = 0;
                                                // This override runs only when the lab partial code
                                                // is EE or ET and differs from reg_adm_par. A null
                                                // or non-integer __IdModLab leaves mode 0, and no
                                                // override happens.
                                                if (row.Cells["__IdModLab"].Value != null && int.TryParse(row.Cells["__IdModLab"].Value.ToString(), out idModLab) && idModLab >= 3)
                                                {
                                                    // Modalidad de laboratorio 3 o mayor: SIEMPRE gana la Nota Práctica
                                                    row.Cells["reg_adm_ord"].Value = row.Cells["reg_adm_par"].Value;
                                                }
                                            }
                                        }
                                        else
                                        {


                                            // For lab partial codes other than EE and ET, the same
                                            // ranking applies without the lab-mode override.
                                            var recaExamenOrdx = (row.Cells["reg_adm_ord"].Value?.ToString() ?? "").Trim().ToUpper();

                                            var ranking = new Dictionary<string, int>
                                          {
                                                { "SD", 0 }, { "EO", 1 }, { "EE", 2 }, { "ET", 3 }, { "ER", 4 }, { "RM", 5 }
                                          };

                                            if (!ranking.ContainsKey(recaExamenOrdx) || ranking[recaExamenOrd] > ranking[recaExamenOrdx])
                                                // GANA: Curso/Título SIEMPRE vence a Extra Ordinario
                                                row.Cells["reg_adm_ord"].Value = recaExamenOrd; // "EE" o "ET"
                                            else if (row.Cells["reg_adm_ord"].Value.ToString() == "SD" || row.Cells["reg_adm_par"].Value.ToString() == "RM" || row.Cells["reg_adm_par"].Value.ToString() == "ER")
                                                // GANA: la nota práctica si conserva RE_INC de curso
                                                row.Cells["reg_adm_ord"].Value = row.Cells["reg_adm_par"].Value;

                                        }
                                    }
                                }
                                return;
                            }

                            // Calcular Promedio Teórico (Ponderado)
                            decimal califPromParc = (capProm ? 0m : calif1parcial) * porcPromParc / 100m;
                            // Cálculo de la parte de Práctica (2 decimales)
                            decimal califLab = (labp * porcLab) / 100m;

                            // --- SIMULACIÓN DE 2 DECIMALES (Truncado Manual) ---
                            // Truncando primero la parte de teóricas (2 decimales)
                            decimal truncTeorico = Math.Truncate(califPromParc * 100m) / 100m;

                            // Truncando primero la parte de prácticas (2 decimales)
                            decimal truncPractico = Math.Truncate(califLab * 100m) / 100m;

                            // Sumando estos valores ya truncados
                            decimal sumaDecimales = truncTeorico + truncPractico;
                            // --------------------------------------------------------------------

                            decimal promTeoricaPractica;

                            // The theory part is the partial average times porcPromParc percent,
                            // or 0 when capProm is set. The practical part is the lab times
                            // porcLab percent, and each part is truncated to two decimals. Average
                            // 8.0 at 60 gives 4.80 and lab 7.35 at 40 gives 2.94, a sum of 7.74.
                            // Exam 7 gives (7.74 + 7) / 2 = 7.37, and exam 5.5 gives 5.5.
                            // porcExOrd, porcTrab and porcProy play no part here.
                            if (extOrd >= 6.0m)
                            {
                                promTeoricaPractica = (sumaDecimales + extOrd) / 2m;
                            }
                            else
                            {
                                promTeoricaPractica = extOrd;
                            }

                            califOrd = promTeoricaPractica;
                        }
                        else
                        {
                            // Cálculo normal
                            califOrd = ((calif1parcial * (porcPromParc / 100m))
                                       + (extOrd * (porcExOrd / 100m))
                                       + (trabajoFin * (porcTrab / 100m))
                                       + (proyectoFin * (porcProy / 100m))
                                       + (labp * (porcLab / 100m)));
                        }

                        // Outside theory-practice courses, califOrd is the plain weighted sum.
                        // Average 8 at 50, exam 7 at 30 and work 9 at 20 give 4 + 2.1 + 1.8 = 7.9.
                        // calFinal is that value in web format.
                        string calFinal = Formatear_Calificacion_WEB(califOrd.ToString());
                        // Setear campo ordinario con el calFinal formateado
                        if (ordinario == "" || ordinario != calFinal)
                        {
                            // An NP or SD exam forces the ordinary to SD whatever number was
                            // computed; otherwise the ordinary shows the formatted grade. The exam
                            // cell is unlocked in both cases.
                            if (new[] { "NP", "SD" }.Contains(extOrdx1))
                            {
                                ordinario = "SD";
                            }
                            else
                            {
                                ordinario = Formatear_Calificacion_WEB(califOrd.ToString());
                            }
                            // Desbloquear para modificar
                            row.Cells["examen_ordinario"].ReadOnly = false;
                            if (ordinario.Trim().ToUpper() == "SD")
                            {
                                row.Cells["ordinario"].Style.BackColor = Color.Red;
                                row.Cells["ordinario"].Style.ForeColor = Color.White;
                            }
                            else
                            {
                                // SD is painted red. A grade restores the striped look, LightCyan
                                // on even row indexes and white on odd ones with black text, so a
                                // cell painted red earlier does not stay red.
                                int rowIndex = row.Index;

                                // Colores tipo "striped rows" 
                                if (rowIndex % 2 == 0)
                                    row.Cells["ordinario"].Style.BackColor = Color.LightCyan;
                                else
                                    row.Cells["ordinario"].Style.BackColor = Color.White;

                                row.Cells["ordinario"].Style.ForeColor = Color.Black;

                            }

                        }

                        // Solo si reca_parciales != "RM", calcular reca_final
                        if (registroAdmPar == null || registroAdmPar.Trim().ToUpper() != "RM")
                        {
                            // --------------------------------------------------------------------------
                            // CASO numeroExamenes == 1 y acepta literales
                            // --------------------------------------------------------------------------
                            if (numeroExamenes == 1 && aceptaLiterales == true)
                            {
                                // In the single-exam literal case both codes start as RM. The
                                // general case below then sets reg_adm_ord from the number and
                                // leaves reg_adm_exa_ord as RM.
                                registroAdmExaOrd = "RM";
                                registroAdmOrd = "RM";
                            }

                            // --------------------------------------------------------------------------
                            // CASO GENERAL
                            // --------------------------------------------------------------------------
                            if (string.IsNullOrWhiteSpace(califOrd.ToString().Trim().ToUpper()) == false)
                            {
                                // A decimal's text is never blank, so the general case always
                                // runs, and the grade is parsed back with double.TryParse.
                                string incorporacionEval = califOrd.ToString().Trim().ToUpper();

                                if (numeroExamenes == 1)
                                {

                                    // Usamos directamente la calificación ordinario numérica (califOrd)
                                    if ((incorporacionEval != "SD" && double.TryParse(incorporacionEval, out double valRa)))
                                    {
                                        // With one exam, 6.0 or more gives EO and anything lower
                                        // gives RM, so 5.9 gives RM.
                                        registroAdmOrd = (valRa >= 6.0) ? "EO" : "RM";
                                    }
                                }
                                else
                                {
                                    if ((incorporacionEval != "SD" && double.TryParse(incorporacionEval, out double valInc)))
                                    {
                                        // With several exams the thresholds are 6.0 for EO and 5.0
                                        // for EE, and anything lower gives ET, so 5.4 gives EE.
                                        registroAdmOrd = (valInc >= 6.0) ? "EO" :
                                                               (valInc >= 5.0) ? "EE" : "ET";
                                    }
                                    else
                                    {
                                        if (incorporacionEval == "SD" && new[] { "EE", "ET", "RM" }.Contains(registroAdmExaOrd.Trim().ToUpper()))
                                            registroAdmOrd = registroAdmExaOrd;
                                    }
                                    // An SD forced by an NP or SD exam is kept.
                                    if (ordinario != "SD") ordinario = Formatear_Calificacion_WEB(califOrd.ToString());
                                }


                            }
                            // --------------------------------------------------------------------------
                            // Si tiene mínimo en el examen y no lo alcanza, el ordinario toma el examen
                            // --------------------------------------------------------------------------
                            if (clave_evaluacion_ordinario == "33") // MinExtra
                            {
                                // Under this rule, an exam below 6 replaces the ordinary with the
                                // exam text itself and sets the code from it. An exam of 5.2 gives
                                // ordinario 5.2 and EE, and 4.0 gives ET.
                                if (double.TryParse(extOrdx, out double valExtraordinario))
                                {
                                    if (valExtraordinario < 6) { ordinario = extOrdx; registroAdmOrd = double.Parse(extOrdx) >= 6.0 ? "EO" : (double.Parse(extOrdx) >= 5.0 ? "EE" : "ET"); }
                                }
                            }

                            // The computed values are written back to the row here, as in the RM
                            // branch below and the direct lock above. Every earlier return leaves
                            // the cells as they were read.
                            row.Cells["reg_adm_exa_ord"].Value = registroAdmExaOrd;
                            row.Cells["reg_adm_ord"].Value = registroAdmOrd;
                            row.Cells["ordinario"].Value = ordinario;
                            row.Cells["examen_ordinario"].Value = extOrdx;
                            // The inputs are written back as read, so a work, project or lab cell
                            // that held no value now holds 0.
                            row.Cells["trabajo_final"].Value = tFinalx;
                            row.Cells["proyecto_final"].Value = pFinalx;
                            row.Cells["laboratorio_practica"].Value = labpx;

                        }
                        else
                        {
                            // A partial code of RM fixes both final codes to RM whatever grade was
                            // computed. The ordinary cell still receives the computed value or SD.
                            registroAdmOrd = "RM"; registroAdmExaOrd = "RM";
                            row.Cells["reg_adm_exa_ord"].Value = registroAdmExaOrd;
                            row.Cells["reg_adm_ord"].Value = registroAdmOrd;
                            row.Cells["ordinario"].Value = ordinario;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Truncates toward zero to one decimal, so 7.99 becomes 7.9 and -7.99 becomes -7.9.
        /// </summary>
        private decimal Trunc1(decimal x)
        {
            return Math.Truncate(x * 10m) / 10m;
        }
        private bool FinalOrdinarioTieneDato(DataGridViewRow row)
        {
            // Returns true when the ordinary exam cell holds non-blank text.
            string val = row.Cells["examen_ordinario"].Value.ToString();
            return val != null && !string.IsNullOrWhiteSpace(val);
        }
    }
}
