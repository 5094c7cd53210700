using System;
using System.Windows.Forms;

namespace BuscaGrupos
{
    public partial class FCNumeroClases : Form
    {
        /// <summary>
        /// Null until the dialog is confirmed. Holds the text as typed, so "07" is stored as "07".
        /// </summary>
        public string numeroClases { get; private set; }

        public FCNumeroClases()
        {
            InitializeComponent();
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            // Texto pegado que no es número: se avisa y el diálogo sigue abierto.
            if (!int.TryParse(txtBClases.Text, out int numero))
            {
                MessageBox.Show("Número de clases debe ser entre 1-25", "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Asignar el valor del TextBox a la propiedad y cerrar el formulario con OK
            numeroClases = txtBClases.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void txtBClases_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Permitir solo números y la tecla Backspace
            if (!char.IsDigit(e.KeyChar) && !(e.KeyChar == (char)Keys.Back))
            {
                e.Handled = true;
            }

            // Enter is also marked handled by the filter above, but this branch still runs, so
            // Enter confirms the dialog.
            if (e.KeyChar == (char)Keys.Return)
            {
                // Si el texto está en blanco o solo contiene espacios, asignar "1"
                if (string.IsNullOrWhiteSpace(txtBClases.Text))
                {
                    txtBClases.Text = "1";
                }

                // Pasted text skips the key filter. Non-numeric text fails here, and Enter does
                // nothing.
                if (int.TryParse(txtBClases.Text, out int numero))
                {
                    // MaxLength 2 lets 0 to 99 through, so 0 and 26 to 99 are caught here.
                    if (numero < 1 || numero > 25)
                    {
                        MessageBox.Show("Número de clases debe ser entre 1-25", "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // The value is reset to "1" and selected, so the next digit typed replaces
                        // it.
                        txtBClases.Text = "1";
                        txtBClases.SelectAll();
                    }
                    else
                    {
                        // Asignar el valor y cerrar el formulario con OK
                        numeroClases = txtBClases.Text;
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
            }
        }

        private void txtBClases_Leave(object sender, EventArgs e)
        {
            // Validar que el valor esté entre 1 y 25
            if (string.IsNullOrWhiteSpace(txtBClases.Text))
            {
                txtBClases.Text = "1";
            }

            if (int.TryParse(txtBClases.Text, out int numero))
            {
                if (numero < 1 || numero > 25)
                {
                    MessageBox.Show("Número de clases debe ser entre 1-25", "Valor fuera de rango", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtBClases.Text = "1";
                    txtBClases.SelectAll();
                }
            }
        }

    }
}
