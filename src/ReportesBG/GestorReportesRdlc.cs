/*
 * Builds PDF class lists for course groups selected in a grid. One report places student photos
 * five to a row, and the other lists each student's email addresses. Group keys come from hidden
 * cells of each DataGridViewRow and, with the cycle and period strings, feed parameterized SQL
 * queries that each open their own connection. Every report row repeats the group header, the
 * faculty name and the logo, which the constructor loads and upscales once for reuse. The filled
 * DataTable is rendered from an embedded RDLC to PDF bytes and handed to a PdfBatchAccumulator in
 * a fresh temporary folder, and the public methods return false when there is nothing to print.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BuscaGrupos.ReportesPDF;
using Microsoft.Reporting.WinForms;

namespace BuscaGrupos.ReportesBG
{
    public class GestorReportesRdlc
    {
        private readonly string _cadenaConexion;
        private readonly string _nombreFacultad;
        /// <summary>
        /// PNG bytes of the faculty logo, or null when the Facultad table has no row or a NULL
        /// logo; shared unchanged by every row of every report this instance builds.
        /// </summary>
        private readonly byte[] _logotipoFacultad;

        public GestorReportesRdlc(string cadenaConexion, string nombreFacultad)
        {
            // The connection string must be non-empty because the constructor queries the database
            // right away; a null faculty name is replaced by an empty string.
            if (string.IsNullOrEmpty(cadenaConexion))
                throw new ArgumentNullException("cadenaConexion");

            _cadenaConexion = cadenaConexion;
            _nombreFacultad = nombreFacultad ?? "";
            // Runs a query during construction, so a database or image-decoding error surfaces
            // here and no instance is created.
            _logotipoFacultad = CargarLogotipoFacultad();
        }

        public bool ImprimirFotos(DataGridViewRow fila, string cicloEscolar, string periodo)
        {
            DataTable alumnos = CargarAlumnosParaFotos(fila, cicloEscolar, periodo);
            // A group without enrolled students produces no PDF and reports false to the caller.
            if (alumnos.Rows.Count == 0)
                return false;

            DataTable reporte = ConstruirTablaFotos();
            LlenarTablaFotos(reporte, alumnos, fila, cicloEscolar, periodo);

            byte[] pdf = RenderizarRdlc("BuscaGrupos.ReportFotografias.rdlc", reporte);
            return EnviarPdf(pdf);
        }

        public bool ImprimirCorreos(List<DataGridViewRow> filas, string cicloEscolar, string periodo)
        {
            if (filas == null || filas.Count == 0)
                return false;

            // Queried once before the loop, so every student row in the report carries the same
            // cut-off value.
            string ultimaGeneracion = ObtenerUltimaGeneracion();
            DataTable reporte = ConstruirTablaCorreos();
            // Numbering runs across all groups: two groups of 3 and 4 students get ids 1 to 7, not
            // two sequences restarting at 1.
            int id = 1;

            // Groups are processed in grid order by row index, whatever order the caller collected
            // the selected rows in.
            foreach (DataGridViewRow fila in filas.OrderBy(f => f.Index))
            {
                DataTable alumnos = CargarAlumnosParaCorreos(fila, cicloEscolar, periodo, ultimaGeneracion);
                foreach (DataRow alumno in alumnos.Rows)
                {
                    DataRow row = reporte.NewRow();
                    // Each student row carries the full group header, so one flat table holds
                    // several groups.
                    LlenarDatosGrupo(row, fila, cicloEscolar, periodo, id);
                    row["clave_unica"] = alumno["clave_unica"];
                    row["nombre_alumno"] = alumno["nombre_alumno"];
                    row["correo_jalvivio"] = alumno["correo_jalvivio"];
                    row["correo_personal"] = alumno["correo_personal"];
                    row["tipo_ingreso"] = alumno["tipo_ingreso"];
                    row["activo"] = alumno["activo"];
                    row["generacion"] = alumno["generacion"];
                    row["ultima_generacion"] = ultimaGeneracion;
                    reporte.Rows.Add(row);
                    id++;
                }
            }

            // False when none of the selected groups had active students.
            if (reporte.Rows.Count == 0)
                return false;

            byte[] pdf = RenderizarRdlc("BuscaGrupos.ReporteCorreos.rdlc", reporte);
            return EnviarPdf(pdf);
        }

        private DataTable CargarAlumnosParaFotos(DataGridViewRow fila, string cicloEscolar, string periodo)
        {
            // Sorting replaces N with N1 and Ñ with N2 in each surname and given name, so at the
            // same position a name with Ñ sorts right after names with N.
            return EjecutarConsultaGrupo(@"
SELECT ai.clave_unica,
       CONVERT(VARCHAR, ai.clave_unica) + ' - ' + a.apellido_paterno + ' ' + a.apellido_materno + ' ' + a.nombre AS nombre_alumno,
       a.fotografia
FROM dbo.AlumnosInscripciones ai
INNER JOIN dbo.Alumnos a ON ai.clave_unica = a.clave_unica
WHERE ai.clave_ciclo_escolar = @ciclo
  AND ai.periodo = @periodo
  AND ai.clave_materia = @claveMateria
  AND ai.clave_grupo = @claveGrupo
ORDER BY REPLACE(REPLACE(a.apellido_paterno, 'N', 'N1'), 'Ñ', 'N2'),
         REPLACE(REPLACE(a.apellido_materno, 'N', 'N1'), 'Ñ', 'N2'),
         REPLACE(REPLACE(a.nombre, 'N', 'N1'), 'Ñ', 'N2')", fila, cicloEscolar, periodo);
        }

        /// <summary>
        /// Unlike the photo query, this one joins AlumnosCarreras and keeps only rows with activo =
        /// 1, so inactive students are left out of the email list.
        /// </summary>
        private DataTable CargarAlumnosParaCorreos(DataGridViewRow fila, string cicloEscolar, string periodo, string ultimaGeneracion)
        {
            using (var cn = new SqlConnection(_cadenaConexion))
            using (var cmd = CrearComandoGrupo(cn, @"
SELECT ai.clave_unica,
       a.apellido_paterno + ' ' + a.apellido_materno + ' ' + a.nombre AS nombre_alumno,
       a.email_jalvivio AS correo_jalvivio,
       a.email AS correo_personal,
       a.tipo_ingreso,
       ac.activo,
       ac.generacion,
       @ultimaGeneracion AS ultima_generacion
FROM dbo.AlumnosInscripciones ai
INNER JOIN dbo.Alumnos a ON ai.clave_unica = a.clave_unica
INNER JOIN dbo.AlumnosCarreras ac ON a.clave_unica = ac.clave_unica
WHERE ai.clave_ciclo_escolar = @ciclo
  AND ai.periodo = @periodo
  AND ai.clave_materia = @claveMateria
  AND ai.clave_grupo = @claveGrupo
  AND ac.activo = 1
ORDER BY REPLACE(REPLACE(a.apellido_paterno, 'N', 'N1'), 'Ñ', 'N2'),
         REPLACE(REPLACE(a.apellido_materno, 'N', 'N1'), 'Ñ', 'N2'),
         REPLACE(REPLACE(a.nombre, 'N', 'N1'), 'Ñ', 'N2')", fila, cicloEscolar, periodo))
            using (var da = new SqlDataAdapter(cmd))
            {
                // Added after CrearComandoGrupo because only this query uses it; the value is
                // echoed back as a column, with null sent as an empty string.
                cmd.Parameters.Add("@ultimaGeneracion", SqlDbType.VarChar, 1024).Value = ultimaGeneracion ?? "";
                DataTable tabla = new DataTable();
                // Fill opens and closes the connection itself, so no explicit Open is needed here.
                da.Fill(tabla);
                return tabla;
            }
        }

        private DataTable EjecutarConsultaGrupo(string sql, DataGridViewRow fila, string cicloEscolar, string periodo)
        {
            using (var cn = new SqlConnection(_cadenaConexion))
            using (var cmd = CrearComandoGrupo(cn, sql, fila, cicloEscolar, periodo))
            using (var da = new SqlDataAdapter(cmd))
            {
                DataTable tabla = new DataTable();
                da.Fill(tabla);
                return tabla;
            }
        }

        /// <summary>
        /// The returned command belongs to the caller, which disposes it; the same four parameters
        /// serve both student queries.
        /// </summary>
        private SqlCommand CrearComandoGrupo(SqlConnection cn, string sql, DataGridViewRow fila, string cicloEscolar, string periodo)
        {
            SqlCommand cmd = new SqlCommand(sql, cn);
            cmd.Parameters.Add("@ciclo", SqlDbType.VarChar, 20).Value = cicloEscolar ?? "";
            cmd.Parameters.Add("@periodo", SqlDbType.VarChar, 10).Value = periodo ?? "";
            // A missing column or empty cell sends an empty string for the materia or grupo key,
            // which matches no enrollment.
            cmd.Parameters.Add("@claveMateria", SqlDbType.VarChar, 20).Value = ValorCelda(fila, "hid_clave_materia");
            cmd.Parameters.Add("@claveGrupo", SqlDbType.VarChar, 20).Value = ValorCelda(fila, "hid_clave_grupo");
            return cmd;
        }

        private string ObtenerUltimaGeneracion()
        {
            // Returns the start of the newest cycle among active students' applicant records; the
            // HAVING clause compares text, keeping cycles that sort at or after last year's
            // number.
            using (var cn = new SqlConnection(_cadenaConexion))
            using (var cmd = new SqlCommand(@"
SELECT TOP (1) asp.cicloescol
FROM dbo.Aspirantes asp
INNER JOIN dbo.AlumnosCarreras ac ON asp.ficha = ac.clave_unica
WHERE ac.activo = 1
GROUP BY asp.cicloescol
HAVING asp.cicloescol >= CONVERT(VARCHAR, DATEPART(YEAR, GETDATE()) - 1)
ORDER BY asp.cicloescol DESC", cn))
            {
                cn.Open();
                object v = cmd.ExecuteScalar();
                string ciclo = v == null || v == DBNull.Value ? "" : v.ToString();
                if (!string.IsNullOrEmpty(ciclo))
                    return ciclo.Split('-')[0];
            }

            DateTime now = DateTime.Now;
            // Fallback when the query finds nothing: from August onward the current year is used,
            // otherwise the previous one, so in March this returns last year.
            return now.Month >= 8 ? now.Year.ToString() : (now.Year - 1).ToString();
        }

        private byte[] CargarLogotipoFacultad()
        {
            using (var cn = new SqlConnection(_cadenaConexion))
            using (var cmd = new SqlCommand("SELECT TOP (1) Logotipo FROM dbo.Facultad", cn))
            {
                cn.Open();
                object obj = cmd.ExecuteScalar();
                // No row or a NULL logo leaves the logo null; any other value is cast to byte[]
                // before normalizing.
                return obj == null || obj == DBNull.Value ? null : NormalizarLogotipo((byte[])obj);
            }
        }

        /// <summary>
        /// Redraws the image four times larger with bicubic interpolation onto a white background
        /// and re-encodes it as PNG; a 120x40 logo becomes 480x160, and transparent areas turn
        /// white.
        /// </summary>
        private byte[] NormalizarLogotipo(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            using (MemoryStream input = new MemoryStream(bytes))
            using (Image img = Image.FromStream(input))
            using (Bitmap bmp = new Bitmap(img.Width * 4, img.Height * 4))
            using (Graphics g = Graphics.FromImage(bmp))
            using (MemoryStream output = new MemoryStream())
            {
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.DrawImage(img, 0, 0, bmp.Width, bmp.Height);
                bmp.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }

        private DataTable ConstruirTablaFotos()
        {
            DataTable table = CrearTablaBase("ReporteFotos");
            // Five students share each report row, through numbered columns clave_unica1 to
            // fotografia5.
            for (int i = 1; i <= 5; i++)
            {
                table.Columns.Add("clave_unica" + i, typeof(decimal));
                table.Columns.Add("nombre_alumno" + i, typeof(string));
                table.Columns.Add("fotografia" + i, typeof(byte[]));
            }
            return table;
        }

        private DataTable ConstruirTablaCorreos()
        {
            DataTable table = CrearTablaBase("ReporteCorreos");
            table.Columns.Add("clave_unica", typeof(decimal));
            table.Columns.Add("nombre_alumno", typeof(string));
            table.Columns.Add("correo_jalvivio", typeof(string));
            table.Columns.Add("correo_personal", typeof(string));
            table.Columns.Add("tipo_ingreso", typeof(decimal));
            table.Columns.Add("activo", typeof(bool));
            table.Columns.Add("generacion", typeof(decimal));
            table.Columns.Add("ultima_generacion", typeof(string));
            return table;
        }

        /// <summary>
        /// Header columns shared by both reports; every row fills them through LlenarDatosGrupo.
        /// </summary>
        private DataTable CrearTablaBase(string nombre)
        {
            DataTable table = new DataTable(nombre);
            table.Columns.Add("fecha_hora", typeof(string));
            table.Columns.Add("id", typeof(long));
            table.Columns.Add("clave_ciclo_escolar", typeof(string));
            table.Columns.Add("periodo", typeof(string));
            table.Columns.Add("clave_materia", typeof(decimal));
            table.Columns.Add("clave_habitat", typeof(string));
            table.Columns.Add("nombre_materia", typeof(string));
            table.Columns.Add("clave_grupo", typeof(string));
            table.Columns.Add("profesor", typeof(string));
            table.Columns.Add("dias", typeof(string));
            table.Columns.Add("horario", typeof(string));
            table.Columns.Add("salon", typeof(string));
            table.Columns.Add("fecha", typeof(string));
            table.Columns.Add("nombre_facultad", typeof(string));
            table.Columns.Add("Logotipo", typeof(byte[]));
            return table;
        }

        private void LlenarTablaFotos(DataTable reporte, DataTable alumnos, DataGridViewRow fila, string cicloEscolar, string periodo)
        {
            int id = 1;
            // Steps five students at a time; 12 students give three rows holding 5, 5 and 2
            // students.
            for (int i = 0; i < alumnos.Rows.Count; i += 5)
            {
                DataRow row = reporte.NewRow();
                LlenarDatosGrupo(row, fila, cicloEscolar, periodo, id);

                for (int j = 0; j < 5; j++)
                {
                    int index = i + j;
                    // The last row may be partial, and its unused numbered columns stay DBNull.
                    if (index >= alumnos.Rows.Count)
                        break;

                    DataRow alumno = alumnos.Rows[index];
                    int numero = j + 1;
                    row["clave_unica" + numero] = alumno["clave_unica"];
                    row["nombre_alumno" + numero] = alumno["nombre_alumno"];
                    row["fotografia" + numero] = alumno["fotografia"];
                }

                reporte.Rows.Add(row);
                // Here id counts report rows, not students.
                id++;
            }
        }

        private void LlenarDatosGrupo(DataRow row, DataGridViewRow fila, string cicloEscolar, string periodo, int id)
        {
            // Timestamps are taken per row, so rows built across a second boundary can show
            // different times.
            row["fecha_hora"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            row["id"] = id;
            row["clave_ciclo_escolar"] = cicloEscolar ?? "";
            row["periodo"] = periodo ?? "";
            // A non-numeric materia key becomes 0 rather than failing, since the column is
            // decimal.
            row["clave_materia"] = DecimalSeguro(ValorCelda(fila, "hid_clave_materia"));
            row["clave_habitat"] = ClaveHabitat(fila);
            row["nombre_materia"] = ValorCelda(fila, "colMateria");
            row["clave_grupo"] = ValorCelda(fila, "hid_clave_grupo");
            row["profesor"] = ValorCelda(fila, "colProfesor");
            row["dias"] = ValorCelda(fila, "colDias");
            row["horario"] = ValorCelda(fila, "colHorario");
            row["salon"] = ValorCelda(fila, "colSalon");
            row["fecha"] = DateTime.Now.ToString("dd/MM/yyyy");
            row["nombre_facultad"] = _nombreFacultad;
            // A DataRow takes DBNull rather than null for a missing value, so a missing logo is
            // stored as DBNull.
            row["Logotipo"] = _logotipoFacultad ?? (object)DBNull.Value;
        }

        private byte[] RenderizarRdlc(string recurso, DataTable datos)
        {
            using (LocalReport report = new LocalReport())
            {
                report.ReportEmbeddedResource = recurso;
                report.DataSources.Clear();
                // The data source name must match the dataset name the embedded report declares,
                // or rendering fails.
                report.DataSources.Add(new ReportDataSource("DataSet1", datos));
                report.Refresh();
                string mimeType, encoding, extension;
                string[] streams;
                Warning[] warnings;
                // Renders with default device settings; the MIME type, encoding, extension, stream
                // names and warnings are discarded.
                return report.Render("PDF", null, out mimeType, out encoding, out extension, out streams, out warnings);
            }
        }

        private bool EnviarPdf(byte[] pdf)
        {
            if (pdf == null || pdf.Length == 0)
                return false;

            // A GUID in N format gives each call its own temporary folder, so repeated prints do
            // not share files.
            string dir = Path.Combine(Path.GetTempPath(), "BuscaGrupos_" + Guid.NewGuid().ToString("N"));
            using (PdfBatchAccumulator lotePdf = new PdfBatchAccumulator(30, dir))
            {
                lotePdf.Add(pdf);
                return lotePdf.GetFinalPdf();
            }
        }

        private string ClaveHabitat(DataGridViewRow fila)
        {
            string grupo = ValorCelda(fila, "colGrupo");
            // Keeps the trimmed text before the first hyphen: 'ABC - 02' gives 'ABC'. Without a
            // hyphen the value is returned untrimmed.
            return grupo.Contains("-") ? grupo.Split('-')[0].Trim() : grupo;
        }

        private string ValorCelda(DataGridViewRow fila, string columna)
        {
            // A null row, a row not attached to a grid, or an unknown column yields an empty
            // string instead of an exception.
            if (fila == null || fila.DataGridView == null || !fila.DataGridView.Columns.Contains(columna))
                return "";

            object valor = fila.Cells[columna].Value;
            return valor == null || valor == DBNull.Value ? "" : valor.ToString();
        }

        private decimal DecimalSeguro(string valor)
        {
            decimal numero;
            // Parses with the current culture; anything unparseable, including an empty string,
            // gives 0.
            return decimal.TryParse(valor, out numero) ? numero : 0;
        }
    }
}
