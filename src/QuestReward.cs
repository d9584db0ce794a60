/*
 * Models a quest reward as fixed amounts (XP, stamina, currencies, items, car parts, packs, buffs,
 * paints, units) plus random placeholders (RandomItems, RandomBuffs, RandomPaints). Parse builds a
 * reward from a text of ';'-separated entries, each made of space-separated tokens. Operators +
 * and * combine or scale rewards into new instances, and Clone reuses +. Resolve replaces the
 * random placeholders in place with concrete picks from the game managers. Give then applies
 * everything to those managers, resolving first if needed. Handle reports each non-zero part to an
 * IQuestRewardHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EnumUtils = Fentedor.EnumUtils;

/// <summary>
///  Reward from quest accomplishment
/// </summary>
public partial class QuestReward
{
    /// <summary>
    /// Set by Give only when markAsGiven is true; a second such call throws. Clone builds a new
    /// instance, so a copy always starts with this false.
    /// </summary>
    private bool given;

    /// <summary>
    /// Creates every collection so no member is null; Parse returns this for null or empty text,
    /// and both operators start their result from it.
    /// </summary>
    public QuestReward()
    {
        Currencies = new InGameCurrenciesList();
        Items = new Dictionary<CollectableItem, int>();
        CarParts = new Dictionary<CarPartId, int>();
        Packs = new SortedDictionary<Shop.Box, int>();
        Buffs = new SortedDictionary<BuffManager.Type, int>();
        Paints = new HashSet<PaintManager.Paint>();
        RandomItems = new List<RandomElement>();
        Units = new HashSet<CreatureTemplate.CreatureType>();
    }

    /// <summary>
    /// Used by Parse; stores the passed collections as they are, so the new reward owns the ones
    /// Parse built.
    /// </summary>
    private QuestReward(int xp, int stamina, InGameCurrenciesList currencies, Dictionary<CollectableItem, int> items,
        Dictionary<CarPartId, int> carParts, SortedDictionary<Shop.Box, int> packs, SortedDictionary<BuffManager.Type, int> buffs,
        HashSet<PaintManager.Paint> paints, List<RandomElement> randomItems, int randomBuffs, int randomPaints, HashSet<CreatureTemplate.CreatureType> units)
    {
        XP = xp;
        Stamina = stamina;
        Currencies = currencies;
        Items = items;
        CarParts = carParts;
        Packs = packs;
        Buffs = buffs;
        Paints = paints;
        RandomItems = randomItems;
        RandomBuffs = randomBuffs;
        RandomPaints = randomPaints;
        Units = units;
    }

    public int XP { get; set; }
    public int Stamina { get; set; }
    public InGameCurrenciesList Currencies { get; set; }
    public Dictionary<CollectableItem, int> Items { get; set; }
    public Dictionary<CarPartId, int> CarParts { get; set; }
    public SortedDictionary<Shop.Box, int> Packs { get; set; }
    public SortedDictionary<BuffManager.Type, int> Buffs { get; set; }
    public HashSet<PaintManager.Paint> Paints { get; set; }
    public List<RandomElement> RandomItems { get; set; }
    public int RandomBuffs { get; set; }
    public int RandomPaints { get; set; }
    public HashSet<CreatureTemplate.CreatureType> Units { get; set; }

    /// <summary>
    /// Picks the first currency entry with a non-zero amount; a zero Value on the FirstOrDefault
    /// result is taken to mean none was found, and Coins is reported instead.
    /// </summary>
    public InGameCurrencies CurrencyType
    {
        get
        {
            var pair = Currencies.FirstOrDefault(p => p.Value != 0);

            if (pair.Value == 0)
            {
                return InGameCurrencies.Coins;
            }

            return pair.Key;
        }
    }

    /// <summary>
    /// Uses the same first non-zero entry as CurrencyType, so the two stay paired; if the first
    /// entry is 0 and the second is 50, both report the second, and with no non-zero entry this is
    /// 0.
    /// </summary>
    public int CurrencyAmount
    {
        get { return Currencies.FirstOrDefault(p => p.Value != 0).Value; }
    }

    /// <summary>
    /// Entries whose amount is zero count as empty, so a reward parsed from text that only lists
    /// zero amounts is empty.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            return XP == 0 &&
                   Stamina == 0 &&
                   Currencies.All(p => p.Value == 0) &&
                   Items.All(p => p.Value == 0) &&
                   CarParts.All(p => p.Value == 0) &&
                   Packs.All(p => p.Value == 0) &&
                   Buffs.All(p => p.Value == 0) &&
                   Paints.Count == 0 &&
                   RandomItems.Count == 0 &&
                   RandomBuffs == 0 &&
                   RandomPaints == 0;
        }
    }

    /// <summary>
    /// Expands counts into repeated keys, so {A:2, B:1} yields A, A, B; a count of zero or less
    /// yields nothing. It is lazy and reads Items each time it is enumerated.
    /// </summary>
    public IEnumerable<CollectableItem> ItemsList
    {
        get
        {
            foreach(var pair in Items)
            {
                int num = pair.Value;
                
                for(int i = 0; i < num; i++)
                {
                    yield return pair.Key;
                }
            }
        }
    }
    
    /// <summary>
    /// Same expansion for car parts; Give passes it to AddOwnedParts, and CarPartsInfoList maps it.
    /// </summary>
    public IEnumerable<CarPartId> CarPartsList
    {
        get
        {
            foreach (var pair in CarParts)
            {
                int num = pair.Value;
                
                for(int i = 0; i < num; i++)
                {
                    yield return pair.Key;
                }
            }
        }
    }

    /// <summary>
    /// Looks up each expanded part id through CarPartsManager lazily; Resolve uses it across other
    /// rewards as an exclusion list.
    /// </summary>
    public IEnumerable<CarPartsManager.CarPartInfo> CarPartsInfoList
    {
        get
        {
            return CarPartsList.Select(c => CarPartsManager.Instance.GetCarPartInfo(c));
        }
    }

    /// <summary>
    /// Same expansion for buffs, one entry per unit of amount.
    /// </summary>
    public IEnumerable<BuffManager.Type> BuffList
    {
        get
        {
            foreach(var pair in Buffs)
            {
                int num = pair.Value;
                
                for(int i = 0; i < num; i++)
                {
                    yield return pair.Key;
                }
            }
        }
    }

    /// <summary>
    /// Counts fixed items, fixed car parts and still-unresolved random items; packs, buffs and
    /// paints are not included. Example: Items {A:2}, CarParts {P:1}, one random element with Count
    /// 3 gives 6.
    /// </summary>
    public int TotalItemsAndCarPartsCount
    {
        get
        {
            int n = 0;
            foreach (int c in Items.Values)
            {
                n += c;
            }
            foreach (int c in CarParts.Values)
            {
                n += c;
            }
            foreach (var element in RandomItems)
            {
                n += element.Count;
            }
            return n;
        }
    }

    /// <summary>
    /// Only the unresolved random item and car-part placeholders; Resolve clears them, making this
    /// 0.
    /// </summary>
    public int TotalRandomItems
    {
        get { return RandomItems.Sum(c => c.Count); }
    }

    /// <summary>
    /// Fixed paints plus paints still waiting to be resolved.
    /// </summary>
    public int TotalPaints
    {
        get { return Paints.Count + RandomPaints; }
    }

    /// <summary>
    /// Sum of fixed buff amounts plus unresolved random buffs.
    /// </summary>
    public int TotalBuffs
    {
        get { return Buffs.Sum(c => c.Value) + RandomBuffs; }
    }

    /// <summary>
    /// Builds a new reward and leaves both operands untouched; numbers add, the dictionaries go
    /// through MergeDictionaries, and paints and units are unioned, so duplicates collapse.
    /// </summary>
    public static QuestReward operator +(QuestReward r1, QuestReward r2)
    {
        QuestReward result = new QuestReward();
        result.XP = r1.XP + r2.XP;
        result.Stamina = r1.Stamina + r2.Stamina;
        result.Currencies = MergeDictionaries(r1.Currencies, r2.Currencies);
        result.Items = MergeDictionaries(r1.Items, r2.Items);
        result.CarParts = MergeDictionaries(r1.CarParts, r2.CarParts);
        result.Packs = MergeDictionaries(r1.Packs, r2.Packs);
        result.Buffs = MergeDictionaries(r1.Buffs, r2.Buffs);
        result.Paints = new HashSet<PaintManager.Paint>(r1.Paints.Concat(r2.Paints));
        result.RandomBuffs = r1.RandomBuffs + r2.RandomBuffs;
        result.RandomPaints = r1.RandomPaints + r2.RandomPaints;

        // Each random element is cloned before AddTo, because AddTo either stores the element
        // itself or increments the Count of a matching one already in the list; without the clone
        // the operands' elements would end up shared or incremented.
        result.RandomItems = new List<RandomElement>();
        foreach (var element in r1.RandomItems)
        {
            element.Clone().AddTo(result.RandomItems);
        }
        foreach (var element in r2.RandomItems)
        {
            element.Clone().AddTo(result.RandomItems);
        }
        
        // units
        foreach (var unit in r1.Units)
        {
            // Units are a set, so a unit present in both operands appears once.
            result.Units.Add(unit);
        }
        foreach (var unit in r2.Units)
        {
            result.Units.Add(unit);
        }
        
        return result;
    }

    /// <summary>
    /// A zero multiplier returns an empty reward at once. Otherwise counts scale, e.g. XP 10 with
    /// multiplier 3 gives 30, and RandomBuffs 2 gives 6.
    /// </summary>
    public static QuestReward operator *(QuestReward baseReward, int multiplier)
    {
        QuestReward result = new QuestReward();
        if (multiplier == 0)
        {
            return result;
        }

        result.XP = baseReward.XP * multiplier;
        result.Stamina = baseReward.Stamina * multiplier;
        result.Currencies = MultiplyDictionary(baseReward.Currencies, multiplier);
        result.Items = MultiplyDictionary(baseReward.Items, multiplier);
        result.CarParts = MultiplyDictionary(baseReward.CarParts, multiplier);
        result.Packs = MultiplyDictionary(baseReward.Packs, multiplier);
        result.Buffs = MultiplyDictionary(baseReward.Buffs, multiplier);
        // Fixed paints cannot be scaled, so the base reward's set is copied as it is, and a
        // warning is logged when it is not empty.
        result.Paints = new HashSet<PaintManager.Paint>(baseReward.Paints);
        if (result.Paints.Count != 0)
        {
            Debug.LogWarning("QuestReward operator '*' can't process non random paints");
        }
        result.RandomBuffs = baseReward.RandomBuffs * multiplier;
        result.RandomPaints = baseReward.RandomPaints * multiplier;

        result.RandomItems = new List<RandomElement>();
        foreach (var element in baseReward.RandomItems)
        {
            var tmpCopy = element.Clone();
            // The clone is scaled, not the base element, so baseReward keeps its own counts.
            tmpCopy.Count = tmpCopy.Count * multiplier;
            tmpCopy.AddTo(result.RandomItems);
        }
        // units
        foreach (var unit in baseReward.Units)
        {
            // Units are copied once, not multiplied.
            result.Units.Add(unit);
        }

        return result;
    }

    /// <summary>
    /// Parses the quest reward from string list
    /// </summary>
    public static QuestReward Parse(string s, Action<string> logFail = null)
    {
        // Example input "xp 100;stamina 5;RandomItems 2" yields XP 100, stamina 5 and one random
        // item element with Count 2 over common and rare types.
        if (string.IsNullOrEmpty(s))
        {
            // empty reward
            return new QuestReward();
        }

        // Without a callback, failures become Unity warnings.
        if (logFail == null)
        {
            logFail = msg => { Debug.LogWarning(msg); };
        }

        int xp = 0;
        int stamina = 0;
        var currencies = new InGameCurrenciesList();
        var packs = new SortedDictionary<Shop.Box, int>();
        var items = new Dictionary<CollectableItem, int>();
        var carParts = new Dictionary<CarPartId, int>();
        var buffs = new SortedDictionary<BuffManager.Type, int>();
        var paints = new HashSet<PaintManager.Paint>();
        var randomItems = new List<RandomElement>();
        int randomBuffsAmount = 0;
        int randomPaintsAmount = 0;
        var units = new HashSet<CreatureTemplate.CreatureType>();
        
        // Empty entries and repeated spaces are dropped by RemoveEmptyEntries, so ";;" or "xp
        // 100" parse cleanly.
        foreach (var t in s.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] args = t.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0)
            {
                continue;
            }

            // These two keywords are matched before any token-count checks, so they accept any
            // number of trailing type filters.
            if (args[0].Equals("RandomItems", StringComparison.OrdinalIgnoreCase))
            {
                RandomElement.Parse(args, RandomElement.Category.Item).AddTo(randomItems);
                continue;
            }

            if (args[0].Equals("RandomCarParts", StringComparison.OrdinalIgnoreCase))
            {
                RandomElement.Parse(args, RandomElement.Category.CarPart).AddTo(randomItems);
                continue;
            }

            // The type name is parsed ignoring case, with None as the fallback; only types that
            // pass IsHumanPersonOrItem are kept, and the set ignores repeats.
            if(args[0].Equals("unit", StringComparison.InvariantCultureIgnoreCase))
            {
                CreatureTemplate.CreatureType unitType = EnumUtils.TryParse(args[1].ToString(), CreatureTemplate.CreatureType.None, true);
                if(unitType == CreatureTemplate.CreatureType.None)
                {
                    UnityEngine.Debug.LogWarning("Failed to parse reward unit (invalid type): " + unitType);
                    continue;
                }
                if(UnitsManager.IsHumanPersonOrItem(unitType) == false)
                {
                    UnityEngine.Debug.LogWarning("Failed to parse reward unit (NOT IsHumanPersonOrItem): " + unitType);
                    continue;
                }
                units.Add(unitType);
                continue;
            }

            // Exactly three tokens are valid only as "buff <type> <amount>". Dictionary.Add makes
            // a second entry for the same buff type throw ArgumentException.
            if (args.Length == 3)
            {
                if (args[0].Equals("buff", StringComparison.OrdinalIgnoreCase))
                {
                    BuffManager.Type type;
                    if (BuffManager.ParseBuff(args[1], out type))
                    {
                        // Convert.ToInt32 throws FormatException on a non-numeric amount, and it
                        // does the same for the other amounts below.
                        int amount = Convert.ToInt32(args[2]);
                        buffs.Add(type, amount);
                    }
                    else
                    {
                        logFail("Failed to parse buff type " + args[1]);
                    }
                }
                else
                {
                    logFail("Unknown reward type " + args[0]);
                }

                continue;
            }

            // One or two tokens: currency names are tried first, then xp, stamina, RandomBuffs,
            // item ids, pack names, car parts, paint and RandomPaints, in that order.
            if (args.Length <= 2)
            {
                InGameCurrencies currencyType;
                bool parsedAsCurrency = false;
                foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
                {
                    if (args[0].Equals(currency.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        parsedAsCurrency = true;

                        currencyType = currency;
                        if (args.Length == 2)
                        {
                            // Assignment overwrites, so "coins 10;coins 5" keeps 5; the same holds
                            // for xp and stamina below.
                            currencies[currencyType] = Convert.ToInt32(args[1]);
                        }
                        else
                        {
                            logFail("Missing reward amount value for " + args[0]);
                        }
                    }
                }

                // A matched currency name never falls through to the other checks, even when its
                // amount was missing.
                if (parsedAsCurrency)
                {
                    continue;
                }

                if (args[0].Equals("xp", StringComparison.OrdinalIgnoreCase))
                {
                    if (args.Length == 2)
                    {
                        xp = Convert.ToInt32(args[1]);
                    }
                    else
                    {
                        logFail("Missing reward amount value for " + args[0]);
                    }
                }
                else if (args[0].Equals("stamina", StringComparison.OrdinalIgnoreCase))
                {
                    if (args.Length == 2)
                    {
                        stamina = Convert.ToInt32(args[1]);
                    }
                    else
                    {
                        logFail("Missing reward amount value for " + args[0]);
                    }
                }
                else
                {
                    Shop.Box p;
                    if (args[0].Equals("RandomBuffs", StringComparison.OrdinalIgnoreCase))
                    {
                        // A missing amount means 1, and repeats accumulate:
                        // "RandomBuffs;RandomBuffs 2" gives 3.
                        int amount = args.Length == 2 ? Convert.ToInt32(args[1]) : 1;
                        randomBuffsAmount += amount;
                    }
                    else if (ItemStorage.Instance.IsValidItemId(args[0]))
                    {
                        int count = args.Length == 2 ? Convert.ToInt32(args[1]) : 1;
                        // Dictionary.Add throws if the same item id appears twice.
                        items.Add(ItemStorage.Instance.GetAbstractItem(args[0]), count);
                    }
                    else if (Shop.Instance.HasCargoInfo(args[0], out p))
                    {
                        if (args.Length == 2)
                        {
                            int oldAmount;
                            // TryGetValue leaves oldAmount at 0 for a new pack, so repeated pack
                            // entries add up.
                            packs.TryGetValue(p, out oldAmount);
                            packs[p] = oldAmount + Convert.ToInt32(args[1]);
                        }
                        else
                        {
                            logFail("Missing reward amount value for " + p);
                        }
                    }
                    else
                    {
                        CarPartId partId = CarPartsManager.ParsePartFromJson(args[0]);
                        // NOT_FOUND marks a token that is not a car part, letting the paint and
                        // RandomPaints checks run.
                        if (partId != CarPartId.NOT_FOUND)
                        {
                            int count = args.Length == 2 ? Convert.ToInt32(args[1]) : 1;
                            carParts.Add(partId, count);
                        }
                        else if (args[0].Equals("paint", StringComparison.OrdinalIgnoreCase))
                        {
                            PaintManager.Paint paint;
                            if (PaintManager.ParsePaint(args[1], out paint))
                            {
                                paints.Add(paint);
                            }
                            else
                            {
                                logFail("Failed to parse paint type " + args[1]);
                            }
                        }
                        else if (args[0].Equals("RandomPaints"))
                        {
                            int amount = args.Length == 2 ? Convert.ToInt32(args[1]) : 1;
                            randomPaintsAmount += amount;
                        }
                        else
                        {
                            // Any token no earlier check recognized ends here and is only logged;
                            // parsing continues with the next entry.
                            logFail("Mission reward parsing failed, unknown item: " + args[0]);
                        }
                    }
                }
            }
            else
            {
                // More than three tokens is rejected unless the keyword was RandomItems,
                // RandomCarParts or unit.
                logFail("Too many tokens for " + args[0]);
            }
        }

        return new QuestReward(xp, stamina, currencies, items, carParts, packs, buffs, paints, randomItems,
            randomBuffsAmount, randomPaintsAmount, units);
    }

    public QuestReward Clone()
    {
        // Adding an empty reward runs operator +, so the result has fresh random elements and
        // fresh paint and unit sets.
        return this + new QuestReward();
    }

    /// <summary>
    /// Mutates this reward. Paints go first because paints that cannot be unlocked become a
    /// car-part random element, which the RandomItems step then resolves. Example: RandomPaints 3
    /// with one paint ready adds one paint and a car-part element with Count 2, which then yields
    /// two car parts.
    /// </summary>
    public void Resolve(DropManager.RandomSeed seed, List<QuestReward> excludeRewards = null)
    {
        if (RandomPaints != 0)
        {
            if (excludeRewards == null && RandomPaints > 1)
            {
                Debug.LogWarning("Trying to resolve RandomPaints but exclude is null. You can get equals paints.");
            }

            int readyPaints = PaintManager.Instance.GetRandomPaintsCountReadyToUnlock();
            // Only as many paints as the manager reports ready can be picked; the rest are turned
            // into car parts below.
            int resolvedPaints = Math.Min(readyPaints, RandomPaints);
            int notResolvedPaints = RandomPaints - resolvedPaints;

            // Paints already in the other rewards are excluded, and each new pick is appended so
            // later picks in this loop avoid it too.
            List<PaintManager.Paint> excludePaints = excludeRewards != null
                ? excludeRewards.SelectMany(r => r.Paints).ToList()
                : null;

            for (int i = 0; i < resolvedPaints; ++i)
            {
                var randomPaint = PaintManager.Instance.GetRandomPaintForUnlock(seed, excludePaints);
                Paints.Add(randomPaint);

                if (excludePaints != null)
                {
                    excludePaints.Add(randomPaint);
                }
            }

            // The substitute element uses common and rare types, the same default as
            // RandomElement.Parse.
            if (notResolvedPaints > 0)
            {
                var element = new RandomElement
                {
                    AvailableTypes = new HashSet<ItemType> {ItemType.CommonItem, ItemType.RareItem},
                    Count = notResolvedPaints,
                    ItemCategory = RandomElement.Category.CarPart
                };
                element.AddTo(RandomItems);
            }

            RandomPaints = 0;
        }

        if (RandomItems.Count != 0)
        {
            // Exclusions come from the other rewards only; items picked here for this reward are
            // not added to them, so repeats within this reward are possible.
            IEnumerable<CollectableItem> excludeItems = excludeRewards != null
                ? excludeRewards.SelectMany(r => r.ItemsList)
                : null;
            IEnumerable<CarPartsManager.CarPartInfo> excludeParts = excludeRewards != null
                ? excludeRewards.SelectMany(r => r.CarPartsInfoList)
                : null;
            foreach (var element in RandomItems)
            {
                if (element.ItemCategory == RandomElement.Category.Item)
                {
                    for (int i = 0; i < element.Count; ++i)
                    {
                        var item = ItemStorage.Instance.GetRandomItem(excludeItems, element.AvailableTypes, seed);
                        if (item == null)
                        {
                            // Throwing here leaves the reward partly resolved: earlier picks and
                            // the paint step have already changed it.
                            throw new Exception(
                                "QuestReward. Failed to resolve reward, because failed to generate item");
                        }

                        int oldCount;
                        Items.TryGetValue(item, out oldCount);
                        Items[item] = oldCount + 1;
                    }
                }
                else if (element.ItemCategory == RandomElement.Category.CarPart)
                {
                    for (int i = 0; i < element.Count; ++i)
                    {
                        var carPartId = CarPartsManager.Instance.GetRandomDetail(excludeParts,
                            element.AvailableTypes, seed);

                        int oldCount;
                        CarParts.TryGetValue(carPartId, out oldCount);
                        CarParts[carPartId] = oldCount + 1;
                    }
                }
                else
                {
                    throw new Exception("Unknown item category to resolve QR: " + element.ItemCategory);
                }
            }

            // Cleared only after every element is resolved, so TotalRandomItems and Give see no
            // leftovers.
            RandomItems.Clear();
        }

        if (RandomBuffs != 0)
        {
            // Each random buff adds one to the count of whichever type is drawn, so two draws of
            // one type give amount 2.
            for (int i = 0; i < RandomBuffs; ++i)
            {
                var randomBuff = BuffManager.Instance.GetRandomBuffType(seed);
                int buffAmount;
                Buffs.TryGetValue(randomBuff, out buffAmount);
                Buffs[randomBuff] = buffAmount + 1;
            }

            RandomBuffs = 0;
        }
    }

    /// <summary>
    /// Applies the reward to the game managers. With animate, currencies, XP and stamina go to
    /// stashes and the other managers have events suspended before their adds; without it,
    /// everything is added directly.
    /// </summary>
    public void Give(bool animate = true, bool markAsGiven = true, DropManager.RandomSeed seed = DropManager.RandomSeed.Common)
    {
        if (markAsGiven)
        {
            // The flag is set before anything is granted, so a second marked call throws even if
            // this one fails later.
            if (given)
            {
                throw new InvalidOperationException("reward is already given");
            }
            given = true;
        }

        // resolve random items if any
        if (RandomItems.Count != 0 || RandomBuffs != 0 || RandomPaints != 0)
        {
            // Resolves with no exclusion list, so with more than one random paint Resolve logs its
            // warning.
            Resolve(seed);
        }


        if (animate)
        {
            // suspend all events in balance, stamina, reward, ...
            foreach (var c in MoneyManager.Instance.VisibleCurrencies)
            {
                // Only currencies in VisibleCurrencies are granted; other entries in Currencies
                // are skipped.
                MoneyManager.Instance.AddCurrencyToStash(c, Currencies[c]);
            }
            RankStorage.Instance.AddXPToStash(XP);
            StaminaManager.Instance.AddToStash(Stamina);
        }
        else
        {
            foreach (var c in MoneyManager.Instance.VisibleCurrencies)
            {
                MoneyManager.Instance.AddCurrency(c, Currencies[c]);
            }
            RankStorage.Instance.AddXP(XP);
            StaminaManager.Instance.Add(Stamina);
        }
        if (animate)
        {
            ItemStorage.Instance.SuspendEventItemAdded();
        }

        foreach (var item in Items)
        {
            ItemStorage.Instance.AddItem(item.Key.Id, item.Value);
        }

        if (animate)
        {
            CarPartsManager.Instance.SuspendEventPartsChanged();
        }
        // Car parts are passed as the expanded list, one id per owned copy.
        CarPartsManager.Instance.AddOwnedParts(CarPartsList);

        foreach (var pack in Packs)
        {
            // Packs with zero or negative amounts are skipped, and the pack event suspension is
            // requested only for packs that are actually added.
            if (pack.Value > 0)
            {
                if (animate)
                {
                    Shop.Instance.SuspendEventPacksChanged();
                }
                Shop.Instance.AddUnopenedPack(pack.Key, pack.Value);
            }
        }

        if (animate)
        {
            BuffManager.Instance.SuspendEventItemAdded();
        }
        foreach (var buff in Buffs)
        {
            BuffManager.Instance.AddBuffToStorage(buff.Key, buff.Value);
        }

        if (animate)
        {
            PaintManager.Instance.SuspendEventPaintsChanged();
        }

        foreach (var paint in Paints)
        {
            // Fixed paints, including those Resolve just picked, are unlocked.
            PaintManager.Instance.UnlockPaint(paint, false);
        }
        
        // units
        foreach (var unit in Units)
        {
            // Units are recorded as bought with the QuestReward method.
            UnitsManager.Instance.SetUnitBought(unit, false, UnitsManager.UnitBuyMethod.QuestReward);
        }
    }

    /// <summary>
    /// Reports parts in a fixed order: XP, stamina, currencies, items, car parts, packs, buffs,
    /// paints, random items, random buffs, random paints, units. Zero amounts and invisible
    /// currencies are skipped. It does not resolve anything, so unresolved placeholders are
    /// reported as random.
    /// </summary>
    public void Handle(IQuestRewardHandler handler)
    {
        if (XP != 0)
        {
            handler.HandleRewardXP(XP);
        }

        if (Stamina != 0)
        {
            handler.HandleRewardStamina(Stamina);
        }

        foreach (var item in Currencies)
        {
            if (item.Value == 0 || MoneyManager.Instance.IsCurrencyInvisible(item.Key))
            {
                continue;
            }
            handler.HandleRewardCurrency(item.Key, item.Value);
        }

        foreach (var item in Items)
        {
            if (item.Value == 0)
            {
                continue;
            }
            handler.HandleRewardItem(item.Key, item.Value);
        }

        foreach (var cp in CarParts)
        {
            if (cp.Value == 0)
            {
                continue;
            }
            handler.HandleRewardCarPart(cp.Key, cp.Value);
        }

        foreach (var pack in Packs)
        {
            if (pack.Value == 0)
            {
                continue;
            }
            handler.HandlePacks(pack.Key, pack.Value);
        }

        foreach (var buff in Buffs)
        {
            if (buff.Value == 0)
            {
                continue;
            }
            handler.HandleBuff(buff.Key, buff.Value);
        }

        foreach (var paint in Paints)
        {
            handler.HandlePaint(paint);
        }

        foreach (var item in RandomItems)
        {
            if (item.Count != 0)
            {
                handler.HandleRandomItem(item);
            }
        }
        if (RandomBuffs != 0)
        {
            handler.HandleRandomBuffs(RandomBuffs);
        }
        if (RandomPaints != 0)
        {
            handler.HandleRandomPaints(RandomPaints);
        }
        foreach (var unit in Units)
        {
            handler.HandleUnits(unit);
        }
    }

    /// <summary>
    /// Placeholder for Count random items or car parts, drawn only from AvailableTypes.
    /// </summary>
    public class RandomElement
    {
        /// <summary>
        /// None is never produced by Parse, and Resolve throws on it.
        /// </summary>
        public enum Category
        {
            None,
            Item,
            CarPart
        }

        public HashSet<ItemType> AvailableTypes { get; set; }
        public int Count { get; set; }
        public Category ItemCategory { get; set; }

        /// <summary>
        /// tokens[0] is the keyword; tokens[1] is the count, 1 if absent; later tokens are ItemType
        /// names, parsed case-sensitively by Enum.Parse, which throws on unknown names.
        /// "RandomItems 3 RareItem" gives Count 3 over {RareItem}, and with no type tokens both
        /// common and rare are allowed.
        /// </summary>
        public static RandomElement Parse(string[] tokens, Category category)
        {
            int count = tokens.Length < 2 ? 1 : Convert.ToInt32(tokens[1]);
            HashSet<ItemType> types = new HashSet<ItemType>();
            if (tokens.Length < 3)
            {
                types.Add(ItemType.CommonItem);
                types.Add(ItemType.RareItem);
            }
            else
            {
                for (int i = 2; i < tokens.Length; ++i)
                {
                    var itemType = (ItemType)Enum.Parse(typeof (ItemType), tokens[i]);
                    types.Add(itemType);
                }
            }

            var element = new RandomElement {AvailableTypes = types, Count = count, ItemCategory = category};
            return element;
        }

        /// <summary>
        /// Merges into the first element with the same category and the same set of types by adding
        /// Count to it; otherwise appends this instance itself. Example: adding Count 2 to a list
        /// holding a matching Count 1 element makes it 3, and the list length is unchanged.
        /// </summary>
        public void AddTo(List<RandomElement> elements)
        {
            foreach (var element in elements)
            {
                if (element.ItemCategory != ItemCategory)
                {
                    continue;
                }
                if (AvailableTypes.SetEquals(element.AvailableTypes))
                {
                    element.Count += Count;
                    return;
                }
            }

            elements.Add(this);
        }

        /// <summary>
        /// The type set is copied so later changes to one element's set do not affect the other.
        /// </summary>
        public RandomElement Clone()
        {
            return new RandomElement
            {
                AvailableTypes = new HashSet<ItemType>(AvailableTypes),
                Count = Count,
                ItemCategory = ItemCategory
            };
        }
    }
}
