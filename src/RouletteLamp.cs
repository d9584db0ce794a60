/*
 * Lamp brightness is a 0–1 value shown as the alpha of its "on" image. A set of 1.4 stores and
 * shows 1, and -0.2 gives 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class RouletteLamp : MonoBehaviour
{
    public float Lighting
    {
        get
        {
            return this.lighting;
        }
        set
        {
            this.lighting = Mathf.Clamp01(value);
            this.imageOn.SetAlpha(this.lighting);
        }
    }

    public RectTransform Rect
    {
        get
        {
            return (RectTransform)base.transform;
        }
    }

    [SerializeField]
    private Image imageOn;

    private float lighting;
}
