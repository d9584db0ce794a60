/*
 * Gives a UI image its own copy of a diagonal-lines material, both in play mode and in the editor.
 * UpdateMaterial copies baseMaterial once and puts the copy on the image. It then writes spacing,
 * the two line colours and the element's vertical offset from the outermost canvas into the shader
 * properties. DestroyMaterial frees the copy and puts baseMaterial back. Turning copyMaterial off
 * drops an existing copy.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ImageWithoutTexture))]
public class DiagonalLines : MonoBehaviour
{
    [SerializeField] private Material baseMaterial;

    [SerializeField] private int spacing;
    [SerializeField] private Color lineColor1;
    [SerializeField] private Color lineColor2;

    private ImageWithoutTexture image;
    private Material copiedMaterial;

    [SerializeField] private bool copyMaterial = true;

    private void OnEnable()
    {
        UpdateMaterial();
    }

    private void OnDisable()
    {
        // In edit mode the copy is freed on disable as well; in play mode it lives until
        // OnDestroy.
        if (!Application.isPlaying)
        {
            DestroyMaterial();
        }
    }

    private void Start()
    {
        UpdateMaterial();
    }

    private void OnDestroy()
    {
        DestroyMaterial();
    }

    private ImageWithoutTexture GetImage()
    {
        if (image == null)
        {
            image = GetComponent<ImageWithoutTexture>();
        }
        return image;
    }

    public void UpdateMaterial()
    {
        if (!copyMaterial)
        {
            if (copiedMaterial != null)
            {
                DestroyMaterial();
            }
            return;
        }

        // Runs only while no copy exists, so later changes to spacing or colours are not written
        // into an existing copy.
        if (copiedMaterial == null && baseMaterial != null)
        {
            var canvases = GetComponentsInParent<Canvas>();
            if (canvases.Length == 0)
            {
                return;
            }
            // The last entry from GetComponentsInParent is the outermost canvas, which serves as
            // the origin.
            var canvas = canvases[canvases.Length - 1];

            Vector3 canvasScale = canvas.transform.lossyScale;
            // A zero y scale would make the division below invalid, so no copy is made.
            if (canvasScale.y == 0)
            {
                return;
            }
            float canvasOffsetY;
            {
                Vector3 localPosition = transform.position;
                // The world-space height difference is divided by the canvas scale to get canvas
                // units. For example, 150 world units with a scale of 0.5 gives an _OriginY of
                // 300.
                canvasOffsetY = (localPosition.y - canvas.transform.position.y) / canvas.transform.lossyScale.y;
            }

            copiedMaterial = new Material(baseMaterial);
            copiedMaterial.name += "(Copy)";
            GetImage().material = copiedMaterial;

            copiedMaterial.SetFloat("_Spacing", spacing);
            copiedMaterial.SetColor("_LineColor1", lineColor1);
            copiedMaterial.SetColor("_LineColor2", lineColor2);
            copiedMaterial.SetFloat("_OriginY", canvasOffsetY);
        }
    }

    private void DestroyMaterial()
    {
        if (copiedMaterial != null)
        {
            if (Application.isPlaying)
            {
                Destroy(copiedMaterial);
            }
            else
            {
                // Destroy cannot be used outside play mode, so edit mode uses DestroyImmediate.
                DestroyImmediate(copiedMaterial);
            }
            copiedMaterial = null;

            if (image != null)
            {
                image.material = baseMaterial;
            }
        }
    }
}
