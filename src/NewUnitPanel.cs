/*
 * Shows one unit's picture by looking up a sprite named after the unit type, taken from the human
 * sprite holder for human persons and from the battle-item holder otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewUnitPanel : MonoBehaviour
{
    [SerializeField]
    private SpriteHolder spriteHolderHumans;

    [SerializeField]
    private SpriteHolder spriteHolderBattleItems;

    [SerializeField]
    private Image imageUnit;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        var spriteHolder = UnitsManager.IsHumanPerson(unitId) ? spriteHolderHumans : spriteHolderBattleItems;

        this.imageUnit.sprite = spriteHolder.GetSprite(unitId.ToString());
    }
}
