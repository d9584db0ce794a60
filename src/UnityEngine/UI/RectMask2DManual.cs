/*
 * Subclasses RectMask2D so that children are clipped to a separately assigned maskRect instead of
 * this object's own rect. Private base fields are reached through reflection, with the FieldInfo
 * objects looked up lazily and cached. PerformClipping repeats the base clip-and-cull pass, but
 * manual masks in the chain supply a rect built from maskRect's corners in the local space of the
 * outermost parent canvas. Without maskRect that rect is so large that nothing is clipped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using PRILEVIO.UnityEngine.UI;

namespace UnityEngine.UI
{
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	[AddComponentMenu("UI/Rect Mask 2D Manual", 14)]
	[RequireComponent(typeof(RectTransform))]
	public class RectMask2DManual : RectMask2D
	{
        #region FIELDS

        /// <summary>
        /// Its world corners set the clip area; when it is unassigned the children are not clipped.
        /// </summary>
        [SerializeField]
        private RectTransform maskRect;

        private HashSet<IClippable> clipTargets;
        private FieldInfo fieldShouldRecalculateClipRects;
        private FieldInfo fieldClippers;
        private FieldInfo fieldLastClipRectCanvasSpace;
        private FieldInfo fieldLastValidClipRect;
        private FieldInfo fieldForceClip;
        private FieldInfo fieldCanvas;
        /// <summary>
        /// Reused corner buffers: this one for maskRect, maskCorners for this object's own rect.
        /// </summary>
        private readonly Vector3[] maskWorldCorners = new Vector3[4];
        private readonly Vector3[] maskCorners = new Vector3[4];

        #endregion

        protected RectMask2DManual()
        { }

        #region FIELDS_ACCESSORS

        /// <summary>
        /// The base set itself is cached, not its FieldInfo. GetType().BaseType is RectMask2D only
        /// while RectMask2DManual is the runtime type, which every reflected accessor here assumes.
        /// </summary>
        private HashSet<IClippable> ClipTargets
        {
            get
            {
                return clipTargets ??
                    (clipTargets = GetType().BaseType.GetField("m_ClipTargets",
                    BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(this) as HashSet<IClippable>);
            }
        }

        private FieldInfo Field_m_ShouldRecalculateClipRects
        {
            get
            {
                return fieldShouldRecalculateClipRects ??
                    (fieldShouldRecalculateClipRects = GetType().BaseType
                    .GetField("m_ShouldRecalculateClipRects",
                    BindingFlags.NonPublic | BindingFlags.Instance));
            }
        }

        private FieldInfo Field_m_Clippers
        {
            get
            {
                return fieldClippers ??
                    (fieldClippers = GetType().BaseType
                    .GetField("m_Clippers",
                    BindingFlags.NonPublic | BindingFlags.Instance));
            }
        }

        private FieldInfo Field_m_LastClipRectCanvasSpace
        {
            get
            {
                return fieldLastClipRectCanvasSpace ??
                    (fieldLastClipRectCanvasSpace = GetType().BaseType
                    .GetField("m_LastClipRectCanvasSpace",
                    BindingFlags.NonPublic | BindingFlags.Instance));
            }
        }

        private FieldInfo Field_m_LastValidClipRect
        {
            get
            {
                return fieldLastValidClipRect ??
                    (fieldLastValidClipRect = GetType().BaseType
                    .GetField("m_LastValidClipRect",
                    BindingFlags.NonPublic | BindingFlags.Instance));
            }
        }

        private FieldInfo Field_m_ForceClip
        {
            get
            {
                return fieldForceClip ??
                    (fieldForceClip = GetType().BaseType.GetField("m_ForceClip",
                    BindingFlags.NonPublic | BindingFlags.Instance));
            }
        }

        private FieldInfo Field_m_Canvas
        {
            get
            {
                return fieldCanvas ??
                    (fieldCanvas = GetType().BaseType.GetField("m_Canvas",
                    BindingFlags.NonPublic | BindingFlags.Instance));
            }
        }

        /// <summary>
        /// When the base field is empty, the last canvas returned by GetComponentsInParent, the
        /// outermost active one, is looked up and written back into the base field, so later reads
        /// skip the search.
        /// </summary>
        private Canvas ManualCanvas
        {
            get
            {
                if (Get_m_Canvas() == null)
                {
                    List<Canvas> list = ListPool<Canvas>.Get();
                    gameObject.GetComponentsInParent<Canvas>(false, list);

                    if (list.Count > 0)
                        Set_m_Canvas(list[list.Count - 1]);
                    else
                        Set_m_Canvas(null);

                    ListPool<Canvas>.Release(list);
                }
                return Get_m_Canvas();
            }
        }

        /// <summary>
        /// Repeats the outermost-canvas lookup on every read without caching, then maps maskRect
        /// into that canvas's space.
        /// </summary>
        private Rect ManualMaskCanvasRect
        {
            get
            {
                Canvas manualcanvas = null;

                List<Canvas> canvasList = ListPool<Canvas>.Get();
                gameObject.GetComponentsInParent<Canvas>(false, canvasList);

                if (canvasList.Count > 0)
                {
                    manualcanvas = canvasList[canvasList.Count - 1];
                }

                ListPool<Canvas>.Release(canvasList);

                return GetCanvasRect(manualcanvas);
            }
        }

        /// <summary>
        /// Maps this object's own corners into root canvas space; corner 0 is bottom-left and
        /// corner 2 is top-right, so the result is an axis-aligned rect. With no canvas, the
        /// corners stay in world space.
        /// </summary>
        private Rect ManualRootCanvasRect
        {
            get
            {
                rectTransform.GetWorldCorners(maskCorners);

                if (!ReferenceEquals(ManualCanvas, null))
                {
                    Canvas rootCanvas = ManualCanvas.rootCanvas;
                    for (var i = 0; i < 4; ++i)
                        maskCorners[i] = rootCanvas.transform.InverseTransformPoint(maskCorners[i]);
                }

                Rect result = new Rect(
                    maskCorners[0].x,
                    maskCorners[0].y,
                    maskCorners[2].x - maskCorners[0].x,
                    maskCorners[2].y - maskCorners[0].y);

                return result;
            }
        }

        #region ORIGINAL_COD2

        /// <summary>
        /// Intersects the rects of every clipper in the chain. An empty list, or a result with no
        /// area, gives an empty rect marked invalid.
        /// </summary>
        private static Rect FindCullAndClipWorldRect(List<RectMask2D> rectMaskParents, out bool validRect)
        {
            if (rectMaskParents.Count == 0)
            {
                validRect = false;
                return new Rect();
            }

            Rect rect = GetCanvasRect(rectMaskParents[0]);

            for (var i = 1; i < rectMaskParents.Count; ++i)
            {
                rect = RectIntersect(rect, GetCanvasRect(rectMaskParents[i]));
            }

            var zero1 = rect.width <= 0f || rect.height <= 0f;
            if (zero1)
            {
                validRect = false;
                return new Rect();
            }

            var vector1 = new Vector3(rect.x, rect.y, 0.0f);
            var vector2 = new Vector3(rect.x + rect.width, rect.y + rect.height, 0.0f);
            validRect = true;
            return new Rect(vector1.x, vector1.y, vector2.x - vector1.x, vector2.y - vector1.y);
        }

        /// <summary>
        /// Manual masks contribute their maskRect area; plain RectMask2D masks use their own
        /// canvasRect.
        /// </summary>
        private static Rect GetCanvasRect(RectMask2D mask)
        {
            RectMask2DManual actualMask = mask as RectMask2DManual;

            return actualMask != null ? actualMask.ManualMaskCanvasRect : mask.canvasRect;
        }

        /// <summary>
        /// Example: (0,0,100,100) and (50,50,100,100) give (50,50,50,50). Disjoint rects give a
        /// zero rect, which the caller then treats as invalid.
        /// </summary>
        private static Rect RectIntersect(Rect a, Rect b)
        {
            float left = Mathf.Max(a.x, b.x);
            float right = Mathf.Min(a.x + a.width, b.x + b.width);
            float bottom = Mathf.Max(a.y, b.y);
            float top = Mathf.Min(a.y + a.height, b.y + b.height);
            if (right >= left && top >= bottom)
            {
                return new Rect(left, bottom, right - left, top - bottom);
            }
            else
            {
                return new Rect(0f, 0f, 0f, 0f);
            }
        }

        #endregion

        #region GET_SET

        /// <summary>
        /// These wrappers read and write base fields by reflection; each cast assumes the field's
        /// type in RectMask2D.
        /// </summary>
        private bool Get_m_ShouldRecalculateClipRects()
		{
			return (bool)Field_m_ShouldRecalculateClipRects
				.GetValue(this);
		}

		private void Set_m_ShouldRecalculateClipRects(bool value)
		{
			Field_m_ShouldRecalculateClipRects
				.SetValue(this, value);
		}

		private List<RectMask2D> Get_m_Clippers()
		{
			return (List<RectMask2D>)Field_m_Clippers
				.GetValue(this);
		}

		private Rect Get_m_LastClipRectCanvasSpace()
		{
			return (Rect)Field_m_LastClipRectCanvasSpace
				.GetValue(this);
		}

		private bool Get_m_LastValidClipRect()
		{
			return (bool)Field_m_LastValidClipRect.GetValue(this);
		}

		private void Set_m_LastValidClipRect(bool value)
		{
			Field_m_LastValidClipRect
				.SetValue(this, value);
		}

		private void Set_m_LastClipRectCanvasSpace(Rect value)
		{
			Field_m_LastClipRectCanvasSpace
				.SetValue(this, value);
		}

		private bool Get_m_ForceClip()
		{
			return (bool)Field_m_ForceClip.GetValue(this);
		}

		private void Set_m_ForceClip(bool value)
		{
			Field_m_ForceClip
				.SetValue(this, value);
		}

		private Canvas Get_m_Canvas()
		{
			return (Canvas)Field_m_Canvas.GetValue(this);
		}

		private void Set_m_Canvas(Canvas value)
		{
			Field_m_Canvas.SetValue(this, value);
		}

        #endregion

        #endregion


        #region FIELDS_BODY_COD2

        /// <summary>
        /// Does nothing until a parent canvas is found, which also keeps the canvas-dependent steps
        /// below from running without one.
        /// </summary>
        public override void PerformClipping()
        {
            if (!ReferenceEquals(ManualCanvas, null))
            {
                if (Get_m_ShouldRecalculateClipRects())
                {
                    // The clipper list is only refilled when the base class has flagged it stale.
                    MaskUtilities.GetRectMasksForClip((RectMask2D)this, Get_m_Clippers());
                    Set_m_ShouldRecalculateClipRects(false);
                }

                bool validRect = true;
                Rect rect = FindCullAndClipWorldRect(Get_m_Clippers(), out validRect);
                RenderMode? renderMode = ManualCanvas.rootCanvas.renderMode;
                // When the root canvas renders in ScreenSpaceCamera mode and the clip rect misses
                // this object's own rect, every target is culled with a zero rect.
                bool flag = (renderMode.Value == RenderMode.ScreenSpaceCamera || !renderMode.HasValue)
                    && !rect.Overlaps(ManualRootCanvasRect, true);

                // True when the clip rect changed since the last pass. Clip rects are pushed only
                // then or when forced, and culling is redone for non-MaskableGraphic targets,
                // moved renderers or a changed rect.
                bool flag3 = rect != Get_m_LastClipRectCanvasSpace();

                foreach (IClippable current in ClipTargets)
                {
                    if (flag3 || Get_m_ForceClip())
                        current.SetClipRect(rect, validRect);
                    MaskableGraphic maskableGraphic = current as MaskableGraphic;
                    if (maskableGraphic == null || maskableGraphic.canvasRenderer.hasMoved || flag3)
                        current.Cull(flag ? Rect.zero : rect, flag ? false : validRect);
                }

                // Storing the rect and clearing the force flag means the next pass updates targets
                // only if something changed.
                Set_m_LastClipRectCanvasSpace(rect);
                Set_m_ForceClip(false);
            }
        }

        #endregion

        #region NEW
        /// <summary>
        /// A null canvas gives an empty rect. A null maskRect gives a rect from -MaxValue/2 to
        /// +MaxValue/2 on both axes, so nothing is clipped. Otherwise maskRect's corners are mapped
        /// into the canvas's local space.
        /// </summary>
        private Rect GetCanvasRect(Canvas c)
        {
            if (c == null)
                return new Rect();

            if (maskRect == null)
                return new Rect(-float.MaxValue / 2f, -float.MaxValue / 2f, float.MaxValue, float.MaxValue);

            maskRect.GetWorldCorners(maskWorldCorners);

            var transform = c.GetComponent<Transform>();
            for (var i = 0; i < 4; ++i)
                maskWorldCorners[i] = transform.InverseTransformPoint(maskWorldCorners[i]);

            return new Rect(
                maskWorldCorners[0].x,
                maskWorldCorners[0].y,
                maskWorldCorners[2].x - maskWorldCorners[0].x,
                maskWorldCorners[2].y - maskWorldCorners[0].y);
        }

        #endregion
    }
}
