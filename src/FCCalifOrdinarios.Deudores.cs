/*
 * Marks grades in the student grid that are held back by pending payments, validates and rounds
 * grade text, shows lab details when the mouse hovers over a lab cell, and handles a few form
 * events. pintaCalificacionDeudor reads the connection string and the subject, cycle, group and
 * period keys from form fields. It queries the pending-payments table and recolors cells of
 * GridViewAlumnos in place, so the grid must already be filled before it runs. The hover handler
 * and MouseLeave share the txtDetalles box, one filling and showing it and the other hiding it.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Drawing;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        /// <summary>
        /// Paints in orange the grade cells of students with pending payments, then adds a color
        /// legend to the form. It uses two sources: pending-payment rows from the database, matched
        /// per partial, and the grid's own pagos_al_corriente column, checked per row. Both the
        /// back and fore colors are set to orange, so the grade text blends into the cell
        /// background.
        /// </summary>
        private void pintaCalificacionDeudor()
        {
            // Filled inside the connection block and read after the connection is closed, so it is
            // declared outside that block.
            DataTable dtPagosPendientes = new DataTable();

            using (SqlConnection cnn = new SqlConnection(cadenaConexion))
            {
                cnn.Open();

                string queryConsulta1 = @"
                            SELECT  COUNT(*) AS TotalRegistros 
                            FROM    dbo.AlumnosParciales_PagosPendientes
                            WHERE   (clave_ciclo_escolar = @ClaveCicloEscolar) AND (clave_materia = @ClaveMateria) AND (clave_grupo = @ClaveGrupo) AND (periodo = @ClavePeriodo)";

                SqlCommand cmd1 = new SqlCommand(queryConsulta1, cnn);
                cmd1.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                cmd1.Parameters.AddWithValue("@ClaveCicloEscolar", claveCicloEscolar);
                cmd1.Parameters.AddWithValue("@ClaveGrupo", claveGrupo);
                cmd1.Parameters.AddWithValue("@ClavePeriodo", Periodo);
                // Counts pending rows for this exact cycle, subject, group and period. A count of
                // zero returns before any painting and before the legend is added.
                int total_registros_en_tabla_pagos_pendientes = Convert.ToInt32(cmd1.ExecuteScalar());

                // Verificar si hay resultados
                if (total_registros_en_tabla_pagos_pendientes == 0)
                {
                    cnn.Close();
                    return;
                }

                // Lists every active, enrolled student of the group, left-joined to their pending
                // rows. A student with no pending row still appears, with a null grade and a
                // partial number forced to 1 by COALESCE. The null grade is what later keeps such
                // rows from painting anything.
                string queryConsulta2 = @"
                        SELECT ac.clave_unica, 
                            CONCAT(a.apellido_paterno, ' ', a.apellido_materno, ' ', a.nombre) AS nombre_completo, ac.clave_carrera, ac.clave_plan_estudios, 
                            ac.generacion, ai.num_oportunidad, ai.id_tipo_modalidad, appp.calificacion, appp.numero_faltas, appp.clave_tipo_examen,
                            COALESCE(appp.numero_parcial, 1) AS numero_parcial
                        FROM Alumnos a 
                            INNER JOIN AlumnosInscripciones ai ON a.clave_unica = ai.clave_unica
                            INNER JOIN AlumnosCarreras ac ON a.clave_unica = ac.clave_unica
                            LEFT JOIN AlumnosParciales_PagosPendientes appp ON ac.clave_unica = appp.clave_unica 
                            AND appp.clave_ciclo_escolar = @ClaveCicloEscolar AND appp.periodo = @ClavePeriodo
                            AND appp.clave_grupo = @ClaveGrupo AND appp.clave_materia = @ClaveMateria
                        WHERE 
                            ai.clave_ciclo_escolar = @ClaveCicloEscolar AND ai.periodo = @ClavePeriodo AND ai.clave_grupo = @ClaveGrupo  
                            AND ai.clave_materia = @ClaveMateria AND ac.activo = 1
                        ORDER BY nombre_completo ASC;";

                SqlCommand cmd2 = new SqlCommand(queryConsulta2, cnn);
                cmd2.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                cmd2.Parameters.AddWithValue("@ClaveCicloEscolar", claveCicloEscolar);
                cmd2.Parameters.AddWithValue("@ClaveGrupo", claveGrupo);
                cmd2.Parameters.AddWithValue("@ClavePeriodo", Periodo);

                // Fill runs on the already open connection. Rows come sorted by full name, but the
                // matching below goes by clave_unica, so the order does not affect the result.
                SqlDataAdapter adapter = new SqlDataAdapter(cmd2);
                adapter.Fill(dtPagosPendientes);
                cnn.Close();
            }
            // Compares every grid row with every fetched row. For 30 students and 30 fetched rows
            // that is 900 comparisons.
            for (int i = 0; i <= GridViewAlumnos.RowCount - 1; i++)
            {
                for (int j = 0; j <= dtPagosPendientes.Rows.Count - 1; j++)
                {
                    // Paints only when the student key matches, the grade is not blank, and the
                    // exam type reads "8". A student can match several rows, one per partial, and
                    // each match paints its own column.
                    if (GridViewAlumnos.Rows[i].Cells["clave_unica"].Value.ToString() == dtPagosPendientes.Rows[j]["clave_unica"].ToString() && !(string.IsNullOrWhiteSpace(dtPagosPendientes.Rows[j]["calificacion"].ToString())) && dtPagosPendientes.Rows[j]["clave_tipo_examen"].ToString() == "8")
                    {
                        // Builds the column name from the partial number, e.g. numero_parcial 2
                        // gives "parcial_2". The grid must have a column with that name, or the
                        // cell lookup throws.
                        string nombreColumna = $"parcial_{dtPagosPendientes.Rows[j]["numero_parcial"].ToString()}";
                        GridViewAlumnos.Rows[i].Cells[nombreColumna].Style.BackColor = Color.Orange;
                        GridViewAlumnos.Rows[i].Cells[nombreColumna].Style.ForeColor = Color.Orange;
                    }

                }

                // This second check uses only the grid's own data: any row whose
                // pagos_al_corriente is not "1" gets the summary columns below painted, whatever
                // the database rows say.
                if (GridViewAlumnos.Rows[i].Cells["pagos_al_corriente"].Value.ToString() != "1")
                {
                    // Each summary column is painted only if it exists, is visible, and its cell
                    // is not empty. A hidden or missing column is skipped without error.
                    if (GridViewAlumnos.Columns.Contains("promedio_parciales") && GridViewAlumnos.Columns["promedio_parciales"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["promedio_parciales"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["promedio_parciales"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["promedio_parciales"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("reg_adm_par") && GridViewAlumnos.Columns["reg_adm_par"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["reg_adm_par"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["reg_adm_par"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["reg_adm_par"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("examen_ordinario") && GridViewAlumnos.Columns["examen_ordinario"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["examen_ordinario"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["examen_ordinario"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["examen_ordinario"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("reg_adm_exa_ord") && GridViewAlumnos.Columns["reg_adm_exa_ord"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["reg_adm_exa_ord"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["reg_adm_exa_ord"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["reg_adm_exa_ord"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("trabajo_final") && GridViewAlumnos.Columns["trabajo_final"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["trabajo_final"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["trabajo_final"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["trabajo_final"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("proyecto_final") && GridViewAlumnos.Columns["proyecto_final"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["proyecto_final"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["proyecto_final"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["proyecto_final"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("laboratorio_practica") && GridViewAlumnos.Columns["laboratorio_practica"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["laboratorio_practica"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["laboratorio_practica"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["laboratorio_practica"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("ordinario") && GridViewAlumnos.Columns["ordinario"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["ordinario"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["ordinario"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["ordinario"].Style.ForeColor = Color.Orange;
                        }
                    }

                    if (GridViewAlumnos.Columns.Contains("reg_adm_ord") && GridViewAlumnos.Columns["reg_adm_ord"].Visible)
                    {
                        if (GridViewAlumnos.Rows[i].Cells["reg_adm_ord"].Value.ToString() != "")
                        {
                            GridViewAlumnos.Rows[i].Cells["reg_adm_ord"].Style.BackColor = Color.Orange;
                            GridViewAlumnos.Rows[i].Cells["reg_adm_ord"].Style.ForeColor = Color.Orange;
                        }
                    }



                }

            }

            // Agregar un Panel como referencia visual de un alumno con pagos pendientes
            Panel colorPanel = new Panel();
            colorPanel.Size = new Size(30, 20);
            colorPanel.BackColor = Color.Orange;
            colorPanel.BorderStyle = BorderStyle.FixedSingle;
            // Fixed pixel position in form coordinates. A form smaller than this would place the
            // legend outside the visible area.
            colorPanel.Location = new Point(146, 825);

            // Etiqueta para el color
            Label labelPago = new Label();
            labelPago.Text = "Alumno con calificaciones pendientes por pagos";
            labelPago.AutoSize = true;
            labelPago.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
            // Puts the label 5 px to the right of the swatch and 3 px below its top edge, so the
            // text lines up with the colored box.
            labelPago.Location = new Point(colorPanel.Right+5, colorPanel.Top +3);

            // Añadir el panel y la etiqueta al formulario
            this.Controls.Add(colorPanel);
            this.Controls.Add(labelPago);

        }

        // Verifica que la calificación sea válida (números entre 0 y 10; NP y SD no se aceptan)
        public bool EsValida_Formatear(string calificacion)
        {
            // Stays 0 when the text is one of the rejected codes, but those paths return before
            // the value is read.
            double calificacionDouble = 0;
            if (!String.IsNullOrEmpty(calificacion) && calificacion != DBNull.Value.ToString())
            {
                try
                {
                    // The comparison ignores case and surrounding spaces, so " np " is rejected
                    // too.
                    if (calificacion.Trim().ToUpper() == "SD" || calificacion.Trim().ToUpper() == "NP")
                    {
                        return false;
                    }
                    else {
                        // Any text that is not a number, such as "AC", throws here and ends in the
                        // catch, which returns false.
                        calificacionDouble = Convert.ToDouble(calificacion);
                        if (calificacionDouble < 0)
                        {
                            return false;
                        }
                    } 
                        
                }
                catch
                {
                    return false; // Manejar caso en que la conversión falla
                }
                // Together with the negative check above, this accepts only 0 to 10 inclusive. For
                // example, "10" passes and "10.5" fails.
                if (calificacionDouble > 10) //  Validar que no esten ingresando puntos extra
                { 
                    return false;
                }

                return true;  // Todo está validado
            }
            else
            {
                return false;
            }
        }

        // Función para redondear y regresar calificación con un decimal
        public string Redondea_Calificacion_Decimales(string cal_tmp)
        {
            string cal_Redondea;
            cal_Redondea = cal_tmp.Trim();
            if (cal_Redondea.ToUpper() != "NP" & cal_Redondea.ToUpper() != "SD" & cal_Redondea.ToUpper() != "AC" & cal_Redondea.ToUpper() != "NADA" & cal_Redondea.ToUpper() != "CS" & cal_Redondea != "")
            {
                cal_Redondea = Convert.ToDouble(cal_tmp).ToString();
                string cal_A = "";
                string cal_D = "";
                if (cal_Redondea.Contains("."))
                {
                    int punto_decimal = cal_Redondea.IndexOf(".");
                    cal_A = cal_Redondea.Substring(0, punto_decimal);
                    // Keeps at most the first two decimal digits and drops the rest. For example,
                    // 7.349 gives cal_D "34" and ends as "07.3".
                    cal_D = cal_Redondea.Substring(punto_decimal + 1, Math.Min(2, cal_Redondea.Length - punto_decimal - 1));
                    int iCalD = int.Parse(cal_D.Substring(0, 1));
                    // With a single decimal digit, the second digit counts as 0, so nothing rounds
                    // up. For example, 6.5 gives "06.5".
                    int iCalD2 = cal_D.Length > 1 ? int.Parse(cal_D.Substring(1, 1)) : 0;

                    // Rounds up only when the second decimal is 6 to 9, so 8.76 gives "08.8" but
                    // 8.75 gives "08.7". A first decimal of 9 carries into the integer part from 6
                    // up, so 9.96 gives "10.0", while 5.96 stays "05.9".
                    if (iCalD2 > 5)
                    {
                        if (iCalD < 9)
                        {
                            iCalD += 1;
                        }
                        else if (int.Parse(cal_A) > 5)
                        {
                            iCalD = 0;
                            cal_A = (int.Parse(cal_A) + 1).ToString();
                        }
                    }
                    // Integer parts below 10 get a leading zero, e.g. "8" becomes "08". A value of
                    // 10 or more is written as is.
                    if (int.Parse(cal_A) < 10)
                    {
                        cal_Redondea = "0" + cal_A + "." + iCalD;
                    }
                    else
                    {
                        cal_Redondea = cal_A + "." + iCalD;
                    }
                }
                else
                {
                    // Whole numbers take this path. 0 becomes "0.00", 10 becomes "10.0", and any
                    // other value gets two integer digits and one decimal, e.g. 7 becomes "07.0".
                    if (Convert.ToDouble(cal_tmp) == 0)
                    {
                        cal_Redondea = "0.00";
                    }  else if (Convert.ToDouble(cal_tmp) == 10) {
                        cal_Redondea = "10.0";
                    } else {
                        cal_Redondea = Convert.ToDouble(cal_tmp).ToString("00.0");
                    }
                }
            }
            return cal_Redondea;
        }

        /// <summary>
        /// Shows lab details next to the cursor while it is over the laboratorio_practica column,
        /// and only when esTP is set. Over any other column, the details box is hidden.
        /// </summary>
        private void GridViewAlumnos_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report an index of -1 and are ignored.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                DataGridViewColumn column = GridViewAlumnos.Columns[e.ColumnIndex];

                // Over the lab column while esTP is false, neither branch runs, so txtDetalles
                // keeps whatever visibility it had.
                if (column.Name != "laboratorio_practica")
                {
                    txtDetalles.Visible = false;
                } else if (column.Name == "laboratorio_practica" && esTP)
                {
                    // Opens a new connection on every mouse entry into a lab cell and passes it to
                    // ObtenerDetallesLaboratorio. The using block closes it even if that call
                    // throws.
                    using (SqlConnection cnn1 = new SqlConnection(cadenaConexion))
                    {
                        cnn1.Open();

                        // Obtener los detalles de los laboratorios
                        string clave_unica = GridViewAlumnos.Rows[e.RowIndex].Cells["clave_unica"].Value.ToString();
                        DataTable laboratoriosTable = ObtenerDetallesLaboratorio(cnn1, clave_unica);

                        // With no rows returned, the box's text, position and visibility are all
                        // left as they were.
                        if (laboratoriosTable.Rows.Count > 0)
                        {
                            System.Text.StringBuilder tooltipText = new System.Text.StringBuilder();

                            foreach (DataRow row in laboratoriosTable.Rows)
                            {
                                string laboratorio = row["Laboratorio"]?.ToString() ?? "";
                                string calificacion = (row["Calificacion"] ?? "").ToString().Trim().ToUpper();
                                int numeroClases = row["NumeroClases"] != DBNull.Value ? Convert.ToInt32(row["NumeroClases"]) : 0;
                                int numeroFaltas = row["NumeroFaltas"] != DBNull.Value ? Convert.ToInt32(row["NumeroFaltas"]) : 0;
                                // Attendance is classes minus absences, e.g. 12 classes with 3
                                // absences shows "A: 9". A null count is read as 0.
                                int asistenciasLaboratorio = numeroClases - numeroFaltas;
                                // An empty value leaves the RA part of the line blank. Any other
                                // value must parse as an int before RegresaRegistroAdm is called.
                                string modalidad_diferida = (row["IdModalidadSd"] ?? "").ToString();

                                // Labs with no grade are left out of the text. If every lab is
                                // ungraded, the box is shown empty.
                                if (calificacion != "")
                                    tooltipText.AppendLine($"Lab:{laboratorio} - {calificacion} - Cl: {numeroClases} - (A: {asistenciasLaboratorio} F: {numeroFaltas}) RA: {(modalidad_diferida == "" ? "" : this.RegresaRegistroAdm(int.Parse(modalidad_diferida)))}");
                            }
                            this.txtDetalles.Text = tooltipText.ToString();
                            this.txtDetalles.Visible = true;
                            System.Drawing.Point mousePosition = GridViewAlumnos.PointToClient(Cursor.Position);

                            // Calculate the desired location of the tooltip
                            int x = Math.Min(mousePosition.X + 2, this.ClientSize.Width - this.txtDetalles.Width);
                            int y = mousePosition.Y + 80;

                            // Set the location of the tooltip
                            this.txtDetalles.Location = new System.Drawing.Point(x, y);

                            // Bring the tooltip to the front
                            this.txtDetalles.BringToFront();
                        }

                        cnn1.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Hides the details box when the cursor leaves the grid as a whole. Moving between cells
        /// is handled in CellMouseEnter.
        /// </summary>
        private void GridViewAlumnos_MouseLeave(object sender, EventArgs e)
        {
            this.txtDetalles.Visible = false;
        }

        private void textBoxDocMatLab_Click(object sender, EventArgs e)
        {
        }

        private void lblRA_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only forwards the click to muestraocultaParciales.
        /// </summary>
        private void BtnMParciales_Click(object sender, EventArgs e)
        {
            muestraocultaParciales();
        }

        private void dtFechaAplicacion_ValueChanged(object sender, EventArgs e)
        {
            // Sets a day/month/year display once a date is picked. CustomFormat only takes effect
            // when the picker's Format is Custom.
            dtFechaAplicacion.CustomFormat = "dd/MM/yyyy";
        }

        private void dtPFechaEntrega_ValueChanged(object sender, EventArgs e)
        {
            dtPFechaEntrega.CustomFormat = "dd/MM/yyyy";
        }


        /// <summary>
        /// Appends one row to tablaGridPond for each weighting row, without clearing it first. The
        /// partial number comes from the row's position (1, 2, 3 and so on), not from the data.
        /// </summary>
        private void cargaDatosPonderacion(DataTable tablaGridPond, DataTable tablaPonderacion)
        {
            for (int i = 0; i <= tablaPonderacion.Rows.Count - 1; i++)
            {
                DataRow row = tablaGridPond.NewRow();
                row["parcial"] = (i + 1).ToString();
                // When automatica reads "True", the row takes PonderacionFraccion; otherwise it
                // takes Ponderacion. Both are stored as text.
                if (tablaPonderacion.Rows[i]["automatica"].ToString() == "True") row["ponderacion"] = tablaPonderacion.Rows[i]["PonderacionFraccion"].ToString(); else row["ponderacion"] = tablaPonderacion.Rows[i]["Ponderacion"].ToString();
                tablaGridPond.Rows.Add(row);
            }
        }

        /// <summary>
        /// Disposes the container of designer-created components only for an explicit Dispose call,
        /// then lets the base Form release the window and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
