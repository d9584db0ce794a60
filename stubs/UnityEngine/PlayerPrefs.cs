// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): int/float/string settings kept in playerprefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public class PlayerPrefs
    {
        const string FileName = "playerprefs.json";
        /// <summary>
        /// Every read and write takes this lock, so this stub can be called from any thread, unlike
        /// Unity, where PlayerPrefs may only be used from the main thread.
        /// </summary>
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        /// Forgets the in-memory values; the next use reads the file again.
        internal static void Unload()
        {
            lock (s_Lock) s_Values = null;
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                var values = new Dictionary<string, object>();
                var path = FilePath;
                if (File.Exists(path))
                {
                    try
                    {
                        var root = JObject.Parse(File.ReadAllText(path));
                        foreach (var p in root.Properties())
                        {
                            var entry = p.Value as JObject;
                            if (entry == null) continue;
                            var kind = (string)entry["type"];
                            var v = entry["value"];
                            if (kind == "int") values[p.Name] = (int)v;
                            else if (kind == "float") values[p.Name] = (float)v;
                            else values[p.Name] = (string)v ?? "";
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                    }
                }
                s_Values = values;
                return values;
            }
        }

        public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = value; }
        public static void SetFloat(string key, float value) { lock (s_Lock) Values[key] = value; }
        public static void SetString(string key, string value) { lock (s_Lock) Values[key] = value ?? ""; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        }

        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) Values.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Values.Clear(); }

        /// Writes every value to the file.
        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                var root = new JObject();
                foreach (var kv in s_Values)
                {
                    string kind = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                    root[kv.Key] = new JObject { { "type", kind }, { "value", JToken.FromObject(kv.Value) } };
                }
                var path = FilePath;
                var tmp = path + ".tmp";
                File.WriteAllText(tmp, root.ToString(Formatting.Indented));
                if (File.Exists(path)) File.Delete(path);
                File.Move(tmp, path);
            }
        }
    }
}
