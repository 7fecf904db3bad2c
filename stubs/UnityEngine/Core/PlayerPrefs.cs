// Plain stand-in for the Unity engine: PlayerPrefs kept in a text file (GAME_PLAYERPREFS, or LocalApplicationData/Game/PlayerPrefs.txt), written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, (char type, string value)> s_Values;
        static string s_Path;

        internal static string FilePath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_PLAYERPREFS");
                if (!string.IsNullOrEmpty(env))
                {
                    return env;
                }
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game", "PlayerPrefs.txt");
            }
        }

        /// <summary>
        /// The path is read again on every access, and the values are reloaded from disk whenever
        /// GAME_PLAYERPREFS points somewhere new, unlike Unity, whose storage place stays fixed for
        /// the product.
        /// </summary>
        static Dictionary<string, (char type, string value)> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_Path != path)
                {
                    s_Path = path;
                    s_Values = Load(path);
                }
                return s_Values;
            }
        }

        static Dictionary<string, (char type, string value)> Load(string path)
        {
            var values = new Dictionary<string, (char type, string value)>();
            if (!File.Exists(path))
            {
                return values;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 3 && parts[0].Length == 1)
                {
                    values[Unescape(parts[1])] = (parts[0][0], Unescape(parts[2]));
                }
            }
            return values;
        }

        static void Write()
        {
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, (char type, string value)> pair in Values)
            {
                sb.Append(pair.Value.type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value.value)).Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(s_Path));
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(s_Path, sb.ToString());
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        static void Set(string key, char type, string value)
        {
            Values[key] = (type, value);
            Write();
        }

        public static void SetInt(string key, int value)
        {
            Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static void SetString(string key, string value)
        {
            Set(key, 's', value ?? "");
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            if (Values.TryGetValue(key, out (char type, string value) e) && e.type == 'i'
                && int.TryParse(e.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
            {
                return v;
            }
            return defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            if (Values.TryGetValue(key, out (char type, string value) e) && e.type == 'f'
                && float.TryParse(e.value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                return v;
            }
            return defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            if (Values.TryGetValue(key, out (char type, string value) e) && e.type == 's')
            {
                return e.value;
            }
            return defaultValue;
        }

        internal static void Reset()
        {
            s_Values = null;
            s_Path = null;
        }
    }
}
