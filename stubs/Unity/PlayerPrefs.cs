// Stand-in for Unity's PlayerPrefs: the values are written on Save to a file directly in
// Application.persistentDataPath and read back from it on a later start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, string> s_values;
        private static string s_loadedFrom;

        private static Dictionary<string, string> values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, FileName);
                if (s_values == null || s_loadedFrom != path)
                {
                    s_values = new Dictionary<string, string>();
                    s_loadedFrom = path;
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                s_values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                            }
                        }
                    }
                }
                return s_values;
            }
        }

        /// <summary>Drops what is in memory, so the next read comes from the file as on a new start.</summary>
        internal static void forget()
        {
            s_values = null;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int result;
            // Parses whatever string is stored, so after SetString("k", "5") this returns 5. Unity
            // keeps a type per key and returns defaultValue for a key that holds a string.
            return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        /// <summary>
        /// Only this call writes the file. Unity also writes the values out by itself when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> item in values)
            {
                sb.Append(Uri.EscapeDataString(item.Key)).Append('\t').Append(Uri.EscapeDataString(item.Value)).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(s_loadedFrom, sb.ToString());
        }
    }
}
