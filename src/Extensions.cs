using System;
using UnityEngine;
using UnityEngine.Experimental.Audio;
using UnityEngine.Rendering;

public static class TransformRecursive
{
    public static bool FindRecursive(Transform transform, string name, ref Transform result)
    {
        if (transform.name.ToLower() == name.ToLower())
        {
            result = transform;
            return true;
        }
        foreach (Transform child in transform)
        {
            if (FindRecursive(child, name, ref result)) return true;
        }
        return false;
    }
}

public static class Vector3Extensions
{
    public static Vector3 WithX(this Vector3 v, float newX)
    {
        v.x = newX;
        return v;
    }
    public static Vector3 WithY(this Vector3 v, float newY)
    {
        v.y = newY;
        return v;
    }
    public static Vector3 WithZ(this Vector3 v, float newZ)
    {
        v.z = newZ;
        return v;
    }
}

public static class RectTransformExtensions
{
    //sets pivot and anchorpoints and uses 1 pivot point regardless of scale
	public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
    {
        Vector3 deltaPosition = rectTransform.pivot - pivot;    // get change in pivot
        deltaPosition.Scale(rectTransform.rect.size);           // apply sizing
        deltaPosition.Scale(rectTransform.localScale);          // apply scaling
        deltaPosition = rectTransform.rotation * deltaPosition; // apply rotation

        rectTransform.pivot = pivot;                            // change the pivot
        rectTransform.localPosition -= deltaPosition;           // reverse the position change
    }
}

public static class RectExtensions
{
    public static Vector2 Abs(this Vector2 v)
    {
        return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
    }
}

public static class StringFormatExtensions
{
    public static string Format(this string s, params object[] args)
    {
        return string.Format(s, args);
    }
}
#if UNITY_EDITOR

public class Tasker
{
    public Tasker() { }
}
public static class TaskExtensions
{
    struct Data
    {
        string name;
    };
    public static void AddTask<T>(this Canvas c, Tasker t)
    {
    }
}

public static class SpriteExtensions
{
    public static bool LinkToAtlas(this Sprite s, string name)
    {
        return true;
    }
}

#endif
