/*
 * Turns a QuestReward into display descriptions for reward UI: icon, glow light, optional
 * animator, titles and layout flags. GetRewards creates a fresh private handler and passes it to
 * the reward; the handler's methods each append Data entries built from this asset's serialized
 * sprites, the game's shared lights storage and localized strings. The hideResolved flag makes
 * most entries use a generic loot icon and leave their category and titles unset.
 * GetSingleRewardData wraps GetRewards for callers that can show only one entry, and throws
 * otherwise.
 */
using Billing;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "RewardResources.asset", menuName = "Scriptables/RewardResources")]
public class RewardResources : ScriptableObject
{
    /// <summary>
    /// Kinds of display entry. The Random* values mark rewards whose concrete content is not shown,
    /// and these entries always get a loot icon.
    /// </summary>
    public enum Resource
    {
        None,
        XP,
        Stamina,
        Currencies,
        Items,
        CarParts,
        Packs,
        Buffs,
        Paint,

        RandomItems,
        RandomBuffs,
        RandomCarParts,
        RandomPaints,

        Units
    }

    /// <summary>
    /// One displayable reward entry. Consumers check the null and flag fields to decide which
    /// widgets to fill or activate.
    /// </summary>
    public class Data
    {
        public Data()
        {
            ResourceType = Resource.None;
            AnimationStateName = null;
            Category = null;
            BottomTitle = null;
            // Default icon scale doubles the icon in X and Y. Buff animations with hideResolved
            // off use (3,3,1), and units use Vector3.one.
            IconScale = new Vector3(2,2,1);
        }

        public Resource ResourceType { get; set; }
        public Sprite Icon { get; set; }
        public Sprite Light { get; set; }

        public RuntimeAnimatorController Animator { get; set; }
        public string AnimationStateName { get; set; }

        public string Category { get; set; }
        public string BottomTitle { get; set; }
        public bool RequireRewardPanel { get; set; }
        public bool RequirePartBG { get; set; }
        public Vector3 IconScale { get; set; }

        /// <summary>
        /// When set, this is called with the characteristics panel list so car parts and items can
        /// fill their stat panels; other resource types leave it null.
        /// </summary>
        public Action<SmallCharacteristicsPanelsList> CharacteristicsInit { get; set; }
    }

    /// <summary>
    /// Receives reward callbacks and collects one Data per call into Storage, or several for random
    /// items. Init must run before any Handle method, since it creates Storage and sets the
    /// resources used for every sprite lookup.
    /// </summary>
    private class QRResourcesHandler : IQuestRewardHandler
    {
        public List<Data> Storage { get; private set; }

        private RewardResources resources;
        private bool hideResolved;

        public QRResourcesHandler()
        {
        }

        /// <summary>
        /// Storage is created here, not in the constructor, so calling Handle methods before Init
        /// fails on a null list.
        /// </summary>
        public void Init(RewardResources resources, bool hideResolved)
        {
            Storage = new List<Data>();
            this.resources = resources;
            this.hideResolved = hideResolved;
        }

        public void HandleBuff(BuffManager.Type buff, int count)
        {
            var data = new Data();
            data.ResourceType = Resource.Buffs;
            // The light is picked by buff type, so it is set even when the resolved buff is
            // hidden.
            data.Light = resources.Lights.Get(buff);

            if (hideResolved)
            {
                data.Icon = resources.LootIconBuffs;
            }
            else
            {
                data.Animator = resources.BuffsAnimator;
                // The buff type's name is used as the animator state to play, so state names in
                // BuffsAnimator must match the enum names.
                data.AnimationStateName = buff.ToString();
                data.IconScale = new Vector3(3, 3, 1);

                data.Category = LocalizationManager.Instance.Get("rewardCategory.buff");
                data.BottomTitle = LocalizationManager.Instance.Get("buff." + buff.ToString());
            }

            Storage.Add(data);
        }

        public void HandlePacks(Shop.Box pack, int count)
        {
            var data = new Data();
            data.ResourceType = Resource.Packs;
            // Only Shop.Box.common gets CaseIcon. Every other box value falls through to the
            // legendary icon.
            data.Icon = pack == Shop.Box.common? resources.CaseIcon : resources.LegendaryCaseIcon; 
            data.Light = resources.Lights.Get(LightsStorage.Color.Yellow);
            data.RequireRewardPanel = true;
            data.Category = LocalizationManager.Instance.Get("rewardCategory.shopbox");
            Storage.Add(data);
        }

        public void HandleRandomBuffs(int count)
        {
            var data = new Data();
            data.ResourceType = Resource.RandomBuffs;
            data.Icon = resources.LootIconBuffs;
            data.Light = resources.Lights.Get(LightsStorage.Color.White);
            Storage.Add(data);
        }

        public void HandleRewardCarPart(CarPartId part, int count)
        {
            var data = new Data();
            data.ResourceType = Resource.CarParts;

            if (hideResolved)
            {
                data.Icon = resources.LootIconItems;
            }
            else
            {
                data.Icon = resources.CarPartsIcons.GetSprite(part.ToString());
                data.RequirePartBG = true;
                data.CharacteristicsInit = (panelsList) => SmallCharacteristicPanel.InitUnitParamPanels(part, panelsList.Panels);
                data.Category = LocalizationManager.Instance.Get("carpart." + part.ToString());
            }

            data.Light = resources.Lights.Get(LightsStorage.Color.Blue);
            Storage.Add(data);
        }

        public void HandleRewardCurrency(InGameCurrencies currency, int count)
        {
            var data = new Data();
            data.ResourceType = Resource.Currencies;

            bool needIcon = false;

            // With hideResolved on, only Coins gets a loot icon. Other currencies still show their
            // bar sprite, because no generic icon exists for them.
            if (hideResolved)
            {
                if (currency == InGameCurrencies.Coins)
                    data.Icon = resources.LootIconCoins;
                else
                    needIcon = true;
            }
            else
            {
                needIcon = true;
                data.RequireRewardPanel = true;
            }

            if (needIcon)
            {
                // The sprite is looked up with the format "bar_{0}" and the lower-cased currency
                // name as its argument, so Coins gives the argument "coins".
                data.Icon = resources.BarIcons.GetSprite("bar_{0}", new object[] { currency.ToString().ToLowerInvariant() });
            }
            data.Light = resources.Lights.Get(currency);

            // The category is set whether or not hideResolved is on, unlike most other handlers.
            data.Category = LocalizationManager.Instance.Get(string.Format("gui.menu.{0}", currency));

            Storage.Add(data);
        }

        public void HandleRewardItem(CollectableItem item, int count)
        {
            var data = new Data();
            data.ResourceType = Resource.Items;
            data.Light = resources.Lights.Get(item);

            if (hideResolved)
            {
                data.Icon = resources.LootIconItems;
            }
            else
            {
                data.Icon = resources.ItemIcons.GetSprite(item.Id);
                data.CharacteristicsInit = (panelsList) => SmallCharacteristicPanel.InitUnitParamPanels(item, panelsList.Panels);
                data.Category = LocalizationManager.Instance.Get("item." + item.Id);
            }

            Storage.Add(data);
        }



        public void HandleRewardStamina(int stamina)
        {
            var data = new Data();
            data.ResourceType = Resource.Stamina;

            if (hideResolved)
            {
                data.Icon = resources.LootIconFuel;
            }
            else
            {
                data.Icon = resources.BarIcons.GetSprite("bar_fuel");
                data.RequireRewardPanel = true;
                data.Category = LocalizationManager.Instance.Get("gui.menu.fuel");
            }

            data.Light = resources.Lights.Get(LightsStorage.Color.Red);

            Storage.Add(data);
        }



        public void HandleRewardXP(int xp)
        {
            var data = new Data();
            data.ResourceType = Resource.XP;
            // XP ignores hideResolved and always shows the award sprite together with the reward
            // panel.
            data.Icon = resources.AwardIcons.GetSprite("award_exp");
            data.Light = resources.Lights.Get(LightsStorage.Color.Blue);
            data.RequireRewardPanel = true;

            Storage.Add(data);
        }



        public void HandlePaint(PaintManager.Paint paint)
        {
            var data = new Data();
            data.ResourceType = Resource.Paint;
            data.Light = resources.Lights.Get(paint);

            if (hideResolved)
            {
                data.Icon = resources.LootIconItems;
            }
            else
            {
                data.RequirePartBG = true;
                // The sprite name comes from PaintManager.SpriteName, so it must match an entry in
                // PaintIcons.
                data.Icon = resources.PaintIcons.GetSprite(PaintManager.SpriteName(paint));
                data.BottomTitle = LocalizationManager.Instance.Get("item.item_paint");
            }

            Storage.Add(data);
        }

        public void HandleRandomPaints(int count)
        {
            var data = new Data();
            data.ResourceType = Resource.RandomPaints;
            data.Icon = resources.LootIconItems;
            data.Light = resources.Lights.Get(LightsStorage.Color.Blue);
            Storage.Add(data);
        }

        /// <summary>
        /// Adds one entry per unit of e.Count: a count of 3 gives three identical entries, and 0
        /// gives none. Any category other than CarPart or Item throws, and entries added for
        /// earlier iterations stay in Storage.
        /// </summary>
        public void HandleRandomItem(QuestReward.RandomElement e)
        {
            for (int i = 0; i < e.Count; i++)
            {
                var data = new Data();


                switch (e.ItemCategory)
                {
                    case QuestReward.RandomElement.Category.CarPart:
                        data.ResourceType = Resource.RandomCarParts;
                        data.Light = resources.Lights.Get(LightsStorage.Color.Blue);
                        break;

                    case QuestReward.RandomElement.Category.Item:
                        data.ResourceType = Resource.RandomItems;
                        data.Light = resources.Lights.Get(LightsStorage.Color.White);
                        break;

                    default:
                        throw new Exception("QRResourcesHandler invalid RandomItem category: " + e.ItemCategory);
                }


                data.Icon = resources.LootIconItems;
                Storage.Add(data);
            }
        }

        public void HandleUnits(CreatureTemplate.CreatureType unit)
        {
            var data = new Data();
            data.ResourceType = Resource.Units;
            // Unit sprites keep their natural scale instead of the doubled default.
            data.IconScale = Vector3.one;
            data.Icon = resources.GetUnitSprite(unit);
            data.Light = resources.Lights.Get(LightsStorage.Color.White);
            Storage.Add(data);
        }
    }

    /// <summary>
    /// Throws unless the reward produced exactly one entry. For example, a random item element with
    /// Count 2 yields two RandomItems entries, and the message ends with "RandomItems RandomItems".
    /// </summary>
    public Data GetSingleRewardData(QuestReward reward, bool hideResolved)
    {
        var listFromReward = GetRewards(reward, hideResolved);

        if (listFromReward.Count != 1)
        {
            var names = listFromReward.Select(d => d.ResourceType.ToString()).ToArray();
            var all = string.Join(" ", names);
            throw new Exception("RewardResources. Expected single reward but: " + all);
        }

        return listFromReward[0];
    }

    /// <summary>
    /// A new handler per call means each returned list is fresh and holds only the entries appended
    /// while reward.Handle ran, in the order the handler methods were called.
    /// </summary>
    public List<Data> GetRewards(QuestReward reward, bool hideResolved)
    {
        var handler = new QRResourcesHandler();
        handler.Init(this, hideResolved);
        reward.Handle(handler);
        return handler.Storage;
    }


    /// <summary>
    /// Creature types that UnitsManager classes as human items use HumanItemsIcons; all others use
    /// HumanUnitsIcons. In both cases the enum name is the sprite key.
    /// </summary>
    public Sprite GetUnitSprite(CreatureTemplate.CreatureType creatureType)
    {
        if (UnitsManager.IsHumanItem(creatureType))
        {
            return HumanItemsIcons.GetSprite(creatureType.ToString());
        }
        else
        {
            return HumanUnitsIcons.GetSprite(creatureType.ToString());
        }
    }

    [SerializeField]
    private SpriteHolder awardIcons;
    public SpriteHolder AwardIcons { get { return awardIcons; } }

    [SerializeField]
    private SpriteHolder barIcons;
    public SpriteHolder BarIcons { get { return barIcons; } }

    [SerializeField]
    private SpriteHolder itemIcons;
    public SpriteHolder ItemIcons { get { return itemIcons; } }

    [SerializeField]
    private SpriteHolder carPartsIcons;
    public SpriteHolder CarPartsIcons { get { return carPartsIcons; } }

    [SerializeField]
    private SpriteHolder buffsIcons;
    public SpriteHolder BuffsIcons { get { return buffsIcons; } }

    [SerializeField]
    private SpriteHolder paintIcons;
    public SpriteHolder PaintIcons { get { return paintIcons; } }

    [SerializeField]
    private SpriteHolder humanUnitsIcons;
    public SpriteHolder HumanUnitsIcons { get { return humanUnitsIcons; } }

    [SerializeField]
    private SpriteHolder humanItemsIcons;
    public SpriteHolder HumanItemsIcons { get { return humanItemsIcons; } }


    [SerializeField]
    private Sprite caseIcon;
    public Sprite CaseIcon { get { return caseIcon; } }

    [SerializeField]
    private Sprite legendaryCaseIcon;
    public Sprite LegendaryCaseIcon { get { return legendaryCaseIcon; } }

    [SerializeField]
    private Sprite lootIconItems;
    public Sprite LootIconItems { get { return lootIconItems; } }
    [SerializeField]
    private Sprite lootIconBuffs;
    public Sprite LootIconBuffs { get { return lootIconBuffs; } }

    [SerializeField]
    private Sprite lootIconFuel;
    public Sprite LootIconFuel { get { return lootIconFuel; } }

    [SerializeField]
    private Sprite lootIconCoins;
    public Sprite LootIconCoins { get { return lootIconCoins; } }

    /// <summary>
    /// This is not serialized in the asset. It reads Game.Instance on every access, so Game must
    /// exist before any handler runs.
    /// </summary>
    public LightsStorage Lights {get{ return Game.Instance.LightsStorage; } }

    [SerializeField]
    private RuntimeAnimatorController buffsAnimator;
    public RuntimeAnimatorController BuffsAnimator { get { return buffsAnimator; } }

    private static Func<Data, string> itn;
}
