// Stand-in for CutilDotNet.Helper, the host library's string, graphics and file helpers.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CutilDotNet.Helper
{
    public static class StringHelper
    {
        /// <summary>The value with scale decimals, right-aligned to at least width characters.</summary>
        public static string FloatToString(float value, int width, int scale)
        {
            return value.ToString("F" + Math.Max(0, scale), CultureInfo.CurrentCulture).PadLeft(width);
        }

        /// <summary>Parses in the current culture, then invariantly; false for text that is no number.</summary>
        public static bool StringToFloat(string text, out float value)
        {
            text = text?.Trim();
            return float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value)
                || float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static bool StringToDateTime(string text, out DateTime value)
        {
            text = text?.Trim();
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }
    }

    public static class GraphicHelper
    {
        public static int DisplayTextWidth(Graphics graphics, string text, Font font)
        {
            return (int)Math.Ceiling(graphics.MeasureString(text, font).Width);
        }

        public static int DisplayTextHeight(Graphics graphics, string text, Font font)
        {
            return (int)Math.Ceiling(graphics.MeasureString(text, font).Height);
        }

        public static int DisplayTextWidth(string text, Font font, int maxWidth, StringFormat format)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
                return (int)Math.Ceiling(graphics.MeasureString(text, font, maxWidth, format).Width);
        }
    }

    public static class FileHelper
    {
        /// <summary>Starts the program registered for a file or link: xdg-open, the desktop's opener.</summary>
        public static Process StartProcess(string fileName)
        {
            return Process.Start(new ProcessStartInfo("xdg-open", "\"" + fileName.Replace("\"", "\\\"") + "\"") { UseShellExecute = false });
        }
    }
}
