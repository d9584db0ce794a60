/*
 * Drives the upgrade page for one essence of type T inside an UpgradeableMenu. The page has item
 * slots filled from the menu's ReservedItems, a fixed pool of parameter panels, an upgrade button
 * with a coin cost and an info toggle with a balloon. Init stores the menu and id, rebuilds the
 * slots and calls Refresh, which subclasses override to draw. Clicking an empty slot opens a
 * PutItemMenu, and lastClickedSlotIndex carries that slot into the menu's callbacks.
 * AnimateUpgrade locks the menu, flies the items out, runs the panel and slot animations side by
 * side and unlocks when both finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public partial class UpgradeableContent<T> : CommonContent where T : IFormattable, IConvertible, IComparable
{
	public T EssenceId { get { return essenceId; } set { essenceId = value; } }

	public List<UnitParamPanel> ParamPanels { get { return paramPanels; } }

	protected UnityEngine.UI.Image EssenceImage { get { return essenceImage; } set { essenceImage = value; } }

	protected Transform ItemsTarget { get { return itemsTarget; } }

	protected UpgradeableMenu<T> Menu { get { return menu; } }

	protected List<CollectableItemSlot> ItemSlots { get { return itemSlots; } }

	protected TextV2 Caption { get { return caption; } }

	protected TextV2 TextNextLevel { get { return textNextLevel; } }

	protected Button ButtonUpgrade { get { return buttonUpgrade; } }

	protected SectionSelector BottomPartsSelector { get { return sectionSelectorBottomParts; } }

	protected Toggle ButtonInfo { get { return buttonInfo; } }

	/// <summary>
	/// Size of the panel pool built once in CreateParamPanels; pages show fewer by hiding the rest
	/// through HideExcessParamPanels, so no page can show more than six.
	/// </summary>
	private const int ParamPanelsMaxCount = 6;

	[Header("Upgradeable Content")]
	[SerializeField] private CostNameplate upgradeCost;

	[SerializeField] private TextV2 caption;
	[SerializeField] private TextV2 textLevelNumber;
	[SerializeField] private TextV2 textNextLevel;

	[SerializeField] private Toggle buttonInfo;
	[SerializeField] private Button backgroundButton;
	[SerializeField] private Button closeButton;
	[SerializeField] private Button buttonUpgrade;

	[SerializeField] private Transform itemsTarget;
	[SerializeField] private RectMask2D maskItemsGroup;
	[SerializeField] private HorizontalLayoutGroup itemsGroup;
	[SerializeField] private HorizontalLayoutGroup balloonsHoldersGroup;

	[SerializeField] private VerticalLayoutGroup characteristicPanelsGroup;
	[SerializeField] private HorizontalLines statsLines;

	[SerializeField] private SectionSelector sectionSelectorBottomParts;

	[SerializeField] private CollectableItemSlot upgradeItemSlotPrefab;
	[SerializeField] private UnitParamPanel characteristicPanelPrefab;

	[SerializeField] private SpriteHolder spriteHolderItems;

	/// <summary>
	/// Runs parallel to itemSlots: the holder at index i sits in a second horizontal group and is
	/// passed to slot i as its balloon anchor.
	/// </summary>
	private List<Transform> balloonHolders = new List<Transform>();
	private List<CollectableItemSlot> itemSlots = new List<CollectableItemSlot>();
	private List<UnitParamPanel> paramPanels = new List<UnitParamPanel>();

	/// <summary>
	/// Remembers the slot the PutItemMenu was opened for, because its selection, close and
	/// disabled-panel callbacks carry no slot index.
	/// </summary>
	private int lastClickedSlotIndex = 0;

	/// <summary>
	/// Set while an upgrade animation runs, so a second AnimateUpgrade call returns at once instead
	/// of locking the menu twice.
	/// </summary>
	private bool isAnimating = false;

	/// <summary>
	/// Captured in Awake before any offset is applied, so UpdateStatsLines always offsets from the
	/// original height rather than adding up offsets.
	/// </summary>
	private float statsLinesInitialLocalY;

	private T essenceId;
	private Image essenceImage;
	private UpgradeableMenu<T> menu;
	private BalloonMessage balloonInfoMessage;

	protected virtual void Awake()
	{
		buttonInfo.onValueChanged.AddListener(OnButtonInfoValueChanged);
		buttonInfo.gameObject.AddComponent<OnClickSound>();

		backgroundButton.onClick.AddListener(OnBackgroundPressed);
		closeButton.onClick.AddListener(OnClosePressed);
		buttonUpgrade.onClick.AddListener(OnUpgradeButtonClicked);

		// Panels are created once here and reused by every Refresh; the stats-line baseline is
		// also recorded inside.
		CreateParamPanels();
	}


	public virtual void Init(UpgradeableMenu<T> menu, T essenceId)
	{
		this.menu = menu;
		this.essenceId = essenceId;
		// Slots must exist before Refresh fills them, hence this order.
		RecreateSlots();

		Refresh();
	}

	protected virtual void RecreateSlots() { }

	/// <summary>
	/// Rebuilds the view from the current state; subclasses draw their essence.
	/// </summary>
	public virtual void Refresh() { }

	protected virtual bool CanShowUpgradeTutorialBalloon() { return false; }

	protected virtual void OnUpgradeButtonClicked() { }

	#region Upgrade
	/// <summary>
	/// Ends the lock taken in AnimateUpgrade; an override that skips base leaves the menu locked
	/// and isAnimating true.
	/// </summary>
	protected virtual void OnUpgradeAnimationCompleted()
	{
		isAnimating = false;
		Menu.Unlock();
	}
	#endregion //Upgrade

	protected void UpdateLevelText(int level)
	{
		if (textLevelNumber == null)
			return;

		// Level 0 hides the label; any other level, negative included, fills the localized format
		// with the number.
		textLevelNumber.gameObject.SetActive(level != 0);
		if (level != 0)
			textLevelNumber.text = string.Format(LocalizationManager.Instance.Get("gui.menu.levelNumber"), level);
	}

	protected void CreateSlots(int slotCount)
	{
		// Both lists are emptied and the old children destroyed before building, so slot i and
		// holder i always share an index.
		itemSlots.Clear();
		balloonHolders.Clear();

		for (int i = 0; i < itemsGroup.transform.childCount; i++)
			Destroy(itemsGroup.transform.GetChild(i).gameObject);

		for (int i = 0; i < balloonsHoldersGroup.transform.childCount; i++)
			Destroy(balloonsHoldersGroup.transform.GetChild(i).gameObject);

		for (int i = 0; i < slotCount; i++)
		{
			CreateSlot(i);
		}
	}

	/// <summary>
	/// Builds one slot and its balloon holder; the holder copies the slot prefab's preferred size
	/// so both horizontal groups lay out equal widths. Without a LayoutElement on the prefab the
	/// holder stays 0 by 0.
	/// </summary>
	private void CreateSlot(int slotIndex)
	{
		CollectableItemSlot itemSlot = Instantiate(upgradeItemSlotPrefab);

		float width = 0;
		float height = 0;
		LayoutElement layout = itemSlot.GetComponent<LayoutElement>();

		if (layout != null)
		{
			height = layout.preferredHeight;
			width = layout.preferredWidth;
		}
		else
			Debug.LogWarning("Cant set size for balloon holder, because not found layoutElement in prefab", itemSlot);

		RectTransform balloonHolder = Instantiate(CommonUIPrefabs.Instance.Empty, balloonsHoldersGroup.transform, false);
		balloonHolder.gameObject.name = "BalloonHolder_" + slotIndex;
		LayoutElement holderLayout = balloonHolder.gameObject.AddComponent<LayoutElement>();
		holderLayout.preferredWidth = width;
		holderLayout.preferredHeight = height;
		balloonHolder.pivot = new Vector2(0.5f, 1f);
		balloonHolders.Add(balloonHolder);
		balloonHolder.gameObject.SetActive(true);

		itemSlot.transform.SetParent(itemsGroup.transform, false);
		// Both click kinds of every slot route back to this content.
		itemSlot.ClickedEmpty += OnUpgradeSlotEmptyClicked;
		itemSlot.ClickedItem += OnUpgradeSlotWithItemClicked;
		itemSlots.Add(itemSlot);
	}

	/// <summary>
	/// Fills the first slotCount slots from the essence's reserved items and returns how many
	/// reserved entries are non-null. Slots are appended only when the next index equals the
	/// current count, so existing slots are reused. Indices past the reserved list get null.
	/// Example: reserved [A, null] with slotCount 3 puts A in slot 0, leaves slots 1 and 2 empty
	/// and returns 1.
	/// </summary>
	protected int InitSlots(int slotCount)
	{
		List<CollectableItem> items = Menu.ReservedItems.GetItems(essenceId);
		int inSlotCount = items.Count(i => i != null);

		for (int i = 0; i < slotCount; i++)
		{
			if (itemSlots.Count == i)
				CreateSlot(i);

			CollectableItem item = i < items.Count ? items[i] : null;

			itemSlots[i].InitCollectableItemSlot(spriteHolderItems, essenceId, i, balloonHolders[i]);

			// An empty slot hides its shop button when some available inventory item is accepted
			// by CanInsertItemInSlot for that index; a filled slot always passes false.
			bool needToHideShopButton = (item == null) && ItemStorage.Instance.AvailableInventory.Any(it => CanInsertItemInSlot(i, it.Item));
			itemSlots[i].SetItem(item, needToHideShopButton);
		}

		return inSlotCount;
	}

	/// <summary>
	/// The default accepts every item; this check feeds the shop-button choice, the PutItemMenu
	/// list and its battle-item filter.
	/// </summary>
	protected virtual bool CanInsertItemInSlot(int slotIndex, CollectableItem item)
	{
		return true;
	}

	#region ParamPanels
	private void CreateParamPanels()
	{
		statsLinesInitialLocalY = statsLines.transform.localPosition.y;

		// Any panels already in the group are removed before the pool is built.
		for (int i = 0; i < characteristicPanelsGroup.transform.childCount; i++)
			Destroy(characteristicPanelsGroup.transform.GetChild(i).gameObject);

		for (int i = 0; i < ParamPanelsMaxCount; i++)
		{
			UnitParamPanel paramPanel = Instantiate(characteristicPanelPrefab);
			paramPanel.transform.SetParent(characteristicPanelsGroup.transform, false);
			paramPanels.Add(paramPanel);
		}
	}

	protected void HideExcessParamPanels(int paramPanelCount)
	{
		// Example: a count of 4 shows panels 0 to 3 and hides 4 and 5; a count of 0 or less hides
		// all.
		for (int i = 0; i < paramPanels.Count; i++)
			paramPanels[i].gameObject.SetActive(i < paramPanelCount);
	}

	protected void UpdateStatsLines(int paramPanelIndex)
	{
		// Example: index 3 gives (3−1)×15×0.5 = 15, so the origin sits 15 local units above the
		// baseline; index 1 gives 0 and index 0 gives −7.5.
		float paramPanelOffset = (paramPanelIndex - 1) * 15 * 0.5f;
		float localY = statsLinesInitialLocalY + paramPanelOffset;
		// Converted to world space through the parent, since SetOriginY is given a global Y.
		Vector3 globalPos = statsLines.transform.parent.TransformPoint(new Vector3(0, localY, 0));
		statsLines.SetOriginY(globalPos.y);
	}
	#endregion

	protected bool IsEnoughMoney(int upgradeCost)
	{
		// The cost is expressed as a reward holding only coins; the upgrade sound plays only when
		// TrySpendCurrency returns true.
		QuestReward cost = new QuestReward();
		cost.Currencies[InGameCurrencies.Coins] = upgradeCost;
		if (!Billing.ShopUtils.TrySpendCurrency(cost, true, false))
			return false;

		SoundManager.Instance.TryPlayOn<SoundsMap>((m) => m.Upgrade());
		return true;
	}

	protected bool AreItemsInserted()
	{
		// ReservedItems decides readiness; on false the player sees a warning and the caller gets
		// false.
		bool needMoreItems = !menu.ReservedItems.CanLevelUp(essenceId);
		if (needMoreItems)
		{
			WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.upgrade.needItems"));
			return false;
		}

		return true;
	}

	protected void SetUpgradeCost(int cost, bool isGrayscaleActive)
	{
		SetCostForButtonWithGlow(InGameCurrencies.Coins, upgradeCost, buttonUpgrade, cost, isGrayscaleActive);
	}

	protected void SetCostForButtonWithGlow(InGameCurrencies currency, CostNameplate nameplate, Button button, int cost, bool isGrayscaleActive = false)
	{
		// Only a GreenButton gets a cost and grey state; any other button is left unchanged. This
		// is also what reactivates a button that AnimateUpgrade hid.
		GreenButton buttonUpgradeWithGlow = button as GreenButton;
		if (buttonUpgradeWithGlow != null)
		{
			buttonUpgradeWithGlow.gameObject.SetActive(true);
			buttonUpgradeWithGlow.CostNameplate.SetCost(currency, cost);
			buttonUpgradeWithGlow.IsGray = isGrayscaleActive;
		}
	}

	#region Animation
	/// <summary>
	/// Locks the menu until OnUpgradeAnimationCompleted unlocks it. Items fly out one by one 0.15 s
	/// apart; only the last slot's callback starts part two, so with zero slots part two starts at
	/// once.
	/// </summary>
	protected void AnimateUpgrade(bool animateParamPanels, bool animateNextItemSlots, Dictionary<UnitUpgradeManager.UpgradeType, TextV2> nextValueTexts = null)
	{
		if (isAnimating)
			return;

		isAnimating = true;

		menu.Lock();

		buttonUpgrade.gameObject.SetActive(false);

		Sequence sequence = DOTween.Sequence();

		// With the items row inactive or no slots there is nothing to fly, so part two starts
		// synchronously.
		if (itemsGroup.gameObject.activeInHierarchy && itemSlots.Count > 0)
		{
			for (int i = 0; i < itemSlots.Count; i++)
			{
				CollectableItemSlot itemSlot = itemSlots[i];
				Action part1CompleteCallback = null;

				if (i == itemSlots.Count - 1)
					part1CompleteCallback = () => OnSequenceUpgradePart1Completed(OnUpgradeAnimationCompleted, animateParamPanels, animateNextItemSlots, nextValueTexts);

				// The int overload of Random.Range excludes the maximum, so each item lands
				// −20..19 units sideways and −40..39 vertically from itemsTarget.
				Vector3 destPos = itemsTarget.position + new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-40, 40), 0);

				// Example: three slots fire at 0, 0.15 and 0.30 s; every arrival blinks the
				// essence image, and only the third also starts part two.
				sequence.InsertCallback(i * 0.15f, () => itemSlot.AnimateItem(destPos, true, () =>
					{
						BlinkUnitIcon();
						if (part1CompleteCallback != null)
							part1CompleteCallback();
					}));
			}
		}
		else
			OnSequenceUpgradePart1Completed(OnUpgradeAnimationCompleted, animateParamPanels, animateNextItemSlots, nextValueTexts);
	}

	/// <summary>
	/// Needs essenceImage to have been set through the EssenceImage property before any item
	/// arrives.
	/// </summary>
	protected void BlinkUnitIcon()
	{
		essenceImage.GetOrAddComponent<Blinker>().Blink();
	}

	/// <summary>
	/// Runs the panel animations and the slide-in of emptied slots together, and calls onComplete
	/// once both flags are true. The lambdas capture the flags and counter by reference, so
	/// whichever part finishes last sees both set. When neither part animates, the second
	/// synchronous call fires onComplete.
	/// </summary>
	private void OnSequenceUpgradePart1Completed(Action onComplete, bool animateParamPanels, bool animateNextItemSlots, Dictionary<UnitUpgradeManager.UpgradeType, TextV2> nextValueTexts)
	{
		bool paramPanelsAnimCompleted = false;
		bool itemsGroupAnimCompleted = false;

		Action onAnimPartCompleted = () =>
		{
			if (paramPanelsAnimCompleted && itemsGroupAnimCompleted)
				onComplete();
		};

		if (animateParamPanels)
		{
			// Only panels left visible by HideExcessParamPanels animate.
			IEnumerable<UnitParamPanel> panels = paramPanels.Where(p => p.gameObject.activeSelf);

			if (nextValueTexts != null)
			{
				// With next-value texts given, only upgradable unit or battle-item panels whose
				// upgrade type has a text animate.
				panels = panels.Where(p =>
								(p.CurrentPanelType == UnitParamPanel.PanelType.UnitUpgradableParam
								|| p.CurrentPanelType == UnitParamPanel.PanelType.BattleItemUpgradableParam)
							&& nextValueTexts.ContainsKey(p.UnitUpgradeType));
			}

			List<UnitParamPanel> filteredPanels = panels.ToList();

			// Countdown of panel callbacks; if no panel passes the filter, this flag is set at once.
			int completeWaitCount = filteredPanels.Count;
			paramPanelsAnimCompleted = completeWaitCount == 0;

			for (int i = 0; i < filteredPanels.Count; i++)
			{
				UnitParamPanel panel = filteredPanels[i];
				TextV2 nextValueText = null;

				if (nextValueTexts != null)
					nextValueTexts.TryGetValue(panel.UnitUpgradeType, out nextValueText);

				panel.AnimateUpgrade(() =>
				{
					// Example: with three panels the counter goes 3, 2, 1, 0, and only the third
					// callback marks this part done.
					if (--completeWaitCount == 0)
					{
						paramPanelsAnimCompleted = true;
						onAnimPartCompleted();
					}
				}, nextValueText);
			}
		}
		else
		{
			paramPanelsAnimCompleted = true;
			onAnimPartCompleted();
		}

		if (animateNextItemSlots)
		{
			AnimateItemsGroupFromLeft(() =>
			{
				itemsGroupAnimCompleted = true;
				onAnimPartCompleted();
			});
		}
		else
		{
			itemsGroupAnimCompleted = true;
			onAnimPartCompleted();
		}
	}

	private void AnimateItemsGroupFromLeft(Action onComplete)
	{
		// The layout group and fitter are off during the slide so they don't overwrite the manual
		// position; the mask clips the row while it is off its resting place.
		itemsGroup.enabled = false;
		itemsGroup.GetComponent<ContentSizeFitter>().enabled = false;
		maskItemsGroup.enabled = true;

		// Slots are shown empty before sliding in, using the same shop-button rule as InitSlots
		// for empty slots.
		for (int i = 0; i < itemSlots.Count; i++)
		{
			bool needToHideShopButton = ItemStorage.Instance.AvailableInventory.Any(item => CanInsertItemInSlot(i, item.Item));
			itemSlots[i].SetItem(null, needToHideShopButton);
		}

		// Runs after emptying, so the balloon check sees the cleared Item values.
		CheckUpgradeTutorialBalloon();

		Vector3 itemsGroupPos = itemsGroup.transform.localPosition;
		// Start X is the resting X minus half the parent's width and half the row's width.
		// Example: resting 0, parent 600 wide, row 300 wide gives 0 − (300 + 150) = −450, and the
		// row then tweens back to 0 over 0.3 s.
		float delta = itemsGroupPos.x - (((RectTransform)itemsGroup.transform.parent).rect.width / 2.0f + ((RectTransform)itemsGroup.transform).rect.width / 2.0f);

		Vector3 pos = itemsGroupPos;
		pos.x = delta;

		itemsGroup.transform.localPosition = pos;

		itemsGroup.transform.DOLocalMoveX(itemsGroupPos.x, 0.3f).OnComplete(() =>
		{
			// Layout is restored only after the tween ends, then the caller is told.
			itemsGroup.enabled = true;
			itemsGroup.GetComponent<ContentSizeFitter>().enabled = true;
			maskItemsGroup.enabled = false;

			onComplete();
		});
	}
	#endregion //Animation

	/// <summary>
	/// Shows the tutorial balloon on the first slot without an item. It hides every balloon when
	/// the subclass disallows it or the reserved count already fills every slot. Reserved data
	/// decides whether a free slot should exist and slot.Item decides which one; a mismatch only
	/// logs a warning.
	/// </summary>
	protected void CheckUpgradeTutorialBalloon()
	{
		bool hasUpgradeableStar = CanShowUpgradeTutorialBalloon();

		if (!hasUpgradeableStar)
			SetTutorialBalloonByIndex(-1);
		else
		{
			List<CollectableItem> items = Menu.ReservedItems.GetItems(essenceId);
			int inSlotCount = items.Count(i => i != null);

			if (inSlotCount >= itemSlots.Count)
				SetTutorialBalloonByIndex(-1);
			else
			{
				int emptySlotIndex = -1;

				foreach (CollectableItemSlot slot in itemSlots)
				{
					if (slot.Item == null)
					{
						// SlotIndex, not the loop position, picks the balloon; InitSlots sets them
						// equal.
						emptySlotIndex = slot.SlotIndex;
						break;
					}
				}

				if (emptySlotIndex != -1)
					SetTutorialBalloonByIndex(emptySlotIndex);
				else
				{
					SetTutorialBalloonByIndex(-1);
					Debug.LogWarning("Expected to find button without item, but not found");
				}
			}
		}
	}

	/// <summary>
	/// Any negative index means hide all; every balloon is hidden first, so at most one is shown.
	/// </summary>
	private void SetTutorialBalloonByIndex(int index)
	{
		for (int i = 0; i < itemSlots.Count; i++)
			itemSlots[i].HideUpgradeTutorialBalloon();

		if (index < 0)
			return;

		if (index >= ItemSlots.Count)
		{
			Debug.LogWarning("Trying to set ballon on non existing button, index: " + index);
			return;
		}

		itemSlots[index].ShowUpgradeTutorialBalloon();
	}

	/// <summary>
	/// Text shown in the info balloon unless a subclass overrides it.
	/// </summary>
	protected virtual string GetButtonInfoDescription()
	{
		return "#button info description#";
	}

	#region OnInputEvents
	/// <summary>
	/// Holds the empty slot's button and presents a PutItemMenu listing only inventory items this
	/// slot accepts. slotIndex is captured for the filters, while lastClickedSlotIndex serves the
	/// later callbacks.
	/// </summary>
	private void OnUpgradeSlotEmptyClicked(UpgradeItemSlot<CollectableItem> slot)
	{
		CloseEveryInfoBalloons();
		CollectableItemSlot itemSlot = slot as CollectableItemSlot;
		int slotIndex = itemSlot.SlotIndex;
		lastClickedSlotIndex = slotIndex;

		slot.HoldEmptyButton();

		MenuManager.Instance.Present<PutItemMenu>(delegate (PutItemMenu m)
		{
			IEnumerable<InventoryItem> items = ItemStorage.Instance.AvailableInventory.Where(item => CanInsertItemInSlot(slotIndex, item.Item));

			PutItemMenuOptions options = new PutItemMenuOptions();
			options.SetItems(items, m.ItemsHolder);
			options.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + new Vector3(18, 28, 0);
			options.IsItemFromBattleNeeded = (item) => CanInsertItemInSlot(slotIndex, item);
			m.Init(options);
			// Subscriptions are made on each presentation and undone in OnPutItemMenuClosed, so
			// handlers don't pile up on repeated opens.
			m.MenuClosed += OnPutItemMenuClosed;
			m.ItemSelected += OnPutItemMenuItemSelected;
			m.DisabledPanelPressed += OnDisabledPutItemPanelPressedInternal;
		});
	}

	private void OnUpgradeSlotWithItemClicked(UpgradeItemSlot<CollectableItem> slot)
	{
		CloseEveryInfoBalloons();
		CollectableItemSlot upgradeItemSlot = slot as CollectableItemSlot;
		// Frees the reservation at this slot, then Refresh redraws from the updated reserved
		// items.
		Menu.ReservedItems.RemoveItem((T)upgradeItemSlot.EssenceId, upgradeItemSlot.SlotIndex);

		Refresh();
	}

	private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
	{
		PutItemMenu menu = (PutItemMenu)commonMenu;

		// Unsubscribing here stops a reused menu instance from calling this content again.
		menu.MenuClosed -= OnPutItemMenuClosed;
		menu.ItemSelected -= OnPutItemMenuItemSelected;
		menu.DisabledPanelPressed -= OnDisabledPutItemPanelPressedInternal;

		// Releases the hold taken by HoldEmptyButton when the menu opened.
		itemSlots[lastClickedSlotIndex].ReleaseEmptyButton();
	}

	private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper itemObject, UnityEngine.UI.Image itemImageFromPanel)
	{
		// Only a real item can be reserved; other wrapper modes are logged and the method returns
		// without closing the picker.
		if (itemObject.Mode != PutItemPanel.CollectableItemsWrapper.WrapperMode.Item)
		{
			Debug.LogWarning("Detected no item selection for upgradable menu. Type: " + itemObject.Mode);

			return;
		}

		CollectableItem item = itemObject.Item;
		// The item is reserved first, so the Refresh after the flight already draws it in the
		// slot.
		Menu.ReservedItems.AddItem(essenceId, item, lastClickedSlotIndex);

		Vector3 flyingImagePosition = itemImageFromPanel.transform.position;

		RectTransform itemSlotRect = (RectTransform)itemSlots[lastClickedSlotIndex].transform;
		Vector3 itemSlotPos = itemSlotRect.position;

		//create image for animate
		Image newItemImage = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
		RectTransform itemRect = newItemImage.rectTransform;
		// ignoreLayout keeps any layout group on this object from moving the flying image.
		itemRect.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
		itemRect.localPosition = itemRect.InverseTransformPoint(flyingImagePosition);
		newItemImage.sprite = itemImageFromPanel.sprite;
		newItemImage.SetNativeSize();
		itemRect.gameObject.SetActive(true);

		//animate
		menu.Lock();
		// The image flies to the slot position plus half the slot's size in 0.16 s. OnKill runs
		// when the tween completes or is killed, so the Refresh, the cleanup and the unlock
		// matching the Lock above happen either way.
		itemRect
			.DOLocalMove(transform.InverseTransformPoint(itemSlotPos) + (Vector3)itemSlotRect.rect.size / 2.0f, 0.16f)
			.SetEase(Ease.OutBack)
			.OnKill(() =>
			{
				Refresh();
				Destroy(itemRect.gameObject);
				menu.Unlock();
			});

		putItemMenu.RaiseMenuClosed();
	}

	private void OnDisabledPutItemPanelPressedInternal(PutItemPanel panel)
	{
		// Forwards the remembered slot index, which the picker's event lacks.
		OnDisabledPutItemPanelPressed(lastClickedSlotIndex, panel);
	}

	protected virtual void OnDisabledPutItemPanelPressed(int slotIndex, PutItemPanel panel) { }
	#endregion //OnInputEvents

	protected override void OnActivated()
	{
		base.OnActivated();
	}

	protected override void OnDeactivated()
	{
		// The info balloon is closed before the content deactivates so it doesn't stay open
		// without its page.
		CloseEveryInfoBalloons();

		base.OnDeactivated();
	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Opens the info balloon when the toggle turns on and none is open, and closes it when the
	/// toggle turns off. When the balloon closes, its Closed handler sets the toggle off so the
	/// toggle tracks the balloon.
	/// </summary>
	private void OnButtonInfoValueChanged(bool isOn)
	{
		if (balloonInfoMessage != null || isOn == false)
		{
			if (isOn == false)
				CloseEveryInfoBalloons();

			return;
		}

		CloseEveryInfoBalloons();
		string message = GetButtonInfoDescription();

		// The balloon is anchored on the toggle's last child at its top corner.
		balloonInfoMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(message, ButtonInfo.transform.GetChild(ButtonInfo.transform.childCount - 1), Corners.CornerType.Top, true, 3f, false, false);
		balloonInfoMessage.SetTextAlignment(TextAnchor.UpperLeft);


		balloonInfoMessage.Closed += () => buttonInfo.isOn = false;
	}

	protected void OnBackgroundPressed()
	{
		CloseEveryInfoBalloons();
	}

	protected virtual void CloseEveryInfoBalloons()
	{
		// The reference is cleared after closing, so later calls do nothing until a new balloon
		// opens.
		if (balloonInfoMessage != null)
		{
			balloonInfoMessage.Close();
			balloonInfoMessage = null;
		}
	}
}
