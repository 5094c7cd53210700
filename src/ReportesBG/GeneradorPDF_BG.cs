/*
 * Builds one PDF per selected subject-and-group grid row and merges them into a single byte array.
 * GenerarPdfPorGrupos drives the whole path: it fixes the report type, exam title and period text
 * once, then for each row reads the grid cells, looks up the acta number and date for ACTA,
 * filters students through FiltrarAlumnosPorTipoDeReporte, fills a one-row header table and a
 * detail table, and hands both to PdfReportRenderer. Faculty, authority, partial weightings, logo
 * and the current time are captured by the constructor and shared by every group. Filtering
 * renumbers NumLista directly on the caller's dtDetalle rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using BuscaGrupos.ReportesPDF;

namespace BuscaGrupos.ReportesBG
{
        public class GeneradorPDF_BG
        {
            private readonly string _nombreFacultad;
            private readonly string _cargoAutoridad;
            private readonly string _nombreAutoridad;
            /// <summary>
            /// Rows with clave_materia, clave_carrera, clave_plan_estudios, numero_parcial,
            /// ponderacion and automatica columns; only CalcularPonderacionDeParcial reads it.
            /// </summary>
            private readonly DataTable _tablaPonderacionesParciales;
            /// <summary>
            /// Taken once when the instance is built, so every non-acta report made by this
            /// instance prints that same day, even if generation runs much later.
            /// </summary>
            private readonly DateTime _fechaHoraActual;
            /// <summary>
            /// Passed unchanged to the renderer for every group.
            /// </summary>
            private readonly DataTable _logoInstitucional;

            public GeneradorPDF_BG(string nombreFacultad, string cargoAutoridad, string nombreAutoridad, DataTable tablaPonderacionesParciales, 
                DataTable logoInstitucional)
            {
                // Arguments are stored without checks; _nombreFacultad must be non-null because
                // GenerarPdfPorGrupos calls Replace on it for every group.
                _nombreFacultad = nombreFacultad;
                _cargoAutoridad = cargoAutoridad;
                _nombreAutoridad = nombreAutoridad;
                _tablaPonderacionesParciales = tablaPonderacionesParciales;
                _logoInstitucional = logoInstitucional;
                _fechaHoraActual = DateTime.Now;
            }


            // =========================================================
            //  DETERMINAR TIPO DE REPORTE
            // =========================================================
            public string DeterminarTipoDeReporte(int? numeroParcial, int? claveTipoExamen, bool esActa)
            {
                // Precedence is the acta flag, then any partial number (including 0 or negative),
                // then exam keys 1 to 3; anything else returns empty, which the filter turns into
                // no students, so every group is skipped.
                if (esActa)
                    return "ACTA";

                if (numeroParcial != null)
                    return "PARCIAL";

                if (claveTipoExamen == 1) return "ORDINARIO";
                if (claveTipoExamen == 2) return "EXTRAORDINARIO";
                if (claveTipoExamen == 3) return "TITULO";

                return "";
            }


            // =========================================================
            //  TABLA DE ENCABEZADO
            // =========================================================
            public DataTable ConstruirTablaEncabezado()
            {
                // Columns are added with the default string type, so numeric values assigned
                // later, such as the student count, are held as text.
                var tabla = new DataTable("Encabezado");
                tabla.Columns.Add("NombreFacultad");
                tabla.Columns.Add("NombreMateria");
                tabla.Columns.Add("NombreProfesor");
                tabla.Columns.Add("AbreviaturaProfesor");
                tabla.Columns.Add("RpeProfesor");
                tabla.Columns.Add("ClaveHabitat");
                tabla.Columns.Add("ClaveMateria");
                tabla.Columns.Add("Grupo");
                tabla.Columns.Add("ClaveCicloEscolar");
                tabla.Columns.Add("Periodo");
                tabla.Columns.Add("DescripcionPeriodo");
                tabla.Columns.Add("Fecha");
                tabla.Columns.Add("NumeroActa");
                tabla.Columns.Add("DescripcionExamen");
                tabla.Columns.Add("TipoReporte");
                tabla.Columns.Add("NumAlumnos");
                tabla.Columns.Add("CargoAutoridad");
                tabla.Columns.Add("NombreAutoridad");
                tabla.Columns.Add("Dias");
                tabla.Columns.Add("Horario");
                tabla.Columns.Add("Salon");
                tabla.Columns.Add("HorarioUnificado");
                tabla.Columns.Add("PorcentajeParcial");

                // Five name and percentage pairs; in ORDINARIO reports GenerarPdfPorGrupos fills
                // them in detection order and blanks the rest, in other types they stay DBNull.
                for (int i = 1; i <= 5; i++)
                {
                    tabla.Columns.Add($"ColEspecial{i}Nombre");
                    tabla.Columns.Add($"ColEspecial{i}Porcentaje");
                }
                return tabla;
            }


            // =========================================================
            //  TABLA DE DETALLE (ALUMNOS FILTRADOS Y RENUMERADOS)
            // =========================================================
            public DataTable ConstruirTablaDetalle()
            {
                // One row per listed student; the ColEspecial value columns line up by index with
                // the header's ColEspecial name columns.
                var tabla = new DataTable("Detalle");

                tabla.Columns.Add("NumLista");       // columna reutilizada = consecutivo
                tabla.Columns.Add("ClaveUnica");
                tabla.Columns.Add("NombreAlumno");
                tabla.Columns.Add("Calificacion");
                tabla.Columns.Add("CalificacionEnLetra");
                tabla.Columns.Add("RegAdmin");
                tabla.Columns.Add("EstatusMateria");

                for (int i = 1; i <= 6; i++)  // Hasta 6 columnas especiales en ACTAS
                    tabla.Columns.Add($"ColEspecial{i}Valor");

                return tabla;
            }


            // =========================================================
            //  FILTRAR ALUMNOS SEGÚN TIPO DE REPORTE + RENUMERACIÓN
            // =========================================================
            public DataRow[] FiltrarAlumnosPorTipoDeReporte(
                DataTable dtDetalle,
                string claveMateria,
                string claveGrupo,
                string tipoReporte,
                int? claveTipoExamen)
            {
                // A null or empty source gives an empty array instead of an exception, so the
                // caller simply skips the group.
                if (dtDetalle == null || dtDetalle.Rows.Count == 0)
                    return new DataRow[0];

                // Single quotes are doubled so a key containing an apostrophe stays inside the
                // DataTable filter literal; dtDetalle must have clave_materia and clave_grupo
                // columns.
                string filtroBase =
                    $"clave_materia = '{claveMateria.Replace("'", "''")}' AND clave_grupo = '{claveGrupo.Replace("'", "''")}'";

                // Select returns the table's own rows, so the renumbering below writes into
                // dtDetalle itself, not into copies.
                DataRow[] filtrados = dtDetalle.Select(filtroBase);
                if (filtrados.Length == 0)
                    return filtrados;

                // Normalized so callers may pass any case or surrounding spaces; a null type
                // becomes empty and falls to the final empty result.
                tipoReporte = (tipoReporte ?? "").Trim().ToUpperInvariant();

                // ======================================== PARCIAL / ORDINARIO → no se filtra ========================================
                if (tipoReporte.StartsWith("PARCIAL")) return filtrados;
                // PARCIAL and ORDINARIO keep every student of the group and their existing
                // NumLista values.
                if (tipoReporte == "ORDINARIO") return filtrados;

                // ======================================== ACTA ========================================
                if (tipoReporte == "ACTA")
                {
                    // A null exam key counts as 1, so an ACTA without a key lists everyone; keys
                    // other than 1 to 3 leave the switch, match none of the later branches and end
                    // with an empty result.
                    switch (claveTipoExamen ?? 1)
                    {
                        case 1: // FINAL → todos
                            return filtrados;

                        case 2: // EXTRAORDINARIO
                            // A student is on the extraordinary list when either the ordinary or
                            // the extraordinary regime column reads EE; Safe makes the comparison
                            // ignore case and spaces.
                            var ee = filtrados
                                .Where(r =>
                                    Safe(r, "RegAdmFO") == "EE" ||
                                    Safe(r, "RegAdmExtra") == "EE")
                                .ToList();
                            // Renumbering gives the shorter list a gap-free sequence: students
                            // originally numbered 3, 7 and 12 print as 1, 2 and 3.
                            RenumerarLista(ee);
                            return ee.ToArray();

                        case 3: // TÍTULO
                            // Title lists also check RegAdmTitulo, so ET in any of the three
                            // regime columns qualifies.
                            var et = filtrados
                                .Where(r =>
                                    Safe(r, "RegAdmFO") == "ET" ||
                                    Safe(r, "RegAdmExtra") == "ET" ||
                                    Safe(r, "RegAdmTitulo") == "ET")
                                .ToList();
                            RenumerarLista(et);
                            return et.ToArray();
                    }
                }

                // ======================================== EXTRAORDINARIO ========================================
                if (tipoReporte == "EXTRAORDINARIO")
                {
                    // Same EE rule as the ACTA extraordinary case, reached when the type itself is
                    // EXTRAORDINARIO.
                    var ee = filtrados
                        .Where(r =>
                            Safe(r, "RegAdmFO") == "EE" ||
                            Safe(r, "RegAdmExtra") == "EE")
                        .ToList();

                    RenumerarLista(ee);
                    return ee.ToArray();
                }

                // ======================================== TÍTULO ========================================
                if (tipoReporte == "TITULO" || tipoReporte == "TÍTULO")
                {
                    // Both spellings are accepted because the type was only upper-cased, not
                    // stripped of accents.
                    var et = filtrados
                        .Where(r =>
                            Safe(r, "RegAdmFO") == "ET" ||
                            Safe(r, "RegAdmExtra") == "ET" ||
                            Safe(r, "RegAdmTitulo") == "ET")
                        .ToList();

                    RenumerarLista(et);
                    return et.ToArray();
                }

                // Any other type yields no students, which makes the caller skip the group.
                return new DataRow[0];
            }


            /// <summary>
            /// Overwrites NumLista on each row in list order starting at 1; the rows' table must
            /// have a NumLista column or the indexer throws.
            /// </summary>
            private void RenumerarLista(List<DataRow> lista)
            {
                int ind = 1;
                foreach (var r in lista)
                    r["NumLista"] = ind++;
            }

            private string Safe(DataRow dr, string col)
            {
                // A missing column and DBNull both read as empty, and values are trimmed and
                // upper-cased, so regime codes compare regardless of spacing or case.
                if (!dr.Table.Columns.Contains(col)) return "";
                return dr[col] == DBNull.Value ? "" : dr[col].ToString().Trim().ToUpper();
            }


            // =========================================================
            //  CONVERTIR CALIFICACIÓN A DESCRIPCIÓN EN LETRA
            // =========================================================
            public string ConvertirCalificacionANombre(object valor)
            {
                // Null and DBNull give an empty description; DBNull passed as text (its ToString
                // is empty) also ends empty, via the failed parse below.
                if (valor == null || valor == DBNull.Value)
                    return "";

                string texto = valor.ToString().Trim().ToUpper();

                // The letter codes are matched before any number parsing, so SD or NP never reach
                // the numeric path.
                switch (texto)
                {
                    case "SD": return "SIN DERECHO";
                    case "NP": return "NO PRESENTÓ";
                    case "NA": return "NO APROBÓ";
                    case "AC": return "ACREDITADO";
                }

                // Non-numeric text that is not a known code is returned trimmed and upper-cased
                // rather than rejected.
                if (!decimal.TryParse(
                        texto,
                        System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out decimal calif))
                {
                    return texto;
                }

                // Only a value equal to 10 takes this branch, and 10.0 compares equal; 9.96
                // instead rounds to 10.0 below and is spelled through NumeroEnLetra as
                // ten-dot-zero.
                if (calif == 10)
                    return "DIEZ";

                // Rounded to one decimal before splitting. Example: 8.46 gives "8.5", so entero 8
                // and dec 5, spelled via NumeroEnLetra with a dot between. The "0.0" format uses
                // the invariant culture, so the '.' split holds whatever the machine's culture.
                string formato = calif.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                string[] partes = formato.Split('.');

                // The 0.0 format always writes exactly one digit after the point, so partes has
                // two elements and dec is 0 to 9.
                int entero = int.Parse(partes[0]);
                int dec = int.Parse(partes[1]);

                // Both parts are spelled by UtilidadesBG.NumeroEnLetra and joined by a dot, e.g.
                // 7.0 gives the words for seven and zero.
                return $"{UtilidadesBG.NumeroEnLetra(entero)}.{UtilidadesBG.NumeroEnLetra(dec)}";
            }


            // =========================================================
            //  CALCULAR RÉGIMEN ADMINISTRATIVO FINAL
            // =========================================================
            public string CalcularRegimenAdministrativo(DataRow dr)
            {
                // Safe trims and upper-cases and turns missing columns into empty, so only columns
                // holding a value take part in the priority chain.
                string fo = Safe(dr, "RegAdmFO");       // Ordinario / SD
                string ex = Safe(dr, "RegAdmExtra");    // Extraordinario
                string ti = Safe(dr, "RegAdmTitulo");   // Título

                // PRIORIDAD: ET > EE > SD
                if (!string.IsNullOrEmpty(ti)) return ti;   // ET
                if (!string.IsNullOrEmpty(ex)) return ex;   // EE
                if (!string.IsNullOrEmpty(fo)) return fo;   // SD

                // A student with no regime in any of the three columns gets an empty cell.
                return "";
            }


            /// <summary>
            /// Determina si el alumno "Aprobado" o "No aprobado", usando el EstatusSolicitado y calificación.
            /// </summary>
            public string ObtenerEstatusDeMateria(string estatus, string calif)
            {
                // Both inputs are normalized so null, spacing and case do not affect the checks.
                estatus = (estatus ?? "").Trim().ToUpper();
                calif = (calif ?? "").Trim().ToUpper();

                // "A" => Aprobado, "R" => No aprobado
                if (estatus == "A") return "Aprobado";
                // An explicit status wins over the grade, so a status of R with a grade of 9 still
                // reads No aprobado.
                if (estatus == "R") return "No aprobado";

                // Sin estatus definido: se revisa la calificación
                if (calif == "SD" || calif == "NP" || calif == "NA")
                    return "No aprobado";

                // AC counts as passing although it carries no number.
                if (calif == "AC")
                    return "Aprobado";

                // Calificación numérica: aprobatoria desde 6
                if (decimal.TryParse(calif, out decimal valor))
                {
                    // This TryParse uses the current culture; 6 passes and 5.99 fails, and text
                    // that is not a number leaves the method with an empty result.
                    return (valor >= 6) ? "Aprobado" : "No aprobado";
                }

                // Si no coincide, retorna vacío
                return "";
            }



            // =========================================================
            //  CÁLCULO DE PONDERACIONES PARCIALES (1/3, 1/2, 40%, etc.)
            // =========================================================
            public string CalcularPonderacionDeParcial(string claveMateria, string claveCarrera, string clavePlan, int? numeroParcial)
            {
                // Without the table or a partial number there is no weighting, and empty text is
                // returned.
                if (_tablaPonderacionesParciales == null || 
                    _tablaPonderacionesParciales.Rows.Count == 0 || 
                    numeroParcial == null)
                {
                    return "";
                }
                // Table values are trimmed before comparison while the parameters are compared
                // exactly as given, so padded arguments find nothing.
                var ponderacionesPorMateria = _tablaPonderacionesParciales.AsEnumerable()
                    .Where(r =>
                        r["clave_materia"].ToString().Trim() == claveMateria &&
                        r["clave_carrera"].ToString().Trim() == claveCarrera &&
                        r["clave_plan_estudios"].ToString().Trim() == clavePlan)
                    .ToList();

                if (ponderacionesPorMateria.Count == 0)
                    return "";

                // The count of rows for this subject, career and plan is taken as the number of
                // partials; with three rows an automatic partial prints 1/3.
                int totalParciales = ponderacionesPorMateria.Count;

                // Only the first row with the requested partial number is used; none gives empty
                // text.
                var fila = ponderacionesPorMateria
                    .Where(r => Convert.ToInt32(r["numero_parcial"]) == numeroParcial.Value)
                    .FirstOrDefault();

                if (fila == null)
                    return "";

                decimal valorDecimal = Convert.ToDecimal(fila["ponderacion"]);
                // automatica is read as an integer flag and only 1 selects the even split; any
                // other value uses the stored decimal.
                int esAutomatica = Convert.ToInt32(fila["automatica"]);

                // Parciales equitativos → 1/3, 1/2, 1/5...
                if (esAutomatica == 1)
                    return $"1/{totalParciales}";

                // Fixed weights are formatted by UtilidadesBG.FormatearPorcentaje from the
                // ponderacion column.
                return UtilidadesBG.FormatearPorcentaje(valorDecimal);
            }



            // =========================================================
            //  DETERMINAR COLUMNAS DE PONDERACIÓN EXISTENTES
            // =========================================================
            public List<string> DeterminarColumnasDePonderacion(string pp, string tf, string pf, string lp, string tp, string eo)
            {
                // Codes are added in the fixed order PP, TF, PF, LP, TP, EO, skipping blank or
                // whitespace values; with only TF and EO set the result is TF then EO, which
                // become special columns 1 and 2.
                var cols = new List<string>();

                if (!string.IsNullOrWhiteSpace(pp)) cols.Add("PP");
                if (!string.IsNullOrWhiteSpace(tf)) cols.Add("TF");
                if (!string.IsNullOrWhiteSpace(pf)) cols.Add("PF");
                if (!string.IsNullOrWhiteSpace(lp)) cols.Add("LP");
                if (!string.IsNullOrWhiteSpace(tp)) cols.Add("TP");
                if (!string.IsNullOrWhiteSpace(eo)) cols.Add("EO");

                return cols;
            }



            // =========================================================
            //  CONVERTIR FECHA DE ACTA → "día ... de ... de ..."
            // =========================================================
            public string FormatearFechaDeActa(DateTime fecha)
            {
                // Day and month names come from UtilidadesBG; the day of month and year print as
                // plain numbers without zero padding.
                string diaSemana = UtilidadesBG.ObtenerNombreDia(fecha.DayOfWeek);
                string mes = UtilidadesBG.ObtenerNombreMes(fecha.Month);
                return $"día {diaSemana}, {fecha.Day} de {mes} de {fecha.Year}";
            }


            public string FormatearFechaDeActa(string fecha)
            {
                // Parsing uses the current culture; unparsable text yields empty, unlike
                // GenerarPdfPorGrupos, which shows the raw stored text in that case.
                if (DateTime.TryParse(fecha, out DateTime dt))
                    return FormatearFechaDeActa(dt);

                return "";
            }

            public string DescripcionPeriodo( string tipoReporte, string cicloEscolar, string periodo)
            {
                tipoReporte = (tipoReporte ?? "").ToUpper();
                // cicloEscolar must contain a hyphen: the part before it is the first year and the
                // part after it the second; without one the second index throws, even for ACTA,
                // which ignores both years.
                string añoCiclo = cicloEscolar.Split('-')[0];
                string añoSiguiente = cicloEscolar.Split('-')[1];

                // Long upper-case month names with a year; S1, IV, AN and C1 take the first year
                // of the cycle, the others the second, and unknown period codes give empty.
                if( tipoReporte == "UNIDAD" )
                {
                    return
                        periodo == "S1" ? $"AGOSTO / DICIEMBRE {añoCiclo}" :
                        periodo == "S2" ? $"ENERO / JUNIO {añoSiguiente}" :
                        periodo == "VE" ? $"VERANO {añoSiguiente}" :
                        periodo == "IV" ? $"INVIERNO {añoCiclo}" :
                        periodo == "AN" ? $"AGOSTO / JUNIO {añoCiclo}" :
                        periodo == "C1" ? $"SEPTIEMBRE / DICIEMBRE {añoCiclo}" :
                        periodo == "C2" ? $"ENERO / ABRIL {añoSiguiente}" :
                        periodo == "C3" ? $"MAYO / AGOSTO {añoSiguiente}" : "";
                }
                else if (tipoReporte == "ACTA")
                {
                    // Acta period texts are mixed case and carry no year.
                    return
                        periodo == "S1" ? $"Agosto / Diciembre" :
                        periodo == "S2" ? $"Enero / Junio" :
                        periodo == "VE" ? $"Verano" :
                        periodo == "IV" ? $"Invierno" :
                        periodo == "AN" ? $"Agosto / Junio" :
                        periodo == "C1" ? $"Septiembre / Diciembre" :
                        periodo == "C2" ? $"Enero / Abril" :
                        periodo == "C3" ? $"Mayo / Agosto" : "";
                }
                else
                {
                    // Every other type, including PARCIAL and ORDINARIO, uses abbreviated months;
                    // for a cycle written first-second, S2 gives ENE / JUN followed by the second
                    // year.
                    return
                        periodo == "S1" ? $"AGO / DIC {añoCiclo}" :
                        periodo == "S2" ? $"ENE / JUN {añoSiguiente}" :
                        periodo == "VE" ? $"VERANO {añoSiguiente}" :
                        periodo == "IV" ? $"INVIERNO {añoCiclo}" :
                        periodo == "AN" ? $"AGO / JUN {añoCiclo}" :
                        periodo == "C1" ? $"SEP / DIC {añoCiclo}" :
                        periodo == "C2" ? $"ENE / ABR {añoSiguiente}" :
                        periodo == "C3" ? $"MAYO / AGO {añoSiguiente}" : "";
                }
            }


            public string DescripcionExamen(string tipoReporte, int? numeroParcial, int? tipoExamen)
            {
                // Zero or negative partial numbers get the generic all-units title; a comparison
                // with a null partial is false and moves on to the next check.
                if (tipoReporte == "PARCIAL"
                    && numeroParcial <= 0)
                    return "ASISTENCIA Y REPORTE DE CALIFICACIONES POR UNIDAD";
                else
                if (tipoReporte == "PARCIAL")
                {
                    // Partial 2 gives the UNIDAD title followed by 2 and, in parentheses, the
                    // spelled number from NumeroEnLetra.
                    string num = UtilidadesBG.NumeroEnLetra(numeroParcial.Value);
                    return "ASISTENCIA Y REPORTE DE CALIFICACIONES UNIDAD " + numeroParcial + " (" + num + ")";
                }

                // ACTA with an exam key other than 1 to 3 falls through the substring checks
                // below, none of which match, and returns ACTA itself.
                if (tipoReporte == "ACTA")
                {
                    if (tipoExamen == 1) return "FINAL ORDINARIO";
                    if (tipoExamen == 2) return "EXTRAORDINARIO";
                    if (tipoExamen == 3) return "a TÍTULO";
                }

                // Se revisa primero EXTRAORDINARIO (también contiene "ORD")
                if (tipoReporte.Contains("EXTRA"))
                    return "LISTA DE CALIFICACIONES DE EXAMEN: EXTRAORDINARIO";

                if (tipoReporte.Contains("ORD"))
                    return "LISTA DE CALIFICACIONES DE EXAMEN: ORDINARIO";

                if (tipoReporte.Contains("TIT"))
                    return "LISTA DE CALIFICACIONES DE EXAMEN: TÍTULO";

                // Unrecognized types are returned unchanged as the title.
                return tipoReporte;
            }



            public byte[] GenerarPdfPorGrupos(
                List<DataGridViewRow> filas,
                DataTable dtDetalle,
                DataTable dtActas,
                string cicloEscolar,
                string periodo,
                int? numeroParcial,
                int? claveTipoExamen,
                bool soloListado,
                bool esActa,
                bool formatoNuevoActa)
            {

                // These three values depend only on the arguments, so they are computed once and
                // shared by every group.
                string tipoReporte = DeterminarTipoDeReporte(numeroParcial, claveTipoExamen, esActa);
                string descripcionExamen = DescripcionExamen(tipoReporte, numeroParcial, claveTipoExamen);
                string periodoCicloEscolar = DescripcionPeriodo(tipoReporte, cicloEscolar, periodo);

                // Filled in grid order; groups that end up with no students add nothing.
                List<byte[]> pdfs = new List<byte[]>();

                foreach (DataGridViewRow fila in filas)
                {
                    // Every grid row must carry these named cells with non-null values, because
                    // Value.ToString() is called on each one directly.
                    string clave_materia = fila.Cells["hid_clave_materia"].Value.ToString();
                    string clave_grupo = fila.Cells["hid_clave_grupo"].Value.ToString();
                    string nombreMateria = fila.Cells["colMateria"].Value.ToString();
                    string nombreProfesor = UtilidadesBG.obtenerNombreProfesorLimpio(fila.Cells["colProfesor"].Value.ToString());
                    string rpe_profe = fila.Cells["hid_rpe_profesor"].Value.ToString();
                    string abrevProfe = fila.Cells["hid_abrev_profesor"].Value.ToString();
                    // The habitat key is the trimmed text before the first hyphen of the group
                    // cell, e.g. 12-003 gives 12.
                    string claveHabitat = fila.Cells["colGrupo"].Value.ToString().Split('-')[0].Trim();
                    string dias = fila.Cells["colDias"].Value.ToString();
                    string horario = fila.Cells["colHorario"].Value.ToString();
                    string salon = fila.Cells["colSalon"].Value.ToString();

                    // ACTAS
                    string horarioUnificado = "";
                    string fechaParaEncabezado = "";
                    string numeroActa = "";

                    // =====================
                    // ACTA
                    // =====================
                    if (tipoReporte == "ACTA")
                    {
                        // Normalizar grupo y clave_materia
                        clave_grupo = (clave_grupo ?? "").Trim().PadLeft(3, '0');
                        clave_materia = (clave_materia ?? "").Trim();

                        // The group padded to three digits above (7 becomes 007) is what the acta
                        // lookup, the student filter and the header all use.
                        if (dtActas != null)
                        {
                            // Non-numeric subject keys leave cmInt at 0; the acta filter compares
                            // clave_materia as an unquoted number, unlike the quoted detail
                            // filter.
                            int.TryParse(clave_materia, out int cmInt);

                            DataRow[] rowsActas = dtActas.Select(
                                string.Format("clave_materia = {0} AND clave_grupo = '{1}'",
                                              cmInt, clave_grupo.Replace("'", "''"))
                            );

                            // Only the first matching acta row is read; with no match the number
                            // and date stay empty.
                            if (rowsActas.Length > 0)
                            {
                                var rActa = rowsActas[0];

                                // Número y fecha del acta del tipo de examen
                                string acta = claveTipoExamen == 2 ? "extra" : claveTipoExamen == 3 ? "titulo" : "ordinario";
                                // Column names come from the exam key: 2 reads the extra columns,
                                // 3 the titulo ones, any other key including null the ordinario
                                // ones, e.g. numero_acta_extra; dtActas must contain them.
                                numeroActa = rActa["numero_acta_" + acta] == DBNull.Value
                                             ? "" : rActa["numero_acta_" + acta].ToString();

                                // Fecha de acta
                                if (rActa["fecha_acta_" + acta] != DBNull.Value)
                                {
                                    // A parsable date is spelled out through FormatearFechaDeActa;
                                    // otherwise the stored text is shown as it is.
                                    if (DateTime.TryParse(rActa["fecha_acta_" + acta].ToString(), out DateTime fa))
                                        fechaParaEncabezado = FormatearFechaDeActa(fa);
                                    else
                                        fechaParaEncabezado = rActa["fecha_acta_" + acta].ToString();
                                }
                            }
                        }

                        // Horario unificado para actas
                        horarioUnificado = UtilidadesBG.UnificarHorario(dias, horario, salon);
                    }
                    else
                    {
                        // Para PARCIAL, ORD, EXT, TÍTULO la fecha es hoy
                        fechaParaEncabezado = _fechaHoraActual.ToString("dd/MM/yyyy");
                    }



                    // FILTRAR ALUMNOS SEGÚN TIPO
                    DataRow[] alumnos = FiltrarAlumnosPorTipoDeReporte(
                        dtDetalle, clave_materia, clave_grupo, tipoReporte, claveTipoExamen);

                    // Groups without students are skipped before any table is built, so they
                    // produce no pages.
                    if (alumnos.Length == 0)
                        continue; // siguiente fila (materia+grupo)

                    // CONSTRUIR ENCABEZADO
                    DataTable dtEncabezado = ConstruirTablaEncabezado();
                    DataRow drEnc = dtEncabezado.NewRow();

                    // Every hyphen in the faculty name becomes a line break, splitting the name
                    // across header lines.
                    drEnc["NombreFacultad"] = _nombreFacultad.Replace('-', '\n');

                    drEnc["NombreMateria"] = nombreMateria;
                    drEnc["ClaveHabitat"] = claveHabitat;
                    drEnc["Grupo"] = clave_grupo;
                    drEnc["NombreProfesor"] = nombreProfesor;
                    drEnc["AbreviaturaProfesor"] = abrevProfe;
                    drEnc["RpeProfesor"] = rpe_profe;
                    drEnc["ClaveMateria"] = clave_materia;
                    drEnc["ClaveCicloEscolar"] = cicloEscolar;
                    drEnc["Periodo"] = periodo;
                    drEnc["DescripcionPeriodo"] = periodoCicloEscolar;
                    drEnc["DescripcionExamen"] = descripcionExamen;
                    drEnc["TipoReporte"] = tipoReporte;
                    drEnc["Fecha"] = fechaParaEncabezado;
                    drEnc["NumeroActa"] = numeroActa;
                    // Counted after filtering, so extraordinary and title reports show only the
                    // students actually listed.
                    drEnc["NumAlumnos"] = alumnos.Length.ToString();
                    drEnc["CargoAutoridad"] = _cargoAutoridad;
                    drEnc["NombreAutoridad"] = _nombreAutoridad;
                    drEnc["Dias"] = dias;
                    drEnc["Horario"] = horario;
                    drEnc["Salon"] = salon;
                    drEnc["HorarioUnificado"] = horarioUnificado;

                    // PONDERACIONES PARCIALES
                    string ponderacionPP = "";
                    string ponderacionTF = "";
                    string ponderacionPF = "";
                    string ponderacionLP = "";
                    string ponderacionTP = "";
                    string ponderacionEO = "";

                    // Weighting slots are filled only for ORDINARIO; for other types the header's
                    // ColEspecial fields stay DBNull and the six weighting strings stay empty.
                    if (tipoReporte == "ORDINARIO")
                    {
                        // Weights come from hidden cells of the group's grid row, not from the
                        // student data.
                        var pp = UtilidadesBG.ToNullableDecimal(fila.Cells["hid_PP"].Value);
                        var tf = UtilidadesBG.ToNullableDecimal(fila.Cells["hid_TF"].Value);
                        var pf = UtilidadesBG.ToNullableDecimal(fila.Cells["hid_PF"].Value);
                        var lp = UtilidadesBG.ToNullableDecimal(fila.Cells["hid_LP"].Value);     // Laboratorio
                        var tp = UtilidadesBG.ToNullableDecimal(fila.Cells["hid_TP"].Value);
                        var eo = UtilidadesBG.ToNullableDecimal(fila.Cells["hid_EO"].Value);

                        // ==== Asignar valores a columnas ORIGINALES ====
                        ponderacionPP = UtilidadesBG.FormatearPorcentaje(pp);
                        ponderacionTF = UtilidadesBG.FormatearPorcentaje(tf);
                        ponderacionPF = UtilidadesBG.FormatearPorcentaje(pf);
                        ponderacionLP = UtilidadesBG.FormatearPorcentaje(lp);
                        ponderacionTP = UtilidadesBG.FormatearPorcentaje(tp);
                        ponderacionEO = UtilidadesBG.FormatearPorcentaje(eo);

                        // ==== DETERMINAR COLUMNAS ESPECIALES ====
                        List<string> columnasExistentes = DeterminarColumnasDePonderacion(
                            ponderacionPP, ponderacionTF, ponderacionPF, ponderacionLP, ponderacionTP, ponderacionEO);

                        // ==== Asignar columnas dinámicas ====
                        // Máximo 5 columnas especiales
                        for (int i = 0; i < 5; i++)
                        {
                            // Slots are filled left to right with the detected codes; codes PP and
                            // EO put PP in slot 1, EO in slot 2 and leave slots 3 to 5 blank.
                            string nombreCol = $"ColEspecial{i + 1}Nombre";
                            string valorCol = $"ColEspecial{i + 1}Porcentaje";

                            if (i < columnasExistentes.Count)
                            {
                                // Nombre de la ponderación (PP, TF, TP, etc.)
                                string codigo = columnasExistentes[i];

                                // The code stored here is read back by the detail loop to decide
                                // which student value goes in the same slot.
                                drEnc[nombreCol] = codigo;

                                // Valor que le corresponde (solo si esa ponderación existe)
                                switch (codigo)
                                {
                                    case "PP": drEnc[valorCol] = ponderacionPP; break;
                                    case "TF": drEnc[valorCol] = ponderacionTF; break;
                                    case "PF": drEnc[valorCol] = ponderacionPF; break;
                                    case "LP": drEnc[valorCol] = ponderacionLP; break;
                                    case "TP": drEnc[valorCol] = ponderacionTP; break;
                                    case "EO": drEnc[valorCol] = ponderacionEO; break;
                                    default: drEnc[valorCol] = ""; break;
                                }
                            }
                            else
                            {
                                // Si esa columna no se usa, manda a blanco
                                drEnc[nombreCol] = "";
                                drEnc[valorCol] = "";
                            }
                        }
                    }


                    // drEnc stays readable after being added, and the detail loop below uses its
                    // slot names to keep student values under the right headings.
                    dtEncabezado.Rows.Add(drEnc);


                    // DETALLE COMPLETO
                    DataTable dtDet = ConstruirTablaDetalle();

                    foreach (DataRow dr in alumnos)
                    {
                        // Valores en blanco por defecto
                        string promParcial = "";
                        // Every value starts empty, so report types that skip a branch below leave
                        // those cells blank rather than null.
                        string trabajoFinal = "";
                        string proyectoFinal = "";
                        string lab = "";
                        string trabPractico = "";
                        string examenOrd = "";

                        string calEnLetra = "";
                        string regAdmin = "";
                        string estMateria = "";

                        // SOLO en ORDINARIO, EXTRAORDINARIO y TÍTULO 
                        // aparece la calificación en letra
                        if (tipoReporte == "ORDINARIO" || tipoReporte == "EXTRAORDINARIO" || tipoReporte == "TITULO")
                        {
                            // The grade is passed as text, so a DBNull grade arrives as empty and
                            // yields an empty description.
                            calEnLetra = ConvertirCalificacionANombre(dr["CalificacionSolicitada"].ToString());
                            if (tipoReporte == "ORDINARIO")
                            {
                                // These source columns must exist in dtDetalle for ORDINARIO; the
                                // practical-work value is computed by UtilidadesBG.CalcularTP from
                                // the student and grid rows instead of being read.
                                promParcial = dr["PromParcial"].ToString();
                                trabajoFinal = dr["TrabajoFinal"].ToString();
                                proyectoFinal = dr["ProyectoFinal"].ToString();
                                lab = dr["LaboratorioPractica"].ToString();
                                trabPractico = UtilidadesBG.CalcularTP(dr, fila);
                                examenOrd = dr["ExamenOrdinario"].ToString();
                            }

                            // RégimenAdministrativo se muestra SOLO en ORDINARIO
                            if (tipoReporte == "ORDINARIO")
                            {
                                // Regime shows the highest-priority code among title,
                                // extraordinary and ordinary columns.
                                regAdmin = CalcularRegimenAdministrativo(dr);
                            }
                        }
                        // =============================================================
                        // Para ACTA
                        // =============================================================
                        else if (tipoReporte == "ACTA")
                        {
                            // ACTA lleva el régimen administrativo y el estatus
                            regAdmin = CalcularRegimenAdministrativo(dr);
                            // Status follows ObtenerEstatusDeMateria: the explicit status first,
                            // then the grade.
                            estMateria = ObtenerEstatusDeMateria(
                                dr["EstatusSolicitado"].ToString(),
                                dr["CalificacionSolicitada"].ToString()
                            );
                        }

                        // INSERTAR FILA EN DETALLE
                        DataRow drD = dtDet.NewRow();
                        // NumLista is copied from the source row, which for EE and ET lists holds
                        // the gap-free number written by the filter.
                        drD["NumLista"] = dr["NumLista"];
                        drD["ClaveUnica"] = dr["Clave"];
                        drD["NombreAlumno"] = dr["Nombre"];
                        drD["Calificacion"] = dr["CalificacionSolicitada"];
                        drD["CalificacionEnLetra"] = calEnLetra;
                        drD["RegAdmin"] = regAdmin;
                        drD["EstatusMateria"] = estMateria;

                        // Asignar ponderaciones a las columnas dinámicas
                        if (tipoReporte == "ORDINARIO")
                        {
                            // Each slot looks up the code the header chose, so a student's value
                            // lands under the matching weighting heading.
                            for (int i = 1; i <= 5; i++)
                            {
                                // Lo que el encabezado definió ('PP','TF' o '')
                                string ponderacionDetectada = drEnc["ColEspecial" + i + "Nombre"].ToString();

                                // Slots the header left blank stay blank for every student.
                                if (string.IsNullOrEmpty(ponderacionDetectada))
                                {
                                    // Columna NO usada para este grupo/materia
                                    drD["ColEspecial" + i + "Valor"] = "";
                                    continue;
                                }

                                // Determinar qué valor extra corresponde a esa ponderación
                                string valor = "";
                                // With no default case, a code outside the six leaves the slot
                                // empty.
                                switch (ponderacionDetectada)
                                {
                                    case "PP": valor = promParcial; break;
                                    case "TF": valor = trabajoFinal; break;
                                    case "PF": valor = proyectoFinal; break;
                                    case "LP": valor = lab; break;
                                    case "TP": valor = trabPractico; break;
                                    case "EO": valor = examenOrd; break;
                                }

                                drD["ColEspecial" + i + "Valor"] = valor;
                            }
                        }
                        else
                        {
                            // Non-ordinary reports set slots 1 to 5 to empty text.
                            for (int i = 1; i <= 5; i++)
                                drD["ColEspecial" + i + "Valor"] = "";
                        }

                        dtDet.Rows.Add(drD);
                    }

                    // Both tables are disposed on either path; the renderer gets them before
                    // disposal and returns the finished bytes.
                    if (dtEncabezado.Rows.Count == 0 || dtDet.Rows.Count == 0)
                    {
                        // Evitar PDFs vacíos... no añadimos nada
                        dtEncabezado.Dispose();
                        dtDet.Dispose();
                    }
                    else
                    {
                        // --- GENERAR PDF INDIVIDUAL ---
                        var pdfIndividual =
                            PdfReportRenderer.ObtenerReporteRenderizado(
                                tipoReporte,
                                dtEncabezado,
                                dtDet,
                                _logoInstitucional,
                                ponderacionPP,
                                ponderacionTF,
                                ponderacionPF,
                                ponderacionLP,
                                ponderacionTP,
                                ponderacionEO,
                                formatoNuevoActa
                             );

                        // One PDF per group in grid order; the list is merged at the end and may
                        // be empty when no group had students.
                        pdfs.Add(pdfIndividual);

                        dtEncabezado.Dispose();
                        dtDet.Dispose();
                    }
                
                }

                // ---------- UNIR PDFs ----------
                return PdfReportRenderer.UnirPDFs(pdfs);
            }

            private string Safe(DataRowView drv, string col)
            {
                // Unlike the DataRow overload, this one accepts a null view and returns the value
                // without trimming or upper-casing.
                if (drv == null) return "";
                if (!drv.Row.Table.Columns.Contains(col)) return "";
                return drv[col] == DBNull.Value ? "" : drv[col].ToString();
            }
        }
}
