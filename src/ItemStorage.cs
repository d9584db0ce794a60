/*
 * Holds the item catalogue parsed from config and the player's stackable inventory, exposed
 * through one shared Instance. LoadItems fills the catalogue keyed by item id, with one entry for
 * each Item value except None. The inventory stores a count per id and is saved to the server
 * saver as one delimited string. Items reserved for units stay in the inventory, but
 * AvailableInventory subtracts them, and RemoveItem only takes from what is left. Init must run
 * first: it creates UnitReservedItems and routes its events into ItemAdded and ItemRemoved, and
 * ItemAdded can be held back with Suspend and Resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

public class ItemStorage : CommonReader, ISaveable
{
	#region definitions

	public const int MinItemLevel = 1;
	public const int MaxItemLevel = 3;

	/// <summary>
	/// LoadItems builds each config key from these names, lowercased with the item_ prefix, so
	/// Chocolate becomes item_chocolate; None is skipped.
	/// </summary>
	public enum Item
	{
		None = 0,
		Bread = 1,
		Tablets = 2,
		Brush = 3,
		Radio = 4,
		Stew = 5,
		Drug = 6,
		Powder = 7,
		Chocolate = 8,
		Blood = 9,
		Flank = 10,
		Glue = 11,
		Fizzy = 12
	}

	#endregion

	#region singletone and fields

	/// <summary>
	/// Used by GetRandomItem when the caller passes no category set.
	/// </summary>
	private static readonly HashSet<ItemType> DefaultAvailableCategories = new HashSet<ItemType> { ItemType.CommonItem, ItemType.RareItem };
	/// <summary>
	/// allItems and inventory stay null until ClearLoadedItems and CleanupBeforeOnLoad create them.
	/// </summary>
	private static ItemStorage instance = new ItemStorage();

	/// <summary>
	/// Catalogue keyed by item id; ClearLoadedItems empties it and LoadItems refills it.
	/// </summary>
	private Dictionary<string, CollectableItem> allItems;
	/// <summary>
	/// Owned stacks keyed by item id, reserved copies included; RemoveItem deletes an entry once
	/// its count drops to zero or below.
	/// </summary>
	private Dictionary<string, InventoryItem> inventory;

	/// <summary>
	/// While set, AddItemInternal records a pending notification in the next field instead of
	/// raising ItemAdded; ResumeEventItemAdded clears both flags.
	/// </summary>
	private bool eventItemAddedIsSuspended;
	private bool eventItemAddedWillRaiseOnResume;

	#endregion

	#region events

	/// <summary>
	/// Starting with empty handlers lets the Raise methods invoke the events without a null check.
	/// </summary>
	public event Action ItemAdded = () => { };
	public event Action ItemRemoved = () => { };
	/// <summary>
	/// Raised after both ItemAdded and ItemRemoved, including for changes to unit reservations.
	/// </summary>
	public event Action ItemChanged = () => { };

	#endregion

	#region constructor

	/// <summary>
	/// The constructor is private, so the static Instance is the only object of this class.
	/// </summary>
	ItemStorage() : base("item_") { }

	#endregion

	#region properties
	public static ItemStorage Instance
	{
		get { return instance; }
	}

	public IEnumerable<CollectableItem> AllItems
	{
		get { return allItems.Values; }
	}

	public UnitReservedItems UnitReservedItems { get; private set; }

	public IEnumerable<InventoryItem> InventoryWithReservedItems
	{
		get { return inventory.Values; }
	}

	/// <summary>
	/// Owned counts minus unit-reserved counts per id, with emptied ids dropped; owning 3 of an
	/// item with 1 reserved yields that item with count 2.
	/// </summary>
	public IEnumerable<InventoryItem> AvailableInventory
	{
		get
		{
			return FilterInventory(inventory.Values, UnitReservedItems.AllItems);
		}
	}

	public int AvailableItemsCount
	{
		get
		{
			return AvailableInventory.Sum(c => c.Count);
		}
	}
	#endregion

	/// <summary>
	/// LoadItems rejects an item unless at least one of these five stats is non-zero.
	/// </summary>
	private static bool IsCorrectItem(CollectableItem item)
	{
		return item.HealthPoints != 0 || item.Damage != 0 || item.BulletDamage != 0 || item.Fortune != 0 || item.MoveSpeed != 0;
	}

	/// <summary>
	/// Reservation changes call the Raise methods directly, so they are not held back by
	/// SuspendEventItemAdded; a scene controller change resumes a suspended ItemAdded.
	/// </summary>
	public void Init()
	{
		UnitReservedItems = new UnitReservedItems(this);

		UnitReservedItems.ItemsAdded += unit => RaiseItemAdded();
		UnitReservedItems.ItemsRemoved += unit => RaiseItemRemoved();

		SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
		Game.Instance.SceneControllerChanged += controller => { ResumeEventItemAdded(); };
	}

	public override void ClearLoadedItems()
	{
		allItems = new Dictionary<string, CollectableItem>();
	}

	/// <summary>
	/// Needs ClearLoadedItems to have created allItems first. A missing or all-zero item throws and
	/// aborts the load, so when it returns true every non-None Item has a catalogue entry.
	/// </summary>
	public override bool LoadItems(Dictionary<string, object> dict)
	{
		foreach (Item itemId in Enum.GetValues(typeof(Item)))
		{
			if (itemId == Item.None)
			{
				continue;
			}
			var key = "item_" + itemId.ToString().ToLowerInvariant();
			var itemDict = GetValues(dict, key);
			var item = CollectableItem.FromJson(key, itemDict);
			if (item == null)
			{
				throw new Exception("Failed to parse item from config: " + itemId);
			}

			if (IsCorrectItem(item))
			{
				allItems[item.Id] = item;
			}
			else
			{
				throw new Exception("Item is incorrect: " + itemId);
			}
		}
		return true;
	}

	#region inventory

	/// <summary>
	/// Returns the unreserved stack for id, or else an entry with only Item set; indexing allItems
	/// throws KeyNotFoundException for an id not in the catalogue.
	/// </summary>
	private InventoryItem GetAvailableInventoryItem(string id)
	{
		foreach (var availableItem in AvailableInventory)
		{
			if (availableItem.Item.Id.Equals(id))
			{
				return availableItem;
			}
		}

		return new InventoryItem {Item = allItems[id]};
	}

	public bool IsValidItemId(string id)
	{
		return allItems.ContainsKey(id);
	}

	/// <summary>
	/// Throws while config is unloaded even when throwIfUnknown is false; null comes back only for
	/// an unknown id with throwIfUnknown false.
	/// </summary>
	public CollectableItem GetAbstractItem(string id, bool throwIfUnknown = true)
	{
		if (!ConfigAndDateLoader.Instance.IsConfigLoaded)
		{
			throw new UnityException("config is not loaded");
		}

			
		CollectableItem item;
		if (allItems.TryGetValue(id, out item))
		{
			return item;
		}
		if (throwIfUnknown)
		{
			throw new UnityException("unknown item " + id);
		}
		return null;
	}

	/// <summary>
	/// Takes the first catalogue entry whose stat for upgradeType equals itemLevel, so dictionary
	/// order decides between several matches; when none match, FirstOrDefault gives a default pair
	/// whose Value is null.
	/// </summary>
	public CollectableItem GetAbstractItem(UnitUpgradeManager.UpgradeType upgradeType, int itemLevel, bool throwIfUnknown = true)
	{
		if (!ConfigAndDateLoader.Instance.IsConfigLoaded)
		{
			throw new UnityException("config is not loaded");
		}


		CollectableItem item = allItems.FirstOrDefault(x => x.Value.GetValue(upgradeType) == itemLevel).Value;
		if (item != null)
		{
			return item;
		}
		if (throwIfUnknown)
		{
			throw new UnityException(string.Format("unknown item {0}, {1}", upgradeType, itemLevel));
		}
		return null;
	}
		
	/// <summary>
	/// The achievement is posted even for a count of 0, while a negative count throws before this
	/// line.
	/// </summary>
	public void AddItem(string id, int count = 1)
	{
		AddItemInternal(id, count, raiseEvent: true);
		AchievementService.Instance.Post(Achievement.Find20Items, count);
	}

	/// <summary>
	/// A negative count throws and zero does nothing; a new entry indexes allItems, so an id
	/// outside the catalogue throws KeyNotFoundException.
	/// </summary>
	private void AddItemInternal(string id, int count, bool raiseEvent)
	{
		if (count < 0)
		{
			throw new InvalidOperationException("count is " + count);
		}
		if (count == 0)
		{
			return;
		}

		InventoryItem item;
		if (inventory.TryGetValue(id, out item))
		{
			item.Count += count;
		}
		else
		{
			item = new InventoryItem(allItems[id], count);
		}
		// Writes the entry back so the updated count is what the dictionary holds.
		inventory[id] = item;

		if (!raiseEvent)
		{
			return;
		}

		if (eventItemAddedIsSuspended)
		{
			eventItemAddedWillRaiseOnResume = true;
		}
		else
		{
			RaiseItemAdded();
		}
	}

	/// <summary>
	/// Removes at most the unreserved amount: with 5 owned, 2 reserved and a request for 4, count
	/// is clamped to 3 and 2 remain. inventory[id] throws when no copy of id is owned.
	/// </summary>
	public void RemoveItem(string id, int count = 1)
	{
		if (count < 0)
		{
			throw new InvalidOperationException("count is " + count);
		}
		if (count == 0)
		{
			return;
		}

			
		var item = inventory[id];
		var availableItem = GetAvailableInventoryItem(id);
		count = Mathf.Min(count, availableItem.Count);

		item.Count -= count;
		if (item.Count <= 0)
		{
			inventory.Remove(id);
		}
		else
		{
			inventory[id] = item;
		}

		// Raised unconditionally; suspension applies only to ItemAdded.
		RaiseItemRemoved();
	}

	private void RaiseItemAdded()
	{
		ItemAdded();
		ItemChanged();
	}

	private void RaiseItemRemoved()
	{
		ItemRemoved();
		ItemChanged();
	}

	/// <summary>
	/// Only ItemAdded raised by AddItemInternal is deferred; ItemRemoved and reservation events
	/// still fire.
	/// </summary>
	public void SuspendEventItemAdded()
	{
		eventItemAddedIsSuspended = true;
	}

	/// <summary>
	/// Any number of additions made while suspended produce a single ItemAdded and ItemChanged pair
	/// here.
	/// </summary>
	public void ResumeEventItemAdded()
	{
		if (!eventItemAddedIsSuspended)
		{
			return;
		}

		eventItemAddedIsSuspended = false;

		if (eventItemAddedWillRaiseOnResume)
		{
			eventItemAddedWillRaiseOnResume = false;
			RaiseItemAdded();
		}
	}
	#endregion

	#region save/load API
	/// <summary>
	/// Writes id and count pairs joined by '|', such as "a 3|b 1", then lets the reservations save
	/// under their own key.
	/// </summary>
	void ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		saverServer.SaveItem("ItemStorage.inventory", string.Join("|", inventory.Select(i => i.Value.Item.Id + " " + i.Value.Count).ToArray()));
		((ISaveable)UnitReservedItems).OnSave(saverLocal, saverServer);
	}

	/// <summary>
	/// Must run before OnLoad, which only adds to the inventory.
	/// </summary>
	void ISaveable.CleanupBeforeOnLoad()
	{
		inventory = new Dictionary<string, InventoryItem>();
		((ISaveable) UnitReservedItems).CleanupBeforeOnLoad();
	}

	/// <summary>
	/// Restores without raising events. An unknown id with count n becomes n single random items,
	/// so 3 may give three different ids; a chunk that is not exactly two space-separated parts is
	/// logged and skipped, and a non-numeric count makes Convert.ToInt32 throw.
	/// </summary>
	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		var saved = loaderServer.LoadItem("ItemStorage.inventory", string.Empty);
		var savedSplit = saved.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
		foreach (var savedChunk in savedSplit)
		{
			var savedChunkSplit = savedChunk.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries);
			if (savedChunkSplit.Length == 2)
			{
				var id = savedChunkSplit[0];
				var count = Convert.ToInt32(savedChunkSplit[1]);
				if (IsValidItemId(id))
				{
					AddItemInternal(id, count, raiseEvent: false);
				}
				else
				{
					Debug.LogWarningFormat("Found unknown inventory item {0}, replacing with {1} random items", id, count);
					for (int i = 0; i < count; i++)
					{
						var randomItem = GetRandomItem(); // It's already in the save file and it'll get written when we save.
						AddItemInternal(randomItem.Id, 1, raiseEvent: false);
					}
				}
			}
			else
			{
				Debug.LogError("failed to parse inventory: "+saved);
			}
		}

		((ISaveable)UnitReservedItems).OnLoad(loaderLocal, loaderServer);
	}

	/// <summary>
	/// Runs on the save service's LoadedMultiple event and trims unit reservations to their slot
	/// counts.
	/// </summary>
	private void OnSaveGameLoaded()
	{
		UnitReservedItems.OnSaveGameLoaded();
	}
	#endregion

		#region utils
	/// <summary>
	/// Keeps catalogue items in the allowed categories, minus except, and hands DropManager the
	/// count, an index-to-item accessor and each item's ChanceDropExplore, together with the seed.
	/// </summary>
	public CollectableItem GetRandomItem(IEnumerable<CollectableItem> except = null, HashSet<ItemType> availableCategories = null, DropManager.RandomSeed seed = DropManager.RandomSeed.Common)
	{
		if (availableCategories == null)
		{
			availableCategories = DefaultAvailableCategories;
		}

		var items = AllItems;
		items = items.Where(c => availableCategories.Contains(c.Type));
		if (except != null)
		{
			items = items.Except(except);
		}
		// Materialized so the index callbacks read a fixed list.
		var listItems = items.ToList();

		var item = DropManager.Instance.GenerateBySeed(
			listItems.Count,
			i => listItems[i],
			i => listItems[i].ChanceDropExplore,
			seed
		);
		return item;
	}

	/// <summary>
	/// Subtracts exclude from the inventory that already has unit reservations removed.
	/// </summary>
	public IEnumerable<InventoryItem> GetAvailableInventory([NotNull] IEnumerable<InventoryItem> exclude)
	{
		return FilterInventory(AvailableInventory, exclude);
	}

	/// <summary>
	/// Subtracts exclude counts per id: ids absent from initialInventory are ignored, going below
	/// zero throws, and duplicate ids in initialInventory make ToDictionary throw. An initial count
	/// of 2 minus 2 leaves that id out of the result.
	/// </summary>
	private IEnumerable<InventoryItem> FilterInventory(IEnumerable<InventoryItem> initialInventory, IEnumerable<InventoryItem> exclude)
	{
		var availableDictionary = initialInventory.ToDictionary(i => i.Item.Id);
		foreach (var itemInfo in exclude)
		{
			InventoryItem item;
			if (availableDictionary.TryGetValue(itemInfo.Item.Id, out item))
			{
				item.Count -= itemInfo.Count;
				if (item.Count < 0)
				{
					throw new Exception("item.Count < 0");
				}
				availableDictionary[itemInfo.Item.Id] = item;
			}
		}
		return availableDictionary.Values.Where(i => i.Count > 0);
	}

	/// <summary>
	/// Groups a flat list into stacks, so [A, B, A] gives A with 2 and B with 1.
	/// </summary>
	public static IEnumerable<InventoryItem> ConvertItemListToInventory(IEnumerable<CollectableItem> items)
	{
		var itemsToInventory = new Dictionary<string, InventoryItem>();
		foreach (var item in items)
		{
			InventoryItem inventoryItem;
			if (!itemsToInventory.TryGetValue(item.Id, out inventoryItem))
			{
				inventoryItem = new InventoryItem(item, 0);
			}
			inventoryItem.Count += 1;
			itemsToInventory[item.Id] = inventoryItem;
		}
		return itemsToInventory.Values;
	}
	#endregion
}
