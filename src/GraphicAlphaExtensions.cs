using PRILEVIO.Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets only the alpha of a UI graphic's or a sprite's colour.
/// </summary>
public static class GraphicAlphaExtensions
{
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        graphic.color = graphic.color.WithAlpha(alpha);
    }

    public static void SetAlpha(this SpriteRenderer renderer, float alpha)
    {
        renderer.color = renderer.color.WithAlpha(alpha);
    }
}
