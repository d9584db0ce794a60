/*
 * Holds the bus upgrade menu's assets and serves them: the slot button prefab, the empty-slot
 * sprites and a shield panel placed on a parent.
 */
using UnityEngine;

public class BusUpgradeScriptable : CommonBundleScriptableMenu
{
    [SerializeField] BusSlotButton slotBtnWithEmptyState;
    [SerializeField] BusSlotButton slotBtnNoEmptyState;
	[SerializeField] SpriteHolder emptyButtonsSprites;
    [SerializeField] BusSlotButtonShieldPanel shieldPanel;

    public BusSlotButtonShieldPanel CreateShieldPanel(Transform parent)
	{
		BusSlotButtonShieldPanel shieldPanel = Instantiate(this.shieldPanel);
		shieldPanel.transform.SetParent(parent, false);
		((RectTransform)shieldPanel.transform).SetAnchoredPosY(7);
		return shieldPanel;
	}

	public Sprite GetEmptyButtonSprite(BusSlotButton.ButtonType imageType, bool isHold = false)
	{
		// Paint and Wheel buttons use the prefab without an empty state, so they get no empty
		// sprite. For other types, the name is "BusSlot" plus the enum name, with "_Tap" added
		// when isHold is true.
		if (imageType == BusSlotButton.ButtonType.Paint || imageType == BusSlotButton.ButtonType.Wheel)
			return null;
		string spriteName = "BusSlot" + imageType;
		if (isHold)
			spriteName += "_Tap";
		return emptyButtonsSprites.GetSprite(spriteName);
	}

    public BusSlotButton GetButtonPrefab(BusSlotButton.ButtonType buttonType)
    {
        switch (buttonType)
        {
            case BusSlotButton.ButtonType.Paint:
            case BusSlotButton.ButtonType.Wheel:
                return slotBtnNoEmptyState;
            default:
                return slotBtnWithEmptyState;
        }
    }
}
