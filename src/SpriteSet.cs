/*
 * Holds two sprite lists for one ground set, one for Common sprites and one for Front sprites. It
 * returns a random sprite of the requested kind, or null when that list is empty. The enums here
 * are also the keys used by GroundsSpriteHolder.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpriteSet
{
    [SerializeField]
    private List<Sprite> spriteListCommon;

    [SerializeField]
    private List<Sprite> spriteListFront;

    public enum GroundSpriteType
    {
        Common,
        Front
    }

    public enum GroundType
    {
        Foreground,
        Background
    }

    /// <summary>
    /// Stores a new copy of the given list. Later changes to the caller's list do not reach the
    /// set, and any earlier sprites of that kind are replaced.
    /// </summary>
    public void AddSpriteList(GroundSpriteType type, List<Sprite> sprites)
    {
        switch (type)
        {
            case GroundSpriteType.Common:
                spriteListCommon = new List<Sprite>(sprites);
                break;
            case GroundSpriteType.Front:
                spriteListFront = new List<Sprite>(sprites);
                break;
        }
    }

    /// <summary>
    /// The int overload of Random.Range excludes its upper bound, so a list of 3 sprites gives
    /// index 0, 1 or 2.
    /// </summary>
    public Sprite GetRandomSprite(GroundSpriteType spriteType)
    {
        switch (spriteType)
        {
            case GroundSpriteType.Common:
	            return spriteListCommon.Count == 0 ? null : spriteListCommon[Random.Range(0, spriteListCommon.Count)];
            case GroundSpriteType.Front:
	            return spriteListFront.Count == 0 ? null : spriteListFront[Random.Range(0, spriteListFront.Count)];
            default:
                return null;
        }
    }
}
