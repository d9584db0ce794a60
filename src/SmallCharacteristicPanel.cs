/*
 * Shows one stat as an icon plus a signed, coloured number, and fills arrays of these panels from
 * an item's or a car part's stats. The static helpers call Init on panels from index 0 upward for
 * each non-zero stat, then activate exactly those panels and hide the rest, so the array must hold
 * at least as many panels as get filled.
 */
using DG.Tweening;
using UnityEngine;

public class SmallCharacteristicPanel : MonoBehaviour 
{
    /// <summary>
    /// Item panels show at most this many stats.
    /// </summary>
    const int SmallCharacteristicPanelsNumPerItem = 3;

    [SerializeField] SpriteHolder iconsSpHolder;
    [SerializeField] TextV2 value;
    [SerializeField] UnityEngine.UI.Image icon;

    public TextV2 Text
    {
        get
        {
            return value;
        }
    }
    
	private static void ToggleObjectsByUsed(SmallCharacteristicPanel[] smallCharPanels, int charPanelsUsed)
	{
		for (int i = 0; i < charPanelsUsed; i++)
		{
			smallCharPanels[i].gameObject.SetActive(true);
		}
		for (int i = charPanelsUsed; i < smallCharPanels.Length; i++)
		{
			smallCharPanels[i].gameObject.SetActive(false);
		}
	}

    public static void InitUnitParamPanels(CollectableItem item, SmallCharacteristicPanel[] smallCharPanels)
    {
        int charPanelsUsed = 0;

        // Upgrade types 0 to 4 are checked in order and zero values skipped, so an item with
        // values only in types 1, 2, 3 and 4 fills its panels with the first three of those.
        for (int i = 0; i < 5; i++)
        {
            var upgradeType = (UnitUpgradeManager.UpgradeType) i;
            int val = item.GetValue(upgradeType);
            if (val == 0) continue;

            smallCharPanels[charPanelsUsed++].Init(val, upgradeType);

            if (charPanelsUsed >= SmallCharacteristicPanelsNumPerItem) break;
        }

	    ToggleObjectsByUsed(smallCharPanels, charPanelsUsed);
    }

    public static void InitUnitParamPanels(CarPartId carPart, SmallCharacteristicPanel[] smallCharPanels)
    {
        int charPanelsUsed = 0;

        var info = CarPartsManager.Instance.GetCarPartInfo(carPart, true);

        // Car parts show only durability, using one panel or none.
        if (info.Durability != 0)
        {
            smallCharPanels[charPanelsUsed++].Init(info.Durability, UnitUpgradeManager.UpgradeType.Durability);
        }

	    ToggleObjectsByUsed(smallCharPanels, charPanelsUsed);
    }

    public void Init(UnitUpgradeManager.UpgradeType upgradeType, CollectableItem item)
    {
        string iconSpriteName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        icon.sprite = iconsSpHolder.GetSprite(iconSpriteName);

        // With no item, only the icon is shown.
        value.gameObject.SetActive(item != null);
        if (item != null)
        {
            SetValue(item.GetValue(upgradeType));
        }
    }

    void Init(int val, UnitUpgradeManager.UpgradeType upgradeType, bool revertBonusColor = false)
    {
        string iconSpriteName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        icon.sprite = iconsSpHolder.GetSprite(iconSpriteName);

        value.gameObject.SetActive(true);
        SetValue(val, revertBonusColor);
    }

    void SetValue(int val, bool revertBonusColor = false)
    {
        // The format signs every value: 5 shows "+5", -3 shows "-3", and 0 falls into the first
        // section and shows "+0".
        value.text = string.Format("{0:+0;-0}", val);
        // Non-negative values are green and negative ones red; revertBonusColor swaps the two.
        value.color = (val >= 0) == revertBonusColor ? new Color(1f, 0.2f, 0.2f, 1f) : new Color(0.63f, 1f, 0f, 1f);
    }

    public void AnimateAppearance(float duration)
    {
        // Only alpha is zeroed, so the colours set by SetValue survive the fade-in.
        icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, 0);
        value.color = new Color(value.color.r, value.color.g, value.color.b, 0);

        icon.DOFade(1f, duration);
        value.DOFade(1f, duration);
    }
}
