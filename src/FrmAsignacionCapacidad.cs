using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace BuscaGrupos
{
    public class FrmAsignacionCapacidad : System.Windows.Forms.Form
    {
        // ===== Controles =====
        private System.Windows.Forms.TextBox txtI1;
        private System.Windows.Forms.TextBox txtI2;
        private System.Windows.Forms.TextBox txtT1;
        private System.Windows.Forms.TextBox txtT2;

        private System.Windows.Forms.TextBox txtI0;
        private System.Windows.Forms.TextBox txtT0;

        private System.Windows.Forms.Panel panelCentral;
        private System.Windows.Forms.Label lblAulaInfo;
        private System.Windows.Forms.LinkLabel lnkMas99;

        // ===== Datos =====
        private System.Data.SqlClient.SqlConnection conexion;
        private string descMateria, ciclo, periodo, claveMateria, claveGrupo, rpeProfesor;
        private int capacidadIntermediaAnterior;
        private int capacidadTotalAnterior;
        private string aulaDesc;
        private int capacidadAula;

        private bool iniciarEnTresDigitos = false;
        private bool modoTresDigitos = false;

        private System.ComponentModel.IContainer components = null;

        // Salidas
        public int NuevaIntermedia { get; private set; }
        public int NuevaTotal { get; private set; }
        public bool GuardadoOK { get; private set; }

        public FrmAsignacionCapacidad(
            System.Data.SqlClient.SqlConnection conexionActiva,
            string descMateria,
            string ciclo,
            string periodo,
            string claveMateria,
            string claveGrupo,
            string rpeProfesor,
            int capacidadIntermedia,
            int capacidadTotal,
            string aulaDesc,
            int capacidadAula)
        {
            this.InitializeComponent();

            this.conexion = conexionActiva;
            this.descMateria = descMateria;
            this.ciclo = ciclo;
            this.periodo = periodo;
            this.claveMateria = claveMateria;
            this.claveGrupo = claveGrupo;
            this.rpeProfesor = rpeProfesor;

            // Guardar capacidades iniciales
            this.capacidadIntermediaAnterior = capacidadIntermedia;
            this.capacidadTotalAnterior = capacidadTotal;

            this.aulaDesc = aulaDesc;
            this.capacidadAula = capacidadAula;

            // Estilo del form
            this.DoubleBuffered = true;

            // IMPORTANTE: antes de construir UI, decidimos el modo inicial
            // y precargamos los datos correctos.
            iniciarEnTresDigitos = (capacidadIntermediaAnterior > 99 || capacidadTotalAnterior > 99);
            modoTresDigitos = false; // arrancar base en 2 dígitos

            // Construcción UI
            ConstruirInterfaz();
        }

        private void ConstruirInterfaz()
        {
            Text = descMateria;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            ClientSize = new Size(360, 240);
            KeyPreview = true;

            // Título de arriba
            Label lblTitulo = new Label();
            lblTitulo.Text = "Asignación de\nCapacidades";
            lblTitulo.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            lblTitulo.TextAlign = ContentAlignment.MiddleCenter;
            lblTitulo.Dock = DockStyle.Top;
            lblTitulo.Height = 50;
            Controls.Add(lblTitulo);

            // Línea de contexto con el aula y la capacidad física
            lblAulaInfo = new Label();
            lblAulaInfo.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            lblAulaInfo.TextAlign = ContentAlignment.MiddleCenter;
            lblAulaInfo.Location = new Point(10, 48);
            lblAulaInfo.Size = new Size(ClientSize.Width - 20, 18);

            if (!string.IsNullOrWhiteSpace(aulaDesc) && capacidadAula > 0)
                lblAulaInfo.Text = string.Format("Aula: {0}   ·   Capacidad física: {1}", aulaDesc, capacidadAula);
            else if (!string.IsNullOrWhiteSpace(aulaDesc))
                lblAulaInfo.Text = "Aula: " + aulaDesc;
            else if (capacidadAula > 0)
                lblAulaInfo.Text = string.Format("Capacidad física del aula: {0}", capacidadAula);
            else
                lblAulaInfo.Visible = false;

            Controls.Add(lblAulaInfo);

            // Caja central donde se pintan los campos I / T
            panelCentral = new Panel();
            panelCentral.Location = new Point(20, 70);
            panelCentral.Size = new Size(320, 90);
            panelCentral.Paint += Panel_Paint;
            Controls.Add(panelCentral);

            // Labels "Intermedia" y "Total"
            Label lblI = new Label();
            lblI.Text = "Intermedia";
            lblI.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            lblI.Location = new Point(40, 0);
            lblI.AutoSize = true;
            panelCentral.Controls.Add(lblI);

            Label lblT = new Label();
            lblT.Text = "Total";
            lblT.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            lblT.Location = new Point(210, 0);
            lblT.AutoSize = true;
            panelCentral.Controls.Add(lblT);

            // Crear los 4 campos base (siempre existirán)
            // coordenadas iniciales. Luego se reacomodan de acuerdo al modo (2 o 3 dígitos).
            txtI1 = CrearTextBox(40, 25);
            txtI2 = CrearTextBox(85, 25);
            txtT1 = CrearTextBox(200, 25);
            txtT2 = CrearTextBox(245, 25);

            panelCentral.Controls.Add(txtI1);
            panelCentral.Controls.Add(txtI2);
            panelCentral.Controls.Add(txtT1);
            panelCentral.Controls.Add(txtT2);

            // ==== Link "+99" / modo 3 dígitos ====
            lnkMas99 = new LinkLabel();
            lnkMas99.Text = "+99";
            lnkMas99.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            lnkMas99.AutoSize = true;
            lnkMas99.Location = new Point(5, 55); // a la izquierda del campo I (x=40)
            lnkMas99.LinkColor = Color.FromArgb(0, 102, 204);
            lnkMas99.ActiveLinkColor = lnkMas99.LinkColor;
            lnkMas99.VisitedLinkColor = lnkMas99.LinkColor;
            lnkMas99.LinkBehavior = LinkBehavior.HoverUnderline;
            lnkMas99.Click += (s, e) => ActivarModoTresDigitos();
            panelCentral.Controls.Add(lnkMas99);

            // Precargar y preparar visual según valor guardado
            if (iniciarEnTresDigitos)
            {
                // Si el valor actual ya pasa de 99, mostramos inmediatamente el bloque de 3 dígitos,
                // pintado con los valores guardados pero en estado "ghost" (gris).
                ActivarModoTresDigitos(inicial: true);
            }
            else
            {
                // Estado normal: se muestran solo I1 I2 / T1 T2 con sus valores guardados.
                PrecargarValoresSegunModo();
            }

            // Texto guía de abajo
            Label lblGuia = new Label();
            lblGuia.Text = "Enter para guardar\nEsc para cancelar";
            lblGuia.Font = new Font("Segoe UI", 9);
            lblGuia.TextAlign = ContentAlignment.MiddleCenter;
            lblGuia.Location = new Point(20, 170);
            lblGuia.Size = new Size(320, 40);
            Controls.Add(lblGuia);

            // Eventos de teclado / captura
            HookEventos(txtI1);
            HookEventos(txtI2);
            HookEventos(txtT1);
            HookEventos(txtT2);

            KeyUp += Frm_KeyUp;
            if (modoTresDigitos && txtI0 != null)
                txtI0.Focus();
            else
                txtI1.Focus();

            // Protege contra SelectAll nativo
            Shown += (s, e) =>
            {
                this.BeginInvoke(new Action(() =>
                {
                    // si la jerarquía actual está en 3 dígitos, forzamos el foco al primer box visible
                    if (modoTresDigitos && txtI0 != null)
                    {
                        this.ActiveControl = txtI0;
                    }
                    else
                    {
                        this.ActiveControl = txtI1;
                    }

                    if (this.ActiveControl is TextBox tb)
                    {
                        tb.SelectionStart = tb.TextLength;
                        tb.SelectionLength = 0;
                    }
                }));
            };
        }

        private void HookEventos(System.Windows.Forms.TextBox txt)
        {
            // Enganchamos eventos a cada caja para captura libre
            txt.KeyDown += Digito_KeyDown;
            txt.KeyUp += Digito_KeyUp;

            txt.TextChanged += (s, e) =>
            {
                var tb = (TextBox)s;

                // Si ya no está vacío, lo mostramos con el color de edición real (Negro)
                if (!string.IsNullOrWhiteSpace(tb.Text))
                {
                    tb.ForeColor = Color.Black;
                    tb.Tag = "normal";
                }
            };
        }

        // Crea un TextBox general configurado
        private System.Windows.Forms.TextBox CrearTextBox(int x, int y)
        {
            System.Windows.Forms.TextBox t = new System.Windows.Forms.TextBox();
            t.BorderStyle = BorderStyle.None;
            t.Font = new Font("Segoe UI", 24, FontStyle.Bold);
            t.TextAlign = HorizontalAlignment.Center;
            t.Location = new Point(x, y);
            t.Width = 35;
            t.MaxLength = 1;

            // Siempre se inician como fantasma cuando se crean
            t.Tag = "ghost";

            return t;
        }

        // Pasar a modo 3 dígitos: crear casillas extra y preparar layout
        private void ActivarModoTresDigitos(bool inicial = false)
        {
            if (modoTresDigitos) return;
            modoTresDigitos = true;

            // Crear cajas extra si aún no existen
            if (txtI0 == null)
            {
                txtI0 = CrearTextBox(0, 25);
                panelCentral.Controls.Add(txtI0);
                HookEventos(txtI0);
            }
            if (txtT0 == null)
            {
                txtT0 = CrearTextBox(0, 25);
                panelCentral.Controls.Add(txtT0);
                HookEventos(txtT0);
            }

            // Recolocar cajas para dar espacio a las 3 de izquierda y 3 de derecha
            // Intermedia
            txtI0.Location = new Point(20, 25);
            txtI1.Location = new Point(65, 25);
            txtI2.Location = new Point(110, 25);

            // Total
            txtT0.Location = new Point(190, 25);
            txtT1.Location = new Point(235, 25);
            txtT2.Location = new Point(280, 25);

            // quitar el link "+99"
            lnkMas99.Visible = false;

            // Precargar valores existentes en el bloque de 3 dígitos
            string iStr3 = Math.Max(0, capacidadIntermediaAnterior).ToString("000");
            string tStr3 = Math.Max(0, capacidadTotalAnterior).ToString("000");

            txtI0.Text = iStr3[0].ToString();
            txtI1.Text = iStr3[1].ToString();
            txtI2.Text = iStr3[2].ToString();

            txtT0.Text = tStr3[0].ToString();
            txtT1.Text = tStr3[1].ToString();
            txtT2.Text = tStr3[2].ToString();

            // Pintar todos los textos recién cargados/visibles como "Ghost" (fantasmas)
            // puesto que son datos heredados que aún no han sido tocados por el usuario.
            PintarGhost(txtI0); PintarGhost(txtI1); PintarGhost(txtI2);
            PintarGhost(txtT0); PintarGhost(txtT1); PintarGhost(txtT2);

            if (!inicial)
            {
                txtI0.Focus();
            }

            panelCentral.Invalidate();
        }

        // Precarga en modo base y decide color fantasma
        private void PrecargarValoresSegunModo()
        {
            if (modoTresDigitos)
            {
                // La precarga de 3 se hace en ActivarModoTresDigitos(),
                // cuando ya tenemos valores >99 y queremos cajas extra.
                return;
            }

            // MODO BASE: dos dígitos para intermedia y total
            string iStr2 = Math.Max(0, capacidadIntermediaAnterior).ToString("00");
            string tStr2 = Math.Max(0, capacidadTotalAnterior).ToString("00");

            // Cargar y pintar casillas base (i1, i2, t1, t2)
            txtI1.Text = iStr2[0].ToString();
            txtI2.Text = iStr2[1].ToString();
            txtT1.Text = tStr2[0].ToString();
            txtT2.Text = tStr2[1].ToString();

            PintarGhost(txtI1);
            PintarGhost(txtI2);
            PintarGhost(txtT1);
            PintarGhost(txtT2);

            // aquí sí podemos mostrar el link "+99"
            lnkMas99.Visible = true;
        }

        // ====== DIBUJO VISUAL DEL MARCO DE LAS CAJAS ======
        private void Panel_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            if (!modoTresDigitos)
            {
                // Modo normal: I1 I2 / T1 T2
                DibujarCaja(g, 38, 23); // I1
                DibujarCaja(g, 83, 23); // I2

                using (Font f = new Font("Segoe UI", 18, FontStyle.Bold))
                {
                    g.DrawString("/", f, Brushes.Black, new PointF(150f, 28f));
                }

                DibujarCaja(g, 198, 23); // T1
                DibujarCaja(g, 243, 23); // T2
            }
            else
            {
                // Modo 3 dígitos: I0 I1 I2 / T0 T1 T2
                DibujarCaja(g, 18, 23);  // I0
                DibujarCaja(g, 63, 23);  // I1
                DibujarCaja(g, 108, 23);  // I2

                using (Font f = new Font("Segoe UI", 18, FontStyle.Bold))
                {
                    g.DrawString("/", f, Brushes.Black, new PointF(160f, 28f));
                }

                DibujarCaja(g, 188, 23); // T0
                DibujarCaja(g, 233, 23); // T1
                DibujarCaja(g, 278, 23); // T2
            }
        }

        // Dibuja una “cajita” con esquinas redondeadas alrededor de una posición
        private void DibujarCaja(Graphics g, int x, int y)
        {
            int w = 40, h = 45, r = 8;

            using GraphicsPath path = new GraphicsPath();
            path.AddArc(x, y, r, r, 180, 90);
            path.AddArc(x + w - r, y, r, r, 270, 90);
            path.AddArc(x + w - r, y + h - r, r, r, 0, 90);
            path.AddArc(x, y + h - r, r, r, 90, 90);
            path.CloseFigure();

            using (Pen pen = new Pen(Color.Black, 2))
            {
                g.DrawPath(pen, path);
            }
        }

        private void PintarGhost(System.Windows.Forms.TextBox txt)
        {
            txt.ForeColor = Color.Silver;
            txt.Tag = "ghost";
        }

        // Reacciones de teclado en cada caja
        private void Digito_KeyDown(object sender, KeyEventArgs e)
        {
            var txt = sender as TextBox;

            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
                return;
            }

            if (e.KeyCode == Keys.Return)
            {
                GuardarYCerrar();
                return;
            }

            bool esNumero =
                (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
                (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9);

            if (esNumero)
            {
                e.SuppressKeyPress = true;

                char num = ObtenerDigito(e.KeyCode);
                txt.Text = num.ToString();
                txt.SelectionStart = 1;

                // Cuando un usuario teclea en una caja fantasma,
                // el color se cambia a la primera tecla ingresada automáticamente.
                txt.ForeColor = Color.Black;
                txt.Tag = "normal";

                EnfocarSiguiente(txt);
            }
        }

        private void Digito_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
                return;
            }
            // Enter se atiende solo al bajar la tecla (Digito_KeyDown): al soltarla tras cerrar
            // un aviso con Enter no se vuelve a guardar.
        }

        private char ObtenerDigito(Keys key)
        {
            if (key >= Keys.D0 && key <= Keys.D9)
                return (char)('0' + (key - Keys.D0));
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return (char)('0' + (key - Keys.NumPad0));
            return '0';
        }

        private void EnfocarSiguiente(System.Windows.Forms.TextBox actual)
        {
            if (!modoTresDigitos)
            {
                if (actual == txtI1) txtI2.Focus();
                else if (actual == txtI2) txtT1.Focus();
                else if (actual == txtT1) txtT2.Focus();
                else if (actual == txtT2) GuardarYCerrar();
            }
            else
            {
                if (actual == txtI0) txtI1.Focus();
                else if (actual == txtI1) txtI2.Focus();
                else if (actual == txtI2) txtT0.Focus();
                else if (actual == txtT0) txtT1.Focus();
                else if (actual == txtT1) txtT2.Focus();
                else if (actual == txtT2) GuardarYCerrar();
            }
        }

        // Construye el número capturado en izquierda (intermedia)
        private int LeerNumeroIntermedia()
        {
            if (!modoTresDigitos)
            {
                string sI =
                    LeerDig(txtI1).ToString() +
                    LeerDig(txtI2).ToString();
                return int.Parse(sI);
            }
            else
            {
                string sI =
                    LeerDig(txtI0).ToString() +
                    LeerDig(txtI1).ToString() +
                    LeerDig(txtI2).ToString();
                return int.Parse(sI);
            }
        }

        // Construye el número capturado en derecha (total)
        private int LeerNumeroTotal()
        {
            if (!modoTresDigitos)
            {
                string sT =
                    LeerDig(txtT1).ToString() +
                    LeerDig(txtT2).ToString();
                return int.Parse(sT);
            }
            else
            {
                string sT =
                    LeerDig(txtT0).ToString() +
                    LeerDig(txtT1).ToString() +
                    LeerDig(txtT2).ToString();
                return int.Parse(sT);
            }
        }

        // Lee el primer digito válido de la caja; si está vacía usa '0'
        private char LeerDig(System.Windows.Forms.TextBox txt)
        {
            if (txt == null) return '0';
            string val = (txt.Text ?? "").Trim();
            if (val.Length == 0) return '0';
            char c = val[0];
            if (c < '0' || c > '9') return '0';
            return c;
        }

        // Reglas de validación / guardado final
        private void GuardarYCerrar()
        {
            int nuevaInter = LeerNumeroIntermedia();
            int nuevaTotal = LeerNumeroTotal();

            if (nuevaInter > nuevaTotal)
            {
                MessageBox.Show(
                    "La capacidad intermedia debe ser menor o igual a la capacidad total.",
                    "Validación",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                if (!modoTresDigitos)
                    txtI1.Focus();
                else
                    txtI0.Focus();
                return;
            }

            // Validación contra la capacidad física del aula
            if (capacidadAula > 0 && (nuevaInter > capacidadAula || nuevaTotal > capacidadAula))
            {
                string pregunta =
                    $"La capacidad capturada (Intermedia: {nuevaInter}, Total: {nuevaTotal}) " +
                    $"supera la capacidad física del aula ({capacidadAula}).\n\n" +
                    "¿Deseas continuar?";

                DialogResult resp = MessageBox.Show(
                    pregunta,
                    "Capacidad del aula",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2);

                if (resp != DialogResult.Yes)
                {
                    if (!modoTresDigitos)
                        txtI1.Focus();
                    else
                        txtI0.Focus();
                    return;
                }
            }

            // UPDATE en ProfesoresMateriasHorario
            string sql = @"
UPDATE dbo.ProfesoresMateriasHorario
SET capacidad_intermedia = @Inter,
    capacidad            = @Total
WHERE clave_ciclo_escolar = @Ciclo
  AND periodo             = @Periodo
  AND clave_materia       = @ClaveMateria
  AND clave_grupo         = @Grupo
  AND rpe_profesor        = @Rpe;";

            using (var cmd = new SqlCommand(sql, conexion))
            {
                cmd.Parameters.AddWithValue("@Inter", nuevaInter);
                cmd.Parameters.AddWithValue("@Total", nuevaTotal);
                cmd.Parameters.AddWithValue("@Ciclo", ciclo);
                cmd.Parameters.AddWithValue("@Periodo", periodo);
                cmd.Parameters.AddWithValue("@ClaveMateria", claveMateria);
                cmd.Parameters.AddWithValue("@Grupo", claveGrupo);
                cmd.Parameters.AddWithValue("@Rpe", rpeProfesor);
                cmd.ExecuteNonQuery();
            }

            // guardar resultados en la clase
            NuevaIntermedia = nuevaInter;
            NuevaTotal = nuevaTotal;
            GuardadoOK = true;

            this.Close();
        }

        private void Frm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
                return;
            }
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
            this.Text = "FrmAsignacionCapacidad";
        }
    }
}
