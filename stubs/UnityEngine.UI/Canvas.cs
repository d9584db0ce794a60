// Stand-in for the Unity engine's UI module (UnityEngine.Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility, Font,
// UIVertex, text settings): holds the state it is given and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    /// <summary>A canvas: keeps its settings. The root canvas is the topmost canvas among the parents.</summary>
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value > 0f ? value : 1f; } }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Always 0 here; Unity gives the canvas's actual render order.
        /// </summary>
        public int renderOrder { get { return 0; } }
        public int targetDisplay { get; set; }
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas { get { return rootCanvas == this; } }

        public Rect pixelRect
        {
            // Always the full screen here; in Unity it depends on the render mode and the camera's
            // viewport.
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                var t = transform.parent;
                while (t != null)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) root = c;
                    t = t.parent;
                }
                return root;
            }
        }

        public Camera cachedSortingCamera { get { return worldCamera; } }

        /// <summary>Runs the pre-render callbacks (layout rebuilds would happen here).</summary>
        public static void ForceUpdateCanvases()
        {
            var h = willRenderCanvases;
            if (h != null) h();
        }

        private static Material s_DefaultMaterial;
        public static Material GetDefaultCanvasMaterial()
        {
            if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
            return s_DefaultMaterial;
        }

        /// <summary>
        /// Gives the default material here; Unity gives a material made for ETC1 textures.
        /// </summary>
        public static Material GetETC1SupportedCanvasMaterial()
        {
            return GetDefaultCanvasMaterial();
        }
    }

    /// <summary>Group alpha / interactable / raycast-blocking flags, read by the UI components below it.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    /// <summary>Keeps the color, alpha, material and mesh a graphic hands it; draws nothing.</summary>
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private readonly List<Material> m_Materials = new List<Material>();
        private Material m_PopMaterial;
        private Texture m_Texture;
        private Rect m_ClipRect;

        public bool cull { get; set; }
        /// <summary>
        /// hasMoved, absoluteDepth and relativeDepth are fixed here (false, 0, 0); Unity computes
        /// them from the batched canvas hierarchy.
        /// </summary>
        public bool hasMoved { get { return false; } }
        public bool hasRectClipping { get; private set; }
        public bool hasPopInstruction { get; set; }
        public bool cullTransparentMesh { get; set; }
        public int absoluteDepth { get { return 0; } }
        public int relativeDepth { get { return 0; } }
        public Vector2 clippingSoftness { get; set; }

        public int materialCount
        {
            get { return m_Materials.Count; }
            set
            {
                while (m_Materials.Count < value) m_Materials.Add(null);
                if (m_Materials.Count > value) m_Materials.RemoveRange(value, m_Materials.Count - value);
            }
        }

        public int popMaterialCount { get; set; }

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
        /// <summary>
        /// Returns only this renderer's own alpha; Unity multiplies in the alpha of the
        /// CanvasGroups above it.
        /// </summary>
        public float GetInheritedAlpha() { return m_Color.a; }

        public void SetMaterial(Material material, int index)
        {
            if (index >= m_Materials.Count) materialCount = index + 1;
            m_Materials[index] = material;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            materialCount = Math.Max(1, materialCount);
            m_Materials[0] = material;
            m_Texture = texture;
        }

        public Material GetMaterial() { return GetMaterial(0); }
        public Material GetMaterial(int index) { return index >= 0 && index < m_Materials.Count ? m_Materials[index] : null; }
        /// <summary>
        /// The index is ignored, so one pop material is shared by every index; Unity keeps one per
        /// index.
        /// </summary>
        public void SetPopMaterial(Material material, int index) { m_PopMaterial = material; }
        public Material GetPopMaterial(int index) { return m_PopMaterial; }
        public void SetTexture(Texture texture) { m_Texture = texture; }
        /// <summary>
        /// Discards the texture; Unity uses it as the alpha texture when rendering.
        /// </summary>
        public void SetAlphaTexture(Texture texture) { }
        /// <summary>
        /// Only drops the texture; Unity's Clear also removes the vertices held by the renderer.
        /// </summary>
        public void Clear() { m_Texture = null; }
        public void EnableRectClipping(Rect rect) { m_ClipRect = rect; hasRectClipping = true; }
        public void DisableRectClipping() { hasRectClipping = false; }

        public static void SplitUIVertexStreams(List<UIVertex> verts, List<Vector3> positions, List<Color32> colors, List<Vector2> uv0S, List<Vector2> uv1S, List<Vector3> normals, List<Vector4> tangents, List<int> indices)
        {
            positions.Clear(); colors.Clear(); uv0S.Clear(); uv1S.Clear(); normals.Clear(); tangents.Clear(); indices.Clear();
            for (int i = 0; i < verts.Count; i++)
            {
                var v = verts[i];
                positions.Add(v.position); colors.Add(v.color); uv0S.Add(v.uv0); uv1S.Add(v.uv1); normals.Add(v.normal); tangents.Add(v.tangent);
                indices.Add(i);
            }
        }
    }

    /// <summary>One vertex of a UI mesh.</summary>
    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        private static readonly Color32 s_DefaultColor = new Color32(255, 255, 255, 255);
        private static readonly Vector4 s_DefaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = s_DefaultTangent,
            color = s_DefaultColor,
            uv0 = Vector4.zero,
            uv1 = Vector4.zero,
            uv2 = Vector4.zero,
            uv3 = Vector4.zero
        };
    }

    /// <summary>A font asset: keeps its size and name; there are no glyphs.</summary>
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public Material material { get; set; }
        public string[] fontNames { get; set; }
        /// <summary>
        /// dynamic and HasCharacter are always true, and ascent and lineHeight equal fontSize;
        /// Unity reads these from the font data.
        /// </summary>
        public bool dynamic { get { return true; } }
        public int fontSize { get; set; } = 16;
        public int ascent { get { return fontSize; } }
        public int lineHeight { get { return fontSize; } }

        /// <summary>
        /// Never raised here; Unity raises it when a font's texture is rebuilt.
        /// </summary>
        public static event Action<Font> textureRebuilt;

        public bool HasCharacter(char c) { return true; }
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }

        /// <summary>
        /// Loads no OS font; only the name and size are kept, whereas Unity builds the font from
        /// the installed system font.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return new Font(fontname) { fontSize = size };
        }

        /// <summary>
        /// Always empty here; Unity lists the fonts installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() { return new string[0]; }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
        public float leading;
    }

    /// <summary>
    /// Lays text out without glyph data: each character is estimated as 0.5 em wide and each line as
    /// one font size times the line spacing high, wrapping at the extents when wrapping is on.
    /// </summary>
    public sealed class TextGenerator
    {
        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<UICharInfo> m_Chars = new List<UICharInfo>();
        private readonly List<UILineInfo> m_Lines = new List<UILineInfo>();

        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { }

        public Rect rectExtents { get; private set; }
        public int vertexCount { get { return m_Verts.Count; } }
        public int characterCount { get { return m_Chars.Count; } }
        public int characterCountVisible { get { return m_Chars.Count; } }
        public int lineCount { get { return m_Lines.Count; } }
        public int fontSizeUsedForBestFit { get; private set; }
        public IList<UIVertex> verts { get { return m_Verts; } }
        public IList<UICharInfo> characters { get { return m_Chars; } }
        public IList<UILineInfo> lines { get { return m_Lines; } }

        public static float CharWidth(int fontSize) { return fontSize * 0.5f; }

        public static string StripTags(string str)
        {
            if (string.IsNullOrEmpty(str) || str.IndexOf('<') < 0) return str ?? string.Empty;
            var sb = new System.Text.StringBuilder(str.Length);
            int i = 0;
            while (i < str.Length)
            {
                if (str[i] == '<')
                {
                    int close = str.IndexOf('>', i);
                    if (close > i)
                    {
                        string tag = str.Substring(i + 1, close - i - 1).TrimStart('/');
                        if (tag.StartsWith("b") || tag.StartsWith("i") || tag.StartsWith("size") || tag.StartsWith("color") || tag.StartsWith("material") || tag.StartsWith("quad"))
                        {
                            i = close + 1;
                            continue;
                        }
                    }
                }
                sb.Append(str[i]);
                i++;
            }
            return sb.ToString();
        }

        private static List<string> Lines(string str, TextGenerationSettings settings, int fontSize)
        {
            var result = new List<string>();
            string text = settings.richText ? StripTags(str) : (str ?? string.Empty);
            float cw = CharWidth(fontSize);
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f;
            int maxChars = wrap ? Math.Max(1, (int)(settings.generationExtents.x / Math.Max(cw, 0.0001f))) : int.MaxValue;
            foreach (var raw in text.Split('\n'))
            {
                string line = raw;
                while (line.Length > maxChars)
                {
                    int cut = line.LastIndexOf(' ', maxChars);
                    if (cut <= 0) cut = maxChars;
                    result.Add(line.Substring(0, cut));
                    line = line.Substring(cut).TrimStart(' ');
                }
                result.Add(line);
            }
            return result;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int size = settings.fontSize > 0 ? settings.fontSize : 14;
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            float max = 0f;
            foreach (var l in Lines(str, settings, size)) max = Math.Max(max, l.Length * CharWidth(size));
            return max * (settings.scaleFactor > 0f ? settings.scaleFactor : 1f);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            int size = settings.fontSize > 0 ? settings.fontSize : 14;
            if (string.IsNullOrEmpty(str)) return 0f;
            float spacing = settings.lineSpacing != 0f ? settings.lineSpacing : 1f;
            return Lines(str, settings, size).Count * size * spacing * (settings.scaleFactor > 0f ? settings.scaleFactor : 1f);
        }

        /// <summary>
        /// The context object is ignored; Unity uses it when reporting text generation errors.
        /// </summary>
        public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context)
        {
            return Populate(str, settings);
        }

        /// <summary>Fills the line and character lists from the estimate; no vertices are made.</summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            Invalidate();
            int size = settings.fontSize > 0 ? settings.fontSize : 14;
            fontSizeUsedForBestFit = size;
            float spacing = settings.lineSpacing != 0f ? settings.lineSpacing : 1f;
            float y = 0f;
            int start = 0;
            float width = 0f;
            foreach (var l in Lines(str, settings, size))
            {
                m_Lines.Add(new UILineInfo { startCharIdx = start, height = size, topY = y, leading = 0f });
                for (int i = 0; i < l.Length; i++)
                    m_Chars.Add(new UICharInfo { cursorPos = new Vector2(i * CharWidth(size), y), charWidth = CharWidth(size) });
                start += l.Length + 1;
                width = Math.Max(width, l.Length * CharWidth(size));
                y -= size * spacing;
            }
            rectExtents = new Rect(0f, y, width, -y);
            return true;
        }

        public void Invalidate()
        {
            m_Verts.Clear();
            m_Chars.Clear();
            m_Lines.Clear();
            rectExtents = new Rect();
        }

        public void GetCharacters(List<UICharInfo> characters) { characters.Clear(); characters.AddRange(m_Chars); }
        public void GetLines(List<UILineInfo> lines) { lines.Clear(); lines.AddRange(m_Lines); }
        public void GetVertices(List<UIVertex> vertices) { vertices.Clear(); vertices.AddRange(m_Verts); }
        public UIVertex[] GetVerticesArray() { return m_Verts.ToArray(); }
        public UICharInfo[] GetCharactersArray() { return m_Chars.ToArray(); }
        public UILineInfo[] GetLinesArray() { return m_Lines.ToArray(); }
    }

    /// <summary>Screen / local point conversions for rect transforms.</summary>
    public sealed class RectTransformUtility
    {
        private RectTransformUtility() { }

        private static readonly Vector3[] s_Corners = new Vector3[4];

        /// <summary>
        /// Treats the rect as a plane of constant z and returns true for any non-null rect; Unity
        /// casts a ray through the screen point onto the rect's actual plane and returns false when
        /// the ray does not hit it.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            if (rect == null) return false;
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            // Depth of the rect's plane along the camera's view axis.
            float depth = rect.position.z - cam.transform.position.z;
            worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
            worldPoint.z = rect.position.z;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>
        /// Both pixel-adjust calls hand back their input unchanged; Unity snaps to the pixel grid
        /// when the canvas is pixel perfect.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas)
        {
            return point;
        }

        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
        {
            return rectTransform.rect;
        }

        /// <summary>
        /// Uses only the child's own four corners, mapped into root's space; Unity also takes in
        /// every RectTransform below the child.
        /// </summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rt = child as RectTransform;
            if (rt == null) return new Bounds(Vector3.zero, Vector3.zero);
            rt.GetWorldCorners(s_Corners);
            var min = root.InverseTransformPoint(s_Corners[0]);
            var b = new Bounds(min, Vector3.zero);
            for (int i = 1; i < 4; i++) b.Encapsulate(root.InverseTransformPoint(s_Corners[i]));
            return b;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans)
        {
            return CalculateRelativeRectTransformBounds(trans, trans);
        }

        /// <summary>
        /// recursive is ignored, so children are never flipped; Unity flips them too when it is
        /// set.
        /// </summary>
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            var pivot = rect.pivot; pivot[axis] = 1f - pivot[axis]; rect.pivot = pivot;
            if (keepPositioning) return;
            var pos = rect.anchoredPosition; pos[axis] = -pos[axis]; rect.anchoredPosition = pos;
            var min = rect.anchorMin; var max = rect.anchorMax;
            float tmp = min[axis]; min[axis] = 1f - max[axis]; max[axis] = 1f - tmp;
            rect.anchorMin = min; rect.anchorMax = max;
        }
    }
}
