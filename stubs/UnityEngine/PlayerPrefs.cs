// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): kept in a file, one "key<TAB>type<TAB>value"
// line each; the file is named by STUB_PLAYERPREFS (default playerprefs.txt in the working folder),
// read at the first access and written by Save and at quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        internal static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("STUB_PLAYERPREFS") ?? "playerprefs.txt"; }
        }

        private static Dictionary<string, object> values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string[] entry in File.ReadAllLines(FilePath).Select(l => l.Split('\t', 3)).Where(e => e.Length == 3))
                        {
                            _values[entry[0]] = entry[1] == "int" ? int.Parse(entry[2], CultureInfo.InvariantCulture)
                                : entry[1] == "float" ? float.Parse(entry[2], CultureInfo.InvariantCulture) : (object)entry[2];
                        }
                    }
                }
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value ?? "";
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t"
                + (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t"
                + Convert.ToString(p.Value, CultureInfo.InvariantCulture).Replace('\n', ' ')));
        }

        /// <summary>
        /// Saves and forgets the values, so that the next start reads the file again.
        /// </summary>
        internal static void Close()
        {
            if (_values != null) Save();
            _values = null;
        }
    }
}
