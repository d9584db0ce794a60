/*
 * Shows an editor-only sprite preview of a creature at a configured position. InitEditor needs a
 * UnitPreviewSpawnData, which carries the creature type. The creature's name is looked up first in
 * the enemy icons and then in the human icons. InitGame always throws. ConvertToInfo returns no
 * config data.
 */
using UnityEngine;

public class MissionObjectUnitPreview : MonoBehaviour, MissionObjectsManager.IMissionObject
{

    [SerializeField]
    private SpriteHolder enemyIcons;
    [SerializeField]
    private SpriteHolder humanIcons;

    [SerializeField]
    private SpriteRenderer renderUnit;

    public MissionObjectUnitPreview()
    {
    }

    public MissionInfo.MissionObject ConvertToInfo()
    {
        return null;
    }

    public void InitEditor(MissionInfo.MissionObject configData)
    {
        // Any other config type is rejected with an exception.
        UnitPreviewSpawnData data = configData as UnitPreviewSpawnData;
        
        if(data == null)
        {
            throw new System.Exception("MissionObjectUnitPreview. Invalid configuration data.");
        }
        
        // The enum name of the creature is the sprite key. Enemy icons are checked before human
        // icons, and a name found in neither throws.
        string spriteName = data.Creature.ToString();

        Sprite value;
        if (enemyIcons.TryGetSprite(spriteName,out value))
        {
            renderUnit.sprite = value;
        }
        else if (humanIcons.TryGetSprite(spriteName, out value))
        {
            renderUnit.sprite = value;
        }
        else
        {
            throw new System.Exception("MissionObjectUnitPreview. Sprite not found: " + spriteName);
        }
        transform.position = new Vector3((float)configData.X, 0f, (float)configData.Z);

        // Range(0, 2) returns 0 or 1, so about half of the previews are mirrored horizontally.
        if (Random.Range(0, 2) == 0)
        {
            renderUnit.transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    public void InitGame(MissionInfo.MissionObject configData)
    {
        throw new System.Exception("MissionObjectUnitPreview. Unit preview available only for editor");
    }

    public class UnitPreviewSpawnData : MissionInfo.MissionObject
    {
        public UnitPreviewSpawnData()
        {
        }
        public CreatureTemplate.CreatureType Creature { get; set; }
    }
}
