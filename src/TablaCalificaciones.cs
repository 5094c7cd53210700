using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace BuscaGrupos
{
    /// <summary>
    /// DataGridView de captura que se porta bajo Mono como en .NET Framework en lo que los
    /// formularios usan: abrir una celda de una columna de solo lectura, mostrar las columnas que la
    /// tabla ligada gana, y desplazarse a lo ancho.
    /// </summary>
    public class TablaCalificaciones : DataGridView
    {
        // Columna (en orden de pantalla) desde la que Mono pinta la tabla; no existe en .NET Framework.
        private static readonly FieldInfo PrimeraColumna = typeof(DataGridView).GetField("first_col_index", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// ReadOnly = false sobre una celda de una columna de solo lectura abre esa celda: la columna
        /// pasa a lectura-escritura y sus demás celdas quedan de solo lectura. Mono deja la celda
        /// cerrada mientras su columna lo esté.
        /// </summary>
        protected override void OnCellStateChanged(DataGridViewCellStateChangedEventArgs e)
        {
            base.OnCellStateChanged(e);
            DataGridViewColumn columna = e.Cell.OwningColumn;
            if (columna == null || !columna.ReadOnly || e.Cell.ReadOnly) return;
            columna.ReadOnly = false;
            foreach (DataGridViewRow fila in Rows)
                if (fila.Index != e.Cell.RowIndex) fila.Cells[columna.Index].ReadOnly = true;
        }

        /// <summary>
        /// Una columna que la DataTable ligada gana después de ligarla aparece en la tabla, como en
        /// .NET Framework; Mono no la agrega y los formularios leen sus celdas por nombre.
        /// </summary>
        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            if (DataSource is DataTable tabla)
                tabla.Columns.CollectionChanged += (s, a) =>
                {
                    if (a.Action == CollectionChangeAction.Add && a.Element is DataColumn c && AutoGenerateColumns && !Columns.Contains(c.ColumnName))
                        Columns.Add(new DataGridViewTextBoxColumn { Name = c.ColumnName, DataPropertyName = c.ColumnName, HeaderText = c.ColumnName, ValueType = c.DataType });
                };
        }

        /// <summary>
        /// Mono cuenta el ancho de las columnas ocultas al llevar la celda actual a la vista, y no
        /// regresa cuando las columnas visibles ya caben: la tabla quedaba desplazada sin barra, con
        /// Num, Clave Única y Nombre fuera de la vista. Si todo cabe, se pinta desde la primera columna
        /// y el control de edición vuelve sobre su celda.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            int ancho = (RowHeadersVisible ? RowHeadersWidth : 0) + Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Sum(c => c.Width);
            if (PrimeraColumna != null && (int)PrimeraColumna.GetValue(this) != 0
                && ancho <= ClientSize.Width - (VerticalScrollBar.Visible ? VerticalScrollBar.Width : 0))
            {
                PrimeraColumna.SetValue(this, 0);
                HorizontalScrollBar.Value = 0;
                if (IsCurrentCellInEditMode)
                    CurrentCell.PositionEditingControl(true, true, GetCellDisplayRectangle(CurrentCell.ColumnIndex, CurrentCell.RowIndex, false),
                        ClientRectangle, CurrentCell.InheritedStyle, false, false, false, false);
            }
            base.OnPaint(e);
        }
    }
}
