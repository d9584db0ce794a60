/*
 * Runs a shop window whose vertical scroll list is built once in Awake. The list holds a trader
 * block, an open-cases block, a box-pack section and a gold-pack section. A value-pack holder is
 * spawned in OnEnable and placed right after the trader. Init stores the open state and an
 * optional attempted spend, and Show reads both to pick the section to scroll to. Buying a random
 * value pack collapses its holder with a tween and then respawns it. The scroll helpers turn a
 * section's position into a clamped content offset and hold the window locked while animating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

/// <summary>
/// The window ignores the back key, so it closes only through the fullscreen close button, which
/// raises the menu-closed event.
/// </summary>
public class AssistantPackShopMenu : WindowMenu
{
    /// <summary>
    /// Show has a case for each member and throws on any other value; no member has the value 1.
    /// </summary>
    public enum OpenState
    {
        Seller = 0,
        Items = 2,
        Coins = 3,
        Bottom = 4,
        ShopButton = 5,
        ValuePack = 6
    }
    
    public TraderContent TraderContent { get; private set; }
    
    [SerializeField]
    private TextV2 caption;
    [SerializeField]
    private QuestRewardCard panelPrefab;
    [SerializeField]
    private List<Sprite> imagesBoxes;
    [SerializeField]
    private List<Sprite> goldImages;
    [SerializeField]
    private List<Sprite> valuePackImages;
    [SerializeField]
    private List<AssistantPackShopContent.ShopContent_relation> contentList;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private RectTransform wideMask;
    
    [SerializeField]
    private VerticalLayoutGroup scrollGroup;


    [SerializeField]
    private float contentHideBeforeStart;
    [SerializeField]
    private float contentHideTimeHide;
    [SerializeField]
    private Ease contentHideEase;
    [SerializeField]
    private ShopMenuSection prefabShopMenuSection;
    [SerializeField]
    private RectTransform prefabContentHolder;
    [SerializeField]
    private TraderContent prefabTraderContent;
    [SerializeField]
    private OpenCasesSection prefabOpenCasesSection;
    [SerializeField]
    private RawImage craftRewardFade;

    /// <summary>
    /// Set when an open-box menu is presented and cleared on each Show, so Hide synchronizes only
    /// if a box was opened during this showing.
    /// </summary>
    private bool needSyncOnHide = false;
    /// <summary>
    /// Recomputed by UpdateRequireValuePack; SpawnValuePack compares the old and new values to
    /// decide whether to rebuild the value pack.
    /// </summary>
    private AssistantPackShopContent.ContentType requireValuePack = AssistantPackShopContent.ContentType.none;
    private AssistantPackShopContent spawnedValuePack;
    private OpenState openState = OpenState.Seller;
    private ShopMenuSection shopMenuCasesSection;
    private ShopMenuSection shopMenuGoldSection;
    private OpenCasesSection openCasesSection;
    private RectTransform valuePackContentHolder;
    private CanvasGroup valuePackContentCanvas;
    /// <summary>
    /// Non-null only when the menu was opened for a purchase the player could not afford; Show uses
    /// it in the Coins state to highlight a pack.
    /// </summary>
    private QuestReward attemptedSpendAmount;
    /// <summary>
    /// Index i matches pack index i in currencyPacks, so FindCurrencyPackIndex results index
    /// straight into it.
    /// </summary>
    private List<QuestRewardCard> currencyPanels = new List<QuestRewardCard>();
    private Billing.ShopUtils.ShopPacks currencyPacks;

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        
        // Instantiation order sets sibling order in the scroll group: trader, open cases, box
        // packs, gold packs. The value-pack holder is inserted later at the trader's index plus
        // one.
        TraderContent = Instantiate<TraderContent>(this.prefabTraderContent, this.scrollGroup.transform, false);
        this.TraderContent.gameObject.SetActive(true);
        this.openCasesSection = Instantiate<OpenCasesSection>(prefabOpenCasesSection, this.scrollGroup.transform, false);
        this.openCasesSection.ButtonOpenClicked = new Action<Shop.Box>(this.TryOpenBox);
        
        this.shopMenuCasesSection = Instantiate<ShopMenuSection>(prefabShopMenuSection, this.scrollGroup.transform, false);
        this.shopMenuCasesSection.Init(ShopMenuSection.SectionType.Boxes);
        SpawnShopPackPanels(Shop.Instance.LegendaryBoxesForIAP, this.shopMenuCasesSection.GroupPanels, imagesBoxes);
        
        this.shopMenuGoldSection = Instantiate<ShopMenuSection>(prefabShopMenuSection, this.scrollGroup.transform, false);
        this.shopMenuGoldSection.Init(ShopMenuSection.SectionType.Gold);
        // When premium currency is invisible, the gold section shows the billing coin pack info
        // instead of the shop's currency coin packs.
        if (MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem))
        {
            this.currencyPacks = Billing.ShopUtils.CoinPacksInfo;
        }
        else
        {
            this.currencyPacks = Shop.Instance.CoinPacksForCurrency;
        }
        this.currencyPanels = SpawnShopPackPanels(this.currencyPacks, this.shopMenuGoldSection.GroupPanels, goldImages);
    }

    /// <summary>
    /// Show reads the state stored here, so Init should run before Show; SaveState calls it with
    /// Seller and no sell menu when the window is restored.
    /// </summary>
    public void Init(OpenState openState, bool showSellMenu, QuestReward attemptedSpendAmount = null)
    {
        this.openState = openState;
        this.attemptedSpendAmount = attemptedSpendAmount;
        this.TraderContent.Init(this, craftRewardFade, showSellMenu);
    }

    /// <summary>
    /// Clears the holder, then adds one card per pack. Cards are created from the last index down,
    /// so with 3 packs the children read 2,1,0. Reversing the list gives [0,1,2], which lines list
    /// index up with pack index.
    /// </summary>
    private List<QuestRewardCard> SpawnShopPackPanels(Billing.ShopUtils.ShopPacks packs, LayoutGroup holder, List<Sprite> sprites)
    {
        for (int i = 0; i < holder.transform.childCount; i++)
        {
            Destroy(holder.transform.GetChild(i).gameObject);
        }
        List<QuestRewardCard> cardsList = new List<QuestRewardCard>();

        for (int i = packs.ElementCount - 1; i >= 0; i--)
        {
            var panel = Instantiate(panelPrefab);
            panel.transform.SetParent(holder.transform, false);
            var refresher = panel.gameObject.AddComponent<ShopCardRefresher>();
            // When the sprite list is shorter than the pack list, GetPackImage logs a warning and
            // the card gets a null image.
            refresher.Init(panel, GetPackImage(sprites, i), packs, i);
            panel.Init(refresher);

            cardsList.Add(panel);
        }

        cardsList.Reverse();
        return cardsList;
    }

    public override void OnBackKeyPressed()
    {
        // close window only by close button       
    }

    /// <summary>
    /// Only the RandomValuePack category of the active value pack needs content; any other category
    /// means none.
    /// </summary>
    private void UpdateRequireValuePack()
    {
        var category = Shop.GetShopBundleCategory(Shop.Instance.ActiveValuePack);
        if (category == Shop.ShopBundleCategory.RandomValuePack)
        {
            requireValuePack = AssistantPackShopContent.ContentType.valuePack;
        }
        else
        {
            requireValuePack = AssistantPackShopContent.ContentType.none;
        }
    }

    /// <summary>
    /// Keeps the current value pack if the required type has not changed. Otherwise it destroys the
    /// old one and builds a new holder and content. When nothing is required, it returns with the
    /// old holder left as it was.
    /// </summary>
    private void SpawnValuePack()
    {
        var prevContentTypesValue = requireValuePack;
        UpdateRequireValuePack();
        if (spawnedValuePack != null)
        {
            if (prevContentTypesValue != requireValuePack)
            {
                Destroy(spawnedValuePack.gameObject);
                spawnedValuePack = null;
            }
            else
            {
                return;
            }
        }

        if (requireValuePack == AssistantPackShopContent.ContentType.none)
        {
            return;
        }

        // A required type with no entry in the serialized content list logs a warning and spawns
        // nothing.
        var requireValuePackRelation = contentList.FirstOrDefault(c => c.ContentType == requireValuePack);
        if (requireValuePackRelation == null)
        {
            Debug.LogWarning("Deleted defined content but, content list not contains this key. Current content: " + requireValuePack);
            return;
        }
        
        Discount.ISavingDiscount discount = DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Current;
        // Analytics logs the offer as watched only the first time, because the flag is then set on
        // the current discount.
        if (!discount.IsWatched)
        {
            Analytics.Instance.LogWatchOffer(Shop.Instance.ActiveValuePack);
            discount.IsWatched = true;
        }
        
        if (valuePackContentHolder != null)
        {
            // Destroy is deferred to the end of the frame, so the old holder is deactivated first
            // to drop it from the layout at once.
            valuePackContentHolder.gameObject.SetActive(false);
            Destroy(valuePackContentHolder.gameObject);
        }
        valuePackContentHolder = Instantiate<RectTransform>(prefabContentHolder, scrollGroup.transform, false);
        valuePackContentHolder.SetSiblingIndex(TraderContent.transform.GetSiblingIndex() + 1);
        // CoHideContent fades this canvas group and resets its alpha when the holder collapses.
        valuePackContentCanvas = valuePackContentHolder.GetComponent<CanvasGroup>();
        valuePackContentHolder.gameObject.SetActive(true);
        
        spawnedValuePack = Instantiate<AssistantPackShopContent>(requireValuePackRelation.Content);
        spawnedValuePack.transform.SetParent(valuePackContentHolder.transform, false);
        spawnedValuePack.Init(requireValuePack);
    }

    private Sprite GetPackImage(List<Sprite> sprites, int index)
    {
        if (sprites.Count > index)
        {
            return sprites[index];
        }

        Debug.LogWarning($"Not found image for pack with index {index}", this);
        return null;
    }

    /// <summary>
    /// Resets the sync flag, marks shop content as viewed, then scrolls to the section chosen by
    /// openState.
    /// </summary>
    public override void Show()
    {
        base.Show();

        this.needSyncOnHide = false;
        this.TraderContent.OnShow();

        Shop.Instance.ShopContentViewed();
        switch (this.openState)
        {
            case OpenState.Seller:
            {
                // Show trader on top
                StartCoroutine(CoSetScrollToTransform(TraderContent.transform, null, true));
            }
                break;

            case OpenState.ValuePack:
            {
                StartCoroutine(CoSetScrollToTransform(this.valuePackContentHolder, null, false));
                break;
            }

            case OpenState.Items:
            {
                // Show trader box on top
                StartCoroutine(CoSetScrollToTransform(this.shopMenuCasesSection.transform, null, false));
            }
                break;
            case OpenState.Coins:
            {
                // The currency pack is highlighted 0.3 seconds after the instant scroll to the
                // gold section, and only when an attempted spend was passed to Init.
                Action afterOpenAction = null;
                if (attemptedSpendAmount != null)
                {
                    afterOpenAction = delegate
                    {
                        this.CallAfter(0.3f, delegate
                        {
                            HighlightCurrencyPack(attemptedSpendAmount);
                        });
                    };
                }
            
                StartCoroutine(CoSetScrollToTransform(this.shopMenuGoldSection.transform, afterOpenAction));
            }
                break;
            case OpenState.Bottom:
            {
                SetScrollToBottom();
            }
                break;
            case OpenState.ShopButton:
            {
                // On the first view through the shop button, the list jumps to the bottom and then
                // animates to position 0 (the top) over 2 seconds after a 0.5 second delay. Target
                // 0 minus half the viewport is below 0, so it clamps to 0.
                if (Shop.Instance.IsViewedByShopButton)
                {
                    // Later views go to the trader only when no packs are unopened and the trader
                    // can act; otherwise they go to the open-cases section.
                    if (!Shop.Instance.HasUnopenedAssistantPacks && TraderContent.IsTraderActiveForAction)
                    {
                        StartCoroutine(CoSetScrollToTransform(this.TraderContent.transform));
                    }
                    else
                    {
                        StartCoroutine(CoSetScrollToTransform(this.openCasesSection.transform));
                    }
                }
                else
                {
                    // Show commerce on bottom
                    SetScrollToBottom();
                    Shop.Instance.MarkAsViewedByShopButton();
                    ScrollToPosition(0, 2, null, 0.5f);
                }
            }
                break;
            default:
                throw new Exception("Unexpected scroll state at shop: " + this.openState);
        }
    }

    /// <summary>
    /// Synchronizes only when TryOpenBox presented the open menu since the last Show.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        TraderContent.OnHide();
        if (this.needSyncOnHide)
        {
            SyncManager.Instance.Synchronize();
        }
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();
        TraderContent.OnShowCompleted();
    }

    private void OnEnable()
    {
        // Rebuilds the value pack if the active pack's category changed while the window was
        // disabled, then shows the holder only when content is required.
        SpawnValuePack();
        
        if (valuePackContentHolder != null)
        {
            this.valuePackContentHolder.gameObject.SetActive(!(this.requireValuePack == AssistantPackShopContent.ContentType.none));
        }
        
        this.caption.text = LocalizationManager.Instance.Get("gui.menu.shop.title");
        // These subscriptions are undone in OnDisable, so events reach the menu only while it is
        // enabled.
        Game.Instance.ApplicationResumed += OnApplicationResumed;
        Shop.Instance.ShopBundleBought += OnShopBundleBought;
        Billing.StoreService.Instance.RequestPrices();
    }

    private void OnDisable()
    {
        if (valuePackContentHolder != null)
        {
            this.valuePackContentHolder.gameObject.SetActive(false);
        }
        Game.Instance.ApplicationResumed -= OnApplicationResumed;
        Shop.Instance.ShopBundleBought -= OnShopBundleBought;
    }

    /// <summary>
    /// Prices are requested again on resume as well as in OnEnable.
    /// </summary>
    private void OnApplicationResumed()
    {
        Billing.StoreService.Instance.RequestPrices();
    }

    /// <summary>
    /// With no unopened boxes of this type, a legendary box scrolls to the box-pack section so one
    /// can be bought; any other type shows a warning. Otherwise the open menu is presented and a
    /// sync on hide is flagged.
    /// </summary>
    private void TryOpenBox(Shop.Box boxType)
    {
        if (Shop.Instance.GetUnopenedAssistantPacksCount(boxType) == 0)
        {
            if (boxType == Shop.Box.LegBox)
            {
                ScrollToTransform(shopMenuCasesSection.transform);
            }
            else
            {
                WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.shop.warning.noBoxes"));
            }

            return;
        }

        MenuManager.Instance.Present<AssistantPackOpenMenu>(
            m => { m.Init(boxType); }, 
            MenuManager.PresentMenuOptions.None);
        this.needSyncOnHide = true;
    }

    /// <summary>
    /// Reacts only to random value pack purchases, and only while a value pack is required.
    /// </summary>
    private void OnShopBundleBought(Shop.ShopBundleType bundle)
    {
        var bundleCategory = Shop.GetShopBundleCategory(bundle);
        if (bundleCategory == Shop.ShopBundleCategory.RandomValuePack)
        {
            if (this.requireValuePack == AssistantPackShopContent.ContentType.none)
            {
                return;
            }

            StartCoroutine(CoHideContent(spawnedValuePack, valuePackContentHolder, valuePackContentCanvas, delegate
            {
                // The reference is cleared so that SpawnValuePack builds a fresh holder instead of
                // returning early when the required type is unchanged.
                this.spawnedValuePack = null;
                this.SpawnValuePack();
            }));
        }
    }

    /// <summary>
    /// Locks the window and freezes the holder at the content's current size. The layout group is
    /// disabled and the mask enabled so the holder can shrink to zero height while clipping its
    /// content. After the wait, the holder is restored, deactivated and destroyed, then the
    /// callback runs and the window unlocks.
    /// </summary>
    private IEnumerator CoHideContent(AssistantPackShopContent content, RectTransform contentHolder, CanvasGroup canvasGroup, Action callback)
    {
        Lock();
        RectTransform currentContent = (RectTransform) content.transform;
        float currentContentWidth = currentContent.rect.width;
        float currentContentHeight = currentContent.rect.height;
        RectTransform currentContentHolder = (RectTransform) this.scrollGroup.transform;
        
        var rectMask2d = contentHolder.GetComponent<RectMask2DManual>();
        rectMask2d.enabled = true;
        var layoutGroup = contentHolder.GetComponent<VerticalLayoutGroup>();
        layoutGroup.enabled = false;
        var layoutElement = contentHolder.GetComponent<LayoutElement>();
        layoutElement.preferredWidth = currentContentWidth;
        layoutElement.preferredHeight = currentContentHeight;

        yield return new WaitForSeconds(contentHideBeforeStart);
        content.PrepareToHide();
        
        // The scroll content moves up by the content's height, floored at 0. For example, a y of
        // 500 with height 300 gives 200, and a y of 100 gives 0.
        float contentBottomPos = Math.Max(0f, currentContentHolder.anchoredPosition.y - currentContentHeight);
        float toAnimationTime = contentHideTimeHide;
        
        Sequence animation = DOTween.Sequence();
        animation.SetEase(contentHideEase);
        animation.Insert(0, layoutElement.DOPreferredSize(new Vector2(layoutElement.preferredWidth, 0), toAnimationTime));
        animation.Insert(0, currentContentHolder.DOAnchorPosY(contentBottomPos, toAnimationTime));
        animation.OnComplete(delegate
        {
            // Hides the collapsed content before deactivation; alpha is set back to 1 afterwards
            // so the canvas group is left at full opacity.
            canvasGroup.alpha = 0f;
        });
        yield return animation.WaitForCompletion();
        rectMask2d.enabled = false;
        layoutGroup.enabled = true;
        // Setting -1 clears the preferred size on the LayoutElement so the layout sizes the holder
        // again.
        layoutElement.preferredWidth = -1;
        layoutElement.preferredHeight = -1;
        contentHolder.gameObject.SetActive(false);
        canvasGroup.alpha = 1f;
        
        Destroy(contentHolder.gameObject);
        
        callback();
        Unlock();
    }

    private void SetScrollToTop()
    {
        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void SetScrollToBottom()
    {
        scrollRect.verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// When the value-pack holder has positive height, the scroll waits one frame before jumping so
    /// the layout includes it. Otherwise it can repeat the jump one frame later. Duration 0 makes
    /// both jumps instant, and the callback runs after them.
    /// </summary>
    private IEnumerator CoSetScrollToTransform(Transform t, Action callback = null, bool retryAfterFrame = false)
    {
        {
            // hot fix for tutor freeze, because menu opens take more time
            bool scrollHasAfter = false;
            if (this.valuePackContentHolder != null && this.valuePackContentHolder.sizeDelta.y > 0)
            {
                scrollHasAfter = true;
                yield return null;
            }
            
            ScrollToTransform(t, 0);
            if (retryAfterFrame && !scrollHasAfter)
            {
                yield return null;
                ScrollToTransform(t, 0);
            }
        }

        if (callback != null)
        {
            callback();
        }
    }

    private void OnCasesScrollButtonClick()
    {
        ScrollToTransform(shopMenuCasesSection.transform);
    }
    
    private void OnGoldScrollButtonClick()
    {
        ScrollToGold();
    }

    /// <summary>
    /// Animates over 0.4 seconds; the currency highlight, if any, runs when the scroll tween
    /// completes.
    /// </summary>
    public void ScrollToGold(QuestReward attemptedSpendAmount = null)
    {
        Action afterOpenAction = null;
        if (attemptedSpendAmount != null)
        {
            afterOpenAction = delegate
            {
                HighlightCurrencyPack(attemptedSpendAmount);
            };
        }
        ScrollToTransform(shopMenuGoldSection.transform, 0.4f, afterOpenAction);
    }

    /// <summary>
    /// World corners 0 and 1 are the bottom-left and top-left corners, so middle is the centre of
    /// the left edge. Converted into content space and negated, it gives a downward offset: a
    /// centre at y -800 targets 800.
    /// </summary>
    void ScrollToTransform(Transform targetTransform, float duration = 0.4f, Action callbackAfterAnimation = null)
    {
        var elementRect = (RectTransform) targetTransform;
        var contentRect = (RectTransform) scrollGroup.transform;
        
        var localCorners = new Vector3[4];
        elementRect.GetWorldCorners(localCorners);
        
        var middle = (localCorners[0] + localCorners[1]) / 2;

        Vector3 middleInContentSpace = contentRect.InverseTransformPoint(middle);
        float scrollTargetY = -middleInContentSpace.y;
        ScrollToPosition(
            scrollTargetY, 
            duration, 
            callbackAfterAnimation);
    }

    /// <summary>
    /// Centres the target by subtracting half the viewport height, then clamps to the range 0 to
    /// content height minus viewport. With viewport 1000 and content 3000, target 800 gives 300,
    /// and target 2900 gives 2400, clamped to 2000. Content shorter than the viewport clamps to 0.
    /// </summary>
    void ScrollToPosition(float targetY, float duration, Action callbackAfterAnimation = null, float delay = 0f)
    {
        var scrollRectTransform = (RectTransform) scrollRect.transform;
        
        float wideMaskHeight = scrollRectTransform.rect.height;
        float newPosY = targetY - wideMaskHeight / 2;
        float min = 0f;
        float max = scrollRect.content.rect.height - wideMaskHeight;
        if (newPosY > max)
        {
            newPosY = max;
        }

        if (newPosY < min)
        {
            newPosY = min;
        }

        // A zero duration sets the position directly, without locking or any tween.
        if (duration == 0)
        {
            scrollRect.content.SetAnchoredPosY(newPosY);
        }
        else
        {
            // The lock is released in OnComplete and the high FPS request is popped in OnKill,
            // which DOTween also calls when a completed tween is auto-killed.
            Lock();
            FpsManager.Instance.PushHighFps("shopMenu_ScrollToPosition");
            var animation = DOTween.Sequence();
            if (delay > 0f)
            {
                animation.AppendInterval(delay);
            }

            animation.Append(
                scrollRect.content.DOAnchorPosY(newPosY, duration).SetEase(Ease.InOutQuart));
            animation.OnComplete(delegate
            {
                Unlock();
                if (callbackAfterAnimation != null)
                {
                    callbackAfterAnimation();
                }
            });
            animation.OnKill(delegate
            {
                FpsManager.Instance.PopFps("shopMenu_ScrollToPosition");
            });
        }
    }

    public Image GetBoxImage(Shop.Box boxType)
    {
        return openCasesSection.GetBoxImage(boxType);
    }

    /// <summary>
    /// Highlights the pack covering the shortfall. Needing 500 while holding 120 gives a diff of
    /// 380, and the first pack whose reward reaches 380 jumps.
    /// </summary>
    private void HighlightCurrencyPack(QuestReward attemptedSpendAmount)
    {
        int haveAmount = MoneyManager.Instance.CurrencyAmount(attemptedSpendAmount.CurrencyType);
        int needAmount = attemptedSpendAmount.CurrencyAmount;
        int diff = needAmount - haveAmount;
        int i = FindCurrencyPackIndex(attemptedSpendAmount.CurrencyType, diff);
        
        bool found = i >= 0;
        if (!found)
        {
            return;
        }
        
        currencyPanels[i].DoJumpAnimation(true);
    }

    /// <summary>
    /// Returns -1 only for an empty pack list. The scan stops before the last index, so if no
    /// earlier pack reaches the amount, the last one is returned. With rewards [100,500,1200], 380
    /// gives index 1 and 5000 gives index 2.
    /// </summary>
    private int FindCurrencyPackIndex(InGameCurrencies currencyType, int needAmount)
    {
        if (currencyPacks.ElementCount <= 0)
        {
            return -1;
        }
        int i = 0;
        for (int iMax = currencyPacks.ElementCount - 1; i < iMax; i++)
        {
            var price = currencyPacks.GetRewardByIndex(i);
            if (price.CurrencyAmount >= needAmount)
            {
                break;
            }
        }

        return i;
    }

    public void ShowSellMenu()
    {
        this.TraderContent.OpenSellMenu();
    }

    /// <summary>
    /// Restoring the window reopens it at the seller with the sell menu closed; stopSavingState is
    /// set to true.
    /// </summary>
    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = (m) =>
        {
            var menu = (AssistantPackShopMenu) m;
            menu.Init(OpenState.Seller, false);
        };
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
