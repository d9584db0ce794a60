using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI rectangle drawn by its material alone, e.g. a shader that paints stripes; it has no sprite.
/// </summary>
public class ImageWithoutTexture : MaskableGraphic
{
    public override Texture mainTexture
    {
        get
        {
            Material mat = material;
            if (mat != null && mat.mainTexture != null)
            {
                return mat.mainTexture;
            }
            return s_WhiteTexture;
        }
    }
}
