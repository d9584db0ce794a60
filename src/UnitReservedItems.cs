/*
 * Tracks which catalogue items are reserved in numbered slots per key; UnitReservedItems keys by
 * creature type and gives every unit three slots. Each key maps to a list whose index is the slot
 * and whose null entries are empty slots: AddItem pads the list with nulls, and RemoveItem nulls a
 * slot out. The lists are saved as a JSON object of id arrays under the prefix plus ".JItems",
 * rebuilt on load, and trimmed to the slot count after the whole save has loaded. Reserved items
 * stay in ItemStorage's inventory; ItemStorage subtracts AllItems to find what is free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using Newtonsoft.Json.Linq;
 using UnityEngine;

/// <summary>
/// Subclasses supply the parsing of saved key strings and the slot count per key.
/// </summary>
public abstract class ReservedItems<T> : ISaveable where T : IFormattable, IConvertible, IComparable
{
	/// <summary>
	/// Per key, list index is the slot and null marks an empty slot.
	/// </summary>
	private readonly Dictionary<T, List<CollectableItem>> reservedItems = new Dictionary<T, List<CollectableItem>>();
	private ItemStorage itemStorage;
	private string saverPrefix;

	public event Action<T> ItemsAdded = (a) => { };
	public event Action<T> ItemsRemoved = (a) => { };

	public ReservedItems(ItemStorage itemStorage, string saverPrefix)
	{
		this.itemStorage = itemStorage;
		this.saverPrefix = saverPrefix;
	}

// ReSharper disable once InconsistentNaming
	protected ItemStorage ItemStorage { get { return itemStorage; } }

// ReSharper disable once InconsistentNaming
	protected Dictionary<T, List<CollectableItem>> ResItems { get { return reservedItems; } }
	/// <summary>
	/// Counts reserved copies per id across all keys and skips empty slots; two units each holding
	/// the same item give one entry with count 2.
	/// </summary>
	public List<InventoryItem> AllItems
	{
		get
		{
			var result = new List<InventoryItem>();
			foreach (var items in reservedItems.Values)
			{
				foreach (var reservedItem in items)
				{
					if (reservedItem == null)
					{
						continue;
					}
					var index = result.FindIndex(i => i.Item.Id.Equals(reservedItem.Id));
					if (index == -1)
					{
						result.Add(new InventoryItem(reservedItem, 1));
					}
					else
					{
						var item = result[index];
						item.Count += 1;
						result[index] = item;
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Empty slots are written as nulls so slot positions survive the round trip.
	/// </summary>
	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		var reservedItemsSerializable = new Dictionary<string, List<string>>();
		foreach (var unitItem in reservedItems)
		{
			var unit = unitItem.Key;
			var items = unitItem.Value
				.Select(i => i == null ? null : i.Id.ToString())
				.ToList();
			reservedItemsSerializable.Add(unit.ToString(), items);
		}

		saverServer.SaveItem(saverPrefix + ".JItems", JObject.FromObject(reservedItemsSerializable));
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		Reset();
	}

	/// <summary>
	/// Adds keys without clearing, so CleanupBeforeOnLoad must run first or a repeated key makes
	/// Add throw. Unparseable keys are skipped, and an id unknown to the catalogue loads as an
	/// empty slot because GetAbstractItem is told not to throw.
	/// </summary>
	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		var loaded = loaderServer.LoadItem(saverPrefix + ".JItems", new JObject());
		foreach (var unitItem in loaded)
		{
			T unit;
			var success = ParseKey(unitItem.Key, out unit);
			if (!success)
			{
				continue;
			}

			var res = new List<CollectableItem>();
			var loadedItems = (JArray) unitItem.Value;
			foreach (string loadedItem in loadedItems)
			{
				var item = loadedItem == null ? null : itemStorage.GetAbstractItem(loadedItem, false);
				res.Add(item);
			}
			reservedItems.Add(unit, res);
		}
	}

	protected abstract bool ParseKey(string s, out T key);

	protected abstract int GetSlotCount(T key);
		
	public void Reset()
	{
		reservedItems.Clear();
	}

	#region access
	/// <summary>
	/// Returns the stored list itself, so caller edits change the reservation without raising
	/// events; an unknown key gets a new empty list that is not stored.
	/// </summary>
	public List<CollectableItem> GetItems(T essenceId)
	{
		List<CollectableItem> items = null;
		if (reservedItems.TryGetValue(essenceId, out items))
		{
			return items;
		}
		return new List<CollectableItem>();
	}

	/// <summary>
	/// Counts filled slots only.
	/// </summary>
	public int GetItemsCount(T essenceId)
	{
		List<CollectableItem> items;
		if (!reservedItems.TryGetValue(essenceId, out items))
		{
			return 0;
		}
		return items.Count(i => i != null);
	}

	/// <summary>
	/// True when every slot is filled; with three slots, [A, null, B] counts 2 and gives false.
	/// </summary>
	public bool CanLevelUp(T key)
	{
		return GetItemsCount(key) == GetSlotCount(key);
	}

	/// <summary>
	/// Null covers an unknown key, a position past the list and an empty slot.
	/// </summary>
	public CollectableItem GetItem(T essenceId, int itemPosition)
	{
		List<CollectableItem> items;
		if (!reservedItems.TryGetValue(essenceId, out items))
		{
			return null;
		}
		if (itemPosition < items.Count)
		{
			return items[itemPosition];
		}
		return null;
	}

	#endregion

	#region mutation
	/// <summary>
	/// Pads with nulls up to itemPosition, so position 2 on an empty list gives [null, null, item];
	/// an occupied slot throws. The position is not checked against the slot count.
	/// </summary>
	public void AddItem(T essenceId, CollectableItem item, int itemPosition)
	{
		List<CollectableItem> items;
		if (!reservedItems.TryGetValue(essenceId, out items))
		{
			items = new List<CollectableItem>();
			reservedItems.Add(essenceId, items);
		}
		while (itemPosition >= items.Count)
		{
			items.Add(null);
		}
		if (items[itemPosition] != null)
		{
			throw new InvalidOperationException();
		}
		items[itemPosition] = item;

		ItemsAdded(essenceId);
	}

	/// <summary>
	/// Throws unless the slot exists and is filled; the slot is nulled rather than removed so later
	/// slots keep their index.
	/// </summary>
	public void RemoveItem(T essenceId, int itemPosition)
	{
		List<CollectableItem> items;
		if (!reservedItems.TryGetValue(essenceId, out items))
		{
			throw new InvalidOperationException();
		}
		if (itemPosition >= items.Count)
		{
			throw new InvalidOperationException();
		}
		if (items[itemPosition] == null)
		{
			throw new InvalidOperationException();
		}
		items[itemPosition] = null;

		ItemsRemoved(essenceId);
	}

	/// <summary>
	/// ItemsRemoved fires only if the key had a list.
	/// </summary>
	public void RemoveItems(T essenceId)
	{
		if (reservedItems.Remove(essenceId))
		{
			ItemsRemoved(essenceId);
		}
	}

	public void OnSaveGameLoaded()
	{
		RemoveItemsIfSlotCountIsTooSmall();
	}

	/// <summary>
	/// Drops trailing slots beyond the slot count, filled ones included, without raising
	/// ItemsRemoved.
	/// </summary>
	private void RemoveItemsIfSlotCountIsTooSmall()
	{
		foreach (var kv in reservedItems)
		{
			var count = GetSlotCount(kv.Key);
			var items = kv.Value;
			while (items.Count > count)
			{
				items.RemoveAt(items.Count - 1);
			}
		}
	}

	#endregion
}

public class UnitReservedItems : ReservedItems<CreatureTemplate.CreatureType>
{
	public UnitReservedItems(ItemStorage itemStorage) : base(itemStorage, "UnitReservedItems")
	{
	}

	#region debug

	/// <summary>
	/// Adds itemsBonus to the upgrade type of each of the creature's three slots; slots that map to
	/// the same type add up, so two such slots with itemsBonus 5 give 10 for that type.
	/// </summary>
	public static UnitUpgradeManager.BonusTotal GetDebugBonus(CreatureTemplate.CreatureType unitId, int itemsBonus)
	{
		var bonus = new UnitUpgradeManager.BonusTotal();
		var c = UnitsManager.Instance.GetCreature(unitId);
		for (int i = 0; i < 3; i++)
		{
			UnitUpgradeManager.UpgradeType type = UnitUpgradeManager.GetUpgradeTypeForSlot(i, c);

			int value = bonus.GetValue(type);
			int newValue = value + itemsBonus;
			bonus.SetValue(type, newValue);
		}
		return bonus;
	}

	/// <summary>
	/// Same computation as GetDebugBonus; reserved items are not consulted.
	/// </summary>
	public UnitUpgradeManager.BonusTotal GetBonus(CreatureTemplate.CreatureType unitId, int itemsBonus)
	{
		var bonus = new UnitUpgradeManager.BonusTotal();
		var c = UnitsManager.Instance.GetCreature(unitId);
		for (int i = 0; i < 3; i++)
		{
			UnitUpgradeManager.UpgradeType type = UnitUpgradeManager.GetUpgradeTypeForSlot(i, c);

			int value = bonus.GetValue(type);
			int newValue = value + itemsBonus;
			bonus.SetValue(type, newValue);
		}
		return bonus;
	}

	protected override bool ParseKey(string s, out CreatureTemplate.CreatureType key)
	{
		return CreatureTemplate.ParseUnit(s, out key);
	}
	#endregion

	/// <summary>
	/// Adds the bonus of every filled slot through BonusTotal.AddItemBonus.
	/// </summary>
	public UnitUpgradeManager.BonusTotal GetReservedItemsBonusTotal(CreatureTemplate.CreatureType unitId)
	{
		var bonus = new UnitUpgradeManager.BonusTotal();
		var items = GetItems(unitId);
		foreach (var item in items.Where(i => i != null))
		{
			bonus.AddItemBonus(item);
		}
		return bonus;
	}

	/// <summary>
	/// The creature's own upgradeable value for the stat plus the bonus from its reserved items.
	/// </summary>
	public int GetRankAndItemsValue(CreatureTemplate creature, UnitUpgradeManager.UpgradeType upgradeType)
	{
		var reservedItemsBonus = GetReservedItemsBonusTotal(creature.UnitId);
		return creature.GetUpgradeableValue(upgradeType) + reservedItemsBonus.GetValue(upgradeType);
	}

	/// <summary>
	/// Fixed at three for every unit, matching the three slots the bonus methods walk.
	/// </summary>
	protected override int GetSlotCount(CreatureTemplate.CreatureType unitId)
	{
		return 3;
	}
}
