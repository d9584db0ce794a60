/*
 * Holds the single table of car part definitions and the player's inventory of owned parts. Config
 * loading fills a sorted table with one info entry per non-meta CarPartId. Save loading rebuilds
 * owned parts from a semicolon-separated string, then makes sure each bus has wheels. Adding,
 * deleting and equipping parts go through shared helpers that raise PartsChanged. That event can
 * be suspended and is then raised once on resume. Categories come from numeric ranges of
 * CarPartId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CarPartsManager : CommonReader, SaveGame.ISaveable
{
    /// <summary>
    /// Per-part values read from config, fixed after construction; a Shield equal to InfinityShield
    /// marks a part that cannot be damaged.
    /// </summary>
    public class CarPartInfo
    {
        public CarPartInfo(CarPartId partId, int chanceDropExplore, int buyPrice, int sellPrice, ItemType type, int durability, int shield)
        {
            Id = partId;
            ChanceDropExplore = chanceDropExplore;
            BuyPrice = buyPrice;
            SellPrice = sellPrice;
            Type = type;
            Durability = durability;
            Shield = shield;
        }

        public CarPartId Id { get; private set; }
        public int ChanceDropExplore { get; private set; }
        public int BuyPrice { get; private set; }
        public int SellPrice { get; private set; }
        public ItemType Type { get; private set; }
        public int Durability { get; private set; }
        public int Shield { get; private set; }
    }

    public const string PartJsonPrefix = "carpart_";

    /// <summary>
    /// Shield value of a part that cannot be damaged: such parts get no health points.
    /// </summary>
    public const int InfinityShield = -1;

    /// <summary>
    /// Item types GetRandomDetail draws from when the caller passes no set.
    /// </summary>
    private static readonly HashSet<ItemType> DefaultAvailableCategories = new HashSet<ItemType> { ItemType.CommonItem, ItemType.RareItem };
    private static CarPartsManager instance = new CarPartsManager();
    private List<OwnedPart> ownedParts;
    private SortedList<CarPartId, CarPartInfo> carPartInfos;
    /// <summary>
    /// While suspended, RaisePartsChangedEvent only sets the pending flag, so
    /// ResumeEventPartsChanged raises PartsChanged once no matter how many changes happened.
    /// </summary>
    private bool eventPartsChangedIsSuspended;
    private bool eventPartsChangedWillRaiseOnResume;

    private CarPartsManager() : base(PartJsonPrefix)
    {
        ownedParts = new List<OwnedPart>();
        carPartInfos = new SortedList<CarPartId, CarPartInfo>();
    }

    /// <summary>
    /// Starts with an empty handler, so invoking it needs no null check.
    /// </summary>
    public event Action PartsChanged = () => { };

    public static CarPartsManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Every CarPartId except None and the meta end markers; LoadItems expects a config entry for
    /// each.
    /// </summary>
    public static IEnumerable<CarPartId> PartsExpectingInConfig
    {
        get
        {
            foreach (CarPartId id in Enum.GetValues(typeof(CarPartId)))
            {
                if (id != CarPartId.None && !IsMetaPartId(id))
                {
                    yield return id;
                }
            }
        }
    }

    public int OwnedPartsCount
    {
        get
        {
            return ownedParts.Count();
        }
    }

    public IEnumerable<CarPartInfo> AllPartInfos
    {
        get
        {
            return carPartInfos.Values;
        }
    }

    /// <summary>
    /// The meta ids close a category's range in the enum rather than naming a part, so GetCategory
    /// refuses them.
    /// </summary>
    public static bool IsMetaPartId(CarPartId id)
    {
        if (id == CarPartId.None || id == CarPartId.PipeEnd || id == CarPartId.WindowEnd || id == CarPartId.StepEnd || id == CarPartId.TopPipeEnd || id == CarPartId.BusWheelsEnd)
        {
            return true;
        }
        return false;
    }

    public static CarPartCategory GetCategory(CarPartId id)
    {
        if (IsMetaPartId(id))
        {
            throw new Exception("CarPartsManager.GetCategory detected trying to get category of meta id: " + id);
        }

        // Ranges by numeric value: below 100 is Pipe, 100-199 Window, 200-299 Step, 300-599
        // TopPipe and 600-699 BusWheels. For example, 250 is a Step, and 700 or more throws.
        if ((int)id < 100)
        {
            return CarPartCategory.Pipe;
        }
        if ((int)id < 200)
        {
            return CarPartCategory.Window;
        }
        if ((int)id < 300)
        {
            return CarPartCategory.Step;
        }
        if ((int)id < 600)
        {
            return CarPartCategory.TopPipe;
        }
        if ((int)id < 700)
        {
            return CarPartCategory.BusWheels;
        }

        throw new UnityException("Unknown category for part " + id);
    }

    public static CarPartId ParsePartFromJson(string s)
    {
        // Only strings with the carpart_ prefix are parsed: the rest after the prefix must be an
        // enum name. A missing prefix or an unknown name gives None.
        if (s.StartsWith(PartJsonPrefix))
        {
            try
            {
                CarPartId partId = (CarPartId)Enum.Parse(typeof(CarPartId), s.Substring(PartJsonPrefix.Length));
                return partId;
            }
            catch (ArgumentException)
            {
            }
        }
        return CarPartId.None;
    }

    /// <summary>
    /// Parse CarPart ID by name. Returns false and sets CarPartId.None if not parsed.
    /// </summary>
    public static bool ParsePart(string s, out CarPartId partId, bool logWarning = true)
    {
        try
        {
            // An unknown name throws ArgumentException, which becomes the false result; a null
            // string throws ArgumentNullException, a subclass, so it also returns false.
            partId = (CarPartId)Enum.Parse(typeof(CarPartId), s);
            return true;
        }
        catch (ArgumentException)
        {
            if (logWarning)
            {
                Debug.LogWarning("Unknown car part: " + s);
            }
            partId = CarPartId.None;
            return false;
        }
    }

    public void Init()
    {
        // Any scene controller change ends a suspension of PartsChanged and raises it if a change
        // was held back.
        Game.Instance.SceneControllerChanged += (SceneController c) => ResumeEventPartsChanged();
        // Each config load runs the locked-slot sweep.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
    }

    private void OnConfigLoaded()
    {
        TakeOutPartsInLockedSlots();
    }

    public override void ClearLoadedItems()
    {
        carPartInfos.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        bool error = false;
        // A missing or failed entry flags the result but does not stop the loop, so the other
        // parts still load.
        foreach (CarPartId id in PartsExpectingInConfig)
        {
            Dictionary<string, object> values = GetValues(dict, ItemPrefix + id, true);
            if (values == null || !ParseItem(values, id))
            {
                error = true;
                Debug.LogWarning("Failed to load car part from config: " + id);
                continue;
            }
        }

        return !error;
    }

    private bool ParseItem(Dictionary<string, object> dict, CarPartId id)
    {
        // Every key is required: a missing key or a bad number or type name throws instead of
        // returning false.
        int chanceDropExplore = Convert.ToInt32(dict["chanceDropExplore"]);
        int buyPrice = Convert.ToInt32(dict["buyPrice"]);
        int sellPrice = Convert.ToInt32(dict["sellPrice"]);
        ItemType itemType = (ItemType)Enum.Parse(typeof(ItemType), dict["type"].ToString());
        int durability = Convert.ToInt32(dict["durability"]);
        int shield = Convert.ToInt32(dict["shield"]);

        var info = new CarPartInfo(id, chanceDropExplore, buyPrice, sellPrice, itemType, durability, shield);
        // SortedList.Add throws on a duplicate id, so loading twice without ClearLoadedItems
        // fails.
        carPartInfos.Add(id, info);
        return true;
    }

    /// <summary>
    /// Linear scan of the table. With error false, a missing id gives null, which OwnedPart.Info
    /// relies on.
    /// </summary>
    public CarPartInfo GetCarPartInfo(CarPartId id, bool error = true)
    {
        foreach (var item in AllPartInfos)
        {
            if (item.Id == id)
            {
                return item;
            }
        }

        if (error)
        {
            throw new InvalidOperationException("Car part info not found! May be part not added to config. It can lead to unpredictable behaviour! Part: " + id);
        }

        return null;
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        ownedParts.Clear();
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // Owned parts live only in the server save as one string. Entries are split on ';', and
        // any entry that OwnedPart.LoadFromString cannot parse is dropped.
        string loaded = loaderServer.LoadItem("CarPartsManager.OwnedParts", string.Empty);
        string[] parts = loaded.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string s in parts)
        {
            OwnedPart p = OwnedPart.LoadFromString(s);
            if (p != null)
            {
                ownedParts.Add(p);
            }
        }

        // Runs after parsing, so wheels are added only to buses left without any.
        AddDefaultParts();
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Same format OnLoad reads: each part's SaveToString joined with ';'.
        string data = string.Join(";", ownedParts.Select(p => p.SaveToString()).ToArray());
        saverServer.SaveItem("CarPartsManager.OwnedParts", data);
    }

    public void AddOwnedParts(IEnumerable<CarPartId> partIds)
    {
        bool noParts = true;
        foreach (CarPartId id in partIds)
        {
            OwnedPart part = AddOwnedPartInternal(id);
            noParts = part == null;
        }

        if (!noParts)
        {
            RaisePartsChangedEvent();
        }
    }

    public OwnedPart AddOwnedPart(CarPartId partId)
    {
        OwnedPart part = AddOwnedPartInternal(partId);
        if (part != null)
        {
            RaisePartsChangedEvent();
        }
        return part;
    }

    /// <summary>
    /// Either raises PartsChanged now or, while suspended, records that it must be raised on
    /// resume.
    /// </summary>
    private void RaisePartsChangedEvent()
    {
        if (eventPartsChangedIsSuspended)
        {
            eventPartsChangedWillRaiseOnResume = true;
        }
        else
        {
            PartsChanged();
        }
    }

    /// <summary>
    /// True when any unlocked slot offers a position of this category that holds no part on the
    /// current bus.
    /// </summary>
    private bool HavePositionFor(CarPartCategory category)
    {
        foreach (BusManager.Slot slot in BusManager.Instance.Slots.Values)
        {
            if (!slot.IsUnlocked)
            {
                continue;
            }

            bool IsPositionAndFree(int position)
            {
                return CarPartPositionsStorage.Default.GetPosition(position).Category == category
                    && GetPartInPosition(BusManager.Instance.CurrentBus, position) == null;
            }

            if (slot.AvailablePositionIDs.Any(IsPositionAndFree))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The part is always added and returned; only its IsNew flag varies. For BusWheels the flag is
    /// cleared when a part with the same id is already owned. For other categories, once config is
    /// loaded, it is cleared when no free unlocked position of that category exists. Otherwise,
    /// including before config loads, the part stays new.
    /// </summary>
    private OwnedPart AddOwnedPartInternal(CarPartId partId)
    {
        bool addAsNew = false;
        CarPartCategory category = GetCategory(partId);
        if (category == CarPartCategory.BusWheels)
        {
            addAsNew = ownedParts.Any(p => p.Id == partId);
        }
        else if (ConfigAndDateLoader.Instance.IsConfigLoaded)
        {
            addAsNew = !HavePositionFor(category);
        }

        OwnedPart op = new OwnedPart(partId);
        if (addAsNew)
        {
            op.RenoveNew();
        }
        ownedParts.Add(op);
        return op;
    }

    /// <summary>
    /// Removes up to count unequipped copies one at a time. With count 3 and two free copies, two
    /// are removed and one warning is logged.
    /// </summary>
    public void DeleteUnequippedOwnedPart(CarPartId partId, int count)
    {
        bool changed = false;
        for (int i = 0; i < count; ++i)
        {
            OwnedPart op = ownedParts.Find(x => x.Id == partId && x.UsedInCar == CarId.None);
            if (op != null)
            {
                ownedParts.Remove(op);
                changed = true;
            }
            else
            {
                Debug.LogWarning("Unable to delete part as it is not found as unequipped: " + partId);
            }
        }

        if (changed)
        {
            RaisePartsChangedEvent();
        }
    }

    /// <summary>
    /// Suspends do not nest: one resume ends any number of them.
    /// </summary>
    public void SuspendEventPartsChanged()
    {
        eventPartsChangedIsSuspended = true;
    }

    public void ResumeEventPartsChanged()
    {
        if (!eventPartsChangedIsSuspended)
        {
            return;
        }
        eventPartsChangedIsSuspended = false;
        
        if (eventPartsChangedWillRaiseOnResume)
        {
            eventPartsChangedWillRaiseOnResume = false;
            PartsChanged();
        }
    }

    public IEnumerable<OwnedPart> GetOwnedParts(Func<OwnedPart, bool> predicate)
    {
        return ownedParts.Where(predicate);
    }

    /// <summary>
    /// Filters the info table by item type and by the except list. DropManager then picks an index
    /// weighted by ChanceDropExplore under the given seed. A None result throws.
    /// </summary>
    public CarPartId GetRandomDetail(IEnumerable<CarPartInfo> except = null, HashSet<ItemType> availableCategories = null, DropManager.RandomSeed seed = DropManager.RandomSeed.Common)
    {
        if (availableCategories == null)
        {
            availableCategories = DefaultAvailableCategories;
        }
        IEnumerable<CarPartInfo> infos = carPartInfos.Values;
        infos = infos.Where(c => availableCategories.Contains(c.Type));
        if (except != null)
        {
            // CarPartInfo does not override equality, so except must hold instances taken from
            // this table.
            infos = infos.Except(except);
        }

        var infosArray = infos.ToList();
        CarPartId part = DropManager.Instance.GenerateBySeed(infosArray.Count, i => infosArray[i].Id, i => infosArray[i].ChanceDropExplore, seed);
        if (part == CarPartId.None)
        {
            throw new InvalidOperationException("Failed to generate part. Make sure that at least one part in config has drop chance.");
        }

        return part;
    }

    public IEnumerable<OwnedPart> GetFreeParts()
    {
        return GetOwnedParts(p => p.UsedInCar == CarId.None);
    }

    /// <summary>
    /// Counts free parts per id; three unequipped copies of one id map that id to 3.
    /// </summary>
    public IDictionary<CarPartId, int> GetStackFreeParts()
    {
        Dictionary<CarPartId, int> dict = new Dictionary<CarPartId, int>();
        IEnumerable<OwnedPart> op = GetFreeParts();
        foreach (var p in op)
        {
            if (!dict.ContainsKey(p.Id))
            {
                dict.Add(p.Id, 1);
            }
            else
            {
                dict[p.Id] = dict[p.Id] + 1;
            }
        }

        return dict;
    }

    public OwnedPart GetFreeOwnedPart(CarPartId partId)
    {
        // Unlike GetFreeParts, this also requires that the part has no position id.
        return ownedParts.Find(p => p.Id == partId && p.PositionID == -1 && p.UsedInCar == CarId.None);
    }

    public OwnedPart GetOwnedPart(CarPartId partId)
    {
        return ownedParts.Find(p => p.Id == partId);
    }

    public IEnumerable<OwnedPart> GetEquippedParts(CarId carId)
    {
        foreach (var op in ownedParts)
        {
            if (op.UsedInCar == carId)
            {
                yield return op;
            }
        }
    }

    public OwnedPart GetPartInPosition(CarId carId, int positionID)
    {
        foreach (var op in ownedParts)
        {
            if (op.UsedInCar == carId && op.PositionID == positionID)
            {
                return op;
            }
        }

        return null;
    }

    public void EquipPart(CarId carId, OwnedPart part, int positionID)
    {
        InternalEquipPart(carId, part, positionID);
    }

    /// <summary>
    /// Parts not in the inventory are rejected with a warning. Otherwise equipping clears IsNew,
    /// asks for a red-mark refresh, moves the part, and flags the deck to be sent.
    /// </summary>
    private void InternalEquipPart(CarId carId, OwnedPart part, int positionID)
    {
        if (!ownedParts.Contains(part))
        {
            Debug.LogWarning("Can not select not owned car part " + carId + " " + part);
            return;
        }
        part.RenoveNew();
        BusManager.Instance.RaiseRequireRedMarkRefresh();
        part.SetToCar(carId, positionID);
        //Update player's info on other clients
        //				when we modify our Deck (by adding any body parts to our bus if that's a cab or replacing/removing/adding Top Pipe, Side Pipe, Side Window, Side Step)
        PVPManager.Instance.NeedSendDeck = true;
    }

    public OwnedPart GetEquippedPart(CarId carId, CarPartCategory category)
    {
        // Returns the first part of that category on the car. Default wheels sit at position -1,
        // so this is how they are found.
        return ownedParts.Find(p => p.UsedInCar == carId && p.Category == category);
    }

    private void AddDefaultParts()
    {
        // Walks car ids from Pickup up to, but not including, MaxBusId. None and both pickups are
        // skipped, and every other car in that range gets default wheels.
        for (CarId id = CarId.Pickup; id < CarId.MaxBusId; id++)
        {
            if (id == CarId.None || id == CarId.Pickup || id == CarId.Pickup2)
            {
                continue;
            }
            // Default busWheels
            EquipDefaultBusWheels(id);
        }
    }

    private void EquipDefaultBusWheels(CarId carId)
    {
        OwnedPart busWheels1 = GetEquippedPart(carId, CarPartCategory.BusWheels);
        if (busWheels1 == null)
        {
            // Add default
            busWheels1 = AddOwnedPartInternal(CarPartId.BusWheels1);
            busWheels1.RenoveNew();
            InternalEquipPart(carId, busWheels1, -1);
        }
    }

    /// <summary>
    /// Each equipped part of the car at position -1 gets the first free position of its category,
    /// in the order of the dictionary's values. A part with no free match is unequipped. Wheels
    /// equipped at -1 are handled too, so they come off if no BusWheels position is offered.
    /// </summary>
    public void EquipPartsWithoutPosition(CarId carId, Dictionary<int, CarPartPosition> positions)
    {
        IEnumerable<OwnedPart> equipped = GetEquippedParts(carId);

        foreach (var part in equipped)
        {
            if (part.PositionID != -1)
            {
                continue;
            }

            CarPartCategory category = GetCategory(part.Id);

            bool isFreePositionFound = false;
            foreach (var position in positions.Values)
            {
                if (position.Category == category && GetPartInPosition(carId, position.Id) == null)
                {
                    EquipPart(carId, part, position.Id);
                    isFreePositionFound = true;
                    break;
                }
            }

            if (!isFreePositionFound)
            {
                Debug.LogError($"Failed equip to slot, part: {part.Id.ToString()}. Part will be removed from car. Part: {part.Id}");
                part.SetNoCar();
                continue;
            }
        }
    }

    /// <summary>
    /// Unequips each part whose position is not among the unlocked ones. Parts at -1, such as
    /// default wheels, are left on.
    /// </summary>
    private void TakeOutPartsInLockedSlots()
    {
        HashSet<int> unlockedPositionIDs = BusManager.Instance.UnlockedPositionIDs;
        IEnumerable<OwnedPart> partsToTakeOut = ownedParts.Where(part => part.PositionID != -1 && !unlockedPositionIDs.Contains(part.PositionID));
        foreach (OwnedPart part in partsToTakeOut)
        {
            part.SetNoCar();
        }
    }
}
