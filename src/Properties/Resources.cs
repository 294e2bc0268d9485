/*
 * Each property draws a new 1300 by 700 bitmap cleared to white, so every read allocates a
 * separate image, which the caller then holds.
 */
using System.Drawing;

namespace utilUIDotNet.Properties
{
    /// <summary>
    /// The splash pictures. The art is not here: each is a blank placeholder of the splash's size.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Blank()
        {
            Bitmap bitmap = new Bitmap(1300, 700);
            // Only the Graphics is disposed here; the bitmap is returned to the caller still live.
            using (Graphics graphics = Graphics.FromImage(bitmap))
                graphics.Clear(Color.White);
            return bitmap;
        }

        internal static Bitmap ELITECAD_main_ar_de => Blank();
        internal static Bitmap ELITECAD_main_ar_en => Blank();
        internal static Bitmap ELITECAD_main_me_de => Blank();
        internal static Bitmap ELITECAD_main_me_en => Blank();
        internal static Bitmap ELITECAD_main_b2c => Blank();
        internal static Bitmap ELITECAD_main_geo => Blank();
        internal static Bitmap ELITECAD_main_halloween => Blank();
        internal static Bitmap ELITECAD_proviewer => Blank();
        internal static Bitmap ELITECAD_freeviewer => Blank();
        internal static Bitmap ELITECAD_styleviewer => Blank();
        internal static Bitmap ELITECAD_bimviewer => Blank();
    }
}
