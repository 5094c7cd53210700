/*
 * Static text helpers that turn grid and database values into Spanish phrases, names and numbers
 * for reports. UnificarHorario pairs the newline-separated lines of days, hours and rooms and
 * relies on FormatearListaDeDias to compress day digits into names or ranges. The remaining
 * methods stand alone: title casing, day and month names, percentage and number-to-word
 * formatting, trimming a professor name, a weighted grade built from a data row and grid weights,
 * and a lenient decimal conversion. No method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

namespace BuscaGrupos.ReportesBG
{
    public static class UtilidadesBG
    {
        // ============================================================
        // Combinación de días, horario y salón
        // ============================================================
        public static string UnificarHorario(string dias, string horario, string salon)
        {
            // All three inputs must be non-blank; a missing room empties the whole result even
            // when days and hours exist.
            if (string.IsNullOrWhiteSpace(dias) || string.IsNullOrWhiteSpace(horario) || string.IsNullOrWhiteSpace(salon))
                return "";

            var mapDias = new Dictionary<char, string>
            {
                {'1',"Lun"}, {'2',"Mar"}, {'3',"Mié"}, {'4',"Jue"},
                {'5',"Vie"}, {'6',"Sáb"}, {'7',"Dom"}
            };

            // The three strings are split on newline and matched by position, and lines past the
            // shortest list are ignored: three day lines with two hour lines give at most two
            // phrases.
            var listaDias = dias.Split('\n');
            var listaHorario = horario.Split('\n');
            var listaSalon = salon.Split('\n');

            int n = Math.Min(listaDias.Length,
                     Math.Min(listaHorario.Length, listaSalon.Length));

            var partes = new List<string>();

            for (int i = 0; i < n; i++)
            {
                string diasCad = listaDias[i].Trim();
                string horaCad = listaHorario[i].Trim();
                string salonCad = listaSalon[i].Trim();

                // A line with blank days or hours is skipped, but a blank room still produces
                // 'aula ' with nothing after it.
                if (string.IsNullOrWhiteSpace(diasCad) || string.IsNullOrWhiteSpace(horaCad))
                    continue;

                // Convertir "123" → lista {1,2,3} → "Lun–Mié"
                var listaIndices = new List<int>();
                // Characters outside 1 to 7 are dropped and duplicates are kept, so '1x3' gives
                // {1,3} and '11' ends up as 'Lun, Lun'.
                foreach (char c in diasCad)
                    if (mapDias.ContainsKey(c))
                        listaIndices.Add(int.Parse(c.ToString()));

                // Sorting is needed because FormatearListaDeDias detects ranges only in ascending
                // order; '31' becomes {1,3}.
                listaIndices.Sort();

                string textoDias = FormatearListaDeDias(listaIndices, mapDias);
                // Singular wording only for exactly one day; a line with no recognized digit gets
                // the plural wording with an empty day list.
                string textoMomentoDia = (listaIndices.Count == 1 ? "el día " : "los días ");
                string textoUbicacion = "aula " + salonCad;

                // Days '135', hours '07:00-09:00' and room 'A1' give 'los días Lun, Mié, Vie
                // 07:00-09:00 aula A1'.
                partes.Add(textoMomentoDia + textoDias + " " + horaCad + " " + textoUbicacion);
            }

            if (partes.Count == 0) return "";
            if (partes.Count == 1) return partes[0];

            string final = "";
            // Joins with commas and puts ' y ' before the last phrase: phrases A, B and C give 'A,
            // B y C'.
            for (int i = 0; i < partes.Count; i++)
            {
                if (i == 0) final += partes[i];
                else if (i == partes.Count - 1) final += " y " + partes[i];
                else final += ", " + partes[i];
            }

            return final;
        }

        // Compactar días
        public static string FormatearListaDeDias(List<int> dias, Dictionary<char, string> mapDias)
        {
            // Expects sorted day numbers, each looked up by its single digit character, so a
            // number missing from the map throws KeyNotFoundException. A contiguous run {1,2,3}
            // becomes 'Lun–Mié' with an en dash, {1,2} becomes 'Lun–Mar', and {1,2,4} falls back
            // to 'Lun, Mar, Jue'.
            if (dias.Count == 0) return "";
            if (dias.Count == 1)
                return mapDias[dias[0].ToString()[0]];

            bool rangoConsecutivo = true;
            for (int i = 1; i < dias.Count; i++)
            {
                if (dias[i] != dias[i - 1] + 1)
                {
                    rangoConsecutivo = false;
                    break;
                }
            }

            if (rangoConsecutivo)
            {
                string inicio = mapDias[dias[0].ToString()[0]];
                string fin = mapDias[dias[dias.Count - 1].ToString()[0]];
                return inicio + "–" + fin;
            }

            var resultado = new List<string>();
            foreach (int d in dias)
                resultado.Add(mapDias[d.ToString()[0]]);

            return string.Join(", ", resultado.ToArray());
        }

        // ============================================================
        // Capitalizar
        // ============================================================
        public static string CapitalizarTitulo(string texto)
        {
            // Null, empty or whitespace input is returned unchanged.
            if (string.IsNullOrWhiteSpace(texto)) return texto;

            var excepciones = new[] {
                "de","la","las","el","los","y","o","u","del","al",
                "un","una","unos","unas","para","con","en",
                "por","a"
            };

            // Lowercases with the current culture and splits on single spaces only; repeated
            // spaces leave empty entries that are skipped and rejoined, so the original spacing
            // survives.
            string[] palabras = texto.ToLower().Split(' ');

            for (int i = 0; i < palabras.Length; i++)
            {
                string p = palabras[i].Trim();
                if (p == "") continue;

                bool esExcepcion = Array.Exists(excepciones, w => w == p);
                bool esPrimera = (i == 0);

                // The first word is capitalized even when it is a connector: 'LA CASA DE LOS
                // ÁRBOLES' becomes 'La Casa de los Árboles'.
                if (!esExcepcion || esPrimera)
                    palabras[i] = p.Substring(0, 1).ToUpper() + p.Substring(1);
                else
                    palabras[i] = p;
            }

            return string.Join(" ", palabras);
        }

        // ============================================================
        // Día y mes a texto
        // ============================================================
        public static string ObtenerNombreDia(DayOfWeek d)
        {
            switch (d)
            {
                case DayOfWeek.Monday: return "lunes";
                case DayOfWeek.Tuesday: return "martes";
                case DayOfWeek.Wednesday: return "miércoles";
                case DayOfWeek.Thursday: return "jueves";
                case DayOfWeek.Friday: return "viernes";
                case DayOfWeek.Saturday: return "sábado";
                case DayOfWeek.Sunday: return "domingo";
            }
            // A value outside the seven enum members yields an empty string.
            return "";
        }

        public static string ObtenerNombreMes(int m)
        {
            switch (m)
            {
                case 1: return "enero"; case 2: return "febrero";
                case 3: return "marzo"; case 4: return "abril";
                case 5: return "mayo"; case 6: return "junio";
                case 7: return "julio"; case 8: return "agosto";
                case 9: return "septiembre"; case 10: return "octubre";
                case 11: return "noviembre"; case 12: return "diciembre";
            }
            // Months outside 1 to 12 yield an empty string.
            return "";
        }

        // ============================================================
        // Porcentajes
        // ============================================================
        public static string FormatearPorcentaje(decimal? valor)
        {
            // Zero is treated like a missing value and prints nothing; other values are rounded to
            // a whole number, so 85.6 gives '86%'.
            if (valor == null || valor == 0) return "";
            return valor.Value.ToString("0") + "%";
        }

        // ============================================================
        // Número en letra
        // ============================================================
        public static string NumeroEnLetra(int n)
        {
            switch (n)
            {
                case 0: return "CERO";
                case 1: return "UNO";
                case 2: return "DOS";
                case 3: return "TRES";
                case 4: return "CUATRO";
                case 5: return "CINCO";
                case 6: return "SEIS";
                case 7: return "SIETE";
                case 8: return "OCHO";
                case 9: return "NUEVE";
                case 10: return "DIEZ";
            }
            // Values outside 0 to 10 fall back to their digits, so 11 gives '11'.
            return n.ToString();
        }

        public static string obtenerNombreProfesorLimpio(string nombre)
        {
            if (string.IsNullOrWhiteSpace(nombre)) return "";

            // Eliminar desde el primer "(" en adelante
            int i = nombre.IndexOf('(');
            // Text from the first '(' onward is cut only when the parenthesis is not the first
            // character; 'NOMBRE  APELLIDO (Tit.)' becomes 'NOMBRE APELLIDO'.
            if (i > 0) nombre = nombre.Substring(0, i).Trim();

            // Quitar dobles espacios
            while (nombre.Contains("  "))
                nombre = nombre.Replace("  ", " ");

            return nombre.Trim();
        }

        // ============================================================
        // Cálculo TP (LP + PP)
        // ============================================================
        public static string CalcularTP(DataRow dr, DataGridViewRow fila)
        {
            decimal promParcial;
            decimal lab;

            // Decimal commas become points and are parsed with the invariant culture, so '8,5' and
            // '8.5' both give 8.5; DBNull or unparseable text leaves 0.
            decimal.TryParse(
                (dr["PromParcial"]?.ToString() ?? "")
                    .Replace(',', '.'),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out promParcial);

            decimal.TryParse(
                (dr["LaboratorioPractica"]?.ToString() ?? "")
                    .Replace(',', '.'),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out lab);

            // Si ambos son 0 se retorna vacío
            if (promParcial == 0 && lab == 0) return "";

            // Obtener ponderaciones del grid (HID ocultos)
            decimal pp;
            decimal lp;

            // Weights are percentages read from hidden grid cells; an empty cell parses to 0 and
            // drops that term.
            decimal.TryParse(
                fila.Cells["hid_PP"].Value?.ToString() ?? "0",
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out pp);

            decimal.TryParse(
                fila.Cells["hid_LP"].Value?.ToString() ?? "0",
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out lp);

            // Each weighted part is truncated, not rounded, to one decimal before summing: average
            // 8.57 at 70% gives 5.999, cut to 5.9, and lab 9 at 30% gives 2.7, for a total of 8.6.
            decimal resParcial = Math.Truncate(promParcial * (pp / 100M) * 10M) / 10M;
            decimal resLab = Math.Truncate(lab * (lp / 100M) * 10M) / 10M;

            // Pads to two integer digits with a point separator whatever the machine culture, so
            // 8.6 prints as '08.6'.
            return (resParcial + resLab).ToString("00.0", CultureInfo.InvariantCulture);
        }

        public static decimal? ToNullableDecimal(object v)
        {
            // Null, DBNull and blank text give null; other text is parsed with the current
            // culture, unlike CalcularTP, and unparseable text also gives null.
            if (v == null || v == DBNull.Value) return null;

            string s = v.ToString().Trim();
            if (string.IsNullOrEmpty(s)) return null;

            decimal d;
            if (decimal.TryParse(s, out d))
                return d;

            return null;
        }
    }
}
