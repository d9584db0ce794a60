using UnityEngine;

/// <summary>
/// Layout constants of a mission's battle map.
/// </summary>
public static class MissionMap
{
    /// <summary>
    /// How far the camera starts from its resting place when a battle opens (the intro pan
    /// covers the x part).
    /// </summary>
    public static readonly Vector2 CameraOffset = new Vector2(300f, 0f);
}
