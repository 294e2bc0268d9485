/*
 * Keeps one category's settings while holding every section of config.val. The constructor reads
 * the whole file into nested dictionaries. The Get methods parse comma-separated invariant-culture
 * integers from this category. The Chg methods overwrite a key and mark the instance changed.
 * Dispose then rewrites the whole file from what this instance read plus its own changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace utilUIDotNet.Config
{
    /// <summary>
    /// The settings of one category (a form's Name) in config.val, in the user's application-data
    /// folder: one "[category]" line, then "key=value" lines. The Get methods return 0 when the key
    /// was found and leave the value as it is otherwise; changes are written on Dispose.
    /// </summary>
    public class UtConfig : IDisposable
    {
        public static readonly string FileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "utilUIDotNet", "config.val");

        private readonly string category;
        /// <summary>
        /// All sections are kept, not only this category, so Dispose can write the others back
        /// unchanged.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> categories;
        private bool changed;

        public UtConfig(string category)
        {
            this.category = category;
            categories = Read();
            // Adding an empty section here lets GetNumbers and Change index the category without a
            // KeyNotFoundException.
            if (!categories.ContainsKey(category))
                categories[category] = new Dictionary<string, string>();
        }

        private static Dictionary<string, Dictionary<string, string>> Read()
        {
            var result = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> current = null;
            // A missing file yields no sections, so every Get reports "not found".
            if (!File.Exists(FileName))
                return result;
            foreach (string line in File.ReadAllLines(FileName))
            {
                // A repeated header starts a fresh section that replaces the earlier one. Lines
                // before any header, and lines with no '=' after the first character, are skipped.
                // The key runs up to the first '=' and the value is the rest, so "Location=10,20"
                // gives key Location and value "10,20". A repeated key keeps its last value.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    result[line.Substring(1, line.Length - 2)] = current = new Dictionary<string, string>();
                else if (current != null && line.IndexOf('=') > 0)
                    current[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the key is missing, the number of parts differs from count, or any
        /// part is not an integer. "10,20" with count 2 gives [10, 20]; "10" with count 2 gives
        /// null.
        /// </summary>
        private int[] GetNumbers(string key, int count)
        {
            if (!categories[category].TryGetValue(key, out string text))
                return null;
            string[] parts = text.Split(',');
            int[] numbers = new int[count];
            if (parts.Length != count)
                return null;
            for (int i = 0; i < count; i++)
                if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i]))
                    return null;
            return numbers;
        }

        private void Change(string key, params int[] numbers)
        {
            // Point(-5, 30) is stored as "-5,30", which is the same format GetNumbers parses.
            categories[category][key] = string.Join(",", numbers.Select(n => n.ToString(CultureInfo.InvariantCulture)));
            changed = true;
        }

        public int GetInt(string key, ref int value)
        {
            int[] n = GetNumbers(key, 1);
            if (n == null) return 1;
            value = n[0];
            return 0;
        }

        /// <summary>
        /// Any nonzero number reads as true, so "2" gives true.
        /// </summary>
        public int GetBool(string key, ref bool value)
        {
            int number = 0;
            if (GetInt(key, ref number) != 0) return 1;
            value = number != 0;
            return 0;
        }

        public int GetPoint(string key, ref Point value)
        {
            int[] n = GetNumbers(key, 2);
            if (n == null) return 1;
            value = new Point(n[0], n[1]);
            return 0;
        }

        public int GetSize(string key, ref Size value)
        {
            int[] n = GetNumbers(key, 2);
            if (n == null) return 1;
            value = new Size(n[0], n[1]);
            return 0;
        }

        public void ChgInt(string key, int value) => Change(key, value);

        public void ChgPoint(string key, Point value) => Change(key, value.X, value.Y);

        public void ChgSize(string key, Size value) => Change(key, value.Width, value.Height);

        /// <summary>
        /// Writes nothing unless a Chg method ran. Resetting changed stops a second Dispose from
        /// writing the file again.
        /// </summary>
        public void Dispose()
        {
            if (!changed)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            var lines = new List<string>();
            foreach (var section in categories)
            {
                lines.Add("[" + section.Key + "]");
                lines.AddRange(section.Value.Select(entry => entry.Key + "=" + entry.Value));
            }
            File.WriteAllLines(FileName, lines);
            changed = false;
        }
    }
}
