using System;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;

namespace BuscaGrupos.ReportesPDF.Renderers
{
    /// <summary>
    /// Cache de imágenes para optimizar rendimiento
    /// </summary>
    public static class ImagenCache
    {
        /// <summary>
        /// Static fields: each logo is built once per process and shared by every report.
        /// </summary>
        private static XImage _logoJalvivio;
        private static XImage _logoFacultad;

        /// <summary>
        /// Obtiene el logo institucional (cached)
        /// </summary>
        public static XImage LogoJalvivio
        {
            // The lazy check is not synchronized, so parallel first calls may each build an image.
            get
            {
                if (_logoJalvivio == null)
                {
                    var img = Properties.Resources.jalvivio;
                    _logoJalvivio = FromGdiPlusImage(img);
                }
                return _logoJalvivio;
            }
        }

        /// <summary>
        /// Obtiene el logo de la facultad (cached)
        /// </summary>
        public static XImage ObtenerLogoFacultad(System.Data.DataRow drLogo)
        {
            // Once the faculty logo has been cached, later calls return it and ignore drLogo, even
            // if a different row is passed.
            if (_logoFacultad != null) return _logoFacultad;

            if (drLogo == null || drLogo["Logotipo"] == DBNull.Value)
                return null;

            byte[] data = drLogo["Logotipo"] as byte[];
            // A null, DBNull or empty value leaves nothing cached, so a later call with valid data
            // can still load the logo.
            if (data == null || data.Length == 0) return null;

            var img = ByteArrayToImage(data);
            _logoFacultad = FromGdiPlusImage(img);
            return _logoFacultad;
        }

        // PDFsharp 6 no convierte imágenes de GDI+: se pasan como PNG.
        private static XImage FromGdiPlusImage(Image img)
        {
            var ms = new MemoryStream();
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            return XImage.FromStream(ms);
        }

        private static Image ByteArrayToImage(byte[] bytes)
        {
            // GDI+ needs the stream to stay open for the image's lifetime, so it is not closed
            // here.
            var ms = new MemoryStream(bytes);
            return Image.FromStream(ms);
        }
    }
}
