/*
 * Flags students who miss the attendance requirement and reports them on the form, and formats
 * grades to one decimal place. informeRA walks the grid rows, turns each row whose
 * cumple_asistencia is 0 orange-red, and appends that student's key, class count and absence count
 * to one message. It shows the message only if at least one row was flagged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BuscaGrupos
{
    public partial class FCCalifOrdinarios : Form
    {
        private void informeRA()
        {
            bool muestraNoCumple = false;

            string Notificados = "No cumple con el 66% de asistencias los siguientes Alumnos: ";

            foreach (DataGridViewRow fila in GridViewAlumnos.Rows)
            {
                // Skips the grid's empty new-row placeholder.
                if (fila.IsNewRow)
                    continue;

                // A null cell converts to 0, so that row counts as not meeting attendance.
                int cumpleAsistencia = Convert.ToInt32(fila.Cells["cumple_asistencia"].Value);

                if (cumpleAsistencia == 0)
                {
                    // A null cell adds nothing to the text because of ?., so that field is left
                    // blank.
                    Notificados += Environment.NewLine + fila.Cells["clave_unica"].Value?.ToString() + " : "+ fila.Cells["total_clases"].Value?.ToString() +" clases/"+ fila.Cells["total_faltas"].Value?.ToString() + " faltas";
                    muestraNoCumple = true;
                    fila.DefaultCellStyle.BackColor = Color.OrangeRed; // marca visualmente
                }
            }

            if(muestraNoCumple)
            {
                Panel pnl = new Panel
                {
                    AutoScroll = true,
                    BackColor = Color.White,
                    BorderStyle = BorderStyle.FixedSingle,
                    Size = new Size(380, 50), // ajusta al tamaño de tu tab/llenar
                    Location = new Point(845, 795) // ajusta según dónde quieres que aparezca
                };

                // Crear el Label
                Label labelFaltantes = new Label
                {
                    AutoSize = true,
                    TextAlign = ContentAlignment.TopLeft
                };
                // The label wraps to the panel width, and the panel scrolls when the list outgrows
                // its 50-pixel height.
                labelFaltantes.Text = Notificados;
                labelFaltantes.ForeColor = Color.OrangeRed;
                labelFaltantes.Font = new Font("Segoe UI", 9F, FontStyle.Bold);

                // Ajustar ancho del label al panel para que haga wrap
                labelFaltantes.MaximumSize = new Size(pnl.Width - 20, 0); // 0 permite alto automático

                // Añadir label al panel
                pnl.Controls.Add(labelFaltantes);


                // The panel goes on the form itself at a fixed position, not inside a tab.
                this.Controls.Add(pnl);
            }
        }

        private string FormatearNumero(decimal numero)
        {
            // The 00.0 format would turn 0 into "00.0", so 0 is handled here. Other values pad to
            // two digits, so 7.5 becomes "07.5".
            if (numero == 0)
                return "0.0";
            else if (numero == 10)
                return "10.0";
            else
                return numero.ToString("00.0");
        }


    }
}
