/*
 * Holds the game's unit catalogue as CreatureTemplate objects parsed from config dictionaries, and
 * tracks per-unit player progress: claimed, bought and shown state, plus the battle squad of up to
 * six. Config loading runs ClearLoadedItems, LoadItems, then PostLoadItems, which needs Shop data.
 * Save loading runs CleanupBeforeOnLoad, then OnLoad, which builds one CreatureData per loaded
 * human person or item, so the catalogue must already be loaded. Lock state comes from combining
 * that CreatureData with the shop, rank and weekly-event singletons into UnlockInfo flags. The
 * availability, purchase and hiring queries are all built on those flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SaveGame;
using UnityEngine;

public class UnitsManager : CommonReader, SaveGame.ISaveable
{
	/// <summary>
	/// Every event starts with an empty delegate, so it can be raised without a null check even
	/// when nobody has subscribed.
	/// </summary>
	public event Action UnitLockingChanged = delegate
	{
	};

	public event Action<CreatureTemplate.CreatureType> UnitClaimed = delegate
	{
	};

	public event Action<CreatureTemplate.CreatureType> UnitShowedFirstTime = delegate
	{
	};

	public event Action NeedCheckUnitsCost = delegate
	{
	};

	/// <summary>
	/// The instance is created eagerly by a static field initializer, but it is not usable until
	/// Init and both loading sequences have run.
	/// </summary>
	public static UnitsManager Instance
	{
		get
		{
			return UnitsManager.instance;
		}
	}

	/// <summary>
	/// Subscribers attach handlers per currency through this list, for example list[currency] +=
	/// handler. Init seeds one no-op action per currency, so OnLevelGained can invoke any key
	/// without a missing-key error.
	/// </summary>
	public SortedList<InGameCurrencies, Action> NewUnitCanBeBoughtForCurrency
	{
		get
		{
			return this.newUnitCanBeBoughtForCurrencyEvents;
		}
	}

	/// <summary>
	/// GetUnits yields lazily, so each enumeration of these filtered views sees the current
	/// creatures list. The ordering is PresentationOrderId, as set by SortCreatures.
	/// </summary>
	public IEnumerable<CreatureTemplate> Creatures
	{
		get
		{
			return this.creatures;
		}
	}

	public IEnumerable<CreatureTemplate> HumanPeople
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsHumanPerson(c.UnitId));
		}
	}

	public IEnumerable<CreatureTemplate> HumanItems
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsHumanItem(c.UnitId));
		}
	}

	public IEnumerable<CreatureTemplate> Zombies
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsZombie(c.UnitId));
		}
	}

	public IEnumerable<CreatureTemplate> Bandits
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsBandit(c.UnitId));
		}
	}

	/// <summary>
	/// Persons come first and items second, each in presentation order, rather than one merged
	/// ordering.
	/// </summary>
	public IEnumerable<CreatureTemplate> HumanUnits
	{
		get
		{
			return this.HumanPeople.Concat(this.HumanItems);
		}
	}

	/// <summary>
	/// Availability uses IsHumanUnitAvailable, so a unit in the NeedClaim state counts as
	/// available; only Locked units are left out.
	/// </summary>
	public IEnumerable<CreatureTemplate> AvailableHumanPeople
	{
		get
		{
			return from u in this.HumanPeople
			where this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> AvailableHumanItems
	{
		get
		{
			return from u in this.HumanItems
			where this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> AvailableUnits
	{
		get
		{
			return from u in this.HumanUnits
			where this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> UnavailableUnits
	{
		get
		{
			return from u in this.HumanUnits
			where !this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	/// <summary>
	/// Reading this property can rewrite the stored selection. With six or fewer available units,
	/// the selection becomes all of them. With more available units, a stored list of a size other
	/// than six is replaced by the first six available. A stored list of exactly six is returned
	/// unchanged.
	/// </summary>
	public IEnumerable<CreatureTemplate.CreatureType> UnitsSelectedForBattle
	{
		get
		{
			IList<CreatureTemplate> available = this.AvailableUnits.ToList<CreatureTemplate>();
			if (available.Count <= 6)
			{
				this.unitsSelectedForBattle = (from t in available
				select t.UnitId).ToList<CreatureTemplate.CreatureType>();
			}
			else if (this.unitsSelectedForBattle.Count != 6)
			{
				this.unitsSelectedForBattle = (from u in available.Take(6)
				select u.UnitId).ToList<CreatureTemplate.CreatureType>();
			}
			return this.unitsSelectedForBattle;
		}
		set
		{
			// The list is cleared before value is enumerated, so callers that derive value from
			// this same list must materialize it first, as ReplaceUnitSelectedForBattle does with
			// ToList.
			this.unitsSelectedForBattle.Clear();
			// Distinct runs before Take, so input "a a b" stores [a, b] rather than [a, a].
			this.unitsSelectedForBattle.AddRange(value.Distinct<CreatureTemplate.CreatureType>().Take(6));
		}
	}

	public IEnumerable<CreatureTemplate.CreatureType> UnitsAvailableForPVP
	{
		get
		{
			// Only people are offered, never items, and four specific person types are excluded by
			// id.
			return from x in this.AvailableHumanPeople
			where x.UnitId != CreatureTemplate.CreatureType.h_welder && x.UnitId != CreatureTemplate.CreatureType.h_berserker && x.UnitId != CreatureTemplate.CreatureType.h_queen && x.UnitId != CreatureTemplate.CreatureType.h_saw
			select x.UnitId;
		}
	}

	public IEnumerable<CreatureTemplate> UnitsCanBeBoughtForInGameCurrency
	{
		get
		{
			return from u in this.UnavailableUnits
			where this.CanGetLockedUnitByInGameCurrency(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> UnitsCanBeBoughtForBundle
	{
		get
		{
			return from u in this.UnavailableUnits
			where this.CanGetLockedUnitByBundle(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> UnitsCanBeUnlockedByWeeklyEvent
	{
		get
		{
			return from u in this.UnavailableUnits
			where this.CanGetLockedUnitByWeeklyEvent(u)
			select u;
		}
	}

	/// <summary>
	/// This scans every human unit, and each check recomputes lock flags against the shop, rank and
	/// weekly-event singletons.
	/// </summary>
	public bool CanBuyAnyUnitForInGameCurrency
	{
		get
		{
			return this.HumanUnits.Any((CreatureTemplate u) => this.CanBuyUnitForInGameCurrencyNow(u.UnitId));
		}
	}

	public bool CanUpgradeAnyHumanPerson
	{
		get
		{
			return this.AvailableHumanPeople.Any((CreatureTemplate u) => UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(u.UnitId));
		}
	}

	public bool CanUpgradeAnyHumanItem
	{
		get
		{
			return this.AvailableHumanItems.Any((CreatureTemplate u) => BattleItemUpgradeManager.Instance.HasResourcesForBattleItemUpgrade(u.UnitId));
		}
	}

	public bool CanUpgradeAnyHumanUnit
	{
		get
		{
			return this.CanUpgradeAnyHumanPerson || this.CanUpgradeAnyHumanItem;
		}
	}

	public bool CanBuyAnyHumanPersonRankTaken
	{
		get
		{
			return this.HumanPeople.Any((CreatureTemplate u) => this.CanBuyHumanPersonRankTaken(u.UnitId));
		}
	}

	public bool CanResetAnyHumanPersonStats
	{
		get
		{
			return this.HumanPeople.Any((CreatureTemplate u) => this.CanChangeUnitStats(u.UnitId));
		}
	}

	/// <summary>
	/// This acts as a latch: once it is true it never recomputes. While it is false, every read
	/// re-checks the current squad. The value is persisted by OnSave and restored by OnLoad.
	/// </summary>
	public bool WasAnyBattleUnitRageable
	{
		get
		{
			if (!this.wasAnyBattleUnitRageable)
			{
				this.wasAnyBattleUnitRageable = this.IsAnyBattleUnitRageable();
			}
			return this.wasAnyBattleUnitRageable;
		}
	}

	/// <summary>
	/// These classifiers test open ranges on the enum's integer value. For example, 1 through 40
	/// count as a human person, while 0 and 41 do not; items are 101 through 109.
	/// </summary>
	public static bool IsHumanPerson(CreatureTemplate.CreatureType type)
	{
		return 0 < (int)type && (int)type < 41;
	}

	public static bool IsHumanPersonOrUnCollectibleHuman(CreatureTemplate.CreatureType type)
	{
		return UnitsManager.IsHumanPerson(type) || UnitsManager.IsUnCollectibleHuman(type);
	}

	/// <summary>
	/// The special-human range, 401 to 402, matters in PostLoadItems, which keeps these templates
	/// even without a rank or bundle.
	/// </summary>
	public static bool IsSpecialHuman(CreatureTemplate.CreatureType type)
	{
		return 400 < (int)type && (int)type < 403;
	}

	/// <summary>
	/// Types 501 through 503 get a gender from GetGender but are not persons or items, so they
	/// never get CreatureData.
	/// </summary>
	public static bool IsUnCollectibleHuman(CreatureTemplate.CreatureType type)
	{
		return 500 < (int)type && (int)type < 504;
	}

	public static bool IsHumanItem(CreatureTemplate.CreatureType type)
	{
		return 100 < (int)type && (int)type < 110;
	}

	public static bool IsHumanPersonOrItem(CreatureTemplate.CreatureType type)
	{
		return UnitsManager.IsHumanPerson(type) || UnitsManager.IsHumanItem(type);
	}

	public static bool IsEvilUnit(CreatureTemplate.CreatureType unitId)
	{
		return UnitsManager.IsZombie(unitId) || UnitsManager.IsBandit(unitId);
	}

	public static bool IsZombie(CreatureTemplate.CreatureType type)
	{
		return 200 < (int)type && (int)type < 264;
	}

	public static bool IsBandit(CreatureTemplate.CreatureType type)
	{
		return 300 < (int)type && (int)type < 307;
	}

	public static bool IsBase(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.h_base || type == CreatureTemplate.CreatureType.z_base;
	}

	public static bool IsUnitMakeGuaranteedBusDamage(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.z_boss || type == CreatureTemplate.CreatureType.z_cephalopoda;
	}

	/// <summary>
	/// Every boss also counts as big, plus three named zombie types.
	/// </summary>
	public static bool IsBigZombie(CreatureTemplate.CreatureType type)
	{
		return UnitsManager.IsBoss(type) || type == CreatureTemplate.CreatureType.z_boomer || type == CreatureTemplate.CreatureType.z_yellowFat || type == CreatureTemplate.CreatureType.z_demon;
	}

	public static bool IsBoss(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.z_boss || type == CreatureTemplate.CreatureType.z_megavolt || type == CreatureTemplate.CreatureType.z_cephalopoda;
	}

	public static bool IsUnitInvisibleForHumans(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.z_freehugs;
	}

	/// <summary>
	/// A support unit is skipped by bullets either when it belongs to the shooter's own team, or
	/// when it is any support other than the turret or generator, whatever its team.
	/// </summary>
	public static bool IsSupportUnitIgnoredByBullets(ICommonBehaviour target, UnitTeam dealerTeam)
	{
		return target.Type == UnitType.Support && (target.Team == dealerTeam || UnitsManager.IsSupportUnitIgnoredByHumans(target));
	}

	public static bool IsSupportUnitIgnoredByHumans(ICommonBehaviour target)
	{
		return target.Type == UnitType.Support && target.CreatureType != CreatureTemplate.CreatureType.item_turret && target.CreatureType != CreatureTemplate.CreatureType.item_generator;
	}

	/// <summary>
	/// Support and Base unit types both count as standing, so bases are included here too.
	/// </summary>
	public static bool IsStandingUnit(ICommonBehaviour unit)
	{
		return unit.Type == UnitType.Support || unit.Type == UnitType.Base;
	}

	public static bool IsTeammatesDebuffer(CreatureTemplate.CreatureType creature)
	{
		return creature == CreatureTemplate.CreatureType.h_saw || creature == CreatureTemplate.CreatureType.h_berserker || creature == CreatureTemplate.CreatureType.h_queen;
	}

	public static bool IsSpawnByDropAreaUnit(CreatureTemplate.CreatureType unitType)
	{
		return UnitsManager.SpawnByDropAreaUnits.Contains(unitType);
	}

	/// <summary>
	/// Types outside the person and uncollectible-human ranges get None. Members of Women get
	/// Female, and every other person gets Male.
	/// </summary>
	public static CreatureTemplate.CreatureGender GetGender(CreatureTemplate.CreatureType creature)
	{
		if (!UnitsManager.IsHumanPersonOrUnCollectibleHuman(creature))
		{
			return CreatureTemplate.CreatureGender.None;
		}
		if (UnitsManager.Women.Contains(creature))
		{
			return CreatureTemplate.CreatureGender.Female;
		}
		return CreatureTemplate.CreatureGender.Male;
	}

	/// <summary>
	/// Two alternate visual types map back to their base type; any other value is returned as is.
	/// </summary>
	public static CreatureTemplate.CreatureType GetRealType(CreatureTemplate.CreatureType visualType)
	{
		if (visualType == CreatureTemplate.CreatureType.h_glenn2)
		{
			return CreatureTemplate.CreatureType.h_glenn;
		}
		if (visualType == CreatureTemplate.CreatureType.h_agent002)
		{
			return CreatureTemplate.CreatureType.h_agent;
		}
		return visualType;
	}

	/// <summary>
	/// Must run exactly once, after Shop exists: a second call would throw, because SortedList.Add
	/// rejects keys that are already present.
	/// </summary>
	public void Init()
	{
		if (Shop.Instance == null)
		{
			throw new Exception("Shop must be inited before UnitsManager Init()");
		}
		RankStorage.Instance.LevelGained += this.OnLevelGained;
		Shop.Instance.ShopBundleBought += this.OnShopBundleBought;
		MissionsStorage.Instance.MissionAttemptAdded += this.OnMissionAttemptAdded;
		SaveGame.SaveGameService.Instance.LoadedMultiple += this.OnSaveLoaded;
		foreach (InGameCurrencies key in MoneyManager.AllCurrencies)
		{
			SortedList<InGameCurrencies, Action> sortedList = this.newUnitCanBeBoughtForCurrencyEvents;
			InGameCurrencies key2 = key;
			sortedList.Add(key2, delegate()
			{
			});
		}
		WeeklyEventManager.Instance.UnitAvailableForUnlockingChanged += this.OnWeeklyEventUnitUnlockingAvailableChanged;
	}

	private void OnWeeklyEventUnitUnlockingAvailableChanged()
	{
		this.UnitLockingChanged();
	}

	/// <summary>
	/// Replaces the list instead of clearing it, so enumerations already in progress keep the old
	/// list. LoadItems relies on this non-null list.
	/// </summary>
	public override void ClearLoadedItems()
	{
		this.creatures = new List<CreatureTemplate>();
	}

	/// <summary>
	/// Each known unit id is looked up under the key "unit_" plus its enum name; ids with no entry
	/// are skipped. Always returns true, and parse errors propagate as exceptions.
	/// </summary>
	public override bool LoadItems(Dictionary<string, object> dict)
	{
		foreach (CreatureTemplate.CreatureType unitId in CreatureTemplate.AllUnitIds)
		{
			Dictionary<string, object> values = CommonReader.GetValues(dict, "unit_" + unitId.ToString(), false);
			if (values != null)
			{
				CreatureTemplate creatureTemplate = new CreatureTemplate();
				this.ParseJson2Creature(creatureTemplate, unitId, values);
				this.creatures.Add(creatureTemplate);
			}
		}
		this.SortCreatures();
		return true;
	}

	/// <summary>
	/// Needs Shop data. It keeps all zombies, bandits and special humans. Any other template is
	/// kept only if a shop bundle contains it or its PlayerRank is at least 1. For example, a
	/// person with rank 0 and no bundle is dropped from the catalogue.
	/// </summary>
	public override void PostLoadItems()
	{
		this.creatures = (from c in this.creatures
		where UnitsManager.IsZombie(c.UnitId) || UnitsManager.IsBandit(c.UnitId) || UnitsManager.IsSpecialHuman(c.UnitId) || Shop.Instance.HaveShopBundleWithUnit(c.UnitId) || c.PlayerRank >= 1
		select c).ToList<CreatureTemplate>();
	}

	public UnitsManager.UnlockInfo GetUnitUnlockInfo(CreatureTemplate.CreatureType unitId)
	{
		return this.GetUnitUnlockInfo(this.GetCreature(unitId));
	}

	private bool IsAnyBattleUnitRageable()
	{
		// Each selected type must be in the catalogue, or GetCreature returns null and reading
		// Cost throws.
		return this.UnitsSelectedForBattle.Any((CreatureTemplate.CreatureType unit) => this.GetUnitCost(unit).Rage > 0);
	}

	public bool CanUnitReplaceSomeone(CreatureTemplate.CreatureType unitId)
	{
		// True only when the squad is full at six and the unit is not already in it.
		return this.UnitsSelectedForBattle.Count<CreatureTemplate.CreatureType>() == 6 && !this.UnitsSelectedForBattle.Contains(unitId);
	}

	public bool IsCreatureHaveWeapon(CreatureTemplate creature, Weapon.WeaponType type)
	{
		return creature.Weapon != null && creature.Weapon.Type == type;
	}

	/// <summary>
	/// Computes why a unit is still locked. A unit bought any way, through a bundle or a recorded
	/// buy method, returns Zero at once. Otherwise, flags are OR-ed in. Example: not bought, has a
	/// BuyCondition, PlayerRank 5, player level 3, not event-locked, no bundle gives
	/// NeedSpendInGameCurrency | NeedPlayerRank = 3.
	/// </summary>
	private UnitsManager.UnitLockedFlags GetUnitLockedFlags(CreatureTemplate creature)
	{
		UnitsManager.UnitLockedFlags unitLockedFlags = UnitsManager.UnitLockedFlags.Zero;
		CreatureTemplate.CreatureType creatureType = creature.UnitId;
		bool isBoughtByBundle = Shop.Instance.UnitBoughtByShopBundle(creatureType);
		// The indexer throws KeyNotFoundException when the type has no CreatureData, so only
		// loaded human persons and items can be queried.
		bool isBought = this.humanUnitsData[creatureType].IsBought;
		bool flag = isBoughtByBundle || isBought;
		if (flag)
		{
			return unitLockedFlags;
		}
		bool havBuyShopBundleWithUnit = Shop.Instance.HaveShopBundleWithUnit(creatureType);
		if (havBuyShopBundleWithUnit)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedShopBundle;
		}
		bool hasBuyCondition = creature.BuyCondition != null;
		if (hasBuyCondition)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedSpendInGameCurrency;
		}
		bool needPlayerRank = creature.PlayerRank > RankStorage.Instance.PlayerLevel;
		if (needPlayerRank)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedPlayerRank;
		}
		bool needWinEventToUnlock = WeeklyEventManager.Instance.GetIsUnitLocked(creatureType);
		if (needWinEventToUnlock)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedWinEvent;
		}
		return unitLockedFlags;
	}

	/// <summary>
	/// Claimed wins over everything and gives Unlocked. Otherwise, any flag gives Locked carrying
	/// those flags. No flags gives NeedClaim, which means obtainable but not yet taken. Claiming
	/// does not depend on buying: OnLoad marks h_naked claimed without a buy method.
	/// </summary>
	public UnitsManager.UnlockInfo GetUnitUnlockInfo(CreatureTemplate creature)
	{
		if (creature == null)
		{
			throw new Exception("Can't get unlock state of null unit");
		}
		CreatureTemplate.CreatureType unitId = creature.UnitId;
		UnitsManager.CreatureData creatureData = this.humanUnitsData[creature.UnitId];
		if (creatureData.IsClaimed)
		{
			return new UnitsManager.UnlockInfo(UnitsManager.UnitUnlockState.Unlocked);
		}
		UnitsManager.UnitLockedFlags unitLockedFlags = this.GetUnitLockedFlags(creature);
		bool hasLockedFlag = unitLockedFlags != UnitsManager.UnitLockedFlags.Zero;
		if (hasLockedFlag)
		{
			return new UnitsManager.UnlockInfo(unitLockedFlags);
		}
		return new UnitsManager.UnlockInfo(UnitsManager.UnitUnlockState.NeedClaim);
	}

	/// <summary>
	/// For each currency, counts human units whose unlock rank equals the new level and that still
	/// need that currency. It then fires that currency's action once if the count is above zero.
	/// Units with rank 0 or 1 are never counted.
	/// </summary>
	private void OnLevelGained()
	{
		InGameCurrenciesList inGameCurrenciesList = new InGameCurrenciesList();
		int newLevel = RankStorage.Instance.PlayerLevel;
		foreach (CreatureTemplate creature in this.HumanUnits)
		{
			int creatureUnlockRank = creature.PlayerRank;
			if (creatureUnlockRank > 1)
			{
				UnitsManager.UnlockInfo unlockInfo = this.GetUnitUnlockInfo(creature);
				// The NeedSpendInGameCurrency flag is set only when BuyCondition is non-null, so
				// reading Currency below cannot hit a null.
				if (creatureUnlockRank == newLevel && unlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedSpendInGameCurrency))
				{
					InGameCurrencies currency = creature.BuyCondition.Currency;
					inGameCurrenciesList[currency] = inGameCurrenciesList[currency] + 1;
				}
			}
		}
		foreach (InGameCurrencies currency2 in MoneyManager.AllCurrencies)
		{
			if (inGameCurrenciesList[currency2] > 0)
			{
				this.newUnitCanBeBoughtForCurrencyEvents[currency2]();
			}
		}
	}

	private void OnShopBundleBought(Shop.ShopBundleType shopBundle)
	{
		this.UnitLockingChanged();
	}

	/// <summary>
	/// Claimed units are written as integer enum values, while the other lists use enum names.
	/// OnLoad parses each list the same way it was written.
	/// </summary>
	public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		string separator = " ";
		string claimedStr = string.Join(separator, (from d in this.humanUnitsData.Values
		where d.IsClaimed
		select d into x
		select ((int)x.Type).ToString()).ToArray<string>());
		saverServer.SaveItem("UnitsManager.ClaimedUnits", claimedStr);
		string separator2 = " ";
		string unitsSelected = string.Join(separator2, (from t in this.unitsSelectedForBattle
		select t.ToString()).ToArray<string>());
		saverServer.SaveItem("UnitsManager.UnitsSelectedForBattle", unitsSelected);
		saverServer.SaveItem("UnitsManager.WasAnyBattleUnitRageable", this.wasAnyBattleUnitRageable);
		string separator3 = " ";
		string boughtForCoinsUnits = string.Join(separator3, (from x in this.humanUnitsData.Values
		where x.BuyMethod == UnitsManager.UnitBuyMethod.Coins
		select x into d
		select d.Type.ToString()).ToArray<string>());
		// The Coins list is always written, even when empty. The Heads and QuestReward lists are
		// written only when non-empty.
		saverServer.SaveItem("UnitManager.boughtForCoinsUnits", boughtForCoinsUnits);
		string separator4 = " ";
		string boughtForHeadsUnits = string.Join(separator4, (from x in this.humanUnitsData.Values
		where x.BuyMethod == UnitsManager.UnitBuyMethod.Heads
		select x into d
		select d.Type.ToString()).ToArray<string>());
		if (!string.IsNullOrEmpty(boughtForHeadsUnits))
		{
			saverServer.SaveItem("UnitManager.boughtForHeadsUnits", boughtForHeadsUnits);
		}
		string separator5 = " ";
		string boughtForQuestRewardUnits = string.Join(separator5, (from x in this.humanUnitsData.Values
		where x.BuyMethod == UnitsManager.UnitBuyMethod.QuestReward
		select x into d
		select d.Type.ToString()).ToArray<string>());
		if (!string.IsNullOrEmpty(boughtForQuestRewardUnits))
		{
			saverServer.SaveItem("UnitManager.boughtForQuestRewardUnits", boughtForQuestRewardUnits);
		}
		string separator6 = " ";
		// Claimed units are left out, because OnLoad treats any claimed unit as shown anyway.
		string showedUnits = string.Join(separator6, (from x in this.humanUnitsData.Values
		where !x.IsClaimed && x.IsShowed
		select x into d
		select d.Type.ToString()).ToArray<string>());
		saverServer.SaveItem("UnitsManager.showedNotClaimedUnits", showedUnits);
	}

	/// <summary>
	/// Resets all save-derived state, so OnLoad can Add CreatureData entries without duplicate-key
	/// errors.
	/// </summary>
	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
		this.humanUnitsData = new SortedList<CreatureTemplate.CreatureType, UnitsManager.CreatureData>();
		this.unitsSelectedForBattle = new List<CreatureTemplate.CreatureType>();
		this.markUnitsAsVisitedByOldSave = false;
	}

	/// <summary>
	/// Reads all lists before building CreatureData, because each unit's record combines several of
	/// them. Iterates HumanUnits, so the catalogue must be loaded first.
	/// </summary>
	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		string unitsAcquiredByRank = loaderServer.LoadItem("UnitsManager.ClaimedUnits", string.Empty);
		// Uses int.Parse, so a non-numeric token throws FormatException, unlike the name-based
		// lists below, which skip tokens that fail to parse.
		List<int> claimedUnits = (from x in unitsAcquiredByRank.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries)
		select int.Parse(x)).ToList<int>();
		string str = loaderServer.LoadItem("UnitManager.boughtForCoinsUnits", string.Empty);
		string[] unitsBoughtByCoinsStrings = str.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		List<CreatureTemplate.CreatureType> unitsBoughtByCoins = new List<CreatureTemplate.CreatureType>();
		foreach (string unitBoughtByCoins in unitsBoughtByCoinsStrings)
		{
			CreatureTemplate.CreatureType unitType;
			if (CreatureTemplate.ParseUnit(unitBoughtByCoins, out unitType, true))
			{
				unitsBoughtByCoins.Add(unitType);
			}
		}
		string str2 = loaderServer.LoadItem("UnitManager.boughtForHeadsUnits", string.Empty);
		string[] unitsBoughtByHeadsStrings = str2.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		List<CreatureTemplate.CreatureType> unitsBoughtByHeads = new List<CreatureTemplate.CreatureType>();
		foreach (string unitBoughtByHeads in unitsBoughtByHeadsStrings)
		{
			CreatureTemplate.CreatureType unitType;
			if (CreatureTemplate.ParseUnit(unitBoughtByHeads, out unitType, true))
			{
				unitsBoughtByHeads.Add(unitType);
			}
		}
		string str3 = loaderServer.LoadItem("UnitManager.boughtForQuestRewardUnits", string.Empty);
		string[] unitsBoughtByQuestRewardsStrings = str3.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		List<CreatureTemplate.CreatureType> unitsBoughtByQuestRewards = new List<CreatureTemplate.CreatureType>();
		foreach (string unitBoughtByQuestRewards in unitsBoughtByQuestRewardsStrings)
		{
			CreatureTemplate.CreatureType unitType;
			if (CreatureTemplate.ParseUnit(unitBoughtByQuestRewards, out unitType, true))
			{
				unitsBoughtByQuestRewards.Add(unitType);
			}
		}
		string showedUnits;
		List<CreatureTemplate.CreatureType> showedUnitsArray = new List<CreatureTemplate.CreatureType>();
		// A save without this key sets the old-save marker. CheckMarkUnitsAsVisitedByOldSave then
		// acts on it after the loaders finish.
		if (loaderServer.LoadItem("UnitsManager.showedNotClaimedUnits", out showedUnits, string.Empty))
		{
			string[] showedUnitsStrings = showedUnits.Split(new char[]
			{
				' '
			}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string unitShowed in showedUnitsStrings)
			{
				CreatureTemplate.CreatureType unitType;
				if (CreatureTemplate.ParseUnit(unitShowed, out unitType, true))
				{
					showedUnitsArray.Add(unitType);
				}
			}
		}
		else
		{
			this.markUnitsAsVisitedByOldSave = true;
		}
		foreach (CreatureTemplate creature in this.HumanUnits)
		{
			CreatureTemplate.CreatureType type = creature.UnitId;
			bool isClaimed = claimedUnits.Contains((int)type);
			UnitsManager.UnitBuyMethod buyMethod = UnitsManager.UnitBuyMethod.None;
			// If a unit appears in several lists, Coins wins over Heads, and Heads wins over
			// QuestReward.
			if (unitsBoughtByCoins.Contains(type))
			{
				buyMethod = UnitsManager.UnitBuyMethod.Coins;
			}
			else if (unitsBoughtByHeads.Contains(type))
			{
				buyMethod = UnitsManager.UnitBuyMethod.Heads;
			}
			else if (unitsBoughtByQuestRewards.Contains(type))
			{
				buyMethod = UnitsManager.UnitBuyMethod.QuestReward;
			}
			bool isShowed = isClaimed || showedUnitsArray.Contains(type);
			UnitsManager.CreatureData data;
			// h_naked is always claimed with no buy method, whatever the save contains.
			if (type == CreatureTemplate.CreatureType.h_naked)
			{
				data = new UnitsManager.CreatureData(type, true, UnitsManager.UnitBuyMethod.None, isShowed);
			}
			else
			{
				data = new UnitsManager.CreatureData(type, isClaimed, buyMethod, isShowed);
			}
			this.humanUnitsData.Add(type, data);
		}
		string unitsSelectedBattle = loaderServer.LoadItem("UnitsManager.UnitsSelectedForBattle", string.Empty);
		string[] unitsSelectedBattleStrings = unitsSelectedBattle.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		// Tokens that parse to None are dropped. The setter then removes duplicates and caps the
		// squad at six again.
		this.UnitsSelectedForBattle = (from u in from s in unitsSelectedBattleStrings
		select CreatureTemplate.ParseUnit(s)
		where u != CreatureTemplate.CreatureType.None
		select u).Take(6);
		this.wasAnyBattleUnitRageable = loaderServer.LoadItem("UnitsManager.WasAnyBattleUnitRageable", false);
	}

	/// <summary>
	/// Keys read with the indexer are required, and a missing one throws KeyNotFoundException. Keys
	/// checked with ContainsKey or read through GetValue are optional, with the default shown.
	/// </summary>
	private void ParseJson2Creature(CreatureTemplate creature, CreatureTemplate.CreatureType unitId, Dictionary<string, object> dict)
	{
		creature.UnitId = unitId;
		int cost = Convert.ToInt32(dict["cost"]);
		int rageCost = Convert.ToInt32(dict["rageCost"]);
		creature.Cost = new CreatureTemplate.CostInfo(cost, rageCost);
		// Decimal commas are turned into points and parsed with the invariant culture, so "1,5"
		// and "1.5" both give 1.5 seconds.
		creature.Cooldown = TimeSpan.FromSeconds((double)Convert.ToSingle(dict["cooldown"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		if (dict.ContainsKey("PlayerRank"))
		{
			creature.PlayerRank = Convert.ToInt32(dict["PlayerRank"]);
		}
		else
		{
			creature.PlayerRank = 0;
		}
		creature.BuyCondition = CreatureTemplate.UnitBuyCondition.Parse(dict);
		creature.PresentationOrderId = Convert.ToInt32(dict["presentationOrderId"]);
		creature.MaxHP = Convert.ToInt32(Convert.ToInt32(dict["healthPoints"]));
		creature.MaxShield = Convert.ToInt32(this.GetValue(dict, "shieldPoints", 0, false));
		creature.MeleeDamage.LoadConfigDamage(Convert.ToInt32(dict["damage"]));
		creature.PoisonDamage.TryLoadConfigDamage(dict, "poison");
		creature.MeleeDamage.LoadConfigCrit(Convert.ToSingle(dict["critChance"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.MoveSpeedVisual = Convert.ToInt32(dict["moveSpeed"].ToString());
		creature.UpgradeCategory = CreatureTemplate.CreatureUpgradeCategory.Regular;
		object upgradeCategoryObj;
		if (dict.TryGetValue("UpgradeCategory", out upgradeCategoryObj))
		{
			string upgradeCategory = upgradeCategoryObj.ToString();
			if (!string.IsNullOrEmpty(upgradeCategory))
			{
				// Enum.Parse throws on a name that is not a CreatureUpgradeCategory member; an
				// empty string leaves the category Regular.
				creature.UpgradeCategory = (CreatureTemplate.CreatureUpgradeCategory)Enum.Parse(typeof(CreatureTemplate.CreatureUpgradeCategory), upgradeCategory);
			}
		}
		float pushResist = Convert.ToSingle(dict["pushResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
		creature.PushInfo = new PushInfo(this.GetValue(dict, "push", 0, false).ToString(), pushResist);
		creature.Freeze = new Dictionary<DamageType, int>();
		creature.Freeze.Add(DamageType.Melee, Convert.ToInt32(this.GetValue(dict, "meleeFreezing", 0, false)));
		creature.Freeze.Add(DamageType.Range, Convert.ToInt32(this.GetValue(dict, "rangeFreezing", 0, false)));
		creature.Agility = Convert.ToInt32(dict["agility"]);
		creature.Aggression = Convert.ToInt32(dict["aggression"]);
		creature.AoeRadius = Convert.ToSingle(dict["AoeX"], CultureInfo.InvariantCulture);
		creature.AoeHalfRadiusZ = Convert.ToSingle(dict["AoeHalfZ"], CultureInfo.InvariantCulture);
		creature.DamageResist.SetResist(DamageType.Melee, Convert.ToSingle(dict["meleeResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Range, Convert.ToSingle(dict["rangeResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetAntiResist(DamageType.Range, Convert.ToSingle(dict["antiRangeResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Explosion, Convert.ToSingle(dict["explosionResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Fire, Convert.ToSingle(dict["fireResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetAntiResist(DamageType.Fire, Convert.ToSingle(dict["antiFireResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Poison, Convert.ToSingle(dict["poisonResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		// A (long) cast unboxes, so the stored value must be a boxed long exactly, or the cast
		// throws InvalidCastException.
		creature.IdleCount = (int)((long)dict["IdleCount"]);
		creature.MoraleV2.InitialMoral = (int)((long)dict["Moral"]);
		creature.MoraleV2.BDMoral = (int)((long)dict["BDMoral"]);
		creature.MoraleV2.MoralDistanceForward = (int)((long)dict["MoralDistanceForward"]);
		creature.MoraleV2.MoralDistanceBack = (int)((long)dict["MoralDistanceBack"]);
		creature.MoraleV2.AggressionPenalty = Convert.ToSingle(dict["AggressionPenalty"], CultureInfo.InvariantCulture);
		creature.MoraleV2.AgilityPenalty = Convert.ToSingle(dict["AgilityPenalty"], CultureInfo.InvariantCulture);
		if (dict.ContainsKey("specialActionProbability"))
		{
			creature.SpecialActionProbability = Convert.ToInt32(dict["specialActionProbability"]);
		}
		// A weapon is built only when WeaponName is present. Once it is, every weapon key below
		// except WeaponNoise is required.
		if (dict.ContainsKey("WeaponName"))
		{
			creature.Weapon = new Weapon();
			creature.Weapon.Name = dict["WeaponName"].ToString();
			creature.Weapon.OffsetX = Convert.ToSingle(dict["BulletSpawnOffsetX"], CultureInfo.InvariantCulture);
			creature.Weapon.BulletMaxDist = Convert.ToSingle(dict["BulletMaxDist"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("WeaponNoise"))
			{
				creature.Weapon.WeaponNoise = (int)((long)dict["WeaponNoise"]);
			}
			creature.Weapon.RangeRadius = Convert.ToSingle(dict["rangeRadius"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
			creature.Weapon.NeedAmmoToShoot = Convert.ToInt32(dict["needAmmoToShoot"]);
			creature.Weapon.Charges = Convert.ToInt32(dict["charges"]);
			creature.Weapon.Damage.LoadConfigDamage(Convert.ToInt32(dict["bulletDamage"]));
			creature.Weapon.BulletSpeed = Convert.ToSingle(dict["bulletSpeed"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
			creature.Weapon.Cage.LoadConfigAmmoOnReload(Convert.ToInt32(dict["ammoOnReload"]));
			creature.Weapon.FriendlyFireChance = (int)((long)dict["friendlyFireChance"]);
			creature.Weapon.FriendlyFireMinDist = (int)((long)dict["friendlyFireMinDist"]);
			creature.Weapon.ShootAngle = Convert.ToSingle(dict["ShootAngle"], CultureInfo.InvariantCulture);
		}
		// Targeting info is stored in DataReader rather than on the template. Priority names are
		// parsed case-sensitively, and an unknown name throws.
		if (dict.ContainsKey("visRadius"))
		{
			int visionRadius = (int)((long)dict["visRadius"]);
			List<CreatureTemplate.CreatureType> priorityTargets = new List<CreatureTemplate.CreatureType>();
			if (dict.ContainsKey("priorityTargets"))
			{
				string priorityTargetsString = (string)dict["priorityTargets"];
				string[] priorityTargetsStrings = priorityTargetsString.Split(new char[]
				{
					' '
				}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string priorityTarget in priorityTargetsStrings)
				{
					CreatureTemplate.CreatureType targetType = (CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), priorityTarget, false);
					priorityTargets.Add(targetType);
				}
			}
			UnitTargetingInfo targetInfo = new UnitTargetingInfo(visionRadius, priorityTargets);
			DataReader.GetInstance().AddUnitTargetingInfo(creature.UnitId, targetInfo);
		}
		if (dict.ContainsKey("Noise"))
		{
			creature.Noise = (int)((long)dict["Noise"]);
		}
		creature.SpawnShift = Convert.ToInt32(dict["spawnShift"]);
	}

	/// <summary>
	/// Returns null when the type is not in the catalogue. That includes human types dropped by
	/// PostLoadItems.
	/// </summary>
	public CreatureTemplate GetCreature(CreatureTemplate.CreatureType type)
	{
		return this.creatures.Find((CreatureTemplate c) => c.UnitId == type);
	}

	/// <summary>
	/// The type must be present: when it is not, Find returns null and reading UpgradeCategory
	/// throws.
	/// </summary>
	public CreatureTemplate.CreatureUpgradeCategory GetUpgradeCategory(CreatureTemplate.CreatureType type)
	{
		return this.creatures.Find((CreatureTemplate c) => c.UnitId == type).UpgradeCategory;
	}

	/// <summary>
	/// A deferred iterator: the predicate runs during enumeration, not when this method is called.
	/// </summary>
	public IEnumerable<CreatureTemplate> GetUnits(Predicate<CreatureTemplate> pred)
	{
		foreach (CreatureTemplate c in this.creatures)
		{
			if (pred(c))
			{
				yield return c;
			}
		}
		yield break;
	}

	/// <summary>
	/// Throws for zombies, bandits and special types, so callers must pass only human persons or
	/// items.
	/// </summary>
	public bool IsHumanUnitAvailable(CreatureTemplate creature)
	{
		if (UnitsManager.IsHumanPersonOrItem(creature.UnitId))
		{
			return !this.GetUnitUnlockInfo(creature).IsLocked;
		}
		throw new InvalidOperationException("UnitsManager, unexpected unit: " + creature.UnitId);
	}

	public void UnlockAllUnits()
	{
		foreach (CreatureTemplate unit in this.HumanUnits)
		{
			this.ClaimUnit(unit.UnitId, true);
		}
	}

	/// <summary>
	/// Claiming is idempotent, and UnitClaimed fires only on the first claim and only when
	/// raiseEvent is true.
	/// </summary>
	public void ClaimUnit(CreatureTemplate.CreatureType type, bool raiseEvent = true)
	{
		if (!this.humanUnitsData[type].IsClaimed)
		{
			this.humanUnitsData[type].SetClaimed();
			if (raiseEvent)
			{
				this.UnitClaimed(type);
			}
		}
	}

	/// <summary>
	/// UnitShowedFirstTime fires only on the false-to-true change, so repeated calls stay silent.
	/// </summary>
	public void SetUnitShowed(CreatureTemplate.CreatureType type)
	{
		if (!this.humanUnitsData[type].IsShowed)
		{
			this.humanUnitsData[type].SetShowed();
			this.UnitShowedFirstTime(type);
		}
	}

	public void ClaimAndViewUnitsSelectedForBattle()
	{
		foreach (CreatureTemplate.CreatureType type in this.UnitsSelectedForBattle)
		{
			this.ClaimUnit(type, true);
		}
	}

	private void SortCreatures()
	{
		this.creatures = (from c in this.creatures
		orderby c.PresentationOrderId
		select c).ToList<CreatureTemplate>();
	}

	/// <summary>
	/// The type must be in the catalogue, or the null creature makes reading PlayerRank throw.
	/// </summary>
	private bool UnitAbleByRankCheckRewardTaken(CreatureTemplate.CreatureType unitType)
	{
		CreatureTemplate unit = this.GetCreature(unitType);
		return RankStorage.Instance.IsLevelReachedAndRewardTaken(unit.PlayerRank);
	}

	public bool CanBuyHumanPersonRankTaken(CreatureTemplate.CreatureType unitType)
	{
		return UnitsManager.IsHumanPerson(unitType) && this.UnitAbleByRankCheckRewardTaken(unitType) && this.CanBuyUnitForInGameCurrencyNow(unitType);
	}

	public bool CanChangeUnitStats(CreatureTemplate.CreatureType unitType)
	{
		return UnitsManager.IsHumanPerson(unitType) && RankStorage.Instance.PlayerLevel >= WebConfigParams.Instance.RankToUnlockUnitReset && UnitUpgradeManager.Instance.GetRecord(unitType).CurrentRank > 0;
	}

	/// <summary>
	/// Throws for units without a BuyCondition, so callers check CanGetLockedUnitByInGameCurrency
	/// first, as CanBuyUnitForInGameCurrencyNow does.
	/// </summary>
	public int GetCost(CreatureTemplate.CreatureType unitType)
	{
		CreatureTemplate unit = this.GetCreature(unitType);
		if (unit.BuyCondition == null)
		{
			throw new Exception("Can't get cost for: " + unitType);
		}
		return unit.BuyCondition.Amount;
	}

	/// <summary>
	/// Affordable means cost is at most the balance. For example, cost 500 with 500 held returns
	/// true.
	/// </summary>
	public bool CanBuyUnitForInGameCurrencyNow(CreatureTemplate.CreatureType unitType)
	{
		CreatureTemplate creature = this.GetCreature(unitType);
		if (!this.CanGetLockedUnitByInGameCurrency(creature))
		{
			return false;
		}
		int cost = this.GetCost(unitType);
		int moneyHave = MoneyManager.Instance.CurrencyAmount(creature.BuyCondition.Currency);
		return cost <= moneyHave;
	}

	public CreatureTemplate.CostInfo GetUnitCost(CreatureTemplate.CreatureType unitId)
	{
		return this.GetCreature(unitId).Cost;
	}

	/// <summary>
	/// ToList materializes the projected squad before the setter clears the backing list. If
	/// unitToRemove is not in the squad, the squad stays the same, although the event is still
	/// logged.
	/// </summary>
	public void ReplaceUnitSelectedForBattle(CreatureTemplate.CreatureType unitToUse, CreatureTemplate.CreatureType unitToRemove)
	{
		this.UnitsSelectedForBattle = (from u in this.UnitsSelectedForBattle
		select (u != unitToRemove) ? u : unitToUse).ToList<CreatureTemplate.CreatureType>();
		Analytics.Instance.LogEventTeamChanged();
	}

	/// <summary>
	/// Return values and exceptions: returns false for an unknown, already-bought or uncatalogued
	/// unit. Throws for a None method, or for Coins without a BuyCondition. spendAction runs before
	/// the unit is marked bought, so an exception from it leaves the unit unbought.
	/// </summary>
	public bool SetUnitBought(CreatureTemplate.CreatureType unitId, bool claimed, UnitsManager.UnitBuyMethod method, Action spendAction = null, int coinsCost = 0)
	{
		if (method == UnitsManager.UnitBuyMethod.None)
		{
			throw new ArgumentException("method: " + method);
		}
		UnitsManager.CreatureData data;
		if (!this.humanUnitsData.TryGetValue(unitId, out data))
		{
			Debug.LogWarning("SetUnitBought, ignoring unknown unit: " + unitId);
			return false;
		}
		if (data.BuyMethod != UnitsManager.UnitBuyMethod.None)
		{
			Debug.LogWarningFormat("Unit {0} already bought by {1}", new object[]
			{
				unitId,
				data.BuyMethod
			});
			return false;
		}
		CreatureTemplate creature = this.GetCreature(unitId);
		if (creature == null)
		{
			Debug.LogError("Creature not found: " + unitId);
			return false;
		}
		if (method == UnitsManager.UnitBuyMethod.Coins && creature.BuyCondition == null)
		{
			throw new InvalidOperationException(string.Format("Can't buy unit {0}, no cost.", unitId));
		}
		if (spendAction != null)
		{
			spendAction();
		}
		data.SetBought(method);
		if (claimed)
		{
			this.ClaimUnit(unitId, true);
		}
		Analytics.Instance.LogEventUnitPurchased(unitId, false, coinsCost);
		this.UnitLockingChanged();
		return true;
	}

	/// <summary>
	/// Gold and Coins both map to the Coins buy method. Every other currency maps to None, which
	/// SetUnitBought rejects with ArgumentException.
	/// </summary>
	public UnitsManager.UnitBuyMethod IGCToUBM(InGameCurrencies currency)
	{
		if (currency == InGameCurrencies.Gold || currency == InGameCurrencies.Coins)
		{
			return UnitsManager.UnitBuyMethod.Coins;
		}
		return UnitsManager.UnitBuyMethod.None;
	}

	public bool CanUpgradeHumanUnit(CreatureTemplate.CreatureType unitId)
	{
		// Any type that is not a person goes to the battle-item manager.
		return (!UnitsManager.IsHumanPerson(unitId)) ? BattleItemUpgradeManager.Instance.HasResourcesForBattleItemUpgrade(unitId) : UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(unitId);
	}

	/// <summary>
	/// The sort key puts rank first: rank 2 with order 900 gives 2948, and rank 3 with order 10
	/// gives 3082. This holds only while PresentationOrderId stays below 1024.
	/// </summary>
	public IEnumerable<CreatureTemplate> GetUnavailableUnitsLockedByAllFlags(UnitsManager.UnitLockedFlags flags)
	{
		return from c in this.UnavailableUnits
		where this.GetUnitUnlockInfo(c).IsAllCheckingFlagsLocked(flags)
		orderby this.SortByPlayerRankAndPresentationOrderId(c)
		select c;
	}

	/// <summary>
	/// Builds the union of units buyable with currency, from the active bundle, or by weekly event,
	/// each id once, in presentation order. Each Except result is materialized with ToList before
	/// being appended to the list it reads.
	/// </summary>
	public void GetLockedUnitsAvailableToHire(List<CreatureTemplate.CreatureType> listToFill)
	{
		listToFill.Clear();
		IEnumerable<CreatureTemplate> inGameUnits = this.UnitsCanBeBoughtForInGameCurrency;
		IEnumerable<CreatureTemplate> bundleUnits = this.UnitsCanBeBoughtForBundle;
		IEnumerable<CreatureTemplate> weeklyEventUnits = this.UnitsCanBeUnlockedByWeeklyEvent;
		listToFill.AddRange(from t in inGameUnits
		select t.UnitId);
		listToFill.AddRange((from t in bundleUnits
		select t.UnitId).Except(listToFill).ToList<CreatureTemplate.CreatureType>());
		listToFill.AddRange((from t in weeklyEventUnits
		select t.UnitId).Except(listToFill).ToList<CreatureTemplate.CreatureType>());
		listToFill.Sort((CreatureTemplate.CreatureType x, CreatureTemplate.CreatureType y) => this.GetCreature(x).PresentationOrderId.CompareTo(this.GetCreature(y).PresentationOrderId));
	}

	/// <summary>
	/// Groups rank-locked units that cannot be obtained any other way, keyed by required rank. It
	/// relies on the rank-first ordering from GetUnavailableUnitsLockedByAllFlags, and throws if a
	/// rank ever decreases. For example, an order id of 1024 or more can push a lower rank after a
	/// higher one.
	/// </summary>
	public void GetUnavailableUnits_NeedPlayerRank(SortedList<int, List<CreatureTemplate.CreatureType>> listToFill)
	{
		listToFill.Clear();
		int playerLevel = RankStorage.Instance.PlayerLevel;
		int curRank = -1;
		List<CreatureTemplate.CreatureType> list = null;
		foreach (CreatureTemplate unit in from c in this.GetUnavailableUnitsLockedByAllFlags(UnitsManager.UnitLockedFlags.NeedPlayerRank)
		where !this.CanGetLockedUnit(c)
		select c)
		{
			if (curRank != unit.PlayerRank)
			{
				if (unit.PlayerRank < curRank)
				{
					throw new Exception(string.Format("unit.PlayerRank ({0}) < curRank ({1})", unit.PlayerRank, curRank));
				}
				curRank = unit.PlayerRank;
				list = new List<CreatureTemplate.CreatureType>();
				listToFill.Add(curRank, list);
			}
			list.Add(unit.UnitId);
		}
	}

	public IEnumerable<CreatureTemplate.CreatureType> GetUnitsUnlockedAtPlayerRank(int playerRank)
	{
		return from x in this.UnavailableUnits
		where x.PlayerRank == playerRank
		orderby x.PresentationOrderId
		select x.UnitId;
	}

	public IEnumerable<CreatureTemplate.CreatureType> GetAvailableUnselectedUnits()
	{
		return from x in this.AvailableUnits.Except(from t in this.UnitsSelectedForBattle
		select this.GetCreature(t))
		orderby this.SortByPresentationOrderId(x)
		select x.UnitId;
	}

	private int SortByPlayerRankAndPresentationOrderId(CreatureTemplate unit)
	{
		return unit.PlayerRank * 1024 + unit.PresentationOrderId;
	}

	private int SortByPresentationOrderId(CreatureTemplate unit)
	{
		return unit.PresentationOrderId;
	}

	public bool CanGetLockedUnit(CreatureTemplate.CreatureType unitId)
	{
		return this.CanGetLockedUnit(this.GetCreature(unitId));
	}

	/// <summary>
	/// False when rank is still missing, even if the unit has a price. Example: flags 3 gives
	/// false, and flags 1 gives true.
	/// </summary>
	public bool CanGetLockedUnitByInGameCurrency(CreatureTemplate creature)
	{
		CreatureTemplate.CreatureType type = creature.UnitId;
		UnitsManager.UnlockInfo unlockInfo = this.GetUnitUnlockInfo(creature);
		if (!unlockInfo.IsLocked)
		{
			return false;
		}
		if (unlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedPlayerRank))
		{
			return false;
		}
		bool canUnlockBySpendCurrency = unlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedSpendInGameCurrency);
		return canUnlockBySpendCurrency;
	}

	/// <summary>
	/// True only for bundle-locked units that belong to the currently active bundle. With no active
	/// bundle, it is always false.
	/// </summary>
	public bool CanGetLockedUnitByBundle(CreatureTemplate creature)
	{
		CreatureTemplate.CreatureType type = creature.UnitId;
		UnitsManager.UnlockInfo unlockInfo = this.GetUnitUnlockInfo(creature);
		if (!unlockInfo.IsLocked)
		{
			return false;
		}
		bool unitFromActivePacket = false;
		bool unlockedByBundle = unlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedShopBundle);
		if (unlockedByBundle && Shop.Instance.ActiveShopBundle != Shop.ShopBundleType.None)
		{
			CreatureTemplate.CreatureType[] bundleUnits = Shop.Instance.GetUnitsUnlockingByShopBundle(Shop.Instance.ActiveShopBundle);
			unitFromActivePacket = bundleUnits.Contains(type);
		}
		return unitFromActivePacket;
	}

	/// <summary>
	/// The unit must be locked here and also still locked by the event, while the event allows it
	/// to be unlocked now.
	/// </summary>
	public bool CanGetLockedUnitByWeeklyEvent(CreatureTemplate creature)
	{
		CreatureTemplate.CreatureType type = creature.UnitId;
		UnitsManager.UnlockInfo unlockInfo = this.GetUnitUnlockInfo(creature);
		if (!unlockInfo.IsLocked)
		{
			return false;
		}
		return WeeklyEventManager.Instance.GetIsUnitLocked(type) && WeeklyEventManager.Instance.IsUnitAvailableForUnlocking(type);
	}

	public bool CanGetLockedUnit(CreatureTemplate creature)
	{
		return this.CanGetLockedUnitByInGameCurrency(creature) || this.CanGetLockedUnitByBundle(creature) || this.CanGetLockedUnitByWeeklyEvent(creature);
	}

	private void OnMissionAttemptAdded(int missionId)
	{
		this.CheckUnlockingByMissionAttemptsUnits(true);
	}

	/// <summary>
	/// On load no claim event is raised. The old-save marking runs after all loaders, because it
	/// needs rank, shop and weekly-event state.
	/// </summary>
	private void OnSaveLoaded()
	{
		this.CheckUnlockingByMissionAttemptsUnits(false);
		this.CheckMarkUnitsAsVisitedByOldSave();
	}

	/// <summary>
	/// item_barrel is claimed once the first mission has at least one attempt.
	/// </summary>
	private void CheckUnlockingByMissionAttemptsUnits(bool raiseEvent)
	{
		MissionsStorage.MissionData firstMissionData = MissionsStorage.Instance.GetMissionData(MissionsStorage.Instance.FirstMission.Id, true);
		if (firstMissionData.Attempts > 0)
		{
			this.ClaimUnit(CreatureTemplate.CreatureType.item_barrel, raiseEvent);
		}
	}

	/// <summary>
	/// Runs only for saves without the showed list, and not at player level 1. Each currently
	/// obtainable locked unit is then marked as shown, so it is not reported as new; each marking
	/// raises UnitShowedFirstTime.
	/// </summary>
	private void CheckMarkUnitsAsVisitedByOldSave()
	{
		if (!this.markUnitsAsVisitedByOldSave)
		{
			return;
		}
		if (RankStorage.Instance.PlayerLevel == 1)
		{
			return;
		}
		foreach (CreatureTemplate unavailableUnit in this.UnavailableUnits)
		{
			bool canGetUnit = this.CanGetLockedUnit(unavailableUnit);
			if (canGetUnit)
			{
				this.SetUnitShowed(unavailableUnit.UnitId);
			}
		}
	}

	/// <summary>
	/// A unit is new when it can be obtained now and its card has not been shown yet. h_naked and
	/// item_barrel are never new, and non-human types throw.
	/// </summary>
	public bool IsNewHumanUnit(CreatureTemplate.CreatureType unitID)
	{
		if (!UnitsManager.IsHumanPersonOrItem(unitID))
		{
			throw new Exception("IsNewHumanUnit: unit is NOT HumanPersonOrItem: " + unitID);
		}
		if (unitID == CreatureTemplate.CreatureType.h_naked || unitID == CreatureTemplate.CreatureType.item_barrel)
		{
			return false;
		}
		CreatureTemplate creature = this.GetCreature(unitID);
		if (!this.CanGetLockedUnit(creature))
		{
			return false;
		}
		UnitsManager.CreatureData creatureData = this.humanUnitsData[unitID];
		return !creatureData.IsShowed;
	}

	/// <summary>
	/// Used only by GetGender: listed types are Female, and any other person is Male.
	/// </summary>
	private static readonly CreatureTemplate.CreatureType[] Women = new CreatureTemplate.CreatureType[]
	{
		CreatureTemplate.CreatureType.h_charlotte,
		CreatureTemplate.CreatureType.h_judi,
		CreatureTemplate.CreatureType.h_medic,
		CreatureTemplate.CreatureType.h_sonya,
		CreatureTemplate.CreatureType.h_sniper,
		CreatureTemplate.CreatureType.h_carol,
		CreatureTemplate.CreatureType.h_toadstool,
		CreatureTemplate.CreatureType.h_queen
	};

	public const int MaxUnitsForBattle = 6;

	public static readonly CreatureTemplate.CreatureType[] SpawnByDropAreaUnits = new CreatureTemplate.CreatureType[]
	{
		CreatureTemplate.CreatureType.h_specops
	};

	private static UnitsManager instance = new UnitsManager();

	/// <summary>
	/// Set to true by the WasAnyBattleUnitRageable getter and by OnLoad, and never reset to false
	/// outside CleanupBeforeOnLoad.
	/// </summary>
	private bool wasAnyBattleUnitRageable;

	/// <summary>
	/// Set by OnLoad when the save has no showed-units list, and consumed by
	/// CheckMarkUnitsAsVisitedByOldSave.
	/// </summary>
	private bool markUnitsAsVisitedByOldSave;

	/// <summary>
	/// Null until ClearLoadedItems runs. After LoadItems it is sorted by PresentationOrderId, and
	/// PostLoadItems keeps that order.
	/// </summary>
	private List<CreatureTemplate> creatures;

	private List<CreatureTemplate.CreatureType> unitsSelectedForBattle;

	/// <summary>
	/// Keyed by type, with one entry per human person or item in the catalogue at load time.
	/// Indexer access elsewhere throws for any other type.
	/// </summary>
	private SortedList<CreatureTemplate.CreatureType, UnitsManager.CreatureData> humanUnitsData;

	private SortedList<InGameCurrencies, Action> newUnitCanBeBoughtForCurrencyEvents = new SortedList<InGameCurrencies, Action>();

	/// <summary>
	/// Keeps a fixed invariant: State is Locked exactly when LockedFlags is non-zero. Each
	/// constructor rejects the combination that would break it.
	/// </summary>
	public class UnlockInfo
	{
		public UnlockInfo(UnitsManager.UnitUnlockState state)
		{
			if (state == UnitsManager.UnitUnlockState.Locked)
			{
				throw new Exception("Unlock info constructor with UnitUnlockState argument do not expect locked state. Use UnitLockedFlags constructor.");
			}
			this.State = state;
			this.LockedFlags = UnitsManager.UnitLockedFlags.Zero;
		}

		public UnlockInfo(UnitsManager.UnitLockedFlags flags)
		{
			if (flags == UnitsManager.UnitLockedFlags.Zero)
			{
				throw new Exception("Haven't lock flags, so why UnlockInfo marked as locked?");
			}
			this.State = UnitsManager.UnitUnlockState.Locked;
			this.LockedFlags = flags;
		}

		public UnitsManager.UnitUnlockState State { get; private set; }

		public UnitsManager.UnitLockedFlags LockedFlags { get; private set; }

		public bool IsLocked
		{
			get
			{
				return this.State == UnitsManager.UnitUnlockState.Locked;
			}
		}

		/// <summary>
		/// True when every bit asked for is set. With LockedFlags 3, checking 2 gives true and
		/// checking 6 gives false; checking Zero always gives true.
		/// </summary>
		public bool IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags flags)
		{
			return (this.LockedFlags & flags) == flags;
		}

		/// <summary>
		/// True when at least one bit asked for is set. With LockedFlags 3, checking 6 gives true
		/// through bit 2.
		/// </summary>
		public bool IsAnyCheckingFlagsLocked(UnitsManager.UnitLockedFlags flags)
		{
			return (this.LockedFlags & flags) != UnitsManager.UnitLockedFlags.Zero;
		}

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"UnitsManager.UnlockInfo; State: ",
				this.State,
				"; Flags: ",
				this.LockedFlags
			});
		}
	}

	/// <summary>
	/// Mutable per-unit progress; the Set methods only move flags forward and never clear them.
	/// </summary>
	private class CreatureData
	{
		public CreatureData(CreatureTemplate.CreatureType type, bool isClaimed, UnitsManager.UnitBuyMethod buyMethod, bool cardShowed)
		{
			this.Type = type;
			this.IsClaimed = isClaimed;
			this.BuyMethod = buyMethod;
			this.IsShowed = cardShowed;
		}

		public CreatureTemplate.CreatureType Type { get; private set; }

		public bool IsClaimed { get; private set; }

		public UnitsManager.UnitBuyMethod BuyMethod { get; private set; }

		/// <summary>
		/// Derived from BuyMethod, so any method other than None means bought.
		/// </summary>
		public bool IsBought
		{
			get
			{
				return this.BuyMethod != UnitsManager.UnitBuyMethod.None;
			}
		}

		public bool IsShowed { get; private set; }

		public void SetClaimed()
		{
			this.IsClaimed = true;
		}

		public void SetBought(UnitsManager.UnitBuyMethod buyMethod)
		{
			if (buyMethod == UnitsManager.UnitBuyMethod.None)
			{
				throw new InvalidOperationException("buyMethod is None");
			}
			this.BuyMethod = buyMethod;
		}

		public void SetShowed()
		{
			this.IsShowed = true;
		}
	}

	public enum UnitUnlockState
	{
		Locked,
		NeedClaim,
		Unlocked
	}

	public enum UnitBuyMethod
	{
		None,
		Coins,
		Heads,
		WeeklyEvent,
		QuestReward
	}

	/// <summary>
	/// Powers of two, so the flags combine with OR. For example, NeedPlayerRank | NeedShopBundle is
	/// 6.
	/// </summary>
	[Flags]
	public enum UnitLockedFlags
	{
		Zero = 0,
		NeedSpendInGameCurrency = 1,
		NeedPlayerRank = 2,
		NeedShopBundle = 4,
		NeedWinEvent = 8
	}
}
