/*
 * Debug window that keeps an editable list of QuestReward panels and grants any of them on click.
 * The list lives in local save as serialized rewards, each followed by '#'. Awake rebuilds the
 * panels from that string, or from a built-in default list when nothing is saved. Save writes the
 * list back when a panel asks and when the window is disabled. Opening the window sets the static
 * NoManualOpen flag and switches the map UI to BlackCamera; disabling it restores the Default UI
 * state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuRewards : MonoBehaviour
{
    [SerializeField] private DebugMenuRewardsPanel panelPrefab;
    [SerializeField] private RectTransform content;
    [SerializeField] private Button buttonAdd;
    [SerializeField] private Button buttonClose;
    [SerializeField] private ScrollRect scroll;

    [SerializeField] private Toggle toggleHidding;

    [SerializeField] private RewardPanel rewardPanel;

    private List<DebugMenuRewardsPanel> panels = new List<DebugMenuRewardsPanel>();
    
    /// <summary>
    /// This is static, so the value last written by Awake or by the hiding toggle stays visible to
    /// other code after the window is gone.
    /// </summary>
    public static bool NoManualOpen { get; set; } = false;

    private void Awake()
    {
        NoManualOpen = true;
        
        // Children are destroyed from the last one backwards, so content starts empty before the
        // saved panels are created.
        for (int i = this.content.childCount - 1; i >=0; i--)
        {
            Destroy(this.content.GetChild(i).gameObject);
        }
        panels.Clear();

        var last = Settings.Instance.LocalSave.DebugMenuRewardsList;
        // With no saved list, one reward of each kind is built and serialized in the same
        // '#'-terminated format that Save writes, so the split below handles both paths.
        if (string.IsNullOrEmpty(last))
        {
            var list = new List<QuestReward>();
            var r = new QuestReward();
            r.XP = 25;
            list.Add(r);
            
            r = new QuestReward();
            r.Stamina = 2;
            list.Add(r);
            
            r = new QuestReward();
            r.Currencies[InGameCurrencies.Coins] = 2;
            list.Add(r);
            
            r = new QuestReward();
            r.Currencies[InGameCurrencies.Spins] = 2;
            list.Add(r);
            
            r = new QuestReward();
            r.Packs.Add(Shop.Box.Shop_Box1, 1);
            r.Packs.Add(Shop.Box.LegBox, 1);
            list.Add(r);
            
            r = new QuestReward();
            r.Items.Add(ItemStorage.Instance.GetAbstractItem("item_bread", true), 1);
            list.Add(r);
            
            r = new QuestReward();
            r.Items.Add(ItemStorage.Instance.GetAbstractItem("item_chocolate", true), 1);
            list.Add(r);
            
            r = new QuestReward();
            r.Items.Add(ItemStorage.Instance.GetAbstractItem("item_blood", true), 1);
            list.Add(r);
            
            r = new QuestReward();
            r.Buffs.Add(BuffManager.Type.EnhancedTeam, 1);
            list.Add(r);
            
            r = new QuestReward();
            r.Buffs.Add(BuffManager.Type.ImprovedGenerator, 1);
            list.Add(r);
            
            r = new QuestReward();
            r.Buffs.Add(BuffManager.Type.EnergyDrink, 1);
            list.Add(r);
            
            r = new QuestReward();
            r.CarParts.Add(CarPartId.Window2, 1);
            list.Add(r);
            
            r = new QuestReward();
            r.Paints.Add(PaintManager.Paint.red);
            list.Add(r);
            
            r = new QuestReward();
            r.RandomItems.Add(QuestReward.RandomElement.Parse(new []{"RandomItems 1 CommonItem RareItem"}, QuestReward.RandomElement.Category.Item));
            list.Add(r);
            
            r = new QuestReward();
            r.RandomBuffs = 1;
            list.Add(r);
            
            r = new QuestReward();
            r.RandomPaints = 1;
            list.Add(r);
            
            r = new QuestReward();
            r.Units.Add(CreatureTemplate.CreatureType.h_farmer);
            r.Units.Add(CreatureTemplate.CreatureType.item_turret);
            r.Units.Add(CreatureTemplate.CreatureType.item_molotov);
            r.Units.Add(CreatureTemplate.CreatureType.h_ballisticShielder);
            r.Units.Add(CreatureTemplate.CreatureType.h_cheechmarin);
            list.Add(r);
            
            var builder = new StringBuilder();
            foreach (var reward in list)
            {
                builder.Append(QuestRewardSaveToString.SaveToString(reward));
                builder.Append("#");
            }

            last = builder.ToString();
        }
        
        // RemoveEmptyEntries drops the empty piece after the trailing '#'. For example, A#B# gives
        // only A and B.
        var elements = last.Split(new []{'#'}, StringSplitOptions.RemoveEmptyEntries);
        foreach(var item in elements)
        {
            CreatePanel(QuestReward.Parse(item, null));
        }
        
        this.buttonAdd.onClick.AddListener(OnButtonAddClick);
        this.buttonClose.onClick.AddListener(OnButtonCloseClick);

        toggleHidding.onValueChanged.AddListener((c) =>
        {
            NoManualOpen = c;
        });
        
        // OnDisable undoes this by switching the map back to Default.
        MapController.Instance.ToggleUI(MapController.MapUIStates.BlackCamera);
    }

    private void OnButtonCloseClick()
    {
        // Deactivating first runs OnDisable at once, so the list is saved and the map UI restored
        // before Destroy takes effect.
        this.gameObject.SetActive(false);
        Destroy(this.gameObject);
    }

    void OnButtonAddClick()
    {
        CreatePanel(new QuestReward());
    }

    private void CreatePanel(QuestReward r)
    {
        var instance = Instantiate(panelPrefab, content);
        instance.Init(r);
        panels.Add(instance);
        instance.RequireRemove += OnPanelRequireRemove;
        instance.RequireSave += OnPanelRequireSave;
        instance.PanelClick += OnRewardToPanelClick;
        
        // Tweens the scroll to the bottom over half a second, so the panel just added at the end
        // of the list comes into view.
        scroll.DOVerticalNormalizedPos(0, 0.5f);
    }

    private void OnPanelRequireSave()
    {
        Save();
    }

    private void OnRewardToPanelClick(DebugMenuRewardsPanel panel)
    {
        // Works on a clone, so granting and animating leave the panel's stored reward unchanged.
        var r = panel.Reward.Clone();
        rewardPanel.Set(r, false, false);
        r.Give(true, true, DropManager.RandomSeed.Common);
        rewardPanel.AnimateFlyingReward(r, null, false);
    }

    private void OnPanelRequireRemove(DebugMenuRewardsPanel panel)
    {
        // Removing the panel from the list leaves its reward out of the next Save. Nothing is
        // saved here, so the removal is stored by a later save request or by OnDisable.
        panels.Remove(panel);
        Destroy(panel.gameObject);
    }

    private void OnDisable()
    {
        Save();

        // Guards against MapController.Instance being null; in that case the UI state is left
        // alone.
        if (MapController.Instance != null)
        {
            MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
        }
    }

    private void Save()
    {
        var builder = new StringBuilder();
        // Serializes the panels in list order, each followed by '#', which is the format that
        // Awake splits.
        foreach (var panel in panels)
        {
            var reward = panel.Reward;
            builder.Append(QuestRewardSaveToString.SaveToString(reward));
            builder.Append("#");
        }

        Settings.Instance.LocalSave.DebugMenuRewardsList = builder.ToString();
    }
}
