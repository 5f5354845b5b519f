using System.IO;

namespace gunmod
{
    /// <summary>
    /// Reads one value from an INI file made of [section] headers and key=value lines.
    /// </summary>
    static class INIHelper
    {
        /// <summary>
        /// Returns the value of key in section, or def when the file, the section or the key is
        /// absent. The path may come in Windows form, with backslashes.
        /// </summary>
        public static string Read(string section, string key, string def, string filePath)
        {
            filePath = Path.GetFullPath(filePath.Replace('\\', Path.DirectorySeparatorChar));
            if (!File.Exists(filePath))
            {
                return def;
            }
            string current = null;
            foreach (string raw in File.ReadAllLines(filePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (current == section)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq).Trim() == key)
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return def;
        }
    }
}
