// Stand-in for the Unity engine's UI (UnityEngine.UI.Image, RawImage, Text): keep sprite / texture / text state; sizes
// come from the sprite rect or, for text, an estimate from text length and font size; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Sprite graphic: keeps sprite, type and fill settings.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        protected static Material s_ETC1DefaultUI = null;

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect = false;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [Range(0, 1)] [SerializeField] private float m_FillAmount = 1.0f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_UseSpriteMesh;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1.0f;
        private float m_AlphaHitTestMinimumThreshold = 0;

        protected Image()
        {
            useLegacyMeshGeneration = false;
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return activeSprite; }
            set
            {
                if (m_OverrideSprite == value) return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        private Sprite activeSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } }

        public Type type { get { return m_Type; } set { if (m_Type != value) { m_Type = value; SetVerticesDirty(); } } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { if (m_PreserveAspect != value) { m_PreserveAspect = value; SetVerticesDirty(); } } }
        public bool fillCenter { get { return m_FillCenter; } set { if (m_FillCenter != value) { m_FillCenter = value; SetVerticesDirty(); } } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { if (m_FillMethod != value) { m_FillMethod = value; SetVerticesDirty(); m_FillOrigin = 0; } } }
        public bool fillClockwise { get { return m_FillClockwise; } set { if (m_FillClockwise != value) { m_FillClockwise = value; SetVerticesDirty(); } } }
        public int fillOrigin { get { return m_FillOrigin; } set { if (m_FillOrigin != value) { m_FillOrigin = value; SetVerticesDirty(); } } }
        public bool useSpriteMesh { get { return m_UseSpriteMesh; } set { if (m_UseSpriteMesh != value) { m_UseSpriteMesh = value; SetVerticesDirty(); } } }
        public float pixelsPerUnitMultiplier { get { return m_PixelsPerUnitMultiplier; } set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); } }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                var v = Mathf.Clamp01(value);
                if (m_FillAmount == v) return;
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        public float alphaHitTestMinimumThreshold { get { return m_AlphaHitTestMinimumThreshold; } set { m_AlphaHitTestMinimumThreshold = value; } }

        public static Material defaultETC1GraphicMaterial
        {
            get { return s_ETC1DefaultUI ?? (s_ETC1DefaultUI = Canvas.GetETC1SupportedCanvasMaterial()); }
        }

        public override Texture mainTexture
        {
            get
            {
                var s = activeSprite;
                if (s == null)
                {
                    if (material != null && material.mainTexture != null) return material.mainTexture;
                    return s_WhiteTexture;
                }
                return s.texture;
            }
        }

        public bool hasBorder
        {
            get
            {
                var s = activeSprite;
                return s != null && s.border.sqrMagnitude > 0f;
            }
        }

        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100;
                if (activeSprite) spritePixelsPerUnit = activeSprite.pixelsPerUnit;
                float referencePixelsPerUnit = 100;
                if (canvas) referencePixelsPerUnit = canvas.referencePixelsPerUnit;
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        protected float multipliedPixelsPerUnit { get { return pixelsPerUnit * m_PixelsPerUnitMultiplier; } }

        public override Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { base.material = value; }
        }

        public virtual void OnBeforeSerialize() { }
        /// <summary>
        /// Empty here, so deserialized fill origin and fill amount keep whatever values they were
        /// stored with; Unity's Image clamps both after deserialization.
        /// </summary>
        public virtual void OnAfterDeserialize() { }

        /// <summary>Sizes the rect to the sprite's pixel size divided by pixelsPerUnit.</summary>
        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            float w = s.rect.width / pixelsPerUnit;
            float h = s.rect.height / pixelsPerUnit;
            var rt = rectTransform;
            if (rt == null) return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(w, h);
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        /// <summary>
        /// Layout values are flat here: minimum sizes are 0, flexible sizes are -1 and priority is
        /// 0.
        /// </summary>
        public virtual float minWidth { get { return 0; } }

        /// <summary>
        /// Preferred width is always the full sprite rect width divided by pixelsPerUnit. In Unity,
        /// Sliced and Tiled images report the sprite's minimum border size instead.
        /// </summary>
        public virtual float preferredWidth
        {
            get
            {
                var s = activeSprite;
                if (s == null) return 0;
                return s.rect.width / pixelsPerUnit;
            }
        }

        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }

        public virtual float preferredHeight
        {
            get
            {
                var s = activeSprite;
                if (s == null) return 0;
                return s.rect.height / pixelsPerUnit;
            }
        }

        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }

        /// <summary>
        /// Every point counts as a hit here, whatever alphaHitTestMinimumThreshold is. Unity's
        /// Image samples the sprite texture's alpha once the threshold is above 0.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            return true;
        }

        /// <summary>
        /// Both branches end in the base graphic's mesh, so type, fill and preserveAspect settings
        /// never shape the geometry here. Unity builds simple, sliced, tiled or filled sprite
        /// vertices in this method.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (activeSprite == null)
            {
                base.OnPopulateMesh(toFill);
                return;
            }
            base.OnPopulateMesh(toFill);
        }

        public void DisableSpriteOptimizations() { }
    }

    /// <summary>Texture graphic: keeps texture and uv rect.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage()
        {
            useLegacyMeshGeneration = false;
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture == null)
                {
                    if (material != null && material.mainTexture != null) return material.mainTexture;
                    return s_WhiteTexture;
                }
                return m_Texture;
            }
        }

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set
            {
                if (m_UVRect == value) return;
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null) return;
            int w = Mathf.RoundToInt(tex.width * uvRect.width);
            int h = Mathf.RoundToInt(tex.height * uvRect.height);
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(w, h);
        }
    }

    [Serializable]
    public class FontData : ISerializationCallbackReceiver
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize;
        [SerializeField] private FontStyle m_FontStyle;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize;
        [SerializeField] private int m_MaxSize;
        [SerializeField] private TextAnchor m_Alignment;
        [SerializeField] private bool m_AlignByGeometry;
        [SerializeField] private bool m_RichText;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow;
        [SerializeField] private float m_LineSpacing;

        public static FontData defaultFontData
        {
            get
            {
                return new FontData
                {
                    m_FontSize = 14,
                    m_LineSpacing = 1f,
                    m_FontStyle = FontStyle.Normal,
                    m_BestFit = false,
                    m_MinSize = 10,
                    m_MaxSize = 40,
                    m_Alignment = TextAnchor.UpperLeft,
                    m_HorizontalOverflow = HorizontalWrapMode.Wrap,
                    m_VerticalOverflow = VerticalWrapMode.Truncate,
                    m_RichText = true,
                    m_AlignByGeometry = false
                };
            }
        }

        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public bool bestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int minSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int maxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool alignByGeometry { get { return m_AlignByGeometry; } set { m_AlignByGeometry = value; } }
        public bool richText { get { return m_RichText; } set { m_RichText = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            m_FontSize = Mathf.Clamp(m_FontSize, 0, 300);
            m_MinSize = Mathf.Clamp(m_MinSize, 0, m_FontSize);
            m_MaxSize = Mathf.Clamp(m_MaxSize, m_FontSize, 300);
        }
    }

    /// <summary>Text graphic: keeps text and font settings; preferred sizes are estimated (0.5 em per character).</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private FontData m_FontData = FontData.defaultFontData;
        [TextArea(3, 10)] [SerializeField] protected string m_Text = String.Empty;

        private TextGenerator m_TextCache;
        private TextGenerator m_TextCacheForLayout;
        protected static Material s_DefaultText = null;
        [NonSerialized] protected bool m_DisableFontTextureRebuiltCallback = false;

        protected Text()
        {
            useLegacyMeshGeneration = false;
        }

        public TextGenerator cachedTextGenerator
        {
            get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); }
        }

        public override Texture mainTexture
        {
            get
            {
                if (font != null && font.material != null && font.material.mainTexture != null) return font.material.mainTexture;
                if (m_Material != null) return m_Material.mainTexture;
                return base.mainTexture;
            }
        }

        /// <summary>
        /// m_DisableFontTextureRebuiltCallback is never checked, and an active text is always
        /// marked dirty. Unity returns early when that flag is set, and calls UpdateGeometry rather
        /// than SetAllDirty during a canvas rebuild.
        /// </summary>
        public void FontTextureChanged()
        {
            if (!this) return;
            cachedTextGenerator.Invalidate();
            if (!IsActive()) return;
            SetAllDirty();
        }

        public Font font
        {
            get { return m_FontData.font; }
            set
            {
                if (m_FontData.font == value) return;
                m_FontData.font = value;
                SetAllDirty();
            }
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    if (String.IsNullOrEmpty(m_Text)) return;
                    m_Text = "";
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public bool supportRichText { get { return m_FontData.richText; } set { if (m_FontData.richText != value) { m_FontData.richText = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public bool resizeTextForBestFit { get { return m_FontData.bestFit; } set { if (m_FontData.bestFit != value) { m_FontData.bestFit = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public int resizeTextMinSize { get { return m_FontData.minSize; } set { if (m_FontData.minSize != value) { m_FontData.minSize = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public int resizeTextMaxSize { get { return m_FontData.maxSize; } set { if (m_FontData.maxSize != value) { m_FontData.maxSize = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public TextAnchor alignment { get { return m_FontData.alignment; } set { if (m_FontData.alignment != value) { m_FontData.alignment = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public bool alignByGeometry { get { return m_FontData.alignByGeometry; } set { if (m_FontData.alignByGeometry != value) { m_FontData.alignByGeometry = value; SetVerticesDirty(); } } }
        public int fontSize { get { return m_FontData.fontSize; } set { if (m_FontData.fontSize != value) { m_FontData.fontSize = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public HorizontalWrapMode horizontalOverflow { get { return m_FontData.horizontalOverflow; } set { if (m_FontData.horizontalOverflow != value) { m_FontData.horizontalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public VerticalWrapMode verticalOverflow { get { return m_FontData.verticalOverflow; } set { if (m_FontData.verticalOverflow != value) { m_FontData.verticalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public float lineSpacing { get { return m_FontData.lineSpacing; } set { if (m_FontData.lineSpacing != value) { m_FontData.lineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public FontStyle fontStyle { get { return m_FontData.fontStyle; } set { if (m_FontData.fontStyle != value) { m_FontData.fontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } } }

        /// <summary>
        /// A non-dynamic font always gives 1 here. Unity divides that font's own size by fontSize,
        /// unless either size is 0 or less.
        /// </summary>
        public float pixelsPerUnit
        {
            get
            {
                var localCanvas = canvas;
                if (!localCanvas) return 1;
                if (!font || font.dynamic) return localCanvas.scaleFactor;
                return 1;
            }
        }

        /// <summary>
        /// Font size and best-fit limits are copied whatever kind of font is set. Unity copies them
        /// only for a dynamic font.
        /// </summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            var settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.fontSize = m_FontData.fontSize;
            settings.resizeTextMinSize = m_FontData.minSize;
            settings.resizeTextMaxSize = m_FontData.maxSize;
            settings.textAnchor = m_FontData.alignment;
            settings.alignByGeometry = m_FontData.alignByGeometry;
            settings.scaleFactor = pixelsPerUnit;
            settings.color = color;
            settings.font = font;
            settings.pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f);
            settings.richText = m_FontData.richText;
            settings.lineSpacing = m_FontData.lineSpacing;
            settings.fontStyle = m_FontData.fontStyle;
            settings.resizeTextForBestFit = m_FontData.bestFit;
            settings.updateBounds = false;
            settings.horizontalOverflow = m_FontData.horizontalOverflow;
            settings.verticalOverflow = m_FontData.verticalOverflow;
            return settings;
        }

        public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
        {
            switch (anchor)
            {
                case TextAnchor.LowerLeft: return new Vector2(0, 0);
                case TextAnchor.LowerCenter: return new Vector2(0.5f, 0);
                case TextAnchor.LowerRight: return new Vector2(1, 0);
                case TextAnchor.MiddleLeft: return new Vector2(0, 0.5f);
                case TextAnchor.MiddleCenter: return new Vector2(0.5f, 0.5f);
                case TextAnchor.MiddleRight: return new Vector2(1, 0.5f);
                case TextAnchor.UpperLeft: return new Vector2(0, 1);
                case TextAnchor.UpperCenter: return new Vector2(0.5f, 1);
                case TextAnchor.UpperRight: return new Vector2(1, 1);
                default: return Vector2.zero;
            }
        }

        /// <summary>
        /// The text is handed to the generator, but the generated vertices are never copied into
        /// toFill, so the mesh stays empty. Unity fills the mesh from the generator output.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            var rt = rectTransform;
            cachedTextGenerator.Populate(m_Text, GetGenerationSettings(rt != null ? rt.rect.size : Vector2.zero));
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        public virtual float minWidth { get { return 0; } }

        public virtual float preferredWidth
        {
            get
            {
                var settings = GetGenerationSettings(Vector2.zero);
                return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, settings) / pixelsPerUnit;
            }
        }

        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }

        public virtual float preferredHeight
        {
            get
            {
                var rt = rectTransform;
                var settings = GetGenerationSettings(new Vector2(rt != null ? rt.rect.size.x : 0f, 0.0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, settings) / pixelsPerUnit;
            }
        }

        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }

        public override string ToString()
        {
            return m_Text;
        }
    }
}
