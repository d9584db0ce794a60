// Stand-in for the Unity engine (UnityEngine.Material): a shader plus the property values set on it; renders nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        // Property values by id, and keywords, kept in lists so a copied material keeps them.
        PropertyValues m_Values = new PropertyValues();
        List<string> m_Keywords = new List<string>();
        Shader m_Shader;
        int m_RenderQueue = -1;

        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            if (ReferenceEquals(source, null)) return;
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        internal Material() : this(Shader.Find("Sprites/Default")) { }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public int renderQueue { get { return m_RenderQueue < 0 && m_Shader != null ? m_Shader.renderQueue : m_RenderQueue; } set { m_RenderQueue = value; } }
        /// <summary>
        /// Always 1 here, whatever the shader; Unity reports the number of passes in the material's
        /// shader.
        /// </summary>
        public int passCount { get { return 1; } }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set { m_Keywords = new List<string>((value ?? new string[0]).Distinct()); }
        }

        T Get<T>(int id, T fallback)
        {
            object v;
            return m_Values.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        /// <summary>True for properties set on this material and the standard color / main texture.</summary>
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// Answers only from values already set on this material plus the fixed _Color and _MainTex
        /// ids, so a property the shader declares but nobody set reads false and a set one the
        /// shader lacks reads true; Unity asks the shader instead.
        /// </summary>
        public bool HasProperty(int nameID) { return m_Values.ContainsKey(nameID) || nameID == s_Color || nameID == s_MainTex; }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID)
        {
            object v;
            if (!m_Values.TryGetValue(nameID, out v)) return 0f;
            if (v is float) return (float)v;
            if (v is int) return (int)v;
            return 0f;
        }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, nameID == s_Color ? Color.white : new Color(0f, 0f, 0f, 0f)); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID)
        {
            object v;
            if (m_Values.TryGetValue(nameID, out v))
            {
                if (v is Vector4) return (Vector4)v;
                if (v is Color) return (Color)v;
            }
            return Vector4.zero;
        }

        public void SetMatrix(string name, Matrix4x4 value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Values[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get(Shader.PropertyToID(name), Matrix4x4.identity); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

        public void SetTextureOffset(string name, Vector2 value) { m_Values[Shader.PropertyToID(name + "_ST.offset")] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { m_Values[Shader.PropertyToID(name + "_ST.scale")] = value; }
        public Vector2 GetTextureScale(string name) { return Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one); }

        public void SetFloatArray(string name, float[] values) { m_Values[Shader.PropertyToID(name)] = values == null ? null : (float[])values.Clone(); }
        public void SetColorArray(string name, Color[] values) { m_Values[Shader.PropertyToID(name)] = values == null ? null : (Color[])values.Clone(); }
        public void SetVectorArray(string name, Vector4[] values) { m_Values[Shader.PropertyToID(name)] = values == null ? null : (Vector4[])values.Clone(); }

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public void SetOverrideTag(string tag, string val) { m_Values[Shader.PropertyToID("tag:" + tag)] = val; }
        public string GetTag(string tag, bool searchFallbacks) { return GetTag(tag, searchFallbacks, ""); }
        /// <summary>
        /// Reads only values stored through SetOverrideTag and ignores searchFallbacks; Unity also
        /// reads the tags declared by the shader and, when asked, its fallbacks, so a tag that only
        /// the shader declares gives defaultValue here.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) { return Get(Shader.PropertyToID("tag:" + tag), defaultValue); }

        /// <summary>
        /// Does nothing and always returns true; in Unity it activates the given pass for the next
        /// draw and can return false.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (ReferenceEquals(mat, null)) return;
            m_Values = new PropertyValues(mat.m_Values);
            m_Keywords = new List<string>(mat.m_Keywords);
        }

        public void Lerp(Material start, Material end, float t)
        {
            foreach (var pair in start.m_Values.Pairs())
            {
                object other;
                if (!end.m_Values.TryGetValue(pair.Key, out other)) continue;
                if (pair.Value is float && other is float) m_Values[pair.Key] = Mathf.Lerp((float)pair.Value, (float)other, t);
                else if (pair.Value is Color && other is Color) m_Values[pair.Key] = Color.Lerp((Color)pair.Value, (Color)other, t);
                else if (pair.Value is Vector4 && other is Vector4) m_Values[pair.Key] = Vector4.Lerp((Vector4)pair.Value, (Vector4)other, t);
            }
        }
    }

    /// <summary>Property values by id, kept as two lists.</summary>
    [System.Serializable]
    internal sealed class PropertyValues
    {
        List<int> m_Ids = new List<int>();
        List<object> m_Objects = new List<object>();

        public PropertyValues() { }
        public PropertyValues(PropertyValues other) { m_Ids = new List<int>(other.m_Ids); m_Objects = new List<object>(other.m_Objects); }

        public object this[int id]
        {
            set
            {
                int i = m_Ids.IndexOf(id);
                if (i < 0) { m_Ids.Add(id); m_Objects.Add(value); }
                else m_Objects[i] = value;
            }
        }

        public bool TryGetValue(int id, out object value)
        {
            int i = m_Ids.IndexOf(id);
            value = i < 0 ? null : m_Objects[i];
            return i >= 0;
        }

        public bool ContainsKey(int id) { return m_Ids.Contains(id); }

        public IEnumerable<KeyValuePair<int, object>> Pairs()
        {
            for (int i = 0; i < m_Ids.Count; i++) yield return new KeyValuePair<int, object>(m_Ids[i], m_Objects[i]);
        }
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }
}
