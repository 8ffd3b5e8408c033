using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Registrierkassa
{
    public class BitmapToString
    {
        /// <summary>
        /// Speichert das Bild als PNG in "qrcode.png" im Arbeitsverzeichnis und gibt das PNG als Base64 zurück.
        /// </summary>
        public static string ConvertToString(Bitmap bitmap)
        {
            bitmap.Save("qrcode.png", ImageFormat.Png);
            return Convert.ToBase64String(File.ReadAllBytes("qrcode.png"));
        }
    }
}
