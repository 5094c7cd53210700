/*
 * Builds the one fixed scenario that all the test classes share. Crear calls Bd.Limpiar and then
 * passes Bd.Insertar the rows for one subject, group, teacher, schedule, evaluation weights and
 * three students with their partial grades. Kardex then adds one final-grade record per call on
 * top of that. Png makes the small images used for the faculty logo and the student photos.
 * FormOrdinario and FormExtraTitulo build forms from the same constants, and Campo and Llamar
 * reach a form's private fields and methods by reflection. Crear has to run first, because Kardex
 * and the forms reuse the keys it loads.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace BuscaGrupos.Tests
{
    /// <summary>Un grupo de prueba: materia 1234, grupo 001 del ciclo 2024-2025 S1, tres alumnos.</summary>
    public static class Escenario
    {
        /// <summary>
        /// These keys are repeated in every row Crear and Kardex build and in both form builders,
        /// and test assertions compare against them, so they must stay consistent.
        /// </summary>
        public const string Ciclo = "2024-2025", Periodo = "S1", Grupo = "001", Carrera = "IC";
        public const int Materia = 1234, Plan = 2010, Rpe = 5001;
        /// <summary>
        /// The position in this array also picks each student's name, photo color, partial grade
        /// and payment status in Crear.
        /// </summary>
        public static readonly int[] Alumnos = { 100001, 100002, 100003 };

        /// <summary>Una imagen de un color con tabla de colores: todas tienen los mismos índices de pixel.</summary>
        public static byte[] Png(Color color)
        {
            // A new indexed bitmap starts with every pixel at palette index 0, so the color given
            // below is the only thing that differs between images.
            using (var bmp = new Bitmap(30, 40, PixelFormat.Format8bppIndexed))
            using (var ms = new MemoryStream())
            {
                // Bitmap.Palette returns a copy, so the edited palette has to be assigned back or
                // the bitmap keeps its old color.
                ColorPalette paleta = bmp.Palette;
                paleta.Entries[0] = color;
                bmp.Palette = paleta;
                bmp.Save(ms, ImageFormat.Png);
                // ToArray returns the whole buffer no matter where the stream position is after
                // Save.
                return ms.ToArray();
            }
        }

        /// <summary>Crea el grupo con sus alumnos y las calificaciones de los tres parciales.</summary>
        public static void Crear(int numeroParciales = 3, decimal pp = 40, decimal eo = 60, decimal lp = 0, bool tp = false, bool literales = true, decimal pf = 0)
        {
            Bd.Limpiar();
            // The logo is also a Png, and the photo-sheet test counts it as the seventh image.
            Bd.Insertar("Facultad", new { clave_facultad = 1, nombre_facultad = "FACULTAD DE INGENIERÍA", Logotipo = Png(Color.SteelBlue) });
            Bd.Insertar("Materias", new { clave_materia = Materia, nombre_materia = "CÁLCULO I" });
            Bd.Insertar("Profesores", new { rpe_profesor = Rpe, nombre = "JUAN PÉREZ LÓPEZ", abreviatura = "ING." });
            Bd.Insertar("Aulas", new { salon = "A1", capacidad = 40 });
            // The values of dias, horario and salon make up the schedule text used in forms and
            // reports; capacities 30 and 35 are the starting values that the capacity test
            // replaces with 25 and 38.
            Bd.Insertar("ProfesoresMateriasHorario", new
            {
                clave_ciclo_escolar = Ciclo, periodo = Periodo, clave_materia = Materia, clave_grupo = Grupo, rpe_profesor = Rpe,
                clave_plan_estudios = Plan, clave_carrera = Carrera, nivel = 1, clave_grado = "1", clave_habitat = "ING",
                dias = "135", horario = "07:00-08:00", salon = "A1", capacidad_intermedia = 30, capacidad = 35,
            });
            // numero_parciales and acepta_literales come from the parameters, so a test can vary
            // them; numero_examenes is always 3.
            Bd.Insertar("MateriasxPlanEstudio", new
            {
                clave_materia = Materia, clave_plan_estudios = Plan, clave_carrera = Carrera, clave_tipo = 1, modular = false,
                numero_parciales = numeroParciales, acepta_literales = literales, numero_examenes = 3,
            });
            // Adds one weighting row per partial, each with weight 0 and automatica true; when
            // numeroParciales is 0, no rows are added.
            for (int p = 1; p <= numeroParciales; p++)
                Bd.Insertar("MateriasPonderaciones", new { clave_materia = Materia, clave_carrera = Carrera, clave_plan_estudios = Plan, numero_parcial = p, ponderacion = 0m, automatica = true });
            // pp and eo set the weights of the partial average and the ordinary exam; the defaults
            // of 40 and 60 give the 40% and 60% in the ordinary list and the 40 in hid_PP.
            // requiere_laboratorio is true only when lp is above 0.
            Bd.Insertar("TiposEvaluacionOrdinario", new
            {
                clave_evaluacion_ordinario = 1,
                Porcentaje_examenordinario_en_calificacion_final_ordinaria = eo,
                Porcentaje_promedioparciales_en_calificacion_final_ordinaria = pp,
                Porcentaje_Laboratorio_practica_en_calificacion_final_ordinaria = lp,
                Porcentaje_proyecto_final_en_calificacion_final_ordinaria = pf,
                utiliza_promedio_parcial = true, clave_maestra = 0, requiere_laboratorio = lp > 0,
                captura_manual_promedio_parcial = false, requiere_eo_aprobado = false, requiere_promedio_tp = tp,
            });
            Bd.Insertar("MateriasDetalleEvaluacionOrdinario", new { clave_materia = Materia, clave_plan_estudios = Plan, clave_evaluacion_ordinario = 1 });
            // Three calendar rows with fixed codes, each open from ten days before today until ten
            // days after, so the process is current on whatever day the tests run.
            foreach (int tipo in new[] { 27, 28, 29 })
                Bd.Insertar("CalendarioProcesos", new { id_proceso = 11, id_tipo_proceso = tipo, clave_ciclo_escolar = Ciclo, periodo = Periodo, fecha_inicial = DateTime.Today.AddDays(-10), fecha_final = DateTime.Today.AddDays(10) });

            // Each entry is ordered apellido paterno, apellido materno, nombre, which reports
            // print as "ALVAREZ BETA ANA".
            string[][] nombres = { new[] { "ALVAREZ", "BETA", "ANA" }, new[] { "BRAVO", "CASAS", "BERTA" }, new[] { "CRUZ", "DIAZ", "CARLOS" } };
            Color[] colores = { Color.Red, Color.Green, Color.Blue };
            for (int i = 0; i < Alumnos.Length; i++)
            {
                int cu = Alumnos[i];
                Bd.Insertar("Alumnos", new { clave_unica = cu, apellido_paterno = nombres[i][0], apellido_materno = nombres[i][1], nombre = nombres[i][2], email = "a" + cu + "@correo.mx", email_jalvivio = "a" + cu + "@alumnos.mx", tipo_ingreso = 1, fotografia = Png(colores[i]) });
                Bd.Insertar("AlumnosCarreras", new { clave_unica = cu, clave_carrera = Carrera, clave_plan_estudios = Plan, generacion = 2024, activo = true });
                Bd.Insertar("AlumnosInscripciones", new { clave_unica = cu, clave_ciclo_escolar = Ciclo, periodo = Periodo, clave_materia = Materia, clave_grupo = Grupo, cve_plan_estudios = Plan, cve_carrera = Carrera, num_oportunidad = 1, id_tipo_modalidad = 1, activo = 1, generacion = 2024 });
                // El tercer alumno debe la inscripción.
                Bd.Insertar("AlumnosPagos", new { clave_unica = cu, ciclo_escolar = Ciclo, clave_pago = 2, pagos_al_corriente = i < 2, prorroga_pago = false });
                // The grade is 9 - 2*i, so i=0 gives "9.0", i=1 gives "7.0" and i=2 gives "5.0".
                // The first two students' rows go to AlumnosParciales; the third student, whose
                // payments are not current, gets his rows in AlumnosParciales_PagosPendientes, and
                // that is why the partial list prints no grade for him.
                for (int p = 1; p <= numeroParciales; p++)
                    Bd.Insertar(i < 2 ? "AlumnosParciales" : "AlumnosParciales_PagosPendientes", new
                    {
                        clave_unica = cu, clave_ciclo_escolar = Ciclo, periodo = Periodo, clave_grupo = Grupo, clave_materia = Materia,
                        cve_plan_estudios = Plan, clave_tipo_examen = 8, numero_parcial = p, calificacion = (9 - 2 * i).ToString("0.0"),
                        numero_faltas = 1, numero_clases = 10, cve_carrera = Carrera, generacion = 2024, id_modalidad_sd = 1,
                    });
            }
        }

        /// <summary>Un registro de kárdex del alumno en la materia del escenario.</summary>
        public static void Kardex(int cu, int tipo, string calificacion, int modalidad, string estado, string acta = null, string tabla = "Kardex", DateTime? fecha = null)
        {
            // When fecha is null the fixed default date is used, and the ordinary acta test
            // expects that date. A null acta leaves numero_acta empty, which the acta-number test
            // reads back as DBNull. tabla lets a caller send the same columns to another table.
            Bd.Insertar(tabla, new
            {
                clave_unica = cu, clave_materia = Materia, clave_grupo = Grupo, cve_plan_estudios = Plan, cve_carrera = Carrera,
                periodo = Periodo, clave_ciclo_escolar = Ciclo, numero_acta = acta, fecha_acta = fecha ?? new DateTime(2024, 12, 9),
                estado_materia = estado, numero_oportunidad = 1, id_modalidad_sd = modalidad, clave_tipo_examen = tipo,
                calificacion = calificacion, rpe_profesor = Rpe,
            });
        }

        /// <summary>
        /// Materia and Rpe are passed as strings, and the last text joins the dias, horario and
        /// salon values loaded in Crear.
        /// </summary>
        public static FCCalifOrdinarios FormOrdinario() =>
            new FCCalifOrdinarios(Bd.Cadena, Materia.ToString(), Grupo, Ciclo, Periodo, Rpe.ToString(), 1, Plan, Carrera, "1", 3,
                                  "CÁLCULO I", "JUAN PÉREZ LÓPEZ", "135 07:00-08:00 A1");

        /// <summary>
        /// Takes the same arguments as FormOrdinario plus the exam tipo.
        /// </summary>
        public static FCExtraTitulo FormExtraTitulo(int tipo) =>
            new FCExtraTitulo(Bd.Cadena, Materia.ToString(), Grupo, Ciclo, Periodo, Rpe.ToString(), 1, Plan, Carrera, "1", 3,
                              "CÁLCULO I", "JUAN PÉREZ LÓPEZ", "135 07:00-08:00 A1", tipo);

        /// <summary>
        /// GetField returns null when no field has that name, so a wrong name throws
        /// NullReferenceException here; a field of another type throws InvalidCastException.
        /// </summary>
        public static T Campo<T>(object o, string nombre) =>
            (T)o.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);

        /// <summary>
        /// Methods are matched only by name and argument count, not by parameter types, so among
        /// overloads with the same arity the first one reflection returns is invoked; if none
        /// matches, First throws InvalidOperationException.
        /// </summary>
        public static object Llamar(object o, string metodo, params object[] args) =>
            o.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
             .First(m => m.Name == metodo && m.GetParameters().Length == args.Length).Invoke(o, args);
    }
}
