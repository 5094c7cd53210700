/*
 * Small data carriers for report generation: an acta's number and date, one partial-exam weighting
 * with its display text and decimal value, and progress event data carrying a current count, a
 * total and an optional message.
 */
using System;
namespace BuscaGrupos.ReportesBG
{
    public class DatosActa
    {
        public string NumeroActa { get; set; } = "";
        public string FechaActa { get; set; } = "";
    }

    public class PonderacionParcial
    {
        public int Numero { get; set; }
        public string Texto { get; set; } = "";
        public bool Automatica { get; set; }   // si es 1/3, 1/2...
        public decimal ValorDecimal { get; set; }
    }

    public class ProgresoEventArgs : EventArgs
    {
        public int Actual { get; }
        public int Total { get; }
        public string Mensaje { get; }

        public ProgresoEventArgs(int actual, int total, string mensaje = "")
        {
            Actual = actual;
            Total = total;
            Mensaje = mensaje;
        }
    }
}
