using System.Windows.Forms;

namespace BuscaGrupos
{
    // Parte de diseñador de FCCalifOrdinarios: crea los controles declarados en FCCalifOrdinarios.cs
    public partial class FCCalifOrdinarios : Form
    {
        private void InitializeComponent()
        {
            this.gBPeriodoCaptura = new System.Windows.Forms.GroupBox();
            this.lblGuion = new System.Windows.Forms.Label();
            this.dtFechaFinCalendarioP = new SelectorFecha();
            this.dtFechaInicioCalendarioP = new SelectorFecha();
            this.lblEncabezado = new System.Windows.Forms.Label();
            this.gBInfoMateria = new System.Windows.Forms.GroupBox();
            this.btnCapturar = new System.Windows.Forms.Button();
            this.gBClases = new System.Windows.Forms.GroupBox();
            this.txtBClases = new System.Windows.Forms.TextBox();
            this.BtnMParciales = new System.Windows.Forms.Button();
            this.lblDescripcionHorario = new System.Windows.Forms.Label();
            this.gBFechas = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblFechaAplic = new System.Windows.Forms.Label();
            this.dtPFechaEntrega = new SelectorFecha();
            this.dtFechaAplicacion = new SelectorFecha();
            this.lblNombreProfesor = new System.Windows.Forms.Label();
            this.lblNombreMateria = new System.Windows.Forms.Label();
            this.GridViewAlumnos = new TablaCalificaciones();
            this.btnRegresar = new System.Windows.Forms.Button();
            this.txtDetalles = new System.Windows.Forms.TextBox();
            this.lblDEUDOR = new System.Windows.Forms.Label();
            this.GridViewPorcentajes = new System.Windows.Forms.DataGridView();
            this.GridViewPonderaciones = new System.Windows.Forms.DataGridView();
            this.gBPeriodoCaptura.SuspendLayout();
            this.gBInfoMateria.SuspendLayout();
            this.gBClases.SuspendLayout();
            this.gBFechas.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewAlumnos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewPorcentajes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewPonderaciones)).BeginInit();
            this.SuspendLayout();
            // 
            // gBPeriodoCaptura
            // 
            this.gBPeriodoCaptura.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(205)))), ((int)(((byte)(229)))));
            this.gBPeriodoCaptura.Controls.Add(this.lblGuion);
            this.gBPeriodoCaptura.Controls.Add(this.dtFechaFinCalendarioP);
            this.gBPeriodoCaptura.Controls.Add(this.dtFechaInicioCalendarioP);
            this.gBPeriodoCaptura.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gBPeriodoCaptura.Location = new System.Drawing.Point(954, 11);
            this.gBPeriodoCaptura.Name = "gBPeriodoCaptura";
            this.gBPeriodoCaptura.Size = new System.Drawing.Size(315, 58);
            this.gBPeriodoCaptura.TabIndex = 66;
            this.gBPeriodoCaptura.TabStop = false;
            this.gBPeriodoCaptura.Text = "Programación de aplicación de examenes";
            // 
            // lblGuion
            // 
            this.lblGuion.AutoSize = true;
            this.lblGuion.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblGuion.Location = new System.Drawing.Point(133, 28);
            this.lblGuion.Name = "lblGuion";
            this.lblGuion.Size = new System.Drawing.Size(17, 24);
            this.lblGuion.TabIndex = 6;
            this.lblGuion.Text = "-";
            // 
            // dtFechaFinCalendarioP
            // 
            this.dtFechaFinCalendarioP.CustomFormat = "dd-MM-yyyy";
            this.dtFechaFinCalendarioP.Enabled = false;
            this.dtFechaFinCalendarioP.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtFechaFinCalendarioP.Location = new System.Drawing.Point(165, 30);
            this.dtFechaFinCalendarioP.Name = "dtFechaFinCalendarioP";
            this.dtFechaFinCalendarioP.Size = new System.Drawing.Size(111, 22);
            this.dtFechaFinCalendarioP.TabIndex = 5;
            // 
            // dtFechaInicioCalendarioP
            // 
            this.dtFechaInicioCalendarioP.CustomFormat = "dd-MM-yyyy";
            this.dtFechaInicioCalendarioP.Enabled = false;
            this.dtFechaInicioCalendarioP.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtFechaInicioCalendarioP.Location = new System.Drawing.Point(16, 30);
            this.dtFechaInicioCalendarioP.Name = "dtFechaInicioCalendarioP";
            this.dtFechaInicioCalendarioP.Size = new System.Drawing.Size(111, 22);
            this.dtFechaInicioCalendarioP.TabIndex = 5;
            // 
            // lblEncabezado
            // 
            this.lblEncabezado.AutoSize = true;
            this.lblEncabezado.Font = new System.Drawing.Font("Arial", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEncabezado.Location = new System.Drawing.Point(303, 18);
            this.lblEncabezado.Name = "lblEncabezado";
            this.lblEncabezado.Size = new System.Drawing.Size(420, 36);
            this.lblEncabezado.TabIndex = 65;
            this.lblEncabezado.Text = "Captura de Calificaciones Ordinarias";
            // 
            // gBInfoMateria
            // 
            this.gBInfoMateria.BackColor = System.Drawing.Color.AliceBlue;
            this.gBInfoMateria.Controls.Add(this.btnCapturar);
            this.gBInfoMateria.Controls.Add(this.gBClases);
            this.gBInfoMateria.Controls.Add(this.BtnMParciales);
            this.gBInfoMateria.Controls.Add(this.lblDescripcionHorario);
            this.gBInfoMateria.Controls.Add(this.gBFechas);
            this.gBInfoMateria.Controls.Add(this.lblNombreProfesor);
            this.gBInfoMateria.Controls.Add(this.lblNombreMateria);
            this.gBInfoMateria.Controls.Add(this.lblDEUDOR);
            this.gBInfoMateria.Controls.Add(this.GridViewAlumnos);
            this.gBInfoMateria.Location = new System.Drawing.Point(12, 86);
            this.gBInfoMateria.Name = "gBInfoMateria";
            this.gBInfoMateria.Size = new System.Drawing.Size(1003, 704);
            this.gBInfoMateria.TabIndex = 64;
            this.gBInfoMateria.TabStop = false;
            // 
            // btnCapturar
            // 
            this.btnCapturar.BackColor = System.Drawing.Color.AliceBlue;
            this.btnCapturar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCapturar.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.btnCapturar.FlatAppearance.BorderSize = 3;
            this.btnCapturar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCapturar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCapturar.Location = new System.Drawing.Point(860, 622);
            this.btnCapturar.Name = "btnCapturar";
            this.btnCapturar.Size = new System.Drawing.Size(121, 51);
            this.btnCapturar.TabIndex = 4;
            this.btnCapturar.Text = "Publicar ";
            this.btnCapturar.UseVisualStyleBackColor = false;
            this.btnCapturar.Click += new System.EventHandler(this.btnCapturar_Click);
            // 
            // gBClases
            // 
            this.gBClases.BackColor = System.Drawing.Color.AliceBlue;
            this.gBClases.Controls.Add(this.txtBClases);
            this.gBClases.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gBClases.Location = new System.Drawing.Point(180, 606);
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
            this.txtBClases.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // BtnMParciales
            // 
            this.BtnMParciales.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BtnMParciales.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.BtnMParciales.FlatAppearance.BorderSize = 2;
            this.BtnMParciales.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnMParciales.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnMParciales.Location = new System.Drawing.Point(40, 622);
            this.BtnMParciales.Name = "BtnMParciales";
            this.BtnMParciales.Size = new System.Drawing.Size(110, 43);
            this.BtnMParciales.TabIndex = 10;
            this.BtnMParciales.Text = "Mostrar Parciales";
            this.BtnMParciales.UseVisualStyleBackColor = true;
            this.BtnMParciales.Click += new System.EventHandler(this.BtnMParciales_Click);
            // 
            // lblDescripcionHorario
            // 
            this.lblDescripcionHorario.AutoSize = true;
            this.lblDescripcionHorario.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescripcionHorario.Location = new System.Drawing.Point(527, 57);
            this.lblDescripcionHorario.Name = "lblDescripcionHorario";
            this.lblDescripcionHorario.Size = new System.Drawing.Size(27, 15);
            this.lblDescripcionHorario.TabIndex = 2;
            this.lblDescripcionHorario.Text = "DH";
            // 
            // gBFechas
            // 
            this.gBFechas.BackColor = System.Drawing.Color.AliceBlue;
            this.gBFechas.Controls.Add(this.label1);
            this.gBFechas.Controls.Add(this.lblFechaAplic);
            this.gBFechas.Controls.Add(this.dtPFechaEntrega);
            this.gBFechas.Controls.Add(this.dtFechaAplicacion);
            this.gBFechas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gBFechas.Location = new System.Drawing.Point(470, 597);
            this.gBFechas.Name = "gBFechas";
            this.gBFechas.Size = new System.Drawing.Size(359, 102);
            this.gBFechas.TabIndex = 9;
            this.gBFechas.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(235, 15);
            this.label1.TabIndex = 15;
            this.label1.Text = "Fecha de entrega de calificaciones:";
            // 
            // lblFechaAplic
            // 
            this.lblFechaAplic.AutoSize = true;
            this.lblFechaAplic.Location = new System.Drawing.Point(6, 26);
            this.lblFechaAplic.Name = "lblFechaAplic";
            this.lblFechaAplic.Size = new System.Drawing.Size(219, 15);
            this.lblFechaAplic.TabIndex = 14;
            this.lblFechaAplic.Text = "Fecha de aplicación del examen:";
            // 
            // dtPFechaEntrega
            // 
            this.dtPFechaEntrega.CustomFormat = "dd-MM-yyyy";
            this.dtPFechaEntrega.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtPFechaEntrega.Location = new System.Drawing.Point(242, 59);
            this.dtPFechaEntrega.Name = "dtPFechaEntrega";
            this.dtPFechaEntrega.Size = new System.Drawing.Size(111, 21);
            this.dtPFechaEntrega.TabIndex = 5;
            this.dtPFechaEntrega.ValueChanged += new System.EventHandler(this.dtPFechaEntrega_ValueChanged);
            // 
            // dtFechaAplicacion
            // 
            this.dtFechaAplicacion.CustomFormat = "dd-MM-yyyy";
            this.dtFechaAplicacion.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtFechaAplicacion.Location = new System.Drawing.Point(242, 21);
            this.dtFechaAplicacion.Name = "dtFechaAplicacion";
            this.dtFechaAplicacion.Size = new System.Drawing.Size(111, 21);
            this.dtFechaAplicacion.TabIndex = 5;
            this.dtFechaAplicacion.ValueChanged += new System.EventHandler(this.dtFechaAplicacion_ValueChanged);
            // 
            // lblNombreProfesor
            // 
            this.lblNombreProfesor.AutoSize = true;
            this.lblNombreProfesor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNombreProfesor.Location = new System.Drawing.Point(22, 56);
            this.lblNombreProfesor.Name = "lblNombreProfesor";
            this.lblNombreProfesor.Size = new System.Drawing.Size(29, 16);
            this.lblNombreProfesor.TabIndex = 1;
            this.lblNombreProfesor.Text = "NP";
            // 
            // lblNombreMateria
            // 
            this.lblNombreMateria.AutoSize = true;
            this.lblNombreMateria.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNombreMateria.Location = new System.Drawing.Point(22, 25);
            this.lblNombreMateria.Name = "lblNombreMateria";
            this.lblNombreMateria.Size = new System.Drawing.Size(31, 16);
            this.lblNombreMateria.TabIndex = 0;
            this.lblNombreMateria.Text = "NM";
            // 
            // lblDEUDOR
            // 
            this.lblDEUDOR.AutoSize = true;
            this.lblDEUDOR.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDEUDOR.ForeColor = System.Drawing.Color.Red;
            this.lblDEUDOR.Location = new System.Drawing.Point(760, 25);
            this.lblDEUDOR.Name = "lblDEUDOR";
            this.lblDEUDOR.Size = new System.Drawing.Size(220, 16);
            this.lblDEUDOR.TabIndex = 11;
            this.lblDEUDOR.Text = "En rojo: alumnos con adeudo";
            this.lblDEUDOR.Visible = false;
            // 
            // GridViewAlumnos
            // 
            this.GridViewAlumnos.AllowUserToAddRows = false;
            this.GridViewAlumnos.BackgroundColor = System.Drawing.Color.AliceBlue;
            this.GridViewAlumnos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridViewAlumnos.Location = new System.Drawing.Point(23, 103);
            this.GridViewAlumnos.Name = "GridViewAlumnos";
            this.GridViewAlumnos.Size = new System.Drawing.Size(958, 488);
            this.GridViewAlumnos.TabIndex = 1;
            this.GridViewAlumnos.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridViewAlumnos_CellEndEdit);
            this.GridViewAlumnos.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.GridViewAlumnos_CellFormatting);
            this.GridViewAlumnos.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridViewAlumnos_CellMouseEnter);
            this.GridViewAlumnos.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.GridViewAlumnos_CellValidating);
            this.GridViewAlumnos.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridViewAlumnos_CellValueChanged);
            this.GridViewAlumnos.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.GridViewAlumnos_EditingControlShowing);
            this.GridViewAlumnos.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GridViewAlumnos_KeyDown);
            this.GridViewAlumnos.MouseLeave += new System.EventHandler(this.GridViewAlumnos_MouseLeave);
            // 
            // GridViewPonderaciones
            // 
            this.GridViewPonderaciones.BackgroundColor = System.Drawing.Color.AliceBlue;
            this.GridViewPonderaciones.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridViewPonderaciones.Location = new System.Drawing.Point(1025, 92);
            this.GridViewPonderaciones.Name = "GridViewPonderaciones";
            this.GridViewPonderaciones.ReadOnly = true;
            this.GridViewPonderaciones.RowHeadersVisible = false;
            this.GridViewPonderaciones.Size = new System.Drawing.Size(340, 230);
            this.GridViewPonderaciones.TabIndex = 68;
            // 
            // GridViewPorcentajes
            // 
            this.GridViewPorcentajes.AllowUserToAddRows = false;
            this.GridViewPorcentajes.BackgroundColor = System.Drawing.Color.AliceBlue;
            this.GridViewPorcentajes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.GridViewPorcentajes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridViewPorcentajes.Location = new System.Drawing.Point(1025, 332);
            this.GridViewPorcentajes.Name = "GridViewPorcentajes";
            this.GridViewPorcentajes.ReadOnly = true;
            this.GridViewPorcentajes.RowHeadersVisible = false;
            this.GridViewPorcentajes.Size = new System.Drawing.Size(340, 458);
            this.GridViewPorcentajes.TabIndex = 69;
            // 
            // txtDetalles
            // 
            this.txtDetalles.BackColor = System.Drawing.Color.LightYellow;
            this.txtDetalles.Location = new System.Drawing.Point(300, 300);
            this.txtDetalles.Multiline = true;
            this.txtDetalles.Name = "txtDetalles";
            this.txtDetalles.ReadOnly = true;
            this.txtDetalles.Size = new System.Drawing.Size(420, 110);
            this.txtDetalles.TabIndex = 70;
            this.txtDetalles.Visible = false;
            // 
            // btnRegresar
            // 
            this.btnRegresar.BackColor = System.Drawing.SystemColors.Control;
            this.btnRegresar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRegresar.FlatAppearance.BorderColor = System.Drawing.Color.Red;
            this.btnRegresar.FlatAppearance.BorderSize = 2;
            this.btnRegresar.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Red;
            this.btnRegresar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRegresar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRegresar.ForeColor = System.Drawing.Color.Red;
            this.btnRegresar.Location = new System.Drawing.Point(630, 809);
            this.btnRegresar.Name = "btnRegresar";
            this.btnRegresar.Size = new System.Drawing.Size(112, 42);
            this.btnRegresar.TabIndex = 67;
            this.btnRegresar.Text = "Salir";
            this.btnRegresar.UseVisualStyleBackColor = false;
            this.btnRegresar.Click += new System.EventHandler(this.btnRegresar_Click);
            // 
            // FCCalifOrdinarios
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(205)))), ((int)(((byte)(229)))));
            this.ClientSize = new System.Drawing.Size(1377, 872);
            this.Controls.Add(this.txtDetalles);
            this.Controls.Add(this.GridViewPorcentajes);
            this.Controls.Add(this.GridViewPonderaciones);
            this.Controls.Add(this.btnRegresar);
            this.Controls.Add(this.gBPeriodoCaptura);
            this.Controls.Add(this.lblEncabezado);
            this.Controls.Add(this.gBInfoMateria);
            this.MaximizeBox = false;
            this.Name = "FCCalifOrdinarios";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Captura Ordinario";
            this.Load += new System.EventHandler(this.FCCalifOrdinarios_Load);
            this.gBPeriodoCaptura.ResumeLayout(false);
            this.gBPeriodoCaptura.PerformLayout();
            this.gBInfoMateria.ResumeLayout(false);
            this.gBInfoMateria.PerformLayout();
            this.gBClases.ResumeLayout(false);
            this.gBClases.PerformLayout();
            this.gBFechas.ResumeLayout(false);
            this.gBFechas.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewAlumnos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewPorcentajes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewPonderaciones)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
