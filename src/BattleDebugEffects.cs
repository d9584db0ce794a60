using UnityEngine;

/// <summary>
/// Debug marks on the battle field (drop areas, tap points), shown only when the player's debug
/// effects are on and the build is not production. A temporary mark goes after MarkLifeTime
/// seconds (a plain value).
/// </summary>
public class BattleDebugEffects
{
    public const float MarkLifeTime = 2f;

    private static readonly BattleDebugEffects instance = new BattleDebugEffects();

    public static BattleDebugEffects Instance
    {
        get { return instance; }
    }

    private static bool IsOn
    {
        get { return !Game.IsProduction && Settings.Instance != null && Settings.Instance.LocalSave.IsDebugEffectsOn; }
    }

    /// <summary>
    /// A circle of the given radius (a point when 0) marking where a drop lands.
    /// </summary>
    public void ShowForDropArea(Vector3 position, Transform parent, bool temporary, float radius, Color color)
    {
        if (!IsOn)
        {
            return;
        }

        var mark = SpawnMark("DebugDropArea", position, parent, color, temporary);
        mark.transform.localScale = new Vector3(Mathf.Max(radius, 1f), Mathf.Max(radius, 1f), 1f);
    }

    public void SpawnDebugCross(Vector3 position, Transform parent, Color color, bool temporary)
    {
        if (!IsOn)
        {
            return;
        }

        SpawnMark("DebugCross", position, parent, color, temporary);
    }

    private static GameObject SpawnMark(string name, Vector3 position, Transform parent, Color color, bool temporary)
    {
        var mark = new GameObject(name);
        if (parent != null)
        {
            mark.transform.SetParent(parent, true);
        }
        mark.transform.position = position;
        var sprite = mark.AddComponent<SpriteRenderer>();
        sprite.color = color;
        if (temporary)
        {
            Object.Destroy(mark, MarkLifeTime);
        }
        return mark;
    }
}
