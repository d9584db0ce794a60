using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Sets transform's local x position
    /// </summary>
    public static Transform SetLocalX (this Transform t, float x)
    {
        Vector3 p = t.localPosition;
        p.x = x;
        t.localPosition = p;

        return t;
    }

    /// <summary>
    /// Sets transform's local y position
    /// </summary>
    public static Transform SetLocalY (this Transform t, float y)
    {
        Vector3 p = t.localPosition;
        p.y = y;
        t.localPosition = p;

        return t;
    }

    /// <summary>
    /// Sets transform's local z position
    /// </summary>
    public static Transform SetLocalZ (this Transform t, float z)
    {
        Vector3 p = t.localPosition;
        p.z = z;
        t.localPosition = p;

        return t;
    }

    /// <summary>
    /// Sets rect transform's anchored pos x
    /// </summary>
    public static RectTransform SetAnchoredPosX (this RectTransform t, float x)
    {
        Vector2 p = t.anchoredPosition;
        p.x = x;
        t.anchoredPosition = p;

        return t;
    }

    /// <summary>
    /// Sets rect transform's anchored pos y
    /// </summary>
    public static RectTransform SetAnchoredPosY (this RectTransform t, float y)
    {
        Vector2 p = t.anchoredPosition;
        p.y = y;
        t.anchoredPosition = p;

        return t;
    }

    /// <summary>
    /// sets rect transform's size's x
    /// </summary>
    public static RectTransform SetSizeDeltaX (this RectTransform t, float x)
    {
        Vector2 p = t.sizeDelta;
        p.x = x;
        t.sizeDelta = p;

        return t;
    }

    /// <summary>
    /// sets rect transform's size's y
    /// </summary>
    public static RectTransform SetSizeDeltaY (this RectTransform t, float y)
    {
        Vector2 p = t.sizeDelta;
        p.y = y;
        t.sizeDelta = p;

        return t;
    }

    /// <summary>
    /// Sets rect transform's position such that it's pivot is set to given parameter
    /// </summary>
    public static RectTransform SetPivot (RectTransform t, Vector2 pivot)
    {
        // Moves localPosition by (old pivot − new pivot) × rect size, so the rect stays where it
        // was on screen. For example, a 100×50 rect going from pivot (0.5,0.5) to (0,0) moves by
        // (−50,−25).
        Vector2 size = t.rect.size;
        Vector2 deltaPivot = t.pivot - pivot;
        Vector3 deltaPosition = new Vector3(deltaPivot.x * size.x, deltaPivot.y * size.y);
        t.pivot = pivot;
        t.localPosition -= deltaPosition;

        return t;
    }

	/// <summary>
	/// Collapses both anchors to the bottom-left corner, sets the pivot there and zeroes the size.
	/// Callers must set size and position afterwards.
	/// </summary>
	public static RectTransform Init(this RectTransform t)
	{
		t.anchorMin = Vector2.zero;
		t.anchorMax = Vector2.zero;
		t.pivot = Vector2.zero;
		t.sizeDelta = Vector2.zero;
		return t;
	}

	public static Vector3 GetWorldCenter(this RectTransform t)
	{
		var localCenter = t.rect.center;
		// The rect centre is in local space and can differ from localPosition when the pivot is
		// not centred.
		var worldCenter = t.TransformPoint(localCenter);
		return worldCenter;
	}

	public static void DestroyChilds(this Transform t)
	{
		// Iterates in reverse so the indices stay valid if children are removed immediately, as
		// happens in edit mode.
		for (var i = t.childCount - 1; i >= 0; i--)
		{
			t.GetChild(i).gameObject.DestroyUniversal();
		}
	}
}
