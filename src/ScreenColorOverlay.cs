using PRILEVIO.Blending;
using UnityEngine;

/// <summary>
/// A camera effect that tints the whole picture with a colour; intensity scales how strongly the
/// colour is blended in (1 = as set, 0 = no tint). Battle effects animate both values.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ScreenColorOverlay : MonoBehaviour
{
    public Color overlayColor = new Color(1f, 1f, 1f, 0f);

    public float intensity = 1f;

    public BlendMode blendMode = BlendMode.Overlay;

    /// <summary>
    /// The colour the picture is blended with: the overlay colour with its alpha scaled by
    /// intensity.
    /// </summary>
    public Color EffectiveColor
    {
        get
        {
            Color c = overlayColor;
            c.a = Mathf.Clamp01(c.a * intensity);
            return c;
        }
    }
}
