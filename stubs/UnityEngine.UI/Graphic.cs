// Stand-in for the Unity engine's UI (UnityEngine.UI.Graphic, MaskableGraphic, VertexHelper, mesh effects, masks):
// graphics keep their color / material / dirty state; meshes are only built when Rebuild is called; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }
    public interface IMaskable { void RecalculateMasking(); }

    public interface IClippable
    {
        GameObject gameObject { get; }
        void RecalculateClipping();
        RectTransform rectTransform { get; }
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
        void SetClipSoftness(Vector2 clipSoftness);
    }

    public interface IClipper { void PerformClipping(); }

    /// <summary>Collects vertices and triangles of a UI mesh.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector4> m_Uv0S = new List<Vector4>();
        private readonly List<Vector4> m_Uv1S = new List<Vector4>();
        private readonly List<Vector4> m_Uv2S = new List<Vector4>();
        private readonly List<Vector4> m_Uv3S = new List<Vector4>();
        private readonly List<Vector3> m_Normals = new List<Vector3>();
        private readonly List<Vector4> m_Tangents = new List<Vector4>();
        private readonly List<int> m_Indices = new List<int>();

        private static readonly Vector4 s_DefaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
        private static readonly Vector3 s_DefaultNormal = Vector3.back;

        public VertexHelper() { }

        public void Clear()
        {
            m_Positions.Clear(); m_Colors.Clear(); m_Uv0S.Clear(); m_Uv1S.Clear(); m_Uv2S.Clear(); m_Uv3S.Clear();
            m_Normals.Clear(); m_Tangents.Clear(); m_Indices.Clear();
        }

        public int currentVertCount { get { return m_Positions.Count; } }
        public int currentIndexCount { get { return m_Indices.Count; } }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = m_Positions[i];
            vertex.color = m_Colors[i];
            vertex.uv0 = m_Uv0S[i];
            vertex.uv1 = m_Uv1S[i];
            vertex.uv2 = m_Uv2S[i];
            vertex.uv3 = m_Uv3S[i];
            vertex.normal = m_Normals[i];
            vertex.tangent = m_Tangents[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Positions[i] = vertex.position;
            m_Colors[i] = vertex.color;
            m_Uv0S[i] = vertex.uv0;
            m_Uv1S[i] = vertex.uv1;
            m_Uv2S[i] = vertex.uv2;
            m_Uv3S[i] = vertex.uv3;
            m_Normals[i] = vertex.normal;
            m_Tangents[i] = vertex.tangent;
        }

        public void Dispose() { Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0S.Add(uv0);
            m_Uv1S.Add(uv1);
            m_Uv2S.Add(uv2);
            m_Uv3S.Add(uv3);
            m_Normals.Add(normal);
            m_Tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
        {
            AddVert(position, color, uv0, uv1, Vector4.zero, Vector4.zero, normal, tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            AddVert(position, color, uv0, Vector4.zero, s_DefaultNormal, s_DefaultTangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            AddVert(position, color, new Vector4(uv0.x, uv0.y, 0f, 0f));
        }

        public void AddVert(UIVertex v)
        {
            AddVert(v.position, v.color, v.uv0, v.uv1, v.uv2, v.uv3, v.normal, v.tangent);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int startIndex = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(startIndex, startIndex + 1, startIndex + 2);
            AddTriangle(startIndex + 2, startIndex + 3, startIndex);
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            if (verts != null) foreach (var v in verts) AddVert(v);
            if (indices != null) m_Indices.AddRange(indices);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = currentVertCount;
            for (int i = 0; i < verts.Count; i++)
            {
                AddVert(verts[i]);
                m_Indices.Add(start + i);
            }
        }

        /// <summary>One vertex per triangle corner, in index order.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            stream.Clear();
            for (int i = 0; i < m_Indices.Count; i++)
            {
                var v = new UIVertex();
                PopulateUIVertex(ref v, m_Indices[i]);
                stream.Add(v);
            }
        }
    }

    /// <summary>Base of the UI graphics: keeps color, material and raycast flag, tracks dirtiness, draws nothing.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        protected static Material s_DefaultUI = null;
        /// <summary>
        /// Never assigned, so mainTexture gives null here; Unity's Graphic sets it to
        /// Texture2D.whiteTexture in OnEnable.
        /// </summary>
        protected static Texture2D s_WhiteTexture = null;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Vector4 m_RaycastPadding;

        [NonSerialized] private CanvasRenderer m_CanvasRenderer;
        [NonSerialized] private Canvas m_Canvas;
        [NonSerialized] private bool m_VertsDirty;
        [NonSerialized] private bool m_MaterialDirty;
        [NonSerialized] protected UnityAction m_OnDirtyLayoutCallback;
        [NonSerialized] protected UnityAction m_OnDirtyVertsCallback;
        [NonSerialized] protected UnityAction m_OnDirtyMaterialCallback;
        [NonSerialized] protected static VertexHelper s_VertexHelper = new VertexHelper();
        protected bool useLegacyMeshGeneration { get; set; }

        protected Graphic()
        {
            useLegacyMeshGeneration = true;
        }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) s_DefaultUI = Canvas.GetDefaultCanvasMaterial();
                return s_DefaultUI;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            // Only stores the flag; Unity's setter also registers or unregisters the graphic for
            // raycasting with its canvas in GraphicRegistry.
            set { m_RaycastTarget = value; }
        }

        public Vector4 raycastPadding { get { return m_RaycastPadding; } set { m_RaycastPadding = value; } }

        public int depth { get { return canvasRenderer.absoluteDepth; } }

        public RectTransform rectTransform
        {
            get
            {
                var rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }

        public Canvas canvas
        {
            get
            {
                if (m_Canvas == null) CacheCanvas();
                return m_Canvas;
            }
        }

        private void CacheCanvas()
        {
            m_Canvas = null;
            var t = transform;
            while (t != null)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled)
                {
                    m_Canvas = c;
                    return;
                }
                t = t.parent;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        /// <summary>The material after every IMaterialModifier on this object has changed it.</summary>
        public virtual Material materialForRendering
        {
            get
            {
                var currentMat = material;
                // Disabled behaviours are skipped here, while Unity passes the material through
                // every IMaterialModifier on the object and leaves any enabled check to the
                // modifier.
                foreach (var c in GetComponents<Component>())
                {
                    var mod = c as IMaterialModifier;
                    if (mod == null) continue;
                    var b = c as Behaviour;
                    if (b != null && !b.isActiveAndEnabled) continue;
                    currentMat = mod.GetModifiedMaterial(currentMat);
                }
                return currentMat;
            }
        }

        public virtual Texture mainTexture { get { return s_WhiteTexture; } }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            if (m_OnDirtyLayoutCallback != null) m_OnDirtyLayoutCallback();
        }

        /// <summary>
        /// Only sets the flag; Unity also queues the graphic in CanvasUpdateRegistry for the next
        /// graphic rebuild, while here nothing is built until Rebuild(PreRender) is called.
        /// SetMaterialDirty below works the same way.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            m_VertsDirty = true;
            if (m_OnDirtyVertsCallback != null) m_OnDirtyVertsCallback();
        }

        public virtual void SetMaterialDirty()
        {
            if (!IsActive()) return;
            m_MaterialDirty = true;
            if (m_OnDirtyMaterialCallback != null) m_OnDirtyMaterialCallback();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        protected override void OnBeforeTransformParentChanged()
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            m_Canvas = null;
            if (!IsActive()) return;
            CacheCanvas();
            SetAllDirty();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Unlike Unity, the graphic is not registered in GraphicRegistry for its canvas here.
            CacheCanvas();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            // Unity's OnDisable also unregisters the graphic from GraphicRegistry and
            // CanvasUpdateRegistry and clears its CanvasRenderer; this stub only marks the layout.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnCanvasHierarchyChanged()
        {
            // Only the cached canvas is refreshed; Unity also moves the graphic's GraphicRegistry
            // entry from the old canvas to the new one.
            m_Canvas = null;
            if (IsActive()) CacheCanvas();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            SetAllDirty();
        }

        public virtual void OnCullingChanged()
        {
            // Rebuilds at once; Unity instead queues the graphic in CanvasUpdateRegistry for the
            // next graphic rebuild.
            if (!canvasRenderer.cull && (m_VertsDirty || m_MaterialDirty)) Rebuild(CanvasUpdate.PreRender);
        }

        /// <summary>Builds the mesh and material now if they are dirty (the mesh is kept in s_VertexHelper, not drawn).</summary>
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (canvasRenderer.cull) return;
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty)
            {
                UpdateGeometry();
                m_VertsDirty = false;
            }
            if (m_MaterialDirty)
            {
                UpdateMaterial();
                m_MaterialDirty = false;
            }
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        protected virtual void UpdateMaterial()
        {
            if (!IsActive()) return;
            canvasRenderer.materialCount = 1;
            canvasRenderer.SetMaterial(materialForRendering, 0);
            canvasRenderer.SetTexture(mainTexture);
        }

        protected virtual void UpdateGeometry()
        {
            // Unity turns the built VertexHelper into a mesh and hands it to
            // canvasRenderer.SetMesh; here the result stays in the static s_VertexHelper, which
            // every graphic shares, so the next rebuild overwrites it.
            DoMeshGeneration();
        }

        private void DoMeshGeneration()
        {
            var rt = rectTransform;
            if (rt != null && rt.rect.width >= 0 && rt.rect.height >= 0)
                OnPopulateMesh(s_VertexHelper);
            else
                s_VertexHelper.Clear();

            foreach (var c in GetComponents<Component>())
            {
                var mod = c as IMeshModifier;
                if (mod != null) mod.ModifyMesh(s_VertexHelper);
            }
        }

        /// <summary>Default mesh: one quad over the rect in the graphic's color.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
            Color32 color32 = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual void SetNativeSize() { }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Ignores the point and camera; Unity's Raycast returns false when inactive, then
            // walks up the parents asking ICanvasRaycastFilter components and CanvasGroups whether
            // the point may hit, and does not read raycastTarget here.
            return isActiveAndEnabled && raycastTarget;
        }

        public Vector2 PixelAdjustPoint(Vector2 point)
        {
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || canvas.scaleFactor == 0.0f || !canvas.pixelPerfect)
                return point;
            return RectTransformUtility.PixelAdjustPoint(point, transform, canvas);
        }

        public Rect GetPixelAdjustedRect()
        {
            var rt = rectTransform;
            if (rt == null) return new Rect();
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || canvas.scaleFactor == 0.0f || !canvas.pixelPerfect)
                return rt.rect;
            return RectTransformUtility.PixelAdjustRect(rt, canvas);
        }

        /// <summary>Cross-fades finish at once: the renderer gets the target color right away.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var current = canvasRenderer.GetColor();
            var c = targetColor;
            if (!useRGB) { c.r = current.r; c.g = current.g; c.b = current.b; }
            if (!useAlpha) c.a = current.a;
            canvasRenderer.SetColor(c);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // Also immediate: duration and ignoreTimeScale are ignored, where Unity tweens the
            // renderer's alpha over time.
            canvasRenderer.SetAlpha(alpha);
        }

        public void RegisterDirtyLayoutCallback(UnityAction action) { m_OnDirtyLayoutCallback += action; }
        public void UnregisterDirtyLayoutCallback(UnityAction action) { m_OnDirtyLayoutCallback -= action; }
        public void RegisterDirtyVerticesCallback(UnityAction action) { m_OnDirtyVertsCallback += action; }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { m_OnDirtyVertsCallback -= action; }
        public void RegisterDirtyMaterialCallback(UnityAction action) { m_OnDirtyMaterialCallback += action; }
        public void UnregisterDirtyMaterialCallback(UnityAction action) { m_OnDirtyMaterialCallback -= action; }

        Transform ICanvasElement.transform { get { return transform; } }
    }

    /// <summary>A graphic that masks and clips: keeps its clip rect and cull state.</summary>
    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable]
        public class CullStateChangedEvent : UnityEvent<bool> { }

        [NonSerialized] protected bool m_ShouldRecalculateStencil = true;
        [NonSerialized] protected Material m_MaskMaterial;
        [NonSerialized] private RectMask2D m_ParentMask;
        [SerializeField] private bool m_Maskable = true;
        [NonSerialized] protected bool m_IncludeForMasking = false;
        [NonSerialized] protected bool m_ShouldRecalculate = true;
        [NonSerialized] protected int m_StencilValue;
        [SerializeField] private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();

        private Rect m_ClipRect;
        private bool m_ValidClipRect;
        private Vector2 m_ClipSoftness;

        public CullStateChangedEvent onCullStateChanged { get { return m_OnCullStateChanged; } set { m_OnCullStateChanged = value; } }

        public bool maskable
        {
            get { return m_Maskable; }
            set
            {
                if (value == m_Maskable) return;
                m_Maskable = value;
                m_ShouldRecalculateStencil = true;
                SetMaterialDirty();
            }
        }

        public bool isMaskingGraphic { get; set; }

        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            if (m_ShouldRecalculateStencil)
            {
                m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, MaskUtilities.FindRootSortOverrideCanvas(transform)) : 0;
                m_ShouldRecalculateStencil = false;
            }
            // Returns baseMaterial unchanged: the stencil depth is computed but unused, where
            // Unity swaps in a stencil material from StencilMaterial when the depth is above 0 and
            // no active Mask sits on this object.
            return baseMaterial;
        }

        public virtual void Cull(Rect clipRect, bool validRect)
        {
            var cull = !validRect || !clipRect.Overlaps(rootCanvasRect, true);
            UpdateCull(cull);
        }

        private void UpdateCull(bool cull)
        {
            if (canvasRenderer.cull != cull)
            {
                canvasRenderer.cull = cull;
                m_OnCullStateChanged.Invoke(cull);
                OnCullingChanged();
            }
        }

        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
            m_ClipRect = clipRect;
            m_ValidClipRect = validRect;
            if (validRect) canvasRenderer.EnableRectClipping(clipRect);
            else canvasRenderer.DisableRectClipping();
        }

        public virtual void SetClipSoftness(Vector2 clipSoftness)
        {
            m_ClipSoftness = clipSoftness;
            canvasRenderer.clippingSoftness = clipSoftness;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_ShouldRecalculateStencil = true;
            UpdateClipParent();
            SetMaterialDirty();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_ShouldRecalculateStencil = true;
            SetMaterialDirty();
            UpdateClipParent();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            if (!isActiveAndEnabled) return;
            m_ShouldRecalculateStencil = true;
            UpdateClipParent();
            SetMaterialDirty();
        }

        [Obsolete("Not used anymore.", true)]
        public virtual void ParentMaskStateChanged() { }

        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();
            if (!isActiveAndEnabled) return;
            m_ShouldRecalculateStencil = true;
            UpdateClipParent();
            SetMaterialDirty();
        }

        private static readonly Vector3[] s_Corners = new Vector3[4];

        private Rect rootCanvasRect
        {
            get
            {
                rectTransform.GetWorldCorners(s_Corners);
                if (canvas != null)
                {
                    var rootCanvas = canvas.rootCanvas;
                    for (int i = 0; i < 4; ++i)
                        s_Corners[i] = rootCanvas.transform.InverseTransformPoint(s_Corners[i]);
                }
                return new Rect(s_Corners[0].x, s_Corners[0].y, s_Corners[2].x - s_Corners[0].x, s_Corners[2].y - s_Corners[0].y);
            }
        }

        private void UpdateClipParent()
        {
            var newParent = (maskable && IsActive()) ? MaskUtilities.GetRectMaskForClippable(this) : null;
            if (m_ParentMask != null && (newParent != m_ParentMask || !newParent.IsActive()))
            {
                m_ParentMask.RemoveClippable(this);
                UpdateCull(false);
            }
            if (newParent != null && newParent.IsActive()) newParent.AddClippable(this);
            m_ParentMask = newParent;
        }

        public virtual void RecalculateClipping() { UpdateClipParent(); }

        public virtual void RecalculateMasking()
        {
            m_ShouldRecalculateStencil = true;
            SetMaterialDirty();
        }
    }

    [RequireComponent(typeof(Graphic))]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized] private Graphic m_Graphic;

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null) m_Graphic = GetComponent<Graphic>();
                return m_Graphic;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDidApplyAnimationProperties();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>Adds a shifted, tinted copy of the mesh under it.</summary>
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        protected Shadow() { }

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set { m_EffectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set { m_UseGraphicAlpha = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; ++i)
            {
                var vt = verts[i];
                verts.Add(vt);
                var v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                var newColor = color;
                if (m_UseGraphicAlpha) newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadow(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }

    /// <summary>Adds four shifted copies of the mesh around it.</summary>
    public class Outline : Shadow
    {
        protected Outline() { }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int count = verts.Count;
            int start = 0;
            int end = count;
            ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x, effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x, -effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x, effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x, -effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    /// <summary>Stencil mask: keeps whether it shows its graphic.</summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        [NonSerialized] private Graphic m_Graphic;
        [SerializeField] private bool m_ShowMaskGraphic = true;

        protected Mask() { }

        public RectTransform rectTransform
        {
            get
            {
                var rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }

        public bool showMaskGraphic
        {
            get { return m_ShowMaskGraphic; }
            set
            {
                if (m_ShowMaskGraphic == value) return;
                m_ShowMaskGraphic = value;
                if (graphic != null) graphic.SetMaterialDirty();
            }
        }

        public Graphic graphic { get { return m_Graphic ?? (m_Graphic = GetComponent<Graphic>()); } }

        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }

        [Obsolete("Not used anymore.")]
        public virtual void OnSiblingGraphicEnabledDisabled() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetMaterialDirty();
            MaskUtilities.NotifyStencilStateChanged(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (graphic != null) graphic.SetMaterialDirty();
            MaskUtilities.NotifyStencilStateChanged(this);
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return true;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            // Returns baseMaterial unchanged, so showMaskGraphic and the stencil have no effect;
            // Unity builds stencil-writing materials here and, when showMaskGraphic is false, one
            // that hides the mask's graphic.
            return baseMaterial;
        }
    }

    /// <summary>Rect clipping: keeps its clippables and hands them the intersection of the enclosing RectMask2D rects.</summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, IClipper
    {
        // Field names are read by reflection in RectMask2DManual: keep them.
        [NonSerialized] private HashSet<IClippable> m_ClipTargets = new HashSet<IClippable>();
        [NonSerialized] private bool m_ShouldRecalculateClipRects;
        [NonSerialized] private List<RectMask2D> m_Clippers = new List<RectMask2D>();
        [NonSerialized] private Rect m_LastClipRectCanvasSpace = new Rect();
        [NonSerialized] private bool m_LastValidClipRect;
        [NonSerialized] private bool m_ForceClip;
        [NonSerialized] private Canvas m_Canvas;
        [SerializeField] private Vector4 m_Padding;

        private static readonly Vector3[] s_Corners = new Vector3[4];

        protected RectMask2D() { }

        /// <summary>
        /// Stored only; Unity's clipping shrinks the mask's canvas rect by this padding, but
        /// PerformClipping here uses canvasRect as it is.
        /// </summary>
        public Vector4 padding { get { return m_Padding; } set { m_Padding = value; } }

        public RectTransform rectTransform
        {
            get
            {
                var rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }

        private Canvas Canvas
        {
            get
            {
                if (m_Canvas == null)
                {
                    var t = transform;
                    while (t != null && m_Canvas == null)
                    {
                        m_Canvas = t.GetComponent<Canvas>();
                        t = t.parent;
                    }
                }
                return m_Canvas;
            }
        }

        /// <summary>This mask's rect in the space of its canvas.</summary>
        public Rect canvasRect
        {
            get
            {
                rectTransform.GetWorldCorners(s_Corners);
                var c = Canvas;
                if (c != null)
                    for (int i = 0; i < 4; ++i) s_Corners[i] = c.transform.InverseTransformPoint(s_Corners[i]);
                return new Rect(s_Corners[0].x, s_Corners[0].y, s_Corners[2].x - s_Corners[0].x, s_Corners[2].y - s_Corners[0].y);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_ShouldRecalculateClipRects = true;
            ClipperRegistry.Register(this);
            MaskUtilities.Notify2DMaskStateChanged(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_ClipTargets.Clear();
            m_Clippers.Clear();
            ClipperRegistry.Unregister(this);
            MaskUtilities.Notify2DMaskStateChanged(this);
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            m_Canvas = null;
            m_ShouldRecalculateClipRects = true;
        }

        protected override void OnCanvasHierarchyChanged()
        {
            m_Canvas = null;
            base.OnCanvasHierarchyChanged();
            m_ShouldRecalculateClipRects = true;
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return true;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        public virtual void PerformClipping()
        {
            if (Canvas == null) return;
            if (m_ShouldRecalculateClipRects)
            {
                MaskUtilities.GetRectMasksForClip(this, m_Clippers);
                m_ShouldRecalculateClipRects = false;
            }

            bool validRect = m_Clippers.Count > 0;
            Rect clipRect = validRect ? m_Clippers[0].canvasRect : new Rect();
            for (int i = 1; i < m_Clippers.Count && validRect; i++)
            {
                var r = m_Clippers[i].canvasRect;
                float xMin = Math.Max(clipRect.x, r.x), yMin = Math.Max(clipRect.y, r.y);
                float xMax = Math.Min(clipRect.x + clipRect.width, r.x + r.width), yMax = Math.Min(clipRect.y + clipRect.height, r.y + r.height);
                if (xMax <= xMin || yMax <= yMin) { validRect = false; clipRect = new Rect(); }
                else clipRect = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
            }

            bool clipRectChanged = clipRect != m_LastClipRectCanvasSpace || validRect != m_LastValidClipRect;
            foreach (var target in m_ClipTargets)
            {
                if (clipRectChanged || m_ForceClip) target.SetClipRect(clipRect, validRect);
                target.Cull(clipRect, validRect);
            }

            m_LastClipRectCanvasSpace = clipRect;
            m_LastValidClipRect = validRect;
            m_ForceClip = false;
        }

        public void AddClippable(IClippable clippable)
        {
            if (clippable == null) return;
            m_ShouldRecalculateClipRects = true;
            if (m_ClipTargets.Add(clippable)) m_ForceClip = true;
        }

        public void RemoveClippable(IClippable clippable)
        {
            if (clippable == null) return;
            m_ShouldRecalculateClipRects = true;
            clippable.SetClipRect(new Rect(), false);
            m_ClipTargets.Remove(clippable);
            m_ForceClip = true;
        }
    }

    /// <summary>Finds the masks that apply to a UI element.</summary>
    public class MaskUtilities
    {
        public static void Notify2DMaskStateChanged(Component mask)
        {
            foreach (var c in mask.GetComponentsInChildren<Component>())
            {
                if (c == null || c.gameObject == mask.gameObject) continue;
                var clippable = c as IClippable;
                if (clippable != null) clippable.RecalculateClipping();
            }
        }

        public static void NotifyStencilStateChanged(Component mask)
        {
            foreach (var c in mask.GetComponentsInChildren<Component>())
            {
                if (c == null || c.gameObject == mask.gameObject) continue;
                var maskable = c as IMaskable;
                if (maskable != null) maskable.RecalculateMasking();
            }
        }

        public static Transform FindRootSortOverrideCanvas(Transform start)
        {
            Canvas canvas = null;
            var t = start;
            while (t != null)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled)
                {
                    canvas = c;
                    if (c.overrideSorting) break;
                }
                t = t.parent;
            }
            return canvas != null ? canvas.transform : null;
        }

        public static int GetStencilDepth(Transform transform, Transform stopAfter)
        {
            int depth = 0;
            if (transform == stopAfter) return depth;
            var t = transform.parent;
            while (t != null)
            {
                var m = t.GetComponent<Mask>();
                if (m != null && m.MaskEnabled() && m.graphic.IsActive()) ++depth;
                if (t == stopAfter) break;
                t = t.parent;
            }
            return depth;
        }

        public static bool IsDescendantOrSelf(Transform father, Transform child)
        {
            if (father == null || child == null) return false;
            if (father == child) return true;
            while (child.parent != null)
            {
                if (child.parent == father) return true;
                child = child.parent;
            }
            return false;
        }

        /// <summary>The nearest active RectMask2D on the element's object or its parents.</summary>
        public static RectMask2D GetRectMaskForClippable(IClippable clippable)
        {
            var t = clippable.rectTransform != null ? (Transform)clippable.rectTransform : clippable.gameObject.transform;
            while (t != null)
            {
                foreach (var m in t.GetComponents<RectMask2D>())
                {
                    if (m != null && m.IsActive() && !ReferenceEquals(m, clippable)) return m;
                }
                t = t.parent;
            }
            return null;
        }

        /// <summary>The active RectMask2Ds from the given one up through its parents, innermost first.</summary>
        public static void GetRectMasksForClip(RectMask2D clipper, List<RectMask2D> masks)
        {
            masks.Clear();
            var t = clipper.transform;
            while (t != null)
            {
                foreach (var m in t.GetComponents<RectMask2D>())
                    if (m != null && m.IsActive()) masks.Add(m);
                var c = t.GetComponent<Canvas>();
                if (c != null && c.overrideSorting) break;
                t = t.parent;
            }
        }
    }

    /// <summary>Keeps the registered clippers; Cull runs their clipping.</summary>
    public class ClipperRegistry
    {
        private static ClipperRegistry s_Instance;
        private readonly List<IClipper> m_Clippers = new List<IClipper>();

        public static ClipperRegistry instance { get { return s_Instance ?? (s_Instance = new ClipperRegistry()); } }

        public void Cull()
        {
            foreach (var c in m_Clippers.ToArray()) c.PerformClipping();
        }

        public static void Register(IClipper c)
        {
            if (c != null && !instance.m_Clippers.Contains(c)) instance.m_Clippers.Add(c);
        }

        public static void Unregister(IClipper c)
        {
            instance.m_Clippers.Remove(c);
        }
    }
}
