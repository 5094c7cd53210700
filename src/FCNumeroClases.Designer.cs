namespace BuscaGrupos
{
    partial class FCNumeroClases
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.gBClases = new System.Windows.Forms.GroupBox();
            this.txtBClases = new System.Windows.Forms.TextBox();
            this.btnAceptar = new System.Windows.Forms.Button();
            this.gBClases.SuspendLayout();
            this.SuspendLayout();
            // 
            // gBClases
            // 
            this.gBClases.BackColor = System.Drawing.Color.AliceBlue;
            this.gBClases.Controls.Add(this.txtBClases);
            this.gBClases.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gBClases.Location = new System.Drawing.Point(78, 33);
            this.gBClases.Name = "gBClases";
            this.gBClases.Size = new System.Drawing.Size(160, 73);
            this.gBClases.TabIndex = 12;
            this.gBClases.TabStop = false;
            this.gBClases.Text = "Número de clases:";
            // 
            // txtBClases
            // 
            this.txtBClases.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBClases.Location = new System.Drawing.Point(59, 30);
            this.txtBClases.MaxLength = 2;
            this.txtBClases.Name = "txtBClases";
            this.txtBClases.Size = new System.Drawing.Size(47, 26);
            this.txtBClases.TabIndex = 0;
            this.txtBClases.Text = "1";
            this.txtBClases.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtBClases.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBClases_KeyPress);
            this.txtBClases.Leave += new System.EventHandler(this.txtBClases_Leave);
            // 
            // btnAceptar
            // 
            this.btnAceptar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnAceptar.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnAceptar.FlatAppearance.BorderSize = 2;
            this.btnAceptar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAceptar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAceptar.Location = new System.Drawing.Point(112, 135);
            this.btnAceptar.Name = "btnAceptar";
            this.btnAceptar.Size = new System.Drawing.Size(91, 43);
            this.btnAceptar.TabIndex = 13;
            this.btnAceptar.Text = "Aceptar";
            this.btnAceptar.UseVisualStyleBackColor = true;
            this.btnAceptar.Click += new System.EventHandler(this.btnAceptar_Click);
            // 
            // FCNumeroClases
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(205)))), ((int)(((byte)(229)))));
            this.ClientSize = new System.Drawing.Size(310, 203);
            this.ControlBox = false;
            this.Controls.Add(this.btnAceptar);
            this.Controls.Add(this.gBClases);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FCNumeroClases";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Numero Clases";
            this.gBClases.ResumeLayout(false);
            this.gBClases.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.GroupBox gBClases;
        private System.Windows.Forms.TextBox txtBClases;
        private System.Windows.Forms.Button btnAceptar;
    }
}
