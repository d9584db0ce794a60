// Stand-in for the Unity engine (UnityEngine.Renderer and its plain kinds): keeps the draw settings and materials; draws nothing.
using System;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteSortPoint { Center = 0, Pivot = 1 }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_SharedMaterials = new Material[0];
        bool m_MaterialsInstanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// This tests only the enabled flag and whether the object is active, unlike Unity, where
        /// isVisible is true only while some camera actually renders the object.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }
        public int rendererPriority { get; set; }
        public uint renderingLayerMask { get; set; }
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; }
        public int lightmapIndex { get; set; }

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set
            {
                var arr = m_SharedMaterials.Length == 0 ? new Material[1] : (Material[])m_SharedMaterials.Clone();
                arr[0] = value;
                m_SharedMaterials = arr;
                m_MaterialsInstanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); m_MaterialsInstanced = false; }
        }

        /// <summary>This renderer's own copy of its materials (made on first use, as in the engine).</summary>
        public Material material
        {
            get
            {
                InstanceMaterials();
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_MaterialsInstanced = true; }
        }

        public Material[] materials
        {
            get { InstanceMaterials(); return (Material[])m_SharedMaterials.Clone(); }
            set { sharedMaterials = value; m_MaterialsInstanced = true; }
        }

        void InstanceMaterials()
        {
            if (m_MaterialsInstanced) return;
            if (m_SharedMaterials.Length == 0) m_SharedMaterials = new[] { new Material(Shader.Find("Sprites/Default")) };
            var own = new Material[m_SharedMaterials.Length];
            for (int i = 0; i < own.Length; i++)
            {
                var m = m_SharedMaterials[i];
                if (m != null)
                {
                    own[i] = new Material(m);
                    own[i].name = m.name + " (Instance)";
                }
            }
            m_SharedMaterials = own;
            m_MaterialsInstanced = true;
        }

        /// <summary>World bounds: the local bounds placed at the transform's position and scale.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = GetLocalBounds();
                Transform t = transform;
                if (t == null) return local;
                Vector3 scale = t.lossyScale;
                Vector3 center = t.TransformPoint(local.center);
                // Rotation is applied to the centre but never to the extents, so a rotated
                // renderer keeps its unrotated width and height, unlike Unity, which returns the
                // axis-aligned box around the rotated bounds.
                Vector3 size = new Vector3(Math.Abs(local.size.x * scale.x), Math.Abs(local.size.y * scale.y), Math.Abs(local.size.z * scale.z));
                return new Bounds(center, size);
            }
        }

        internal virtual Bounds GetLocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
    }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Color m_Color = Color.white;
        Vector2 m_Size;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; if (value != null && drawMode == SpriteDrawMode.Simple) m_Size = value.bounds.size; }
        }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public float adaptiveModeThreshold { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds GetLocalBounds()
        {
            if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
            Bounds b = m_Sprite.bounds;
            if (drawMode != SpriteDrawMode.Simple) b.size = new Vector3(m_Size.x, m_Size.y, b.size.z);
            if (flipX) b.center = new Vector3(-b.center.x, b.center.y, b.center.z);
            if (flipY) b.center = new Vector3(b.center.x, -b.center.y, b.center.z);
            return b;
        }
    }

    /// <summary>
    /// MeshRenderer takes the base zero-size local bounds, so its bounds are a point at the
    /// transform's position, unlike Unity, which sizes them from the mesh.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Stand-in for the engine's sorting layers: "Default" is id 0; other names get ids as first named.</summary>
    public struct SortingLayer
    {
        static readonly System.Collections.Generic.List<string> s_Names = new System.Collections.Generic.List<string> { "Default" };

        public static int NameToID(string name)
        {
            lock (s_Names)
            {
                if (string.IsNullOrEmpty(name)) return 0;
                int i = s_Names.IndexOf(name);
                if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
                return i;
            }
        }

        public static string IDToName(int id)
        {
            lock (s_Names) return id >= 0 && id < s_Names.Count ? s_Names[id] : "<unknown layer>";
        }

        public static bool IsValid(int id) { lock (s_Names) return id >= 0 && id < s_Names.Count; }
        /// <summary>
        /// Here the value is the id itself, which is the order in which names were first seen,
        /// unlike Unity, which returns the layer's place in the project's sorting-layer order.
        /// </summary>
        public static int GetLayerValueFromID(int id) { return id; }
        public static int GetLayerValueFromName(string name) { return NameToID(name); }
    }
}
