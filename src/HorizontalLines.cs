using UnityEngine;

/// <summary>
/// Horizontal stat lines painted by a shader on an ImageWithoutTexture. The lines start at an
/// origin given in world space, so they stay aligned with rows that move; each instance paints
/// with its own copy of the material.
/// </summary>
[RequireComponent(typeof(ImageWithoutTexture))]
public class HorizontalLines : MonoBehaviour
{
    [SerializeField] private Material baseMaterial;

    private ImageWithoutTexture image;
    private Material copiedMaterial;

    /// <summary>
    /// Moves the first line to the world height y, measured in canvas units from the root canvas.
    /// </summary>
    public void SetOriginY(float worldY)
    {
        Canvas canvas = GetRootCanvas();
        if (canvas == null || canvas.transform.lossyScale.y == 0)
        {
            return;
        }

        float canvasOffsetY = (worldY - canvas.transform.position.y) / canvas.transform.lossyScale.y;
        Material mat = GetMaterial();
        if (mat != null)
        {
            mat.SetFloat("_OriginY", canvasOffsetY);
        }
    }

    private Material GetMaterial()
    {
        if (copiedMaterial == null)
        {
            if (image == null)
            {
                image = GetComponent<ImageWithoutTexture>();
            }
            Material source = baseMaterial != null ? baseMaterial : (image != null ? image.material : null);
            if (source == null)
            {
                return null;
            }
            copiedMaterial = new Material(source);
            copiedMaterial.name += "(Copy)";
            if (image != null)
            {
                image.material = copiedMaterial;
            }
        }
        return copiedMaterial;
    }

    private Canvas GetRootCanvas()
    {
        Canvas root = null;
        for (Transform t = transform; t != null; t = t.parent)
        {
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null)
            {
                root = canvas;
            }
        }
        return root;
    }

    private void OnDestroy()
    {
        if (copiedMaterial != null)
        {
            Destroy(copiedMaterial);
            copiedMaterial = null;
        }
    }
}
