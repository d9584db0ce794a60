/*
 * Shows a side menu that lists the player's inventory items and car parts as sell panels and pays
 * coins into the stash for each unit sold. Init measures where the corner arrow should point,
 * sizes the scroll area for the expected panel count right away, and fills the list from the pool
 * one frame later. Each sell click goes through the seller's buy limit, then updates storage,
 * coins, seller trades and a batched analytics tally. The tally is reported when the menu hides.
 * Panels go back to the pool whenever the object is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SellMenu : CommonMenu
{
	[SerializeField]
	private RawImage fadeImage;

	[SerializeField]
	private VerticalLayoutGroup mainContent;

	[SerializeField]
	private PutItemPanelPool itemPanelsPool;

	[SerializeField]
	private VerticalLayoutGroup itemPanelsParent;

	[SerializeField]
	private ScrollRect scroller;

	[SerializeField]
	private PutItemPanelNoItems prefabPutItemPanelNoItems;

	[SerializeField]
	private SpriteHolder partsHolder;

	[SerializeField]
	private SpriteHolder itemsHolder;

	[SerializeField]
	private PrefabInstance moneyLeftInstance;

	[SerializeField]
	private TextV2 moneyLeftDescr;

	[SerializeField]
	private Image imageCorner;

	private PutItemPanelNoItems panelWithoutItems;

	private Tweener posTweenY;

	private List<PutItemPanel> panels = new List<PutItemPanel>();

	private RewardPanel moneyLeft;

	private float localYToPointCornerAt;

	private Tweener tweenerPreferredHeight;

	private Tweener tweenerMenuTop;

	/// <summary>
	/// Totals the units and coins sold while the menu is open, so Hide can send them as a single
	/// analytics event.
	/// </summary>
	private AnalyticsCache analyticsCacheSoldItems = new AnalyticsCache();

	public override RawImage FadeImage
	{
		get
		{
			return fadeImage;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		FullscreenCloseButtonClicked.AddListener(delegate
		{
			RaiseMenuClosed();
		});
		// Destroy is deferred until the end of the frame, so the children stay in place while the
		// loop walks them by index. This clears any placeholders left in the scene.
		scroller.gameObject.AddComponent<ScrollRectWatchDog>();
		for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
		}
		moneyLeftDescr.text = LocalizationManager.Instance.Get("gui.menu.seller.moneyLeftDescr");
	}

	public override void Show()
	{
		base.Show();
		MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar);
	}

	public override void Hide()
	{
		// Sends the tally only if something was sold, then resets it for the next opening. The
		// menu deactivates and reports that hiding finished at once, with no hide animation.
		if (analyticsCacheSoldItems.ItemsCount > 0)
		{
			Analytics.Instance.LogSoldToSeller(analyticsCacheSoldItems.ItemsCount, analyticsCacheSoldItems.TotalCost);
			analyticsCacheSoldItems.Clear();
		}
		base.Hide();
		base.gameObject.SetActive(false);
		RaiseHideFinished();
	}

	public void Init(IEnumerable<InventoryItem> items, IDictionary<CarPartId, int> parts, Vector3 worldPosToPointCornerAt)
	{
		scroller.normalizedPosition = new Vector2(0f, 1f);
		// The target's height in the menu's local space. UpdateScrollView places the corner image
		// and the menu top around this value.
		localYToPointCornerAt = ((RectTransform)base.transform).InverseTransformPoint(worldPosToPointCornerAt).y;
		// Count() enumerates the items. The scroll view is sized for this count now, although the
		// panels are only created a frame later by the coroutine.
		int num = items.Count() + parts.Count;
		panels.Clear();
		if (num == 0)
		{
			SetItemPanelWithoutItemsEnabled(true);
		}
		else
		{
			SetItemPanelWithoutItemsEnabled(false);
			StartCoroutine(CoDelayedInitItemsAndParts(items, parts));
		}
		UpdateScrollView(num);
	}

	/// <summary>
	/// Fits the list between the HUD limits. Example with HUD height 320 and spacing 2: top limit
	/// 138, full height 294, viewport cap 266. Three panels give content 136, which is under the
	/// cap, so scrolling is off and the menu is 164 tall; with the corner at 50, the top is
	/// 50+82=132. Seven panels give content 320, which is over the cap, so scrolling turns on with
	/// a viewport of 266 and a menu of 294; 50+147=197 is clamped to 138.
	/// </summary>
	private void UpdateScrollView(int panelsCount, bool animate = false, int removedPanelSiblingIndex = 0)
	{
		float hUDHeight = ScreenUtils.GetHUDHeight();
		float num = hUDHeight / 2f - 22f;
		float num2 = (0f - hUDHeight) / 2f + 4f;
		float num3 = num - num2;
		float num4 = num3 - 1f - 26f - 1f;
		float spacing = ((HorizontalOrVerticalLayoutGroup)scroller.content.GetComponent<VerticalLayoutGroup>()).spacing;
		float num5 = (float)panelsCount * 44f + (float)(panelsCount - 1) * spacing;
		float num6 = 27f + num5 + 1f;
		float num7 = num - 14f;
		// The corner image is kept at least 14 units below the top limit.
		float num8 = localYToPointCornerAt;
		if (localYToPointCornerAt > num7)
		{
			num8 = num7;
		}
		HorizontalLayoutGroup component = scroller.viewport.GetComponent<HorizontalLayoutGroup>();
		LayoutElement component2 = scroller.viewport.GetComponent<LayoutElement>();
		float num9;
		float num10;
		// When the content does not fit, the ScrollRect takes over and the viewport's horizontal
		// layout is turned off. Otherwise the viewport shrinks to the content and scrolling is
		// disabled.
		if (num5 > num4)
		{
			scroller.enabled = true;
			component.enabled = false;
			num10 = num4;
			num9 = num3;
		}
		else
		{
			scroller.enabled = false;
			component.enabled = true;
			num10 = num5;
			num9 = num6;
		}
		component2.preferredWidth = 204f;
		imageCorner.rectTransform.SetAnchoredPosY(num8);
		float num11 = num8 + num9 / 2f;
		float num12;
		if (num11 > num)
		{
			num12 = num;
		}
		else
		{
			num12 = num11;
		}
		RectTransform rectTransform = (RectTransform)mainContent.transform;
		if (animate && num10 != component2.preferredHeight)
		{
			// Any running height tween is killed first so that two removals in quick succession
			// don't tween against each other.
			TweenUtils.KillAndNull(ref tweenerPreferredHeight);
			tweenerPreferredHeight = component2.DOPreferredSize(new Vector2(component2.preferredWidth, num10), 0.3f).OnKill(delegate
			{
				tweenerPreferredHeight = null;
			});
		}
		else
		{
			component2.preferredHeight = num10;
		}
		// Puts a 44-unit empty spacer where the removed panel was and shrinks it to zero over 0.3
		// s, so the rows below slide up instead of jumping. DOTween auto-kills the sequence when
		// it completes, and OnKill then destroys the spacer.
		if (animate)
		{
			GameObject fakePanelObject = new GameObject("fakePanel", typeof(RectTransform), typeof(LayoutElement));
			fakePanelObject.transform.SetParent(itemPanelsParent.transform, false);
			fakePanelObject.transform.SetSiblingIndex(removedPanelSiblingIndex);
			LayoutElement fakePanelLE = fakePanelObject.GetComponent<LayoutElement>();
			fakePanelLE.preferredHeight = 44f;
			DOTween.Sequence().Append(fakePanelLE.DOPreferredSize(new Vector2(0f, 0f), 0.3f)).OnKill(delegate
			{
				if (fakePanelObject != null)
				{
					UnityEngine.Object.Destroy(fakePanelObject);
				}
			});
		}
		if (animate && num12 != rectTransform.anchoredPosition.y)
		{
			TweenUtils.KillAndNull(ref tweenerMenuTop);
			tweenerMenuTop = rectTransform.DOAnchorPosY(num12, 0.3f).OnKill(delegate
			{
				tweenerMenuTop = null;
			});
		}
		else
		{
			rectTransform.SetAnchoredPosY(num12);
		}
	}

	private IEnumerator CoDelayedInitItemsAndParts(IEnumerable<InventoryItem> items, IDictionary<CarPartId, int> parts)
	{
		// Waits one frame before creating the panels.
		yield return null;
		foreach (InventoryItem item in items)
		{
			PutItemPanel.CollectableItemsWrapper collectableWrapper = new PutItemPanel.CollectableItemsWrapper(item.Item, item.Count, itemsHolder);
			CreateItemPanel(collectableWrapper);
		}
		foreach (KeyValuePair<CarPartId, int> part in parts)
		{
			PutItemPanel.CollectableItemsWrapper collectableWrapper2 = new PutItemPanel.CollectableItemsWrapper(part.Key, part.Value, partsHolder);
			CreateItemPanel(collectableWrapper2);
		}
		// Orders the panels by PutItemPanel's own comparison, then matches their sibling order to
		// the list.
		panels.Sort();
		UpdatePanelsOrder();
	}

	private void OnEnable()
	{
		UpdateMoneyLeft();
		SellerManager.Instance.TradesChanged += UpdateMoneyLeft;
	}

	private void OnDisable()
	{
		SellerManager.Instance.TradesChanged -= UpdateMoneyLeft;
		if (!(itemPanelsPool == null))
		{
			// updateList is false because the whole list is cleared right after. The loop is
			// skipped when Unity reports the pool object as destroyed.
			for (int num = panels.Count - 1; num >= 0; num--)
			{
				RemovePanel(panels[num], false);
			}
			panels.Clear();
		}
	}

	private void RemovePanel(PutItemPanel panel, bool updateList)
	{
		panel.SellButtonClicked -= OnSellButtonClicked;
		if (panel != null)
		{
			itemPanelsPool.ReturnObject(panel);
		}
		// When asked to update the list, a panel that is not in it causes an exception.
		if (updateList && !panels.Remove(panel))
		{
			throw new InvalidOperationException();
		}
	}

	public override void ShowFade()
	{
		fadeImage.gameObject.SetActive(true);
	}

	public override void HideFade()
	{
		fadeImage.gameObject.SetActive(false);
	}

	private void CreateItemPanel(PutItemPanel.CollectableItemsWrapper wrapper)
	{
		PutItemPanel putItemPanel = itemPanelsPool.Get();
		RectTransform rectTransform = (RectTransform)putItemPanel.transform;
		rectTransform.SetParent(itemPanelsParent.transform, false);
		putItemPanel.InitAsSellItemPanel(wrapper);
		putItemPanel.SellButtonClicked += OnSellButtonClicked;
		panels.Add(putItemPanel);
	}

	/// <summary>
	/// Creates the empty-list panel on first use. When it is enabled it moves to the top of the
	/// list, accepts every item and hides the seller button.
	/// </summary>
	private void SetItemPanelWithoutItemsEnabled(bool isEnabled)
	{
		if (panelWithoutItems == null)
		{
			panelWithoutItems = UnityEngine.Object.Instantiate(prefabPutItemPanelNoItems);
			panelWithoutItems.transform.SetParent(itemPanelsParent.transform, false);
		}
		panelWithoutItems.gameObject.SetActive(isEnabled);
		if (isEnabled)
		{
			panelWithoutItems.transform.SetAsFirstSibling();
			Predicate<CollectableItem> isItemFromBattleNeeded = (CollectableItem i) => true;
			PutItemMenuOptions options = new PutItemMenuOptions
			{
				IsItemFromBattleNeeded = isItemFromBattleNeeded,
				DenySellerButton = true
			};
			panelWithoutItems.Init(this, options);
		}
	}

	private void UpdatePanelsOrder()
	{
		int num = 0;
		foreach (PutItemPanel panel in panels)
		{
			// Assigns indices 0..n-1 in list order, which places the panels ahead of any other
			// children.
			panel.transform.SetSiblingIndex(num++);
		}
	}

	private void OnSellButtonClicked(PutItemPanel panel)
	{
		int num = 0;
		num = panel.ItemObject.Price;
		// A sale over the seller's buy limit only shows a warning; storage, coins and the panel
		// stay unchanged.
		if (SellerManager.Instance.IsBuyLimitReachedForPrice(num))
		{
			string message = LocalizationManager.Instance.Get("menu.trader.tradeLimitReachedSell");
			WarningMessageManager.Instance.ShowMessage(message);
			return;
		}
		panel.ItemObject.RemoveFromStorage();
		MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Coins, num);
		// The flying coins start at the first Image under the sell button's first child.
		Image targetImage = panel.SellButton.transform.GetChild(0).GetComponentInChildren<Image>();
		MenuManager.Instance.FlyingMoney.AnimateCoins(targetImage, num);
		SellerManager.Instance.AddSellerPurchase(panel.ItemObject.NameKey, num);
		analyticsCacheSoldItems.AddItem(num);
		// Stacks lose one unit and keep their panel. The last unit removes the panel, and its
		// sibling index is read before removal so the animated spacer takes its place.
		if (panel.ItemObject.Count > 1)
		{
			panel.ItemObject.Count--;
		}
		else
		{
			int siblingIndex = panel.transform.GetSiblingIndex();
			RemovePanel(panel, true);
			if (panels.Count == 0)
			{
				SetItemPanelWithoutItemsEnabled(true);
			}
			UpdateScrollView(panels.Count, true, siblingIndex);
		}
		// Re-initialises every remaining panel from its own item so that each one shows the state
		// after this sale.
		foreach (PutItemPanel panel2 in panels)
		{
			panel2.InitAsSellItemPanel(panel2.ItemObject);
		}
		// The menu closes itself once the seller reports that nothing more can be sold.
		if (!SellerManager.Instance.PlayerCanSellSomething)
		{
			RaiseMenuClosed();
		}
	}

	/// <summary>
	/// Shows the seller's remaining money as a coins-only reward. It runs on enable and on every
	/// TradesChanged event until the object is disabled.
	/// </summary>
	private void UpdateMoneyLeft()
	{
		if (moneyLeft == null)
		{
			moneyLeft = moneyLeftInstance.GetInstance<RewardPanel>();
		}
		QuestReward questReward = new QuestReward();
		questReward.Currencies[InGameCurrencies.Coins] = SellerManager.Instance.MoneyLeft;
		moneyLeft.Set(questReward, false);
	}

	private class AnalyticsCache
	{
		public int ItemsCount { get; private set; }

		public int TotalCost { get; private set; }

		public void AddItem(int cost)
		{
			ItemsCount++;
			TotalCost += cost;
		}

		public void Clear()
		{
			ItemsCount = 0;
			TotalCost = 0;
		}
	}
}
