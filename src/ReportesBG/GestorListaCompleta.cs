/*
 * Builds a PDF grade report for one group from a Windows Forms grid. It copies the grid's bound
 * DataTable into a new header table and a new detail table inside a DataSet, makes one report
 * column per visible grid column, and returns the bytes produced by PdfRendererListaCompleta.
 * Header data comes from the selected group row's cells plus the cycle and period. Detail rows
 * come from the grid's source table. ConvertirHeader shortens header text, AnchoPara sizes columns
 * from that short text, and MapCampo turns each DataPropertyName into a detail column name, so all
 * three must stay in step with ConstruirTablaDetalle.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BuscaGrupos.ReportesPDF;

namespace BuscaGrupos.ReportesBG
{
    /// <summary>
    /// Keeps the faculty name and logo table given at construction and reuses them for every report
    /// it prints.
    /// </summary>
    public class GestorListaCompleta
    {
        private readonly string _conexionString;
        private readonly string _nombreFacultad;
        private readonly DataTable _logoInstitucional;

        public GestorListaCompleta(string conexionString, string nombreFacultad, DataTable logoInstitucional)
        {
            _conexionString = conexionString;
            _nombreFacultad = nombreFacultad;
            _logoInstitucional = logoInstitucional;
        }

        /// <summary>
        /// Returns null without building anything when the grid is null or has no rows. Otherwise
        /// the header table gets exactly one row and the detail table gets one row per source row,
        /// and then the report is rendered. filaGrupo must be a row attached to a grid, because
        /// ObtenerValorCelda reads its DataGridView.
        /// </summary>
        public byte[] ImprimirListaCompleta(DataGridView dgvLista, DataGridViewRow filaGrupo, string cicloEscolar, string periodo)
        {
            if (dgvLista == null || dgvLista.Rows.Count == 0) return null;

            // 1) DataSet y tablas
            DataSet dsReportesListaCompleta = new DataSet("DataSetReportes");
            DataTable dtEncLista = ConstruirTablaEncabezado(dsReportesListaCompleta);
            DataTable dtDetLista = ConstruirTablaDetalle(dsReportesListaCompleta);

            // 2) Origen de datos
            var dtFuente = dgvLista.DataSource as DataTable;
            // The grid must be bound directly to a DataTable, and any other binding stops the
            // report with an exception. Detail rows are read later from this table's Rows
            // collection, so they follow the table's own order rather than a sort applied in the
            // grid's view.
            if (dtFuente == null)
                throw new InvalidOperationException("El DataSource de dgvLista no es un DataTable.");

            // 3) Llenar tablas
            LlenarEncabezado(dtEncLista, filaGrupo, cicloEscolar, periodo, dtFuente);
            LlenarDetalle(dtDetLista, dtFuente);

            // 4) Renderizado
            var renderer = new PdfRendererListaCompleta();
            // Only visible columns become report columns, in the order of the Columns collection.
            // The name column is fixed at 3 cm and the others take AnchoPara of the shortened
            // header. For example, "Parcial 2 (15%)" becomes "P2\n15%" and gets 0.9 cm.
            renderer.Columnas = dgvLista.Columns.Cast<DataGridViewColumn>()
                                                .Where(c => c.Visible)
                                                .Select(c =>
                                                {
                                                    var h = ConvertirHeader(c.HeaderText);
                                                    var campo = MapCampo(c.DataPropertyName);
                                                    // ConvertirHeader returns "Nombre" for any header
                                                    // containing NOMBRE, so this comparison catches
                                                    // every name column.
                                                    bool esNombre = h.ToUpper() == "NOMBRE";
                                                    return new ColumnaReporte
                                                    {
                                                        Header = h,
                                                        Campo = campo,
                                                        EsNombre = esNombre,
                                                        AnchoCm = esNombre ?  3.0: AnchoPara(h)
                                                    };
                                                }).ToList();
            renderer.Enc = dtEncLista;
            renderer.Det = dtDetLista;
            renderer.Logo = _logoInstitucional;

            return renderer.Render();
        }

        // Mapea los nombres de DataPropertyName que vienen con switch (parcialX, PromParcial, etc.)
        private string MapCampo(string campoDgv)
        {
            // A column with no data property name gets an empty field name.
            if (campoDgv == null) return "";
            // Partial columns map by suffix, so "Parcial7" becomes "Parcial7Valor" and matches one
            // of the ten columns built in ConstruirTablaDetalle. "PromParcial" does not start with
            // "Parcial", so it falls through to the switch.
            if (campoDgv.StartsWith("Parcial")) return campoDgv + "Valor";
            switch (campoDgv)
            {
                case "Clave":          return "ClaveUnica";
                case "Nombre":         return "NombreAlumno";
                case "PromParcial":    return "PP_Valor";
                case "TrabajoFinal":   return "TF_Valor";
                case "ProyectoFinal":  return "PF_Valor";
                case "LaboratorioPractica": return "LP_Valor";
                case "TeoricoPractico":     return "TP_Valor";
                case "ExamenOrdinario":     return "EO_Valor";
                case "FinalOrdinario":      return "ORDINARIO_Valor";
                case "RegAdm":          return "RegAdmin";
                case "Extra":          return "EXTRA_Valor";
                case "Titulo":          return "TITULO_Valor";
                // Unknown names pass through unchanged and match a detail column only if one
                // already has that name.
                default:               return campoDgv;
            }
        }

        //--------------------------------------------------------
        // Construir Tablas
        //--------------------------------------------------------

        // ENCABEZADO
        private DataTable ConstruirTablaEncabezado(DataSet ds)
        {
            // Every header column is a string, and the table holds the single row written by
            // LlenarEncabezado.
            DataTable dt = new DataTable("ReportesEncabezado");
            dt.Columns.Add("NombreFacultad", typeof(string));
            dt.Columns.Add("NombreMateria", typeof(string));
            dt.Columns.Add("ClaveHabitat", typeof(string));
            dt.Columns.Add("Grupo", typeof(string));
            dt.Columns.Add("Fecha", typeof(string));
            dt.Columns.Add("NombreProfesor", typeof(string));
            dt.Columns.Add("AbreviaturaProfesor", typeof(string));
            dt.Columns.Add("Dias", typeof(string));
            dt.Columns.Add("Horario", typeof(string));
            dt.Columns.Add("Salon", typeof(string));
            dt.Columns.Add("DescripcionExamen", typeof(string));
            dt.Columns.Add("DescripcionPeriodo", typeof(string));
            ds.Tables.Add(dt);
            return dt;
        }

        // DETALLE
        private DataTable ConstruirTablaDetalle(DataSet ds)
        {
            DataTable dt = new DataTable("ReportesDetalle");
            dt.Columns.Add("NumLista", typeof(string));
            dt.Columns.Add("ClaveUnica", typeof(string));
            dt.Columns.Add("NombreAlumno", typeof(string));
            // Parcial1Valor..Parcial10Valor
            for (int i = 1; i <= 10; i++)
                dt.Columns.Add($"Parcial{i}Valor", typeof(string));

            dt.Columns.Add("PP_Valor", typeof(string));
            dt.Columns.Add("TF_Valor", typeof(string));
            dt.Columns.Add("PF_Valor", typeof(string));
            dt.Columns.Add("LP_Valor", typeof(string));
            dt.Columns.Add("TP_Valor", typeof(string));
            dt.Columns.Add("EO_Valor", typeof(string));
            dt.Columns.Add("ORDINARIO_Valor", typeof(string));
            dt.Columns.Add("RegAdmin", typeof(string));
            dt.Columns.Add("EXTRA_Valor", typeof(string));
            dt.Columns.Add("TITULO_Valor", typeof(string));
            ds.Tables.Add(dt);
            return dt;
        }

        //--------------------------------------------------------
        // Llenar Encabezado
        //--------------------------------------------------------
        private void LlenarEncabezado(DataTable dtEnc, DataGridViewRow filaGrupo, string cicloEscolar, string periodo, DataTable dtFuente)
        {
            // All cell reads go through ObtenerValorCelda, so a missing grid column or an empty
            // cell yields an empty string instead of an error.
            DataRow r = dtEnc.NewRow();
            r["NombreFacultad"] = _nombreFacultad;
            r["NombreMateria"] = ObtenerValorCelda(filaGrupo, "colMateria");
            r["Grupo"] = ObtenerValorCelda(filaGrupo, "colGrupo");

            // extrae la parte hasta '-'
            string full = ObtenerValorCelda(filaGrupo, "colGrupo");
            string parteHab = "";
            // The habitat key is the text before the first dash of the group value, so "ABC-01"
            // gives "ABC". A group without a dash leaves it empty.
            if (!string.IsNullOrWhiteSpace(full) && full.Contains("-"))
            {
                parteHab = full.Split('-')[0].Trim();
            }
            r["ClaveHabitat"] = parteHab;

            string nombreProf = UtilidadesBG.obtenerNombreProfesorLimpio(
                                   ObtenerValorCelda(filaGrupo, "colProfesor"));
            r["NombreProfesor"] = nombreProf;

            r["AbreviaturaProfesor"] = ObtenerValorCelda(filaGrupo, "hid_abrev_profesor");
            r["Dias"] = ObtenerValorCelda(filaGrupo, "colDias");
            r["Horario"] = ObtenerValorCelda(filaGrupo, "colHorario");
            r["Salon"] = ObtenerValorCelda(filaGrupo, "colSalon");
            // The date is the moment of printing, formatted day/month/year.
            r["Fecha"] = DateTime.Now.ToString("dd/MM/yyyy");

            r["DescripcionExamen"] = "REPORTE CONCENTRADO DE CALIFICACIONES";
            r["DescripcionPeriodo"] = DescripcionPeriodo_RepComp(cicloEscolar, periodo);

            dtEnc.Rows.Add(r);
        }

        //--------------------------------------------------------
        // Obtener Descripción Período
        //--------------------------------------------------------

        public string DescripcionPeriodo_RepComp(string cicloEscolar, string periodo)
        {
            // cicloEscolar must contain a dash, or the second index fails. The first part is the
            // starting year and the second is the ending year.
            string anio1 = cicloEscolar.Split('-')[0];
            string anio2 = cicloEscolar.Split('-')[1];

            // S1, IV, AN and C1 use the first year, and S2, VE, C2 and C3 use the second. For
            // example, cycle "A-B" with "C2" gives "ENERO / ABRIL B". Any other period code gives
            // an empty description.
            return (periodo == "S1" ? "AGOSTO / DICIEMBRE " + anio1 :
                   (periodo == "S2" ? "ENERO / JUNIO " + anio2 :
                   (periodo == "VE" ? "VERANO " + anio2 :
                   (periodo == "IV" ? "INVIERNO " + anio1 :
                   (periodo == "AN" ? "AGOSTO / JUNIO " + anio1 :
                   (periodo == "C1" ? "SEPTIEMBRE / DICIEMBRE " + anio1 :
                   (periodo == "C2" ? "ENERO / ABRIL " + anio2 :
                   (periodo == "C3" ? "MAYO / AGOSTO " + anio2 :
                   ""))))))));
        }

        // Extrae celda
        private string ObtenerValorCelda(DataGridViewRow fila, string nombreCol)
        {
            // The column name is checked on the owning grid first, because indexing Cells with an
            // unknown name would throw. Null and DBNull both become empty text.
            if (!fila.DataGridView.Columns.Contains(nombreCol)) return "";
            var val = fila.Cells[nombreCol].Value;
            if (val == null || val == DBNull.Value) return "";
            return val.ToString();
        }

        //--------------------------------------------------------
        // LLenar Detalle
        //--------------------------------------------------------
        private void LlenarDetalle(DataTable dtDet, DataTable dtFuente)
        {
            // NumLista, Clave and Nombre are read without a check, so the source table must
            // contain those three columns. Every other field is optional.
            for (int i = 0; i < dtFuente.Rows.Count; i++)
            {
                DataRow src = dtFuente.Rows[i];
                DataRow dest = dtDet.NewRow();

                dest["NumLista"] = src["NumLista"].ToString();
                dest["ClaveUnica"] = src["Clave"].ToString();
                dest["NombreAlumno"] = src["Nombre"].ToString();

                // Parciales
                for (int p = 1; p <= 10; p++)
                {
                    string colName = $"Parcial{p}";
                    string destName = $"Parcial{p}Valor";
                    // When a partial column is present, a DBNull value becomes empty text through
                    // DBNull's ToString.
                    dest[destName] = dtFuente.Columns.Contains(colName)
                                     ? src[colName].ToString()
                                     : "";
                }

                // PromParcial, etc.
                dest["PP_Valor"] = ObtenerSiExiste(src, "PromParcial");
                dest["TF_Valor"] = ObtenerSiExiste(src, "TrabajoFinal");
                dest["PF_Valor"] = ObtenerSiExiste(src, "ProyectoFinal");
                dest["LP_Valor"] = ObtenerSiExiste(src, "LaboratorioPractica");
                dest["TP_Valor"] = ObtenerSiExiste(src, "TeoricoPractico");
                dest["EO_Valor"] = ObtenerSiExiste(src, "ExamenOrdinario");
                dest["ORDINARIO_Valor"] = ObtenerSiExiste(src, "FinalOrdinario");
                dest["RegAdmin"] = ObtenerSiExiste(src, "RegAdm");
                dest["EXTRA_Valor"] = ObtenerSiExiste(src, "Extra");
                dest["TITULO_Valor"] = ObtenerSiExiste(src, "Titulo");

                dtDet.Rows.Add(dest);
            }
        }

        private string ObtenerSiExiste(DataRow src, string nombreCol)
        {
            // Same rule as ObtenerValorCelda but for a DataRow: an absent column, null or DBNull
            // all give an empty string.
            if (!src.Table.Columns.Contains(nombreCol)) return "";
            var val = src[nombreCol];
            if (val == null || val == DBNull.Value) return "";
            return val.ToString();
        }

        //--------------------------------------------------------
        // Convertir Header
        //--------------------------------------------------------
        private string ConvertirHeader(string h)
        {
            if (h == null) return "";
            // Matching uses the trimmed upper-case text, and the checks run in order so the first
            // match wins. NOMBRE is tested first so a name header is never caught by the later NO
            // test.
            string trimmed = h.Trim().ToUpper();

            if (trimmed.Contains("NOMBRE")) return "Nombre";

            // Example: "Parcial 3 (20%)" becomes "PARCIAL 3 (20%)". The text after the first
            // space, "3 (20%)", loses its spaces, its opening parenthesis turns into a line break
            // and the closing one is dropped, giving "P3\n20%".
            if (trimmed.StartsWith("PARCIAL "))
            {
                int spaceIdx = trimmed.IndexOf(' ');
                if (spaceIdx > 0)
                {
                    string after = trimmed.Substring(spaceIdx).Trim();
                    return "P" + after.Replace(" ", "")
                                      .Replace("(", "\n")
                                      .Replace(")", "");
                }
            }

            // A header starting with PROMEDIO skips the partial branch above even if it mentions
            // PARCIAL. This branch and the ones below give a short code, plus a second line with
            // the parenthesised part when there is one, so "PROMEDIO PARCIAL (40%)" gives
            // "PP\n40%".
            if (trimmed.Contains("PROMEDIO"))
            {
                int parentIdx = trimmed.IndexOf('(');
                if (parentIdx > 0)
                {
                    string inside = trimmed.Substring(parentIdx)
                                           .Replace("(", "")
                                           .Replace(")", "");
                    return "PP\n" + inside;
                }
                return "PP";
            }
            if (trimmed.Contains("TRABAJO FINAL"))
            {
                int parentIdx = trimmed.IndexOf('(');
                if (parentIdx > 0)
                {
                    string inside = trimmed.Substring(parentIdx)
                                           .Replace("(", "")
                                           .Replace(")", "");
                    return "TF\n" + inside;
                }
                return "TF";
            }
            if (trimmed.Contains("PROYECTO FINAL"))
            {
                int parentIdx = trimmed.IndexOf('(');
                if (parentIdx > 0)
                {
                    string inside = trimmed.Substring(parentIdx)
                                           .Replace("(", "")
                                           .Replace(")", "");
                    return "PF\n" + inside;
                }
                return "PF";
            }
            // This branch is checked before the theory-practice branch, so a header with PRÁCTICA
            // lands here while one with only PRÁCTICO falls to the next branch.
            if (trimmed.Contains("LABORATORIO") || trimmed.Contains("PRÁCTICA") || trimmed.Contains("PRACTICA"))
            {
                int parentIdx = trimmed.IndexOf('(');
                if (parentIdx > 0)
                {
                    string inside = trimmed.Substring(parentIdx)
                                           .Replace("(", "")
                                           .Replace(")", "");
                    return "LP\n" + inside;
                }
                return "LP";
            }
            if (trimmed.Contains("TEÓRICO") || trimmed.Contains("TEORICO") || trimmed.Contains("PRÁCTICO") || trimmed.Contains("PRACTICO"))
            {
                int parentIdx = trimmed.IndexOf('(');
                if (parentIdx > 0)
                {
                    string inside = trimmed.Substring(parentIdx)
                                           .Replace("(", "")
                                           .Replace(")", "");
                    return "PTP\n" + inside;
                }
                return "PTP";
            }
            if (trimmed.Contains("EXAMEN ORDINARIO"))
            {
                int parentIdx = trimmed.IndexOf('(');
                if (parentIdx > 0)
                {
                    string inside = trimmed.Substring(parentIdx)
                                           .Replace("(", "")
                                           .Replace(")", "");
                    return "EO\n" + inside;
                }
                return "EO";
            }
            // Only the exact word ORDINARIO gives "Ord.", since "EXAMEN ORDINARIO" was taken
            // above.
            if (trimmed == "ORDINARIO") return "Ord.";
            if (trimmed.Contains("EXTRA")) return "Ext.";
            if (trimmed.Contains("TITULO") || trimmed.Contains("TÍTULO")) return "Tít.";
            if (trimmed.Contains("REG") && trimmed.Contains("ADM")) return "Reg.\nAdm.";
            if (trimmed == "CLAVE") return "Clave";
            // Any remaining header containing NO becomes "No.". Headers matching nothing keep
            // their original, untrimmed text.
            if (trimmed == "NO." || trimmed.Contains("NO")) return "No.";

            return h;
        }

        //--------------------------------------------------------
        // Asignar Ancho
        //--------------------------------------------------------
        private double AnchoPara(string header)
        {
            // Widths are in centimetres and are tested against the upper-cased short header from
            // ConvertirHeader.
            string h = header.ToUpper();
            if (h == "NO.") return 0.9;
            if (h == "CLAVE") return 1.2;
            // Catches partial headers such as "P3\n20%", whose second character is a digit, and
            // gives them 0.9 cm.
            if (h.Contains("P") && char.IsDigit(h[1])) return 0.9;
            // "PTP" starts with none of these prefixes and falls through to the 1.0 default, and
            // "REG.\nADM." reaches the 1.2 branch below.
            if (h.StartsWith("PP") || h.StartsWith("TF") || h.StartsWith("PF") || h.StartsWith("LP") || h.StartsWith("EO")) return 1.0;
            if (h.StartsWith("ORD")) return 1.0;
            if (h.StartsWith("EXT")) return 1.0;
            if (h.StartsWith("TÍT") || h.StartsWith("TIT")) return 1.0;
            if (h.StartsWith("REG")) return 1.2;
            if (h == "NOMBRE") return 3.0;
            return 1.0;
        }
    }
}
