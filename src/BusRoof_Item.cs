/*
 * Shows or hides one roof decoration depending on whether a coin, fuel or item count has reached
 * its threshold.
 */
using System;
using System.Linq;
using UnityEngine;

public class BusRoof_Item : MonoBehaviour
{
	public BusRoof_ItemsHolder.ItemType Type
	{
		get
		{
			return this.type;
		}
	}

	public CarLayer.LayerType Layer
	{
		get
		{
			return this.layer;
		}
	}

	/// <summary>
	/// Each argument overrides the live value for its type: coins from MoneyManager, fuel from
	/// stamina, items as the summed counts of the available inventory. The item is active when
	/// minConditionToAppear is at most that value, e.g. threshold 100 with 99 coins hides it.
	/// </summary>
	public void CheckShowing(int? money = default(int?), int? stamina = default(int?), int? items = default(int?))
	{
		bool active = false;
		BusRoof_ItemsHolder.ItemType itemType = this.type;
		if (itemType != BusRoof_ItemsHolder.ItemType.coins)
		{
			if (itemType != BusRoof_ItemsHolder.ItemType.fuel)
			{
				if (itemType == BusRoof_ItemsHolder.ItemType.items)
				{
					active = (this.minConditionToAppear <= ((items == null) ? ItemStorage.Instance.AvailableInventory.Sum<InventoryItem>((InventoryItem x) => x.Count) : items.Value));
				}
			}
			else
			{
				active = (this.minConditionToAppear <= ((stamina == null) ? StaminaManager.Instance.Stamina : stamina.Value));
			}
		}
		else
		{
			active = (this.minConditionToAppear <= ((money == null) ? MoneyManager.Instance.Coins : money.Value));
		}
		base.gameObject.SetActive(active);
	}

#pragma warning disable 0649
	[SerializeField]
	private BusRoof_ItemsHolder.ItemType type;

	[SerializeField]
	private int minConditionToAppear;

	[SerializeField]
	private CarLayer.LayerType layer;
#pragma warning restore 0649
}
