/*
 * A debug row showing one creature template's sprite, name and level, with a button that raises
 * the level. Init decides once whether the unit is a human person. That flag picks both the
 * manager used to read and raise the level and the sprite holder for the image. Init and Upgrade
 * both end in Refresh, so the shown level follows the stored one.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuUnitsPanel : MonoBehaviour
{
    [SerializeField]
    private Image unitImage;

    [SerializeField]
    private TextV2 unitName;

    [SerializeField]
    private TextV2 unitLvl;

    [SerializeField]
    private Button upgradeButton;

    [SerializeField]
    private Button resetButton;

    [SerializeField]
    private SpriteHolder unitsHolder;

    [SerializeField]
    private SpriteHolder itemsHolder;

    private CreatureTemplate template;
    private bool isPerson;

    CreatureTemplate.CreatureType UnitID
    {
        get
        {
            return template.UnitId;
        }
    }

    public void Init(CreatureTemplate template)
    {
        this.template = template;
        isPerson = UnitsManager.IsHumanPerson(UnitID);
        Refresh();
        upgradeButton.onClick.AddListener(Upgrade);
    }

    int GetLvl()
    {
        if (isPerson)
        {
            return UnitUpgradeManager.Instance.GetRecord(UnitID).CurrentRank;
        }
        else
        {
            return BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitID);
        }
    }

    public void Upgrade()
    {
        if (isPerson)
        {
            // Sets rank to current plus one and passes the shared menu Bonus, e.g. rank 3 with
            // Bonus 2 calls DebugUpgrade with 4 and 2.
            UnitUpgradeManager.Instance.DebugUpgrade(UnitID, GetLvl()+1, DebugMenuUpgradeUnits.Bonus);
        }
        else
        {
            // Items stop at their max level, so clicking at max changes nothing.
            if (!BattleItemUpgradeManager.Instance.IsMaxLevelReached(UnitID))
            {
                    BattleItemUpgradeManager.Instance.IncrementLvl(UnitID);
            }
        }
        Refresh();
    }

    void Refresh()
    {
        unitImage.sprite = isPerson ? unitsHolder.GetSprite(UnitID.ToString()) : itemsHolder.GetSprite(UnitID.ToString());
        unitName.text = UnitID.ToString();
        unitLvl.text = GetLvl().ToString();
    }
}
