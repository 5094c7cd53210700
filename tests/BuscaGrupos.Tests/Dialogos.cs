using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace BuscaGrupos.Tests
{
    /// <summary>
    /// Contesta las ventanas modales que abren los formularios (MessageBox y diálogos), desde un
    /// Timer del mismo hilo, y guarda los textos de los mensajes.
    /// </summary>
    public sealed class Dialogos : IDisposable
    {
        public readonly List<string> Mensajes = new List<string>();
        private readonly Timer _timer = new Timer { Interval = 50 };
        private readonly Func<Form, bool> _contestar;

        /// <summary>Respuesta a las preguntas Sí/No.</summary>
        public DialogResult Respuesta { get; set; }

        /// <param name="respuesta">Respuesta a las preguntas Sí/No.</param>
        /// <param name="contestar">Atiende otros diálogos; true si lo cerró.</param>
        public Dialogos(DialogResult respuesta = DialogResult.Yes, Func<Form, bool> contestar = null)
        {
            _contestar = contestar;
            Respuesta = respuesta;
            _timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        Mensajes.Add(TextoDe(f));
                        var botones = f.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                        bool pregunta = botones != null && botones.ToString().StartsWith("YesNo");
                        f.DialogResult = pregunta ? Respuesta : DialogResult.OK;
                        f.Close();
                    }
                    else if (f.Modal && _contestar != null && _contestar(f)) { }
                    else if (f is FCNumeroClases)
                    {
                        // El número de clases del grupo: 10.
                        f.Controls.Find("txtBClases", true)[0].Text = "10";
                        f.Controls.Find("btnAceptar", true).OfType<Button>().First().PerformClick();
                    }
                }
            };
            _timer.Start();
        }

        private static string TextoDe(Form f)
        {
            var campo = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return (campo?.GetValue(f) as string ?? "") + " | " + f.Text;
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
