/*
 * Keeps one shared bus state: its level, which bus is current, and a fixed set of named slots that
 * map to part positions. Bus stats are built from per-level characteristics plus sums over the
 * parts equipped on the current bus. Slot unlocking is recomputed from the level tables when
 * config loads, after a save load and after each upgrade, and every slot stays locked until config
 * is ready. Skin and part prefabs come from asset bundles with a reference count per key. Each
 * load or request must be matched by one unload or cancel before that bundle is released.
 */
using Newtonsoft.Json.Linq;
using SaveGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Controls bus upgrading and ability to add custom parts to the bus
public class BusManager : SaveGame.ISaveable
{
    // Id of first bus to show
    private const CarId StartBus = CarId.Bus1;
    // Level when first played
    private const int StartLevel = 1;
    // Prefix used in save-file
    private const string BusSaveablePrefix = "BusManager.";

    /// <summary>
    /// Picks where GetFeatureValue takes its number from. Full adds the parts value and the level
    /// value; None throws.
    /// </summary>
    public enum FeatureSource { None, Full, PlacedParts, BusLevel }
    /// <summary>
    /// Parts give only Durability and Shield, and level tables give only Damage, Durability and
    /// Slots. So with Full, only Durability returns without throwing.
    /// </summary>
    public enum Feature { None, Durability, Damage, Slots, Shield }
    /// <summary>
    /// Next reads the level above Level. It works only with BusLevel, because the parts sum throws
    /// for anything but Current.
    /// </summary>
    public enum FeatureLevel { None, Current, Next }

    // Cache of loaded placeable parts. Allow to load one part prefab for many positions
    private AssetBundleLoader<string, GameObject> bundleLoaderParts;
    // Load bus skins
    private AssetBundleLoader<PaintManager.Paint, GameObject> bundleLoaderSkins;
    // Counters used to control unloading of paint
    private Dictionary<PaintManager.Paint, int> usedSkinCounters;
    // Number of bundle requests by id. Use to prevent parts unloading when they are used by more than one position
    private Dictionary<string, int> partsBundlesRequiests;

    // Fires when bus upgraded or part settled
    public event Action BusUpgraded = () => { };
    public event Action RequireRedMarkRefresh = () => { };

    /// <summary>
    /// The static field initializer creates the instance, so the constructor runs the first time
    /// this type is used.
    /// </summary>
    public static BusManager Instance { get { return instance; } }

    public int Level { get; private set; }
    public int MaxLevel { get { return RankStorage.Instance.MaxPlayerLevel; } }
    /// <summary>
    /// Upgrade refuses once this is true, so Level does not pass MaxLevel through Upgrade.
    /// </summary>
    public bool MaxLevelReached { get { return Level == MaxLevel; } }

    public Dictionary<string, Slot> Slots { get; private set; }

	public CarId CurrentBus { get; private set; }
	
	/// <summary>
	/// The constructor subscribes to ConfigAndDateLoader.Instance, so that loader must already
	/// exist when this type is first touched.
	/// </summary>
	private static BusManager instance = new BusManager();

    private BusManager()
    {
        // Create slots
        Slots = new Dictionary<string, Slot>();

        // slotID, slotType, availablePositionsIDs

        CreateSlot("Paint1",   BusSlotButton.ButtonType.Paint, new int[0]);
        // Each slot after Paint1 maps to exactly one position id; Paint1 has none, so
        // GetNewPartsInSlot always returns nothing for it.
        CreateSlot("Wheel1",   BusSlotButton.ButtonType.Wheel, new[] {13} );
        CreateSlot("Step1",    BusSlotButton.ButtonType.Step,  new[] {10} );
        CreateSlot("Tube1",    BusSlotButton.ButtonType.Tube,  new[] {11} );
        CreateSlot("TopPipe1", BusSlotButton.ButtonType.TopPipe, new[] {12});

        CreateSlot("Shield1",  BusSlotButton.ButtonType.Shield,new[] { 9} );
        CreateSlot("Shield2",  BusSlotButton.ButtonType.Shield,new[] { 8} );
        CreateSlot("Shield3",  BusSlotButton.ButtonType.Shield,new[] { 7} );
        CreateSlot("Shield4",  BusSlotButton.ButtonType.Shield,new[] { 6} );
        CreateSlot("Shield5",  BusSlotButton.ButtonType.Shield,new[] { 5} );
        CreateSlot("Shield6",  BusSlotButton.ButtonType.Shield,new[] { 4} );
        CreateSlot("Shield7",  BusSlotButton.ButtonType.Shield,new[] { 3} );
        CreateSlot("Shield8",  BusSlotButton.ButtonType.Shield,new[] { 2} );
        

        // Create factories
        bundleLoaderSkins = new AssetBundleLoader<PaintManager.Paint, GameObject>("busskin");
        // Starts empty; LoadSkin treats a missing paint key as a count of zero.
        usedSkinCounters = new Dictionary<PaintManager.Paint, int>();

        // Unlocking needs config data, so slots are recomputed again once config arrives.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;

    }

    private void CreateSlot(string id, BusSlotButton.ButtonType slotType, int[] positionsIDs)
    {
        // Dictionary.Add throws on a repeated key, so slot ids must be unique.
        Slots.Add(id, new Slot
                          {
                              ID = id,
                              ButtonType = slotType,
                              AvailablePositionIDs = positionsIDs
                          });
    }

    public void RaiseRequireRedMarkRefresh()
    {
        RequireRedMarkRefresh(); // to avoid ReSharper crash
    }

    /// <summary>
    /// Each call counts one more user of the paint and instantiates a fresh copy of the bundle
    /// prefab. Example: two loads of one paint make the count 2; the first UnloadSkin drops it to 1
    /// and keeps the bundle, and the second drops it to 0 and unloads it.
    /// </summary>
    public BusSkin LoadSkin(PaintManager.Paint paint)
    {
        int counter; 
        usedSkinCounters.TryGetValue(paint, out counter);
        usedSkinCounters[paint] = counter + 1;
        Debug.LogFormat("BusManager.LoadSkin: {0}", paint);
        return UnityEngine.Object.Instantiate(bundleLoaderSkins.LoadBundle(paint)).GetComponent<BusSkin>();
    }

    public void UnloadSkin(PaintManager.Paint paint)
    {
        // Unloading more times than loading throws here, before the counter can go below zero.
        if (!usedSkinCounters.ContainsKey(paint) || usedSkinCounters[paint] <= 0) {
            throw new ArgumentException("Try to unload not loaded skin");
        }
        usedSkinCounters[paint] = usedSkinCounters[paint] - 1;
        if (usedSkinCounters[paint] == 0)
        {
            Debug.LogFormat("BusManager.UnloadSkin: {0}", paint);
            bundleLoaderSkins.UnloadBundle(paint, false);
        }
    }

    /// <summary>
    /// Wheel positions always pass, so new wheels are offered even while a wheel is fitted. Other
    /// positions pass only while the current bus has no part in them.
    /// </summary>
    bool FilterPositionByInsertedParts(int positionID)
    {
        var position = CarPartPositionsStorage.Default.GetPosition(positionID);

        if (position.Category == CarPartCategory.BusWheels)
		{
			return true;
		}

    	var part = CarPartsManager.Instance.GetPartInPosition(CurrentBus, positionID);

	    return part == null;
	}

	public IEnumerable<OwnedPart> GetNewPartsInSlot(string slotID)
    {
        var slot = GetSlot(slotID);

	    if (!slot.IsUnlocked || slot.AvailablePositionIDs.Length == 0)
        {
            return Enumerable.Empty<OwnedPart>();
        }
        // The query is deferred, so availableCategories reruns these lookups each time Contains is
        // called for a candidate part.
        var availablePositions = slot.AvailablePositionIDs.Where(positionID => FilterPositionByInsertedParts(positionID));

	    var availableCategories = availablePositions.Select(positionID => CarPartPositionsStorage.Default.GetPosition(positionID).Category);

	    // A part qualifies when it has no position (-1), is in no car, is flagged new, and its
	    // category matches a free position of this slot.
	    return CarPartsManager.Instance.GetOwnedParts(p => p.PositionID == -1 && p.UsedInCar == CarId.None && p.IsNew && availableCategories.Contains(p.Category));
    }

    // SaveGame.ISaveable implementation
    public void CleanupBeforeOnLoad()
    {
        // Resets to defaults so that an empty save still starts at level 1 on the first bus.
        Level = StartLevel;
        CurrentBus = StartBus;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Only the server loader is read; the local loader is not used here.
        Level = loaderServer.LoadItem(BusSaveablePrefix + "Level", StartLevel);

        // An empty string, or a name that maps to CarId.None, falls back to StartBus.
        var currentBus = loaderServer.LoadItem(BusSaveablePrefix + "CurrentBus", String.Empty);
		if (string.IsNullOrEmpty(currentBus))
		{
			CurrentBus = StartBus;
		}
		else
		{
			CurrentBus = CarUtils.GetCarIdFromString(currentBus);
		    if (CurrentBus == CarId.None)
		    {
                CurrentBus = StartBus;
		    }
		}
        // Level may have changed, so unlock state is rebuilt from it.
        UpdateSlotsLocking();
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Writes Level under the same key that OnLoad reads.
        saverServer.SaveItem(BusSaveablePrefix + "Level", Level);
    }
    /// <summary>
    /// Resolves the target level, rejects levels above MaxLevel, then reads from the chosen source.
    /// Example: at Level 3 with Next, lvl is 4; if MaxLevel is 3, this throws.
    /// </summary>
    public int GetFeatureValue(Feature feature, FeatureSource option = FeatureSource.Full, FeatureLevel level = FeatureLevel.Current)
    {
        int lvl;
        switch (level)
        {
            case FeatureLevel.Current:
                lvl = Level;
                break;
            case FeatureLevel.Next:
                lvl = Level + 1;
                break;
            default:
                throw new Exception(String.Format("Invalid FeatureLevel: {0} {1} {2}", feature, option, level));
        }

        // Checked before any characteristics lookup, so a table row above the cap is never
        // requested.
        if (lvl > MaxLevel)
        {
            var message = String.Format("BusManager.GetFeatureValue({0} {1} {2}) for lvl > MaxLevel", feature, option, level);
            throw new Exception(message);
        }

        switch (option)
        {
            case FeatureSource.Full:
                return GetFeatureValueByParts(feature, level) + GetFeatureValueByLevel(feature, lvl);
            case FeatureSource.PlacedParts:
                return GetFeatureValueByParts(feature, level);
            case FeatureSource.BusLevel:
                return GetFeatureValueByLevel(feature, lvl);
            default:
                throw new Exception(String.Format("Invalid FeatureSource: {0} {1} {2}", feature, option, level));
        }
    }

    private int SumEquippedPartsInfos(Func<CarPartsManager.CarPartInfo, int> selector)
    {
        // Sums over the parts equipped on CurrentBus; with no parts equipped the result is 0.
        return CarPartsManager.Instance.GetEquippedParts(CurrentBus).Sum(part => selector(part.Info));
    }

    private int GetFeatureValueByParts(Feature feature, FeatureLevel level)
    {
        // Because of this check, Full or PlacedParts combined with Next always throws.
        if (level != FeatureLevel.Current)
        {
            throw new Exception("GetFeatureValueByParts available only for current level, requested: "+ level);
        }

        switch (feature)
        {
            case Feature.Durability:
                return SumEquippedPartsInfos(part => part.Durability);
            case Feature.Shield:
                return SumEquippedPartsInfos(part => part.Shield);
            default:
                throw new Exception("Unexpected GetFeatureValue by Parts: " + feature);
        }
    }

    /// <summary>
    /// Yields 1 through max in order; a max below 1 yields nothing.
    /// </summary>
    private IEnumerable<int> GetLevels(int max)
    {
        for (var level = 1; level <= max; level++)
        {
            yield return level;
        }
    }

    private int GetFeatureValueByLevel(Feature feature, int level)
    {
        switch (feature)
        {
            case Feature.Damage:
                return BusCharacteristicsStorage.Instance.GetCharacteristics(level).Damage;
            case Feature.Durability:
                return BusCharacteristicsStorage.Instance.GetCharacteristics(level).Durability;
            case Feature.Slots:
                // Slots is cumulative: it counts the slot ids unlocked at every level up to this
                // one. Example: levels 1 to 3 listing 2, null and 1 ids give 3.
                return GetLevels(level)
                    .Select(lvl => BusCharacteristicsStorage.Instance.GetCharacteristics(lvl))
                    .Where(characteristics => characteristics.UnlockedSlots != null)
                    .Sum(characteristics => characteristics.UnlockedSlots.Length);
            default:
                throw new Exception("Unexpected GetFeatureValue by Level: " + feature);
        }
    }

    /// <summary>
    /// Order matters: check, pay, raise the level, relock slots, log with the new level, then
    /// notify listeners.
    /// </summary>
    public void Upgrade()
    {
        if (!UpgradeAvailable)
        {
            throw new Exception(String.Format("Can't upgrade. MaxLevelReached {0}, UpgradeAvailableByRank {1}, UpgradeAvailableByCoins {2}", MaxLevelReached, UpgradeAvailableByRank, UpgradeAvailableByCoins));
        }

        // Read before Level changes, because UpgradeCost depends on Level and would point one
        // level higher after the increment.
        var upgradeCost = UpgradeCost;
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, upgradeCost);

        Level += 1;
        UpdateSlotsLocking();

        Analytics.Instance.LogEventCoinsSpent("BusUpgradeLvl" + Level, upgradeCost);

        BusUpgraded(); // to avoid ReSharper crash
        UnitUpgradeManager.Instance.UpgradeSpecialUpgradableUnit();

    }

    public bool UpgradeAvailable { get { return !MaxLevelReached && UpgradeAvailableByRank && UpgradeAvailableByCoins; } }
    /// <summary>
    /// The bus level cannot catch up with or pass the player's rank level.
    /// </summary>
    public bool UpgradeAvailableByRank { get { return Level < RankStorage.Instance.PlayerLevel; } }
    public bool UpgradeAvailableByCoins { get { return UpgradeCost <= MoneyManager.Instance.Coins; } }
    /// <summary>
    /// The price of reaching the next level, taken from that level's characteristics row.
    /// </summary>
    public int UpgradeCost { get { return BusCharacteristicsStorage.Instance.GetCharacteristics(Level + 1).UpgradeCost; } }

    public HashSet<int> UnlockedPositionIDs
    {
        get
        {
            // Builds a new set on each call, holding only the positions of unlocked slots.
            return new HashSet<int>(Slots.Values.Where(slot => slot.IsUnlocked).SelectMany(slot => slot.AvailablePositionIDs));
        }
    }

    public bool IsRedMarkActive
    {
        get
        {
            return PaintManager.Instance.HaveNewPaint || HaveAnyNewPartForInsert;
        }
    }

    private bool HaveAnyNewPartForInsert
    {
        get
        {
            // Locked slots and slots without positions return empty from GetNewPartsInSlot, so
            // only unlocked slots can set this.
            return Slots.Values.Any(slot => GetNewPartsInSlot(slot.ID).Count() > 0);
        }
    }

    private IEnumerable<string> GetUnlockedSlotsIDs(int level)
    {
        // Gathers every slot id unlocked at levels 1 through the given level; levels with a null
        // list add nothing.
        return GetLevels(level)
            .Select(lvl => BusCharacteristicsStorage.Instance.GetCharacteristics(lvl))
            .Where(characteristics => characteristics.UnlockedSlots != null)
            .SelectMany(characteristics => characteristics.UnlockedSlots);
    }

    public Slot GetSlot(string id)
    {
        Slot slot;
        if (!Slots.TryGetValue(id, out slot))
        {
            // Also reached from UpdateSlotsLocking when a config slot id does not match a slot
            // created in the constructor.
            throw new Exception("Slot not found: " + id);
        }
        return slot;
    }

    private void OnConfigLoaded()
    {
        UpdateSlotsLocking();
    }

    private void UpdateSlotsLocking()
    {
        // Clearing all slots first means no unlock from an earlier level or load survives a
        // recompute.
        foreach (var slot in Slots.Values)
        {
            slot.IsUnlocked = false;
        }

        if (!ConfigAndDateLoader.Instance.IsConfigLoaded)
        {
            return;
        }

        var currentUnlockedSlotsIDs = GetUnlockedSlotsIDs(Level);
        foreach (var slotID in currentUnlockedSlotsIDs)
        {
            GetSlot(slotID).IsUnlocked = true;
        }
    }


    /// <summary>
    /// Layout: the current paint as a byte, then for each part equipped on Bus1 its packed id byte
    /// followed by its position id. Example: two parts give five entries.
    /// </summary>
    public JArray GetBusInfoForPVPServer()
    {
        var parts = CarPartsManager.Instance.GetEquippedParts(CarId.Bus1).ToList();

        var result = new JArray();
        result.Add((byte)PaintManager.Instance.Current);
        for (var i = 0; i < parts.Count; i++)
        {

            result.Add(CarPartsPacker.PackCarPartIdToByte(parts[i].Id));
            result.Add(parts[i].PositionID);
        }

        return result;

    }

    /// <summary>
    /// Creates the loader and counter map on first use, then counts one more request for this id.
    /// The shared prefab is returned without being instantiated, so many positions can reuse it.
    /// </summary>
    public GameObject RequestPart(string partId)
    {
        if (bundleLoaderParts == null)
        {
            bundleLoaderParts = new AssetBundleLoader<string, GameObject>("busparts");
            partsBundlesRequiests = new Dictionary<string, int>();
        }

        if (partsBundlesRequiests.ContainsKey(partId))
        {
            partsBundlesRequiests[partId] += 1;
        }
        else
        {
            partsBundlesRequiests[partId] = 1;
        }

        return bundleLoaderParts.LoadBundle(partId);
    }

    public void CancelRequestPart(string partId)
    {
        if (!partsBundlesRequiests.ContainsKey(partId) || partsBundlesRequiests[partId] <= 0)
        {
            throw new Exception("Part wasn't requested. " + partId);
        }
        // The bundle is released only when the last request for this id is cancelled.
        partsBundlesRequiests[partId] -= 1;
        if (partsBundlesRequiests[partId] == 0)
        {
            bundleLoaderParts.UnloadBundle(partId, false);
        }
    }

    /// <summary>
    /// Plain mutable record. In this class IsUnlocked is set only by UpdateSlotsLocking.
    /// </summary>
    public class Slot
    {
        public string ID { get; set; }
        public BusSlotButton.ButtonType ButtonType { get; set; }
        public int[] AvailablePositionIDs { get; set; }
        public bool IsUnlocked { get; set; }
    }

}
