// Stand-in for the Unity engine (UnityEngine.Sprite): a rectangle of a texture with a pivot; draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Every sprite here is one full rectangle. The extrude and meshType arguments are ignored,
    /// vertices are always the rect's four corners with two fixed triangles, and packed is always
    /// false. Unity's Tight sprites instead follow the image's alpha outline with a mesh of their
    /// own.
    /// </summary>
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;       // in pixels, from the rect's bottom-left corner
        float m_PixelsPerUnit = 100f;
        Vector4 m_Border;

        /// <summary>A blank sprite (what the host puts in a sprite field): 1x1 pixel of a blank texture, pivot centred.</summary>
        internal Sprite()
        {
            m_Texture = new Texture2D(1, 1);
            m_Rect = new Rect(0f, 0f, 1f, 1f);
            m_Pivot = new Vector2(0.5f, 0.5f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }
        /// <summary>pivot is relative to the rect (0..1), as in the engine.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (ReferenceEquals(texture, null)) return null;
            var s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.m_PixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
            s.m_Border = border;
            return s;
        }

        public Texture2D texture { get { return m_Texture; } }
        public Texture2D associatedAlphaSplitTexture { get { return null; } }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        public Vector2 pivot { get { return m_Pivot; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
        public Vector4 border { get { return m_Border; } }
        public bool packed { get { return false; } }
        public SpritePackingMode packingMode { get { return SpritePackingMode.Rectangle; } }

        /// <summary>Local bounds in world units, centred according to the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsPerUnit;
                Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }

        public Vector2[] vertices
        {
            get
            {
                Bounds b = bounds;
                return new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.max.x, b.min.y) };
            }
        }

        public Vector2[] uv
        {
            get
            {
                float w = m_Texture == null || m_Texture.width == 0 ? 1f : m_Texture.width;
                float h = m_Texture == null || m_Texture.height == 0 ? 1f : m_Texture.height;
                return new[] { new Vector2(m_Rect.xMin / w, m_Rect.yMin / h), new Vector2(m_Rect.xMin / w, m_Rect.yMax / h), new Vector2(m_Rect.xMax / w, m_Rect.yMax / h), new Vector2(m_Rect.xMax / w, m_Rect.yMin / h) };
            }
        }

        public ushort[] triangles { get { return new ushort[] { 0, 1, 2, 2, 3, 0 }; } }
    }
}
