/*
 * Keeps the player's shop state and grants shop purchases. It holds unopened pack counts per box,
 * the lists of bought and visited bundles, and the shop notification flags, and it saves and
 * restores them through ISaveable. Init creates one reward table per box, and must run before
 * ClearLoadedItems and LoadItems. ClearLoadedItems must run before LoadItems, which reads bundle
 * contents, coin amounts and box counts from the config dictionary. The Buy methods hand out
 * rewards, stamp LastPurchaseDateTime and raise events. Pack-count events can be held back between
 * SuspendEventPacksChanged and ResumeEventPacksChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using static Discount;
using SaveGame;
using UnityEngine;

public class Shop : CommonReader, ISaveable
{
  /// <summary>
  /// What a bundle unlocks besides currency. The constructor stores the given arrays as they are,
  /// so every entry built from StarterUnits or NoPaints shares one array object.
  /// </summary>
  public class ShopBundleInfoReward
  {
    public ShopBundleInfoReward(CreatureTemplate.CreatureType[] creatures, PaintManager.Paint[] paints)
    {
      Creatures = creatures;
      Paints = paints;
    }

    public CreatureTemplate.CreatureType[] Creatures
    {
      get;
      private set;
    }

    public PaintManager.Paint[] Paints
    {
      get;
      private set;
    }
  }

  /// <summary>
  /// A bundle's contents as read from config by LoadItems. MilPacks is granted as Shop_Box1 packs
  /// and LegBoxes as LegBox packs; Image falls back to -1 when the config has no value.
  /// </summary>
  public class ShopBundleInfo
  {
    public QuestReward Currencies
    {
      get;
      private set;
    }

    public int MilPacks
    {
      get;
      private set;
    }

    public int LegBoxes
    {
      get;
      private set;
    }

    public int Image
    {
      get;
      private set;
    }

    public ShopBundleInfo(QuestReward currencies, int milPacks, int legBoxes, int image)
    {
      Currencies = currencies;
      MilPacks = milPacks;
      LegBoxes = legBoxes;
      Image = image;
    }
  }

  /// <summary>
  /// The loops in Init and LoadItems run from Shop_Box1 up to but not including Count, so Count is
  /// a bound and not a real box. Because showRewardBoxCounts is filled in that same order, the
  /// declaration order sets each box's list index.
  /// </summary>
  public enum Box
  {
    Shop_Box1,
    LegBox,
    Count,
    // Other names: the common box is Shop_Box1; COUNT is the end marker Count.
    common = Shop_Box1,
    COUNT = Count
  }

  /// <summary>
  /// Worked out by GetShopBundleCategory from membership in the three Random arrays below.
  /// </summary>
  public enum ShopBundleCategory
  {
    None,
    RandomCoinsBundle,
    RandomPremBundle,
    RandomValuePack
  }

  /// <summary>
  /// Names are persisted as text in saves and are built into config keys such as
  /// "shopBundle_Swat_currency", so renaming a value breaks both. Every value except None has an
  /// entry in ShopBundleRewards and gets a ShopBundleInfo in LoadItems, and lookups index those
  /// maps directly.
  /// </summary>
  public enum ShopBundleType
  {
    None,
    Starter,
    Swat,
    Circus,
    CoinsBundle1,
    CoinsBundle2,
    CoinsBundle3,
    CoinsBundle4,
    CoinsBundle5,
    PremBundle1,
    PremBundle2,
    PremBundle3,
    PremBundle4,
    PremBundle5,
    Specops,
    Heist,
    ValuePack1,
    ValuePack2,
    ValuePack3,
    ValuePack4,
    StarterSale,
    Agent
  }

  /// <summary>
  /// Used by both Starter and StarterSale, which is why IsSameContentBundleBought pairs those two
  /// bundles.
  /// </summary>
  private static readonly CreatureTemplate.CreatureType[] StarterUnits = new CreatureTemplate.CreatureType[1]
  {
    CreatureTemplate.CreatureType.h_jailer
  };

  private static readonly PaintManager.Paint[] StarterPaints = new PaintManager.Paint[1]
  {
    PaintManager.Paint.black
  };

  private static readonly CreatureTemplate.CreatureType[] SwatUnits = new CreatureTemplate.CreatureType[4]
  {
    CreatureTemplate.CreatureType.h_ballisticShielder,
    CreatureTemplate.CreatureType.h_soldierCap,
    CreatureTemplate.CreatureType.h_swat,
    CreatureTemplate.CreatureType.h_flamethrower
  };

  private static readonly CreatureTemplate.CreatureType[] CircusUnits = new CreatureTemplate.CreatureType[3]
  {
    CreatureTemplate.CreatureType.h_berserker,
    CreatureTemplate.CreatureType.h_saw,
    CreatureTemplate.CreatureType.h_queen
  };

  private static readonly CreatureTemplate.CreatureType[] SpecopsUnits = new CreatureTemplate.CreatureType[1]
  {
    CreatureTemplate.CreatureType.h_specops
  };

  private static readonly CreatureTemplate.CreatureType[] HeistUnits = new CreatureTemplate.CreatureType[1]
  {
    CreatureTemplate.CreatureType.h_austin
  };

  private static readonly CreatureTemplate.CreatureType[] AgentUntis = new CreatureTemplate.CreatureType[1]
  {
    CreatureTemplate.CreatureType.h_agent
  };

  /// <summary>
  /// Empty arrays rather than null, so Contains and Any calls on a bundle's rewards need no null
  /// checks.
  /// </summary>
  private static readonly PaintManager.Paint[] NoPaints = new PaintManager.Paint[0];

  private static readonly CreatureTemplate.CreatureType[] NoUnits = new CreatureTemplate.CreatureType[0];

  /// <summary>
  /// One shared entry for the bundles that unlock no units or paints.
  /// </summary>
  private static readonly ShopBundleInfoReward EmptyBundleReward = new ShopBundleInfoReward(NoUnits, NoPaints);

  /// <summary>
  /// Fixed table of unlocks per bundle. Its indexer throws KeyNotFoundException for a type without
  /// an entry, such as None.
  /// </summary>
  private static readonly Dictionary<ShopBundleType, ShopBundleInfoReward> ShopBundleRewards = new Dictionary<ShopBundleType, ShopBundleInfoReward>
  {
    {
      ShopBundleType.Starter,
      new ShopBundleInfoReward(StarterUnits, StarterPaints)
    },
    {
      ShopBundleType.Swat,
      new ShopBundleInfoReward(SwatUnits, NoPaints)
    },
    {
      ShopBundleType.Circus,
      new ShopBundleInfoReward(CircusUnits, new PaintManager.Paint[1]
      {
        PaintManager.Paint.circus
      })
    },
    {
      ShopBundleType.Specops,
      new ShopBundleInfoReward(SpecopsUnits, new PaintManager.Paint[1]
      {
        PaintManager.Paint.specops
      })
    },
    {
      ShopBundleType.Heist,
      new ShopBundleInfoReward(HeistUnits, new PaintManager.Paint[1]
      {
        PaintManager.Paint.heist
      })
    },
    {
      ShopBundleType.CoinsBundle1,
      EmptyBundleReward
    },
    {
      ShopBundleType.CoinsBundle2,
      EmptyBundleReward
    },
    {
      ShopBundleType.CoinsBundle3,
      EmptyBundleReward
    },
    {
      ShopBundleType.CoinsBundle4,
      EmptyBundleReward
    },
    {
      ShopBundleType.CoinsBundle5,
      EmptyBundleReward
    },
    {
      ShopBundleType.PremBundle1,
      EmptyBundleReward
    },
    {
      ShopBundleType.PremBundle2,
      EmptyBundleReward
    },
    {
      ShopBundleType.PremBundle3,
      EmptyBundleReward
    },
    {
      ShopBundleType.PremBundle4,
      EmptyBundleReward
    },
    {
      ShopBundleType.PremBundle5,
      EmptyBundleReward
    },
    {
      ShopBundleType.ValuePack1,
      EmptyBundleReward
    },
    {
      ShopBundleType.ValuePack2,
      EmptyBundleReward
    },
    {
      ShopBundleType.ValuePack3,
      EmptyBundleReward
    },
    {
      ShopBundleType.ValuePack4,
      EmptyBundleReward
    },
    {
      ShopBundleType.StarterSale,
      new ShopBundleInfoReward(StarterUnits, StarterPaints)
    },
    {
      ShopBundleType.Agent,
      new ShopBundleInfoReward(AgentUntis, NoPaints)
    }
  };

  /// <summary>
  /// These three arrays are read only by GetShopBundleCategory.
  /// </summary>
  private static readonly ShopBundleType[] RandomCoinsBundles = new ShopBundleType[5]
  {
    ShopBundleType.CoinsBundle1,
    ShopBundleType.CoinsBundle2,
    ShopBundleType.CoinsBundle3,
    ShopBundleType.CoinsBundle4,
    ShopBundleType.CoinsBundle5
  };

  private static readonly ShopBundleType[] RandomPremBundles = new ShopBundleType[5]
  {
    ShopBundleType.PremBundle1,
    ShopBundleType.PremBundle2,
    ShopBundleType.PremBundle3,
    ShopBundleType.PremBundle4,
    ShopBundleType.PremBundle5
  };

  private static readonly ShopBundleType[] RandomValuePacks = new ShopBundleType[4]
  {
    ShopBundleType.ValuePack1,
    ShopBundleType.ValuePack2,
    ShopBundleType.ValuePack3,
    ShopBundleType.ValuePack4
  };

  /// <summary>
  /// Created once during type initialization and returned by Instance.
  /// </summary>
  private static Shop instance = new Shop();

  /// <summary>
  /// Per-box count of packs given but not yet opened. It stays null until CleanupBeforeOnLoad runs.
  /// Being sorted, it saves its entries in enum order.
  /// </summary>
  private SortedDictionary<Box, int> unopenedAssistantPacks;

  /// <summary>
  /// One reward table per box, filled by Init and reloaded through ClearLoadedItems and LoadItems.
  /// </summary>
  private Dictionary<Box, PossibleRewards> shopRewards = new Dictionary<Box, PossibleRewards>();

  /// <summary>
  /// While true, AddUnopenedPack records a pending raise instead of raising its events.
  /// </summary>
  private bool eventPacksChangedIsSuspended;

  /// <summary>
  /// Set when a count changed during suspension, so that ResumeEventPacksChanged raises the events
  /// once.
  /// </summary>
  private bool eventPacksChangedWillRaiseOnResume;

  /// <summary>
  /// Turned on by ActivateBundle or ActivateValuePack and off by ShopContentViewed. It is persisted
  /// and feeds NeedNotification.
  /// </summary>
  private bool notificationShopBundlesActive;

  private bool isViewedByShopButton;

  /// <summary>
  /// Built in ClearLoadedItems and filled by LoadItems with one entry for each non-None bundle
  /// type.
  /// </summary>
  private Dictionary<ShopBundleType, ShopBundleInfo> shopBundlesInfos;

  /// <summary>
  /// Holds no duplicates, because BuyShopBundle returns early on a repeat and ParseBundleList
  /// throws on one. BuyValuePackForIAP does not add to this list.
  /// </summary>
  private List<ShopBundleType> boughtShopBundles;

  /// <summary>
  /// OnLoad adds every bought bundle to this list, so after loading each bought bundle also counts
  /// as visited.
  /// </summary>
  private List<ShopBundleType> visitedShopBundles;

  /// <summary>
  /// Zero-based here, but read from config keys numbered from 1.
  /// </summary>
  private int[] coinPacksAmounts;

  /// <summary>
  /// Indexed by (int)Box and filled in enum order by LoadItems.
  /// </summary>
  private List<int> showRewardBoxCounts;

  /// <summary>
  /// Each event starts with an empty handler, so it can be raised without a null check.
  /// </summary>
  public event Action AssistantPacksCountChanged = delegate { };

  public event Action<ProductId> CoinPacksBoughtForIAP = delegate { };

  public event Action<ShopUtils.IAPPacks, ProductId> BoxPackBoughtForIAP = delegate { };

  public event Action<ShopBundleType> ShopBundleBought = delegate { };

  public event Action NotificationUpdated = delegate { };

  public static Shop Instance
  {
    get
    {
      return instance;
    }
  }

  public bool IsTutorialCompleted
  {
    get;
    private set;
  }

  /// <summary>
  /// Counts only positive values, so entries that fell to zero or below do not count.
  /// </summary>
  public bool HasUnopenedAssistantPacks
  {
    get
    {
      return unopenedAssistantPacks.Any((KeyValuePair<Box, int> p) => p.Value > 0);
    }
  }

  /// <summary>
  /// Pending packs force the notification on. Otherwise the bundle notification flag decides.
  /// </summary>
  public bool NeedNotification
  {
    get
    {
      if (!HasUnopenedAssistantPacks)
      {
        return notificationShopBundlesActive;
      }
      return true;
    }
  }

  public bool IsAssistantPackShopPanelActive
  {
    get;
    set;
  }

  public bool IsViewedByShopButton
  {
    get
    {
      return isViewedByShopButton;
    }
  }

  public bool IsAnyBundleBought
  {
    get
    {
      return boughtShopBundles.Any();
    }
  }

  public int BoughtShopBundlesCount
  {
    get
    {
      return boughtShopBundles.Count;
    }
  }

  public ShopConfig ShopConfig
  {
    get;
    private set;
  }

  public ShopUtils.CoinPacksForCurrency CoinPacksForCurrency
  {
    get;
    private set;
  }

  public ShopUtils.BoxPacksForCurrency BoxPacksForCurrency
  {
    get;
    private set;
  }

  public ShopUtils.LegendaryBoxesForIAP LegendaryBoxesForIAP
  {
    get;
    private set;
  }

  public DateTime LastPurchaseDateTime
  {
    get;
    private set;
  }

  /// <summary>
  /// Reads the shop-bundle discount service. It returns None when no discount is current or when
  /// the current element is not a shop-bundle element.
  /// </summary>
  public ShopBundleType ActiveShopBundle
  {
    get
    {
      Discount.ISavingDiscount current = DiscountsManager.Instance.Services[ServiceTypes.ShopBundle].Current;
      if (current == null)
      {
        return ShopBundleType.None;
      }
      DiscountElementShopBundle discountElementShopBundle = current.Element as DiscountElementShopBundle;
      if (discountElementShopBundle == null)
      {
        return ShopBundleType.None;
      }
      return discountElementShopBundle.Bundle;
    }
  }

  /// <summary>
  /// Works like ActiveShopBundle, but against the value-pack discount service and its element type.
  /// </summary>
  public ShopBundleType ActiveValuePack
  {
    get
    {
      Discount.ISavingDiscount current = DiscountsManager.Instance.Services[ServiceTypes.ValuePack].Current;
      if (current == null)
      {
        return ShopBundleType.None;
      }
      DiscountElementValuePack discountElementValuePack = current.Element as DiscountElementValuePack;
      if (discountElementValuePack == null)
      {
        return ShopBundleType.None;
      }
      return discountElementValuePack.Pack;
    }
  }

  private static void Log(string msg)
  {
    Debug.Log("Shop: " + msg);
  }

  /// <summary>
  /// Checks the arrays in order. PremBundle3 gives RandomPremBundle, while Starter is in no array
  /// and gives None.
  /// </summary>
  public static ShopBundleCategory GetShopBundleCategory(ShopBundleType bundle)
  {
    if (RandomCoinsBundles.Contains(bundle))
    {
      return ShopBundleCategory.RandomCoinsBundle;
    }
    if (RandomPremBundles.Contains(bundle))
    {
      return ShopBundleCategory.RandomPremBundle;
    }
    if (RandomValuePacks.Contains(bundle))
    {
      return ShopBundleCategory.RandomValuePack;
    }
    return ShopBundleCategory.None;
  }

  /// <summary>
  /// Valid only after LoadItems. For example, LegBox is 1, so this returns the second value loaded,
  /// which comes from key "shop_boxCount_legbox" and defaults to 1.
  /// </summary>
  public int GetChestCountInBoxPack(Box boxType)
  {
    return showRewardBoxCounts[(int)boxType];
  }

  /// <summary>
  /// The SceneControllerChanged handler makes a scene change flush any held-back pack events. A
  /// second call would throw from the duplicate Add into shopRewards and would also subscribe the
  /// handler twice.
  /// </summary>
  public void Init()
  {
    Game.Instance.SceneControllerChanged += delegate
    {
      ResumeEventPacksChanged();
    };
    for (Box box = Box.Shop_Box1; box < Box.Count; box++)
    {
      // Table name is "shopReward_" plus the lowercase box name.
      PossibleRewards possibleRewards = new PossibleRewards("shopReward_" + box.ToString().ToLowerInvariant());
      possibleRewards.Init(PossibleRewards.LoadMode.RewardWeightColumns);
      possibleRewards.Generator = new PackRewardsGenerator();
      possibleRewards.Resolver = new PossibleRewards.SimpleResolver();
      shopRewards.Add(box, possibleRewards);
    }
  }

  /// <summary>
  /// Throws for None, since LoadItems never adds it, and for any type when LoadItems has not run.
  /// </summary>
  public ShopBundleInfo GetShopBundleInfo(ShopBundleType bundleType)
  {
    if (!shopBundlesInfos.ContainsKey(bundleType))
    {
      throw new Exception("Not found bundle info by type: " + bundleType);
    }
    return shopBundlesInfos[bundleType];
  }

  /// <summary>
  /// The indexer throws for a type with no entry in ShopBundleRewards.
  /// </summary>
  public CreatureTemplate.CreatureType[] GetUnitsUnlockingByShopBundle(ShopBundleType shopBundle)
  {
    return ShopBundleRewards[shopBundle].Creatures;
  }

  public bool IsShopBundleBought(ShopBundleType shopBundle)
  {
    return boughtShopBundles.Contains(shopBundle);
  }

  /// <summary>
  /// Starter and StarterSale unlock the same units and paints, so buying either one counts for the
  /// other. Every other type returns false.
  /// </summary>
  public bool IsSameContentBundleBought(ShopBundleType shopBundle)
  {
    switch (shopBundle)
    {
      case ShopBundleType.Starter:
        return IsShopBundleBought(ShopBundleType.StarterSale);
      case ShopBundleType.StarterSale:
        return IsShopBundleBought(ShopBundleType.Starter);
      default:
        return false;
    }
  }

  public PaintManager.Paint[] GetPaintsUnlockingByShopBundle(ShopBundleType shopBundle)
  {
    return ShopBundleRewards[shopBundle].Paints;
  }

  /// <summary>
  /// Scans every table entry, whether bought or not. The bundles with no unlocks never match.
  /// </summary>
  public bool HaveShopBundleWithUnit(CreatureTemplate.CreatureType unit)
  {
    return ShopBundleRewards.Any((KeyValuePair<ShopBundleType, ShopBundleInfoReward> c) => c.Value.Creatures.Contains(unit));
  }

  public bool HaveShopBundleWithPaint(PaintManager.Paint paint)
  {
    return ShopBundleRewards.Any((KeyValuePair<ShopBundleType, ShopBundleInfoReward> c) => c.Value.Paints.Contains(paint));
  }

  /// <summary>
  /// Unlike HaveShopBundleWithUnit, this looks only at bundles already bought.
  /// </summary>
  public bool UnitBoughtByShopBundle(CreatureTemplate.CreatureType unit)
  {
    return boughtShopBundles.Any((ShopBundleType c) => ShopBundleRewards[c].Creatures.Contains(unit));
  }

  public bool PaintBoughtByShopBundle(PaintManager.Paint paint)
  {
    return boughtShopBundles.Any((ShopBundleType c) => ShopBundleRewards[c].Paints.Contains(paint));
  }

  /// <summary>
  /// Parsing ignores case, so "legbox" and the alias "common" both resolve. A parse failure sets
  /// box to Shop_Box1 and returns false. A numeric string such as "2" parses to Count, which has no
  /// reward table, so the method returns false.
  /// </summary>
  public bool HasCargoInfo(string id, out Box box)
  {
    try
    {
      box = (Box)Enum.Parse(typeof(Box), id, true);
    }
    catch (Exception)
    {
      box = Box.Shop_Box1;
      return false;
    }
    return shopRewards.ContainsKey(box);
  }

  /// <summary>
  /// The indexer throws for a box with no table, such as Count.
  /// </summary>
  public PossibleRewards GetBoxRewards(Box id)
  {
    return shopRewards[id];
  }

  public void CompleteTutorial()
  {
    IsTutorialCompleted = true;
  }

  /// <summary>
  /// A negative value means packs were taken away, and that marks the tutorial completed. A missing
  /// key reads as 0. For example, with no entry, +3 stores 3 and a later -1 stores 2. No lower
  /// bound is applied.
  /// </summary>
  public void AddUnopenedPack(Box key, int value)
  {
    if (value < 0)
    {
      CompleteTutorial();
    }
    int value2;
    unopenedAssistantPacks.TryGetValue(key, out value2);
    unopenedAssistantPacks[key] = value2 + value;
    // During suspension only the pending flag is set, so several changes lead to one raise of each
    // event on resume.
    if (eventPacksChangedIsSuspended)
    {
      eventPacksChangedWillRaiseOnResume = true;
      return;
    }
    this.AssistantPacksCountChanged();
    this.NotificationUpdated();
  }

  /// <summary>
  /// Returns 0 for a box that has never had a count.
  /// </summary>
  public int GetUnopenedAssistantPacksCount(Box key)
  {
    int value;
    unopenedAssistantPacks.TryGetValue(key, out value);
    return value;
  }

  /// <summary>
  /// Resets state built from config. LoadItems appends to shopBundlesInfos and showRewardBoxCounts,
  /// which are created here, so calling it without this step first would fail on a null collection
  /// or on a duplicate key.
  /// </summary>
  public override void ClearLoadedItems()
  {
    foreach (KeyValuePair<Box, PossibleRewards> shopReward in shopRewards)
    {
      shopReward.Value.ClearLoadedItems();
    }
    shopBundlesInfos = new Dictionary<ShopBundleType, ShopBundleInfo>();
    ShopConfig = null;
    showRewardBoxCounts = new List<int>();
  }

  public override bool LoadItems(Dictionary<string, object> dict)
  {
    foreach (KeyValuePair<Box, PossibleRewards> shopReward in shopRewards)
    {
      shopReward.Value.LoadItems(dict);
    }
    // Missing keys fall back to an empty currency, 0 packs, 0 legendary boxes and image -1. Keys
    // follow the pattern "shopBundle_" plus the type name plus a suffix, for example
    // "shopBundle_Heist_legBox".
    foreach (ShopBundleType value3 in Enum.GetValues(typeof(ShopBundleType)))
    {
      if (value3 == ShopBundleType.None)
      {
        continue;
      }
      string text = "shopBundle_" + value3 + "_";
      QuestReward currencies = QuestReward.Parse((string)GetValue(dict, text + "currency", string.Empty, false), null);
      int milPacks = Convert.ToInt32(GetValue(dict, text + "packs", "0", false));
      int legBoxes = Convert.ToInt32(GetValue(dict, text + "legBox", "0", false));
      int image = Convert.ToInt32(GetValue(dict, text + "image", "-1", false));
      ShopBundleInfo value = new ShopBundleInfo(currencies, milPacks, legBoxes, image);
      shopBundlesInfos.Add(value3, value);
    }
    ShopUtils.CoinPacksForIAP coinPacksInfo = ShopUtils.CoinPacksInfo;
    // One amount per coin pack. Index 0 reads "shop_coinsAmount1" and falls back to 1.
    coinPacksAmounts = new int[coinPacksInfo.ElementCount];
    for (int i = 0; i < coinPacksInfo.ElementCount; i++)
    {
      int num = Convert.ToInt32(GetValue(dict, "shop_coinsAmount" + (i + 1), 1, true));
      coinPacksAmounts[i] = num;
    }
    for (Box box = Box.Shop_Box1; box < Box.Count; box++)
    {
      int num2 = Convert.ToInt32(GetValue(dict, "shop_boxCount_" + box.ToString().ToLowerInvariant(), 1, true));
      showRewardBoxCounts.Add(num2);
    }
    // Built last, because the three pack wrappers that follow read their lists from ShopConfig.
    ShopConfig = new ShopConfig(dict);
    CoinPacksForCurrency = new ShopUtils.CoinPacksForCurrency(ShopConfig.CoinPacks);
    BoxPacksForCurrency = new ShopUtils.BoxPacksForCurrency(ShopConfig.BoxPacks);
    LegendaryBoxesForIAP = new ShopUtils.LegendaryBoxesForIAP(ShopConfig.LegendaryBoxesIaps);
    return true;
  }

  /// <summary>
  /// All items go to the server saver. Pack counts become lowercase box name, space, count, joined
  /// by ";". For example, a single LegBox count of 2 saves as "legbox 2".
  /// </summary>
  void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
  {
    string value = string.Join(";", unopenedAssistantPacks.Select((KeyValuePair<Box, int> p) => p.Key.ToString().ToLowerInvariant() + " " + p.Value).ToArray());
    saverServer.SaveItem("Shop.UnopenedAssistantPacks", value);
    saverServer.SaveItem("Shop.IsTutorialCompleted", IsTutorialCompleted);
    // Bundle lists are saved as type names joined by ";", for example "Starter;Swat". This matches
    // what ParseBundleList reads back.
    string value2 = string.Join(";", boughtShopBundles.Select((ShopBundleType p) => p.ToString()).ToArray());
    saverServer.SaveItem("Shop.boughtShopBundles", value2);
    string value3 = string.Join(";", visitedShopBundles.Select((ShopBundleType p) => p.ToString()).ToArray());
    saverServer.SaveItem("Shop.visitedShopBundles", value3);
    saverServer.SaveItem("Shop.notificationShopBundlesActive", notificationShopBundlesActive);
    saverServer.SaveItem("Shop.isViewedByShopButton", isViewedByShopButton);
    saverServer.SaveItem("Shop.LastPurchaseDateTime", LastPurchaseDateTime);
  }

  /// <summary>
  /// Gives OnLoad fresh, empty collections to add to. OnLoad uses Add and Contains on them, so this
  /// step must run first.
  /// </summary>
  void ISaveable.CleanupBeforeOnLoad()
  {
    unopenedAssistantPacks = new SortedDictionary<Box, int>();
    boughtShopBundles = new List<ShopBundleType>();
    visitedShopBundles = new List<ShopBundleType>();
  }

  void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
  {
    string item = loaderServer.LoadItem("Shop.UnopenedAssistantPacks", string.Empty);
    string[] array = item.Split(new string[1]
    {
      ";"
    }, StringSplitOptions.RemoveEmptyEntries);
    foreach (string text in array)
    {
      string[] array2 = text.Split(new string[1]
      {
        " "
      }, StringSplitOptions.RemoveEmptyEntries);
      // Skips entries that do not have exactly two parts. A box name that fails to parse, or a
      // repeated box, throws, because neither Enum.Parse nor Add here is guarded.
      if (array2.Length == 2)
      {
        Box key = (Box)Enum.Parse(typeof(Box), array2[0], true);
        unopenedAssistantPacks.Add(key, Convert.ToInt32(array2[1]));
      }
    }
    IsTutorialCompleted = loaderServer.LoadItem("Shop.IsTutorialCompleted", false);
    string data = loaderServer.LoadItem("Shop.boughtShopBundles", string.Empty);
    ParseBundleList(data, boughtShopBundles);
    string data2 = loaderServer.LoadItem("Shop.visitedShopBundles", string.Empty);
    ParseBundleList(data2, visitedShopBundles);
    // Makes sure every bought bundle is also in the visited list.
    foreach (ShopBundleType item2 in boughtShopBundles)
    {
      if (!visitedShopBundles.Contains(item2))
      {
        visitedShopBundles.Add(item2);
      }
    }
    // OnSave does not write this key. A true value adds Starter to the bought list. Because this
    // runs after the visited merge, a Starter added here is not put into the visited list.
    bool item3 = loaderServer.LoadItem("Shop.StarterPackWasBought", false);
    if (item3 && !boughtShopBundles.Contains(ShopBundleType.Starter))
    {
      boughtShopBundles.Add(ShopBundleType.Starter);
    }
    notificationShopBundlesActive = loaderServer.LoadItem("Shop.notificationShopBundlesActive", false);
    isViewedByShopButton = loaderServer.LoadItem("Shop.isViewedByShopButton", false);
    // DateTime.MinValue stands for no purchase recorded.
    LastPurchaseDateTime = loaderServer.LoadItem("Shop.LastPurchaseDateTime", DateTime.MinValue);
  }

  /// <summary>
  /// Parsing is case-sensitive. Unknown names are logged and skipped, while "None" or a repeated
  /// name throws. For example, "Swat;Bogus;Heist" adds Swat and Heist with a warning for Bogus, and
  /// "Swat;Swat" throws.
  /// </summary>
  private void ParseBundleList(string data, List<ShopBundleType> listToAdd)
  {
    string[] array = data.Split(new string[1]
    {
      ";"
    }, StringSplitOptions.RemoveEmptyEntries);
    foreach (string text in array)
    {
      ShopBundleType shopBundleType = ShopBundleType.None;
      try
      {
        shopBundleType = (ShopBundleType)Enum.Parse(typeof(ShopBundleType), text);
      }
      catch (ArgumentException)
      {
        Debug.LogWarning("Failed to parse shop bundle type in Shop.ISaveable.OnLoad(): " + text);
        continue;
      }
      if (shopBundleType == ShopBundleType.None)
      {
        throw new Exception("Detected ShopBundleType = None in Shop.ISaveable.OnLoad(): " + text);
      }
      if (listToAdd.Contains(shopBundleType))
      {
        throw new Exception("Trying to add bought shop bundle more than once in Shop.ISaveable.OnLoad(): " + text);
      }
      listToAdd.Add(shopBundleType);
    }
  }

  /// <summary>
  /// Records the bundle as visited, without duplicating it, and turns the bundle notification on.
  /// </summary>
  public void ActivateBundle(ShopBundleType bundle)
  {
    if (!visitedShopBundles.Contains(bundle))
    {
      visitedShopBundles.Add(bundle);
    }
    UpdateNotificationShopBundle(true);
  }

  public void ActivateValuePack()
  {
    UpdateNotificationShopBundle(true);
  }

  public void ShopContentViewed()
  {
    UpdateNotificationShopBundle(false);
  }

  public void MarkAsViewedByShopButton()
  {
    isViewedByShopButton = true;
  }

  /// <summary>
  /// Raises NotificationUpdated only when the flag actually flips. Two calls to ActivateValuePack
  /// in a row raise it once.
  /// </summary>
  private void UpdateNotificationShopBundle(bool isActive)
  {
    if (isActive != notificationShopBundlesActive)
    {
      notificationShopBundlesActive = isActive;
      this.NotificationUpdated();
    }
  }

  /// <summary>
  /// Looks up the reward for the product, grants it, logs it, stamps the purchase time from the
  /// loader's NTP-based date, and raises BoxPackBoughtForIAP with the pack info.
  /// </summary>
  public void BuyShoxBox1PackForIAP(ProductId id)
  {
    ShopUtils.SupplyPacksForIAP supplyPacksInfo = ShopUtils.SupplyPacksInfo;
    QuestReward rewardByProductID = supplyPacksInfo.GetRewardByProductID(id);
    rewardByProductID.Give(IsAssistantPackShopPanelActive, true);
    Analytics.Instance.LogRewardReceived("BuyShoxBox1PackForIAP_" + id, rewardByProductID);
    LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
    this.BoxPackBoughtForIAP(supplyPacksInfo, id);
  }

  /// <summary>
  /// Same sequence as the supply-pack purchase, but it uses the LegendaryBoxesForIAP wrapper built
  /// by LoadItems.
  /// </summary>
  public void BuyLegendaryBoxesForIAP(ProductId id)
  {
    ShopUtils.LegendaryBoxesForIAP legendaryBoxesForIAP = LegendaryBoxesForIAP;
    QuestReward rewardByProductID = legendaryBoxesForIAP.GetRewardByProductID(id);
    rewardByProductID.Give(IsAssistantPackShopPanelActive, true);
    Analytics.Instance.LogRewardReceived("BuyLegendaryBoxesForIAP_" + id, rewardByProductID);
    LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
    this.BoxPackBoughtForIAP(legendaryBoxesForIAP, id);
  }

  /// <summary>
  /// Same sequence again, but it ends by raising CoinPacksBoughtForIAP with the product id only.
  /// </summary>
  public void BuyCoinPackForIAP(ProductId id)
  {
    ShopUtils.CoinPacksForIAP coinPacksInfo = ShopUtils.CoinPacksInfo;
    QuestReward rewardByProductID = coinPacksInfo.GetRewardByProductID(id);
    rewardByProductID.Give(IsAssistantPackShopPanelActive, true);
    Analytics.Instance.LogRewardReceived("BuyCoinPackForIAP_" + id, rewardByProductID);
    LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
    this.CoinPacksBoughtForIAP(id);
  }

  /// <summary>
  /// Grants a value pack's configured contents. It does not record the pack in boughtShopBundles,
  /// so the pack can be bought again. Afterwards it removes the current value-pack discount, if
  /// there is one, and raises ShopBundleBought.
  /// </summary>
  public void BuyValuePackForIAP(ShopBundleType valuePack, ProductId id)
  {
    // The && chain stops at the first false test, so GetMenu runs only on the map scene and only
    // when MenuManager exists.
    bool flag = Game.Instance.SceneController is MapController && MenuManager.Instance != null && MenuManager.Instance.GetMenu<AssistantPackShopMenu>().gameObject.activeInHierarchy;
    ShopBundleInfo shopBundleInfo = shopBundlesInfos[valuePack];
    shopBundleInfo.Currencies.Give(flag);
    // Totals what was granted, for the analytics log only. Each part is given separately above and
    // below.
    QuestReward questReward = new QuestReward();
    questReward += shopBundleInfo.Currencies;
    int milPacks = shopBundleInfo.MilPacks;
    if (milPacks > 0)
    {
      QuestReward questReward3 = new QuestReward
      {
        Packs = new SortedDictionary<Box, int>
        {
          {
            Box.Shop_Box1,
            milPacks
          }
        }
      };
      questReward3.Give(flag, true);
      questReward += questReward3;
    }
    int legBoxes = shopBundleInfo.LegBoxes;
    if (legBoxes > 0)
    {
      QuestReward questReward4 = new QuestReward
      {
        Packs = new SortedDictionary<Box, int>
        {
          {
            Box.LegBox,
            legBoxes
          }
        }
      };
      questReward4.Give(flag, true);
      questReward += questReward4;
    }
    Analytics.Instance.LogRewardReceived("BuyValuePackForIAP_" + id, questReward);
    LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
    DiscountValuePackService discountValuePackService = DiscountsManager.Instance.Services[ServiceTypes.ValuePack] as DiscountValuePackService;
    if (discountValuePackService.Current != null)
    {
      discountValuePackService.RemoveCurrentValuePack(DiscountsManager.Instance.Now);
    }
    this.ShopBundleBought(valuePack);
  }

  /// <summary>
  /// Records the bundle before granting it, and ignores a repeat purchase apart from a log line.
  /// The flag also counts OfferMenu as an active menu. This method grants currencies and packs but
  /// does not unlock the bundle's units or paints itself.
  /// </summary>
  public void BuyShopBundle(ShopBundleType shopBundle, ProductId productId, string shopProductId)
  {
    Log("Buy shop bundle: " + shopBundle);
    if (boughtShopBundles.Contains(shopBundle))
    {
      Log("WARNING bundle was bought more than 1 times: " + shopBundle);
      return;
    }
    bool flag = false;
    if (Game.Instance.SceneController is MapController && MenuManager.Instance != null)
    {
      flag = (MenuManager.Instance.GetMenu<AssistantPackShopMenu>().gameObject.activeInHierarchy || MenuManager.Instance.GetMenu<OfferMenu>().gameObject.activeInHierarchy);
    }
    boughtShopBundles.Add(shopBundle);
    ShopBundleInfo shopBundleInfo = shopBundlesInfos[shopBundle];
    shopBundleInfo.Currencies.Give(flag);
    QuestReward questReward = new QuestReward();
    questReward += shopBundleInfo.Currencies;
    int milPacks = shopBundleInfo.MilPacks;
    if (milPacks > 0)
    {
      QuestReward questReward3 = new QuestReward
      {
        Packs = new SortedDictionary<Box, int>
        {
          {
            Box.Shop_Box1,
            milPacks
          }
        }
      };
      questReward3.Give(flag, true);
      questReward += questReward3;
    }
    int legBoxes = shopBundleInfo.LegBoxes;
    if (legBoxes > 0)
    {
      QuestReward questReward4 = new QuestReward
      {
        Packs = new SortedDictionary<Box, int>
        {
          {
            Box.LegBox,
            legBoxes
          }
        }
      };
      questReward4.Give(flag, true);
      questReward += questReward4;
    }
    PaintManager.Paint[] paints = ShopBundleRewards[shopBundle].Paints;
    // Paint-change events are suspended only when a paint is still locked and a shop menu is open.
    // Nothing in this method resumes them.
    if (paints.Any((PaintManager.Paint p) => !PaintManager.Instance.IsPaintUnlocked(p)) && flag)
    {
      PaintManager.Instance.SuspendEventPaintsChanged();
    }
    // Reads whether this bundle is the current discount before ShopBundleBought handlers run.
    // Discount processing then follows those handlers.
    Discount.ISavingDiscount current = DiscountsManager.Instance.Services[ServiceTypes.ShopBundle].Current;
    bool flag2 = false;
    DiscountElementShopBundle discountElementShopBundle;
    if (current != null && (discountElementShopBundle = (current.Element as DiscountElementShopBundle)) != null && discountElementShopBundle.Bundle == shopBundle)
    {
      flag2 = true;
    }
    Analytics.Instance.LogBoughtShopBundle(shopBundle, productId, shopProductId);
    // Logged only when something was granted. For example, a Swat bundle configured with no
    // currency and no packs produces only the purchase log.
    if (!questReward.IsEmpty)
    {
      Analytics.Instance.LogRewardReceived("Shop.BuyShopBundle." + shopBundle, questReward);
    }
    LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
    this.ShopBundleBought(shopBundle);
    if (flag2)
    {
      DiscountsManager.Instance.ProcessDiscounts(ProcessReasons.ShopBundleBought);
    }
  }

  /// <summary>
  /// Holds back only the events raised by AddUnopenedPack. NotificationUpdated from
  /// UpdateNotificationShopBundle is not affected.
  /// </summary>
  public void SuspendEventPacksChanged()
  {
    eventPacksChangedIsSuspended = true;
  }

  /// <summary>
  /// Does nothing unless events are suspended. It raises both events once, and only if a count
  /// changed during suspension.
  /// </summary>
  public void ResumeEventPacksChanged()
  {
    if (eventPacksChangedIsSuspended)
    {
      eventPacksChangedIsSuspended = false;
      if (eventPacksChangedWillRaiseOnResume)
      {
        eventPacksChangedWillRaiseOnResume = false;
        this.AssistantPacksCountChanged();
        this.NotificationUpdated();
      }
    }
  }

  /// <summary>
  /// Index 0 returns the amount read from "shop_coinsAmount1".
  /// </summary>
  public int GetCoinPackAmount(int zeroBasedIndex)
  {
    return coinPacksAmounts[zeroBasedIndex];
  }
}
