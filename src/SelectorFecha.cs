using System;
using System.Windows.Forms;

namespace BuscaGrupos
{
    /// <summary>
    /// DateTimePicker cuyo Text acepta cualquier fecha que la cultura lea, como en .NET Framework
    /// (Mono solo acepta el texto en el formato del control). Los formularios asignan fechas como
    /// texto con y sin hora.
    /// </summary>
    public class SelectorFecha : DateTimePicker
    {
        public override string Text
        {
            get => base.Text;
            set
            {
                if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out DateTime fecha)) Value = fecha;
                else base.Text = value;
            }
        }
    }
}
