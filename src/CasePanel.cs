/*
 * Shows one box type in the shop: a title with its colour, the box sprite, a reward preview and an
 * open button that reflects the number of unopened packs. The subscription to pack-count changes
 * is guarded by isSubbed and happens only once a box type is set and the component is enabled.
 * Because of that guard, Init and OnEnable can both call Sub without doubling the handler. The
 * info toggle spawns one localized balloon, and ToggleInfoClicked reports the panel so its owner
 * can close other balloons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CasePanel : MonoBehaviour
{
    [SerializeField] private GreenButton buttonOpen;
    [SerializeField] private TextV2 textButtonOpen;
    [SerializeField] private Image imageCase;
    [SerializeField] private Image imageNotifHasPacks;
    [SerializeField] private TextV2 textPacksCount;
    [SerializeField] private TextV2 textTitle;
    [SerializeField] private TextV2 textContains;
    [SerializeField] private PrefabInstance rewardPanelInstance;
    [SerializeField] private SpriteHolder spriteHolderShopBoxesBig;

    /// <summary>
    /// Count marks a panel that has not been initialized; Sub does nothing while boxType holds it.
    /// </summary>
    private Shop.Box boxType = Shop.Box.Count;
    private RewardPanel rewardPanel;
    private bool isSubbed;
    private BalloonMessage balloonMessage;

    public Image ImageBox {
        get { return imageCase; }
    }

    public System.Action ButtonOpenClicked { get; set; }
    public System.Action<CasePanel>  ToggleInfoClicked { get; set; }

    public Shop.Box BoxType {
        get { return boxType; }
    }

    private void Awake()
    {
        buttonOpen.onClick.AddListener(() => ButtonOpenClicked());
        textButtonOpen.text = LocalizationManager.Instance.Get("gui.btn.open");
        textContains.text = LocalizationManager.Instance.Get("contains");
    }

    public void Init(Shop.Box boxType)
    {
        // Unsubscribes before boxType changes so a second Init drops the old subscription; Sub
        // then re-subscribes and refreshes the button for the new type.
        Unsub();

        this.boxType = boxType;
        Sub();

        textTitle.text = LocalizationManager.Instance.Get("shopbox." + boxType.ToString().ToLowerInvariant());
        // LegBox titles are drawn yellow (255, 242, 0); every other box title is white.
        textTitle.color = boxType == Shop.Box.LegBox ? new Color32(255, 242, 0, 255) : new Color32(255, 255, 255, 255);

        // The reward panel is fetched and filled on the first Init only. Later Init calls keep its
        // contents and its single ToggleInfoClicked handler.
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
            InitRewardPanel(boxType, rewardPanel, true);
            rewardPanel.ToggleInfoClicked += OnToggleInfoClicked;
        }

        imageCase.sprite = spriteHolderShopBoxesBig.GetSprite("box_" + boxType);
        imageCase.SetNativeSize();
    }

    private void OnEnable()
    {
        Sub();
    }

    private void OnDisable()
    {
        Unsub();
        CloseAllBalloons();
    }

    private void OnAssistantPacksCountChanged()
    {
        UpdateOpenButton();
    }

    private void Sub()
    {
        if (boxType == Shop.Box.Count || !enabled)
            return;

        if (!isSubbed)
        {
            isSubbed = true;

            Shop.Instance.AssistantPacksCountChanged += OnAssistantPacksCountChanged;
            // Called at once so the button shows the current count right after subscribing, not
            // only after the next change.
            OnAssistantPacksCountChanged();
        }
    }

    private void Unsub()
    {
        if (isSubbed)
        {
            Shop.Instance.AssistantPacksCountChanged -= OnAssistantPacksCountChanged;
            isSubbed = false;
        }
    }

    private void UpdateOpenButton()
    {
        int count = Shop.Instance.GetUnopenedAssistantPacksCount(boxType);
        // With a count of 0 the MaterialGroupReplacer is enabled, the badge is hidden and the glow
        // is off. With 3 the replacer is off, the badge shows "3" and the button glows.
        bool isEnabled = count > 0;

        buttonOpen.GetComponent<MaterialGroupReplacer>().enabled = !isEnabled;
        imageNotifHasPacks.gameObject.SetActive(isEnabled);
        textPacksCount.text = count.ToString();

        buttonOpen.RequireGlow = isEnabled;
    }

    private void OnToggleInfoClicked(Toggle toggle)
    {
        // A balloon is spawned only when none is open and the toggle turned on; turning the toggle
        // off while a balloon is open closes it.
        if (balloonMessage == null && toggle.isOn)
        {
            string msg =LocalizationManager.Instance.Get("shop.boxInfo." + boxType);
            balloonMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(msg, rewardPanel.ToggleInfo.transform, Corners.CornerType.Bottom, true);

            // When the balloon closes on its own, the toggle is switched back off so the toggle
            // and the balloon stay in step.
            balloonMessage.Closed += () =>
            {
                if (rewardPanel != null && rewardPanel.ToggleInfo != null)
                {
                    rewardPanel.ToggleInfo.isOn = false;
                }
            };

            balloonMessage.GetOrAddComponent<LayoutElement>().ignoreLayout = true;
            // Excluded from layout and moved to the grandparent while keeping its world position,
            // so this panel's layout does not place it.
            balloonMessage.transform.SetParent(transform.parent.parent, true);
        }
        else if (balloonMessage != null && !toggle.isOn)
        {
            CloseAllBalloons();
        }

        if (toggle.isOn)
        {
            // Raised only when the toggle turns on, so the owner can close balloons on other
            // panels.
            ToggleInfoClicked(this);
        }
    }

    public void CloseAllBalloons()
    {
        if (balloonMessage != null)
        {
            balloonMessage.Close();
            // Cleared so the next toggle-on spawns a fresh balloon.
            balloonMessage = null;
        }
    }
    
    private void InitRewardPanel(Shop.Box boxType, RewardPanel panel, bool showInfoButton)
    {
        var boxRewards = Shop.Instance.GetBoxRewards(boxType);
        var boxChestCount = Shop.Instance.GetChestCountInBoxPack(boxType);

        var shownReward = new QuestReward();
        foreach (var guaranteedBoxReward in boxRewards.Data.Where(d => d.Guaranteed))
        {
            shownReward += guaranteedBoxReward.Reward;
            // Each guaranteed entry uses up one chest of the pack count. For example, 5 chests
            // with 2 guaranteed entries leave 3 random common items, while a leftover of 0 or less
            // adds no random element.
            boxChestCount--;
        }

        var randomRewards = new QuestReward();
        if (boxChestCount > 0)
        {
            new QuestReward.RandomElement
            {
                Count = boxChestCount,
                ItemCategory = QuestReward.RandomElement.Category.Item,
                AvailableTypes = new HashSet<ItemType>
                {
                    ItemType.CommonItem
                }
            }.AddTo(randomRewards.RandomItems);
        }
        shownReward += randomRewards;

        panel.Set(shownReward, true);
    }
}
