// Stand-in for the Unity engine (UnityEngine.Shader): a named shader and the property-name ids; compiles nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Any name gives a shader here, made once and then cached, whereas Unity's Find gives null for
    /// a shader it cannot find. Global values and keywords are only stored and read back, and they
    /// change nothing that is drawn.
    /// </summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        internal Shader() { }

        /// <summary>The shader of that name (every name is known here: there are no shader files to miss).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader();
                    s.name = name;
                    s_Shaders[name] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name ?? "", out id))
                {
                    id = s_Names.Count + 1;
                    s_Ids[name ?? ""] = id;
                    s_Names.Add(name ?? "");
                }
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids) return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : null;
        }

        public bool isSupported { get { return true; } }
        public int maximumLOD { get; set; }
        /// <summary>
        /// This is always 2000, whatever the shader, whereas Unity reports the queue that its
        /// shader declares.
        /// </summary>
        public int renderQueue { get { return 2000; } }
        public static int globalMaximumLOD { get; set; }

        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { lock (s_Globals) s_Globals[nameID] = value; }
        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { lock (s_Globals) { object v; return s_Globals.TryGetValue(nameID, out v) && v is float ? (float)v : 0f; } }
        public static void SetGlobalInt(string name, int value) { SetGlobalFloat(name, value); }
        public static void SetGlobalColor(string name, Color value) { SetGlobalColor(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { lock (s_Globals) s_Globals[nameID] = value; }
        public static Color GetGlobalColor(string name) { lock (s_Globals) { object v; return s_Globals.TryGetValue(PropertyToID(name), out v) && v is Color ? (Color)v : Color.clear; } }
        public static void SetGlobalVector(string name, Vector4 value) { lock (s_Globals) s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(string name, Texture value) { lock (s_Globals) s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { lock (s_Globals) s_Globals[PropertyToID(name)] = value; }
        public static void EnableKeyword(string keyword) { lock (s_GlobalKeywords) s_GlobalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_GlobalKeywords) s_GlobalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (s_GlobalKeywords) return s_GlobalKeywords.Contains(keyword); }
        public static void WarmupAllShaders() { }
    }
}
