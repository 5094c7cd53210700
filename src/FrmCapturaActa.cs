/*
 * Builds in code a small fixed dialog that asks for an acta number of up to six characters, titled
 * with the acta type and, when given, a context line. Enter or the Guardar button stores the
 * trimmed text in NumeroActa, sets GuardadoOK and closes, while Esc or Cancelar closes with both
 * left as they were. The caller shows the dialog, waits for it to close, then reads the two
 * properties.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace BuscaGrupos
{
    public class FrmCapturaActa : Form
    {
        private TextBox txtActa;
        private Label lblTitulo;
        private Label lblContexto;
        private Button btnOK;
        private Button btnCancel;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// False until Guardar runs, so closing by Esc, Cancelar or the title bar's close box
        /// leaves it false and NumeroActa null.
        /// </summary>
        public bool GuardadoOK { get; private set; }
        public string NumeroActa { get; private set; }

        public FrmCapturaActa(
            string tipoActaTexto,     // "Contable", "Examen Especial", "Título"
            string contexto,          // opcional: p.ej. "Materia 12345 - Grupo A - 2025B"
            string valorActual        // lo que ya está capturado si existe
        )
        {
            // ---------- Ventana ----------
            Text = "Captura de Acta";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // KeyPreview lets the form's KeyDown handler see Enter and Esc even while the text box
            // has the focus.
            KeyPreview = true;
            BackColor = Color.White;
            ClientSize = new Size(420, 170);

            // ---------- Título ----------
            lblTitulo = new Label();
            lblTitulo.Text = "Acta " + tipoActaTexto;
            lblTitulo.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            lblTitulo.AutoSize = false;
            lblTitulo.TextAlign = ContentAlignment.MiddleCenter;
            lblTitulo.Location = new Point(10, 10);
            lblTitulo.Size = new Size(400, 28);
            Controls.Add(lblTitulo);

            // ---------- Contexto (opcional, pequeño) ----------
            lblContexto = new Label();
            lblContexto.Text = contexto ?? "";
            lblContexto.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            lblContexto.AutoSize = false;
            lblContexto.TextAlign = ContentAlignment.MiddleCenter;
            lblContexto.Location = new Point(10, 40);
            lblContexto.Size = new Size(400, 18);
            // A null or blank context hides the label, but the box and buttons keep their places,
            // so that band is left empty.
            lblContexto.Visible = !string.IsNullOrWhiteSpace(lblContexto.Text);
            Controls.Add(lblContexto);

            // ---------- Caja de captura central ----------
            txtActa = new TextBox();
            txtActa.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            txtActa.Location = new Point(135, 70);
            txtActa.Size = new Size(150, 36);
            // MaxLength limits only what the user types, so a current value longer than six that
            // is assigned just below is still shown whole.
            txtActa.MaxLength = 6;
            txtActa.TextAlign = HorizontalAlignment.Center;
            txtActa.Text = (valorActual ?? "").Trim();
            Controls.Add(txtActa);

            // ---------- Botones ----------
            btnOK = new Button();
            btnOK.Text = "Guardar (Enter)";
            btnOK.Location = new Point(85, 120);
            btnOK.Size = new Size(120, 30);
            btnOK.Click += (s, e) => Guardar();
            Controls.Add(btnOK);

            btnCancel = new Button();
            btnCancel.Text = "Cancelar (Esc)";
            btnCancel.Location = new Point(215, 120);
            btnCancel.Size = new Size(120, 30);
            btnCancel.Click += (s, e) => Close();
            Controls.Add(btnCancel);

            // ---------- Hotkeys ----------
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    Close();
                }
                else if (e.KeyCode == Keys.Return)
                {
                    // Enter saves even an empty box: GuardadoOK becomes true with NumeroActa "",
                    // so the caller must check the number itself.
                    Guardar();
                }
            };

            // ---------- Focus al caja ----------
            Shown += (s, e) =>
            {
                txtActa.Focus();
                // Puts the cursor after any preloaded value instead of selecting it, so typing
                // appends to it.
                txtActa.SelectionStart = txtActa.TextLength; // cursor al final
            };
        }

        private void Guardar()
        {
            // Set before Close so the values are already in place when the closing events fire and
            // when the caller reads them.
            GuardadoOK = true;
            // There is no check of digits or length beyond the box's MaxLength: " 0123 " is saved
            // as "0123".
            NumeroActa = (txtActa.Text ?? "").Trim();
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "FrmCapturaActa";
        }
    }
}
