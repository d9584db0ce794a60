/*
 * Overwrites the RectTransform's anchors, pivot, position and size with one of the serialized
 * layouts whenever RectParamsIndex is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches this RectTransform between layouts set up in the inspector; the index picks one.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTransformChanger : MonoBehaviour
{
    [Serializable]
    public class RectParams
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    [SerializeField] private List<RectParams> rectParams = new List<RectParams>();

    /// <summary>
    /// -1 means no layout has been applied yet.
    /// </summary>
    private int rectParamsIndex = -1;

    public int RectParamsIndex
    {
        get { return rectParamsIndex; }
        set
        {
            if (rectParams.Count == 0) { rectParamsIndex = value; return; } // no layouts set up: nothing to switch
            // Example: with 3 layouts, 0 to 2 apply while 3 or -1 throw. Setting the current index
            // again reapplies it, undoing any change made to the transform since.
            if (value < 0 || value >= rectParams.Count)
            {
                throw new ArgumentOutOfRangeException("value", value, "RectTransformChanger on " + gameObject.name + " has " + rectParams.Count + " layouts");
            }
            rectParamsIndex = value;
            Apply(rectParams[value]);
        }
    }

    private void Apply(RectParams p)
    {
        var rt = (RectTransform)transform;
        rt.anchorMin = p.anchorMin;
        rt.anchorMax = p.anchorMax;
        rt.pivot = p.pivot;
        rt.anchoredPosition = p.anchoredPosition;
        rt.sizeDelta = p.sizeDelta;
    }
}
