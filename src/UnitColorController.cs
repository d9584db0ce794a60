using UnityEngine;

/// <summary>
/// The colour of a battle unit's sprite: the blend colour its spawn gave it (the shader's lerp
/// colour), the freeze tint laid over it while frozen, and hiding the sprite at once.
/// </summary>
public class UnitColorController
{
    private readonly SpriteRenderer sprite;
    private Color blendColor;
    private bool freezeActive;

    public UnitColorController(SpriteRenderer sprite, Color blendColor)
    {
        this.sprite = sprite;
        this.blendColor = blendColor;
        Apply();
    }

    /// <summary>
    /// The unit's own blend colour, without the freeze tint.
    /// </summary>
    public Color GetRealBlendColor()
    {
        return blendColor;
    }

    public void SetBlendColor(Color color)
    {
        blendColor = color;
        Apply();
    }

    public void SetFreezeEffect(bool isActive)
    {
        freezeActive = isActive;
        Apply();
    }

    /// <summary>
    /// Makes the sprite fully transparent, without any fade.
    /// </summary>
    public void InstantHide()
    {
        if (sprite == null)
        {
            return;
        }

        var c = sprite.color;
        c.a = 0f;
        sprite.color = c;
    }

    private void Apply()
    {
        if (sprite == null || sprite.material == null)
        {
            return;
        }

        sprite.material.SetColor(Colors.LerpColor.Id, freezeActive ? Colors.FreezeEffectColor : blendColor);
    }
}
