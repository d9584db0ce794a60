/*
 * UI graphic that draws text with a bitmap font (BMFont) instead of Unity's dynamic fonts and
 * reports its preferred size to the layout system. When it is enabled or given a new font, it asks
 * the game's FontsController for the language-specific replacement unless DenyFontReplacing is
 * set. OnPopulateMesh builds generation settings, can shorten the text with "..." to fit the rect
 * width, has the font fill raw vertices, scales them by 1 / pixelsPerUnit and adds them to the
 * mesh as quads. Nothing is drawn while the font is null.
 */
using PRILEVIO.UI;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[AddComponentMenu("UI/TextV2", 12)]
public class TextV2 : MaskableGraphic, ILayoutElement {
	public bool DenyFontReplacing { get; set; }

	/// <summary>
	/// Prefers the font material's texture, then the graphic's own material, then the base default.
	/// </summary>
	public override Texture mainTexture {
		get {
			if( m_bmFont != null && m_bmFont.Material != null && m_bmFont.Material.mainTexture != null ) {
				return m_bmFont.Material.mainTexture;
			}

			if( m_Material != null ) {
				return m_Material.mainTexture;
			}
			return base.mainTexture;
		}
	}

	public BMFont font {
		get {
			return m_bmFont;
		}

		// The replacement step may swap in another font, so the getter can return something other
		// than the value just assigned.
		set {
			if (m_bmFont == value) {
				return;
			}

			m_bmFont = value;
			TryReplaceFont();

			SetAllDirty();
		}
	}

	/// <summary>
	/// Re-runs the replacement on every enable, so a change of current library is picked up when
	/// the component is enabled again.
	/// </summary>
	protected override void OnEnable() {
		TryReplaceFont();
		base.OnEnable();
	}

	/// <summary>
	/// Skipped while Game.Instance is null; a font outside the default library comes back
	/// unchanged.
	/// </summary>
	void TryReplaceFont() {
		if (!DenyFontReplacing && Game.Instance != null) {
			m_bmFont = Game.Instance.FontsController.GetCurrentOverrideFont(m_bmFont);
		}
	}

	[SerializeField] BMFont m_bmFont;

	/// <summary>
	/// Text that's being displayed by the Text.
	/// </summary>

	public virtual string text {
		get {
			return m_Text;
		}

		set {
            // Unity's overloaded comparison makes this true for a destroyed component, so setting
            // text on one does nothing.
            if (this == null) {
                return;
            }

			// Null and empty are treated alike: both store an empty string, and nothing is dirtied
			// if the text is already empty.
			if (string.IsNullOrEmpty(value)) {
				if (string.IsNullOrEmpty(m_Text)) {
					return;
				}
				m_Text = "";
				m_TruncatedText = "";
				SetVerticesDirty();
			} else if (m_Text != value) {
				m_Text = value;
				// Truncation needs the font to measure width, so without a font the full text is
				// kept.
				m_TruncatedText = m_bmFont != null ? GetTruncatedText(value) : value;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
	}


	/// <summary>
	/// Only for TruncateAndAddDots. Drops one trailing character at a time and appends "..." until
	/// the result fits. Example: if "Settings" is too wide it tries "Setting...", "Settin...", and
	/// so on. If even "..." alone doesn't fit, it falls back to a prefix without dots. Needs a
	/// non-null font.
	/// </summary>
	string GetTruncatedText(string fullText) {
		if (horizontalOverflow != HorizontalWrapModeV2.TruncateAndAddDots) {
			return fullText;
		}

		if (IsTextFitting(fullText)) {
			return fullText;
		}

		string shorterText = fullText;

		while (true) {
			if (shorterText.Length == 0) {
				return GetFittingTextWithoutDots(fullText);
			}

			shorterText = shorterText.Substring(0, shorterText.Length - 1);

			string textToTry = shorterText + "...";
			if (IsTextFitting(textToTry)) {
				return textToTry;
			}
		}
	}

	/// <summary>
	/// Grows a prefix one character at a time and returns the last one that fit; example with
	/// "Hello": if "Hel" is too wide, the result is "He".
	/// </summary>
	string GetFittingTextWithoutDots(string fullText) {
		string fittingText = "";

		for (int textLengthToTry = 1; textLengthToTry < fullText.Length; textLengthToTry++) {
			string textToTry = fullText.Substring(0, textLengthToTry);
			if (!IsTextFitting(textToTry)) {
				return fittingText;

			} else {
				fittingText = textToTry;
			}
		}

		return "";
	}

	/// <summary>
	/// Compares the font's preferred width with the rect width converted to font pixels (width
	/// times pixelsPerUnit).
	/// </summary>
	bool IsTextFitting(string textToTry) {
		var width = rectTransform.rect.width* pixelsPerUnit;
		var newWidth = m_bmFont.GetPreferredWidth(textToTry, alignment);
		return newWidth <= width;
	}
	
	/// <summary>
	/// Get or set the text's TextAnchor
	/// </summary>

	public TextAnchor alignment {
		get {
			return (m_FontData.alignment);
		}

		set {
            if (this == null) {
                return;
            }

            if (m_FontData.alignment == value) {
				return;
			}

            m_FontData.alignment = value;
			SetVerticesDirty();
			SetLayoutDirty();
		}
	}

	/// <summary>
	/// Get or set the text's alignByGeometry setting.
	/// </summary>

	public bool alignByGeometry {
		get {
			return (m_FontData.alignByGeometry);
		}

		set {
            if (this == null) {
                return;
            }

            if (m_FontData.alignByGeometry == value) {
				return;
			}

            m_FontData.alignByGeometry = value;
			SetVerticesDirty();
		}
	}

	/// <summary>
	/// Get or set the text's HorizontalWrapAxis setting.
	/// </summary>

	public HorizontalWrapModeV2 horizontalOverflow {
		get {
			return (m_FontData.horizontalOverflow);
		}

		set {
            if (this == null) {
                return;
            }

            if (m_FontData.horizontalOverflow == value) {
				return;
			}

            m_FontData.horizontalOverflow = value;
			SetVerticesDirty();
			SetLayoutDirty();
		}
	}

	/// <summary>
	/// Get or set the text's line spacing setting.
	/// </summary>

	public float lineSpacing {
		get {
			return (m_FontData.lineSpacing);
		}

		set {
            if (this == null) {
                return;
            }

            if (m_FontData.lineSpacing == value) {
				return;
			}

            m_FontData.lineSpacing = value;
			SetVerticesDirty();
			SetLayoutDirty();
		}
	}

	/// <summary>
	/// Value by which the Text is pixels per unit. 
	/// </summary>

	public float pixelsPerUnit {
		// Returns 1 without a canvas and whenever a bitmap font is set, so glyph vertices are used
		// unscaled; the canvas scale factor applies only when no font is set.
		get {
			var localCanvas = canvas;
            if (!localCanvas)
				return 1;

            if (m_bmFont == null) {
                return localCanvas.scaleFactor;
            }

			return 1;
		}
	}

	/// <summary>
	/// No geometry update runs without a font.
	/// </summary>
	override protected void UpdateGeometry() {
		if( m_bmFont != null ) {
			base.UpdateGeometry();
		}
	}


	/// <summary>
	/// Text-specific generation settings for the given extents.
	/// </summary>
	/// <param name="extents"></param>
	/// <returns></returns>

	public TextGenerationSettings GetGenerationSettings(Vector2 extents) {
		// TruncateAndAddDots has no Unity counterpart, so it is generated as Overflow and the
		// truncation is done on the string. The other modes are cast directly, which relies on
		// their values matching HorizontalWrapMode.
		var horizontalWrapMode = HorizontalWrapMode.Wrap;
		if (m_FontData.horizontalOverflow == HorizontalWrapModeV2.TruncateAndAddDots) {
			horizontalWrapMode = HorizontalWrapMode.Overflow;
		} else {
			horizontalWrapMode = (UnityEngine.HorizontalWrapMode)m_FontData.horizontalOverflow;
		}
		var settings = new TextGenerationSettings {
			generationExtents = extents,
			textAnchor = m_FontData.alignment,
			alignByGeometry = m_FontData.alignByGeometry,
			scaleFactor = pixelsPerUnit,
			color = color,
			font = null,
			pivot = rectTransform.pivot,
			richText = m_FontData.richText,
			lineSpacing = m_FontData.lineSpacing,
			fontStyle = m_FontData.fontStyle,
			resizeTextForBestFit = m_FontData.bestFit,
			updateBounds = false,
			horizontalOverflow = horizontalWrapMode,
			verticalOverflow = m_FontData.verticalOverflow
		};

		return settings;
	}

	/// <summary>
	/// Returns the text position in relation to the pivot.
	/// </summary>

	public static Vector2 GetTextAnchorPivot(TextAnchor anchor) {
		switch (anchor) {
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

	protected static Material s_DefaultText;

	[NonSerialized]
	protected bool m_DisableFontTextureRebuiltCallback = false;

	/// <summary>
	/// Holds one quad at a time while vertices are copied into the VertexHelper.
	/// </summary>
	readonly UIVertex[] m_TempVerts = new UIVertex[4];

	protected override void OnPopulateMesh(VertexHelper toFill) {
		if (m_bmFont == null) {
			return;
		}

		Vector2 extents = rectTransform.rect.size;
		TextGenerationSettings settings = GetGenerationSettings(extents);

		// Recomputed on every rebuild, since it is measured against the current rect width.
		m_TruncatedText = GetTruncatedText(m_Text);
		string textToUse = horizontalOverflow == HorizontalWrapModeV2.TruncateAndAddDots ? m_TruncatedText : m_Text;

		// Rich text uses the coloured fill path, plain text the simple one.
		if (!settings.richText) {
			m_bmFont.FillVerts(textToUse, settings, verts);
		} else {
			m_bmFont.FillVertsColored(textToUse, settings, verts);
		}

		float unitsPerPixel = 1 / pixelsPerUnit;

		int vertCount = verts.Count;

		// Apply the offset to the vertices
		Vector2 roundingOffset = verts.Count > 0 ? new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel : new Vector2(0, 0);
		// roundingOffset is how far the first vertex moves when snapped to the pixel grid, and it
		// is then added to every vertex. Example: if snapping moves x from 10.3 to 10, the whole
		// text shifts by -0.3.
		roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;

		toFill.Clear();
		if (roundingOffset != Vector2.zero) {
			var tempVerts = m_TempVerts;

			// Vertices arrive four per glyph quad; i & 3 cycles 0 to 3 and every fourth vertex
			// flushes a quad, so a count that isn't a multiple of four leaves its last vertices
			// unused.
			for (int i = 0; i < vertCount; ++i) {
				int tempVertsIndex = i & 3;
				tempVerts[tempVertsIndex] = verts[i];
				tempVerts[tempVertsIndex].position *= unitsPerPixel;
				tempVerts[tempVertsIndex].position.x += roundingOffset.x;
				tempVerts[tempVertsIndex].position.y += roundingOffset.y;
				if (tempVertsIndex == 3)
					toFill.AddUIVertexQuad(tempVerts);
			}

		} else {
			var tempVerts = m_TempVerts;
			for (int i = 0; i < vertCount; ++i) {
				int tempVertsIndex = i & 3;
				tempVerts[tempVertsIndex] = verts[i];
				tempVerts[tempVertsIndex].position *= unitsPerPixel;
				if (tempVertsIndex == 3)
					toFill.AddUIVertexQuad(tempVerts);
			}
		}
	}

	public virtual void CalculateLayoutInputHorizontal() {}
	public virtual void CalculateLayoutInputVertical() {}

	public virtual float minWidth {
		get { return 0; }
	}

	/// <summary>
	/// Font-pixel width divided by pixelsPerUnit gives layout units; measured on the full text, not
	/// the truncated one.
	/// </summary>
	public virtual float preferredWidth {
		get {
			if (m_bmFont == null) {
				return 0;
			}
			return m_bmFont.GetPreferredWidth(m_Text, alignment) / pixelsPerUnit;
		}
	}

	/// <summary>
	/// -1 tells the layout system this element takes no flexible space.
	/// </summary>
	public virtual float flexibleWidth {
		get { return -1; }
	}

	public virtual float minHeight {
		get { return 0; }
	}

	/// <summary>
	/// Wrapping is requested only in Wrap mode, with the rect width in font pixels as the limit;
	/// lineSpacing is truncated to an int.
	/// </summary>
	public virtual float preferredHeight {
		get {
			var bmFont = m_bmFont;
			if (bmFont == null) {
				return 0;
			}

			bool isWrapped = horizontalOverflow == HorizontalWrapModeV2.Wrap;
			var preferredHeight = bmFont.GetPreferredHeight(m_Text, alignment, (int)lineSpacing, isWrapped, rectTransform.rect.width * pixelsPerUnit);
			return preferredHeight / pixelsPerUnit;
		}
	}

	public virtual float flexibleHeight {
		get { return -1; }
	}

	public virtual int layoutPriority {
		get { return 0; }
	}

    [TextAreaAttribute(3, 10)]
	[SerializeField] protected string m_Text = String.Empty;
    /// <summary>
    /// Ellipsis version of m_Text, rebuilt by the text setter and on every mesh population.
    /// </summary>
    private string m_TruncatedText = string.Empty;
	[SerializeField] FontDataV2 m_FontData = FontDataV2.defaultFontData;

	/// <summary>
	/// Receives the font's raw vertices, in font pixels, before scaling.
	/// </summary>
	List<UIVertex> verts = new List<UIVertex>();
}
