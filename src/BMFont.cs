/*
 * Lays out and draws text with a bitmap font. Characters become ColoredChar lists, either plain or
 * with colour tags resolved. SplitLines breaks them into lines by advance width, and Fill turns
 * each visible glyph into a four-vertex quad placed by the generation settings' extents, pivot and
 * anchor. Measuring and filling share Advance and SplitLines, so they use the same widths. Glyph
 * lookup goes through a dictionary built lazily from the serialized list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bitmap font: the glyph rectangles of one texture (as a BMFont export describes them) and
/// the material that draws it. It measures text and builds the quads TextV2 draws, in font
/// pixels.
/// </summary>
[CreateAssetMenu(menuName = "UI/BMFont")]
public class BMFont : ScriptableObject
{
    [Serializable]
    public class Glyph
    {
        public int id;
        public float x;
        public float y;
        public float width;
        public float height;
        public float xOffset;
        public float yOffset;
        /// <summary>
        /// How far the pen moves after this character, whether or not it has a visible quad.
        /// </summary>
        public float xAdvance;
    }

    private struct ColoredChar
    {
        public char Char;
        public Color32 Color;
        /// <summary>
        /// Set only for characters inside a colour tag; the others take the settings' colour, since
        /// a default Color32 alone can't be told from transparent black.
        /// </summary>
        public bool HasColor;
    }

    [SerializeField] private Material material;
    [SerializeField] private int lineHeight = 16;
    [SerializeField] private int textureWidth = 256;
    [SerializeField] private int textureHeight = 256;
    [SerializeField] private List<Glyph> glyphs = new List<Glyph>();

    /// <summary>
    /// Built on the first GetGlyph call and not rebuilt afterwards; a duplicate id keeps the last
    /// glyph in the list.
    /// </summary>
    private Dictionary<int, Glyph> glyphsById;

    public Material Material { get { return material; } }

    public int LineHeight { get { return lineHeight; } }

    private Glyph GetGlyph(char c)
    {
        if (glyphsById == null)
        {
            glyphsById = new Dictionary<int, Glyph>();
            foreach (Glyph g in glyphs)
            {
                glyphsById[g.id] = g;
            }
        }
        Glyph glyph;
        // The char converts to its int code, so a glyph is found only when its id equals the
        // character's UTF-16 value; any other character returns null.
        return glyphsById.TryGetValue(c, out glyph) ? glyph : null;
    }

    /// <summary>
    /// Advance of a character; a character the font lacks takes the width of a space, or half a
    /// line height.
    /// </summary>
    private float Advance(char c)
    {
        Glyph glyph = GetGlyph(c);
        if (glyph != null)
        {
            return glyph.xAdvance;
        }
        Glyph space = GetGlyph(' ');
        // Example: with lineHeight 16 and no space glyph, a missing character advances 8.
        return space != null ? space.xAdvance : lineHeight / 2f;
    }

    private float Measure(List<ColoredChar> line)
    {
        float width = 0;
        foreach (ColoredChar c in line)
        {
            width += Advance(c.Char);
        }
        return width;
    }

    /// <summary>
    /// The width of the widest line.
    /// </summary>
    public float GetPreferredWidth(string text, TextAnchor alignment)
    {
        float width = 0;
        // Lines are split only at line breaks here, with no wrapping, so the result is the width
        // of the widest hard line.
        foreach (List<ColoredChar> line in SplitLines(Plain(text), false, 0))
        {
            width = Mathf.Max(width, Measure(line));
        }
        return width;
    }

    public float GetPreferredHeight(string text, TextAnchor alignment, int lineSpacing, bool isWrapped, float width)
    {
        // Without this, empty text would still count the single empty line that SplitLines
        // returns.
        if (string.IsNullOrEmpty(text))
        {
            return 0;
        }
        // Spacing scales the line height, and zero or negative spacing counts as 1. Example: 3
        // lines at lineHeight 16 and spacing 1 give 48.
        int lines = SplitLines(Plain(text), isWrapped, width).Count;
        float spacing = lineSpacing > 0 ? lineSpacing : 1;
        return lines * lineHeight * spacing;
    }

    /// <summary>
    /// Builds the quads of the text as is, tags included.
    /// </summary>
    public void FillVerts(string text, TextGenerationSettings settings, List<UIVertex> verts)
    {
        Fill(Plain(text), settings, verts);
    }

    /// <summary>
    /// Builds the quads of rich text: &lt;color=#rrggbb(aa)&gt;...&lt;/color&gt; colours the
    /// characters between, and the tags themselves are not drawn.
    /// </summary>
    public void FillVertsColored(string text, TextGenerationSettings settings, List<UIVertex> verts)
    {
        Fill(Rich(text), settings, verts);
    }

    private void Fill(List<ColoredChar> chars, TextGenerationSettings settings, List<UIVertex> verts)
    {
        verts.Clear();
        Vector2 extents = settings.generationExtents * settings.scaleFactor;
        bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap;
        List<List<ColoredChar>> lines = SplitLines(chars, wrap, extents.x);

        float spacing = settings.lineSpacing > 0 ? settings.lineSpacing : 1;
        float step = lineHeight * spacing;
        float textHeight = lines.Count * step;

        Vector2 anchor = TextV2.GetTextAnchorPivot(settings.textAnchor);
        float left = -settings.pivot.x * extents.x;
        float top = (1 - settings.pivot.y) * extents.y;
        // y starts at the top of the first line, and the anchor decides how the spare height is
        // shared. Example: extents 200 by 100, pivot (0.5, 0.5), an anchor pivot of (0.5, 0.5) and
        // 2 lines of 16 give top 50 and y = 50 - 68 times 0.5 = 16.
        float y = top - (extents.y - textHeight) * (1 - anchor.y);

        Color32 baseColor = settings.color;
        foreach (List<ColoredChar> line in lines)
        {
            // Each line is aligned on its own. With left -100, width 200 and a 60-wide line at
            // anchor x 0.5, x = -100 + 140 times 0.5 = -30.
            float x = left + (extents.x - Measure(line)) * anchor.x;
            foreach (ColoredChar c in line)
            {
                Glyph glyph = GetGlyph(c.Char);
                // Glyphs with no area, such as a space, add no quad but still move the pen.
                if (glyph != null && glyph.width > 0 && glyph.height > 0)
                {
                    AddQuad(verts, glyph, x, y, c.HasColor ? c.Color : baseColor);
                }
                x += Advance(c.Char);
            }
            y -= step;
        }
    }

    private void AddQuad(List<UIVertex> verts, Glyph glyph, float penX, float penY, Color32 color)
    {
        float x0 = penX + glyph.xOffset;
        float y0 = penY - glyph.yOffset;
        float x1 = x0 + glyph.width;
        float y1 = y0 - glyph.height;

        // Glyph rectangles count from the texture's top left; UVs count from its bottom left.
        float u0 = glyph.x / textureWidth;
        // Example: a glyph at x 32, y 0, 16 by 16 in a 256 texture maps to u 0.125 to 0.1875 and
        // to v from 1 down to 0.9375.
        float u1 = (glyph.x + glyph.width) / textureWidth;
        float v0 = 1 - glyph.y / textureHeight;
        float v1 = 1 - (glyph.y + glyph.height) / textureHeight;

        verts.Add(MakeVertex(x0, y1, u0, v1, color));
        verts.Add(MakeVertex(x0, y0, u0, v0, color));
        verts.Add(MakeVertex(x1, y0, u1, v0, color));
        verts.Add(MakeVertex(x1, y1, u1, v1, color));
    }

    private static UIVertex MakeVertex(float x, float y, float u, float v, Color32 color)
    {
        UIVertex vertex = UIVertex.simpleVert;
        vertex.position = new Vector3(x, y, 0);
        vertex.uv0 = new Vector2(u, v);
        vertex.color = color;
        return vertex;
    }

    /// <summary>
    /// Splits at line breaks and, when wrapping, before the word that would pass the width; a
    /// single word wider than the width is broken between characters.
    /// </summary>
    private List<List<ColoredChar>> SplitLines(List<ColoredChar> chars, bool wrap, float width)
    {
        var lines = new List<List<ColoredChar>>();
        var line = new List<ColoredChar>();
        float lineWidth = 0;
        int lastSpace = -1;

        foreach (ColoredChar c in chars)
        {
            if (c.Char == '\n')
            {
                lines.Add(line);
                line = new List<ColoredChar>();
                lineWidth = 0;
                lastSpace = -1;
                continue;
            }

            float advance = Advance(c.Char);
            // A break is taken only before a non-space character that would pass the width, and
            // only when the line already holds something. So a lone character wider than the width
            // still gets a line, and spaces may run past the edge.
            if (wrap && width > 0 && line.Count > 0 && lineWidth + advance > width && c.Char != ' ')
            {
                List<ColoredChar> rest;
                if (lastSpace >= 0)
                {
                    rest = line.GetRange(lastSpace + 1, line.Count - lastSpace - 1);
                    // Word wrap: the part after the last space moves to the next line and the
                    // space itself is dropped. Example with advances of 10 and width 40: "ab cde"
                    // gives "ab" then "cde", with d pushing c down.
                    line.RemoveRange(lastSpace, line.Count - lastSpace);
                }
                else
                {
                    // With no space on the line, the break falls between characters and the
                    // current one starts the new line.
                    rest = new List<ColoredChar>();
                }
                lines.Add(line);
                line = rest;
                lineWidth = Measure(line);
                lastSpace = -1;
            }

            if (c.Char == ' ')
            {
                lastSpace = line.Count;
            }
            line.Add(c);
            lineWidth += advance;
        }
        // The last line is always added, so text with no characters yields one empty line.
        lines.Add(line);
        return lines;
    }

    private static List<ColoredChar> Plain(string text)
    {
        var chars = new List<ColoredChar>();
        if (text != null)
        {
            foreach (char c in text)
            {
                chars.Add(new ColoredChar { Char = c });
            }
        }
        return chars;
    }

    private static List<ColoredChar> Rich(string text)
    {
        var chars = new List<ColoredChar>();
        if (text == null)
        {
            return chars;
        }

        var colors = new Stack<Color32>();
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] == '<')
            {
                // A '<' with no later '>', or a tag that is neither a valid colour nor /color, is
                // kept as ordinary characters.
                int end = text.IndexOf('>', i);
                if (end > i)
                {
                    string tag = text.Substring(i + 1, end - i - 1);
                    Color parsed;
                    if (tag.StartsWith("color=", StringComparison.OrdinalIgnoreCase) &&
                        ColorUtility.TryParseHtmlString(tag.Substring(6).Trim('"'), out parsed))
                    {
                        // Nested tags stack: the innermost colour wins, and a closing tag restores
                        // the outer one.
                        colors.Push(parsed);
                        i = end + 1;
                        continue;
                    }
                    if (string.Equals(tag, "/color", StringComparison.OrdinalIgnoreCase))
                    {
                        if (colors.Count > 0)
                        {
                            colors.Pop();
                        }
                        i = end + 1;
                        continue;
                    }
                }
            }

            var c = new ColoredChar { Char = text[i] };
            if (colors.Count > 0)
            {
                c.Color = colors.Peek();
                c.HasColor = true;
            }
            chars.Add(c);
            i++;
        }
        return chars;
    }
}
