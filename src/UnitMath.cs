using UnityEngine;

public static class UnitMath
{
    /// <summary>
    /// Length of the overlap of the segments [a1, a2] and [b1, b2] (ends in either order). Touching
    /// segments give 0; disjoint ones give minus the gap between them, e.g. [0, 2] and [5, 9] give
    /// -3.
    /// </summary>
    public static float GetIntersectionSizeOf2Segments(float a1, float a2, float b1, float b2)
    {
        float aMin = Mathf.Min(a1, a2);
        float aMax = Mathf.Max(a1, a2);
        float bMin = Mathf.Min(b1, b2);
        float bMax = Mathf.Max(b1, b2);
        return Mathf.Min(aMax, bMax) - Mathf.Max(aMin, bMin);
    }
}
