/*
 * Loads a settings file as raw lines and reads typed values from the block of lines before the
 * first blank line. Changes replace lines in that block or insert new ones into it. Get, GetInt
 * and GetDouble parse on demand from the held lines. Set only edits the list in memory, and
 * nothing reaches disk until Save writes the whole list out through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ElnoTra
{
    // Keeps every line of a .cfg exactly as it was. Changed entries are rewritten
    // in place (tab separated) and every other line stays untouched.
    //
    // Read and written in Latin-1 so every byte survives unchanged.
    internal sealed class ConfigFile
    {
        private static readonly Encoding Raw = Encoding.GetEncoding(28591);
        private static readonly char[] Spaces = { ' ', '\t' };
        private readonly string _path;
        /// <summary>
        /// The file's lines in their original order; Set changes this list and Save writes it back,
        /// so edits are lost unless Save is called.
        /// </summary>
        private readonly List<string> _lines = new List<string>();

        // True when the file already existed.
        public bool Existed { get; }

        /// <summary>
        /// When the file is missing the list starts empty, so Get returns null and the first Set
        /// inserts at index 0.
        /// </summary>
        public ConfigFile(string path)
        {
            _path = path;
            Existed = File.Exists(path);
            if (Existed)
                _lines.AddRange(File.ReadAllLines(path, Raw));
        }

        /// <summary>
        /// First space- or tab-separated token, or null for a blank line; for example "
        /// Speed\t\t5" gives "Speed".
        /// </summary>
        private static string KeyOf(string line)
        {
            string[] p = line.Split(Spaces, StringSplitOptions.RemoveEmptyEntries);
            return p.Length > 0 ? p[0] : null;
        }

        /// <summary>
        /// The settings block ends at the first empty or whitespace-only line; Get and Set never
        /// look past it. With no such line the whole file counts.
        /// </summary>
        private int EndOfSettings()
        {
            int blank = _lines.FindIndex(l => string.IsNullOrWhiteSpace(l));
            return blank >= 0 ? blank : _lines.Count;
        }

        public string Get(string key)
        {
            string value = null;
            // Only tokens 0 and 1 are used, so a value containing a space is cut at that space,
            // and a key with no value is skipped.
            foreach (string line in _lines.Take(EndOfSettings()))
            {
                string[] p = line.Split(Spaces, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length >= 2 && string.Equals(p[0], key, StringComparison.OrdinalIgnoreCase))
                    value = p[1]; // a repeated key: the last one wins
            }
            return value;
        }

        /// <summary>
        /// Returns fallback when the key is missing, has no value or does not parse; invariant
        /// culture keeps parsing the same on any locale.
        /// </summary>
        public int GetInt(string key, int fallback)
        {
            int v;
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }

        public double GetDouble(string key, double fallback)
        {
            double v;
            return double.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }

        // Key and value are separated by two tabs.
        public void Set(string key, string value)
        {
            // Every matching line in the block is replaced, not only the first. A new key goes
            // just before the first blank line, so it stays inside the block: [a 1, b 2, "",
            // notes] with Set("c","3") becomes [a 1, b 2, c\t\t3, "", notes].
            string line = key + "\t\t" + value;
            int end = EndOfSettings();
            bool replaced = false;
            for (int i = 0; i < end; i++)
                if (string.Equals(KeyOf(_lines[i]), key, StringComparison.OrdinalIgnoreCase))
                {
                    _lines[i] = line;
                    replaced = true;
                }

            if (!replaced)
                _lines.Insert(end, line);
        }

        public void Set(string key, int value)
        {
            // Invariant culture so GetInt and GetDouble read the text back the same way.
            Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Set(string key, double value, string format)
        {
            Set(key, value.ToString(format, CultureInfo.InvariantCulture));
        }

        public void Save()
        {
            // The full content goes to a sibling .tmp file first and is then swapped in with
            // File.Replace, or moved into place when no file exists yet, so the target is only
            // touched after the write completes.
            string tmp = _path + ".tmp";
            File.WriteAllLines(tmp, _lines, Raw);
            if (File.Exists(_path))
                File.Replace(tmp, _path, null);
            else
                File.Move(tmp, _path);
        }
    }
}
