/*
 * A ScriptableObject that holds a folder path and a list of sprite sets for background and
 * foreground ground art. It also keeps a fixed table of identity substrings for each ground type
 * and sprite kind. GetGroundType picks a ground type by matching enum names against an asset path.
 * GetRandomSprite passes a request to one set, chosen by a 1-based id.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundsSpriteHolder : ScriptableObject
{
    [SerializeField]
    private string folderPath;

    [SerializeField]
    private List<SpriteSet> spriteSetList;

    /// <summary>
    /// Identity substrings keyed by ground type and then by sprite kind. Only Common and Front have
    /// entries for each ground type, and this class never reads them itself.
    /// </summary>
    private Dictionary<SpriteSet.GroundType, Dictionary<SpriteSet.GroundSpriteType, string>> spriteIdentities = new Dictionary<SpriteSet.GroundType, Dictionary<SpriteSet.GroundSpriteType, string>>
    {
        {
            SpriteSet.GroundType.Background,
            new Dictionary<SpriteSet.GroundSpriteType, string>
            {
                {
                    SpriteSet.GroundSpriteType.Common,
                    "_bg_"
                },
                {
                    SpriteSet.GroundSpriteType.Front,
                    "_bgf_"
                }
            }
        },
        {
            SpriteSet.GroundType.Foreground,
            new Dictionary<SpriteSet.GroundSpriteType, string>
            {
                {
                    SpriteSet.GroundSpriteType.Common,
                    "_fg_"
                },
                {
                    SpriteSet.GroundSpriteType.Front,
                    "_fgf_"
                }
            }
        }
    };

    public Dictionary<SpriteSet.GroundType, Dictionary<SpriteSet.GroundSpriteType, string>> SpriteIdentities
    {
        get { return spriteIdentities; }
    }

    /// <summary>
    /// Creates the list on first use, so the first call also works when the serialized list was
    /// never set.
    /// </summary>
    public void AddSpriteSet(SpriteSet spriteSet)
    {
        if (spriteSetList == null)
        {
            spriteSetList = new List<SpriteSet>();
        }
        spriteSetList.Add(spriteSet);
    }

    public void ClearSpriteSetList()
    {
        if (spriteSetList != null)
        {
            spriteSetList.Clear();
        }
    }

    public string GetFolderPath()
    {
        return folderPath;
    }

    public void SetFolderPath(string path)
    {
        folderPath = path;
    }

    /// <summary>
    /// Checks enum values in declaration order, Foreground first, and returns the first whose name
    /// occurs in the path as a case-sensitive substring. A path such as "Art/Foreground/Background"
    /// therefore yields Foreground.
    /// </summary>
    public SpriteSet.GroundType GetGroundType(string assetPath)
    {
        foreach (SpriteSet.GroundType type in System.Enum.GetValues(typeof(SpriteSet.GroundType)))
        {
            if (assetPath.Contains(type.ToString()))
            {
                return type;
            }
        }

        Debug.LogWarning("No suitable 'GroundType' found. Be sure that the folder name contains 'Background' or 'Foreground'");
        // With no match, the result is Background and only a warning is logged; no exception is
        // thrown.
        return SpriteSet.GroundType.Background;
    }

    /// <summary>
    /// setId counts from 1, so setId 1 reads index 0. An id of 0, or one above the list count,
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public Sprite GetRandomSprite(int setId, SpriteSet.GroundSpriteType spriteType)
    {
        return spriteSetList[setId - 1].GetRandomSprite(spriteType);
    }
}
