/*
 * Runs the bus garage screen. The bus is drawn through its own camera over a garage background,
 * with one slot button for each bus slot, parameter panels and an upgrade button with its cost.
 * Awake builds the camera, the background and the slot buttons once. OnEnable and OnDisable add
 * and remove the event handlers that refresh the buttons and texts. Show spawns the bus presenter
 * and starts a looping blink tween, and Hide destroys both. Part, paint and upgrade handlers set
 * needSyncOnHide, so Hide calls SyncManager only after a change, and UpdateInterface is the shared
 * refresh for texts, the upgrade button and the parameter panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BusUpgradeMenu : WindowMenu 
{
	/// <summary>
	/// Resting alphas of the darkness and light groups; Show sets them and every blink fades back
	/// to them.
	/// </summary>
	const float NormalDarkness = 0.6f;
	const float NormalLight = 1f;
	
	/// <summary>
	/// Hold time at a blink's peak before fading back; it is also the fade-in time of the first
	/// blink.
	/// </summary>
	const float DarkTime = 0.01f;

	[SerializeField] UnitParamPanel unitParamPanelPrefab;
	[SerializeField] RectTransform unitParamPanelsHolder;
	[SerializeField] TextV2 nextLevel;
	[SerializeField] RectTransform nextLevelPlaceHolder;
	[SerializeField] TextV2 upgradeText;
	[SerializeField] CostNameplate buttonUpgradeCost;
	[SerializeField] GreenButton buttonUpgrade;
	[SerializeField] MaterialGroupReplacer buttonUpgradeMaterial;
	[SerializeField] BusPresenter busPresenterPrefab;
	[SerializeField] RectTransform slotButtonsHolder;
	[SerializeField] ScrollRect slotButtonsScroll;
	[SerializeField] BusUpgradeScriptable scriptable;
	[SerializeField] CanvasGroup darknessGroup;
	[SerializeField] CanvasGroup lightGroup;
	[SerializeField] TextV2 textButtonBack;
	[SerializeField] TextV2 textCurrentLevel;
	[SerializeField] Button doorButton;
	[SerializeField] Button topDoorButton;
	[SerializeField] Button busCorpseButton;
	[SerializeField] Sprite garageSprite;
	[SerializeField] Image darknessMaskBgL;
	[SerializeField] Image darknessMaskBgR;
	/// <summary>
	/// Feature shown by each parameter panel, in display order; UpdateParamsPanels builds one panel
	/// per entry.
	/// </summary>
	static readonly BusManager.Feature[] UpgradePanels = new BusManager.Feature[] { BusManager.Feature.Durability, BusManager.Feature.Damage, BusManager.Feature.Slots };
	
	BusPresenter busPresenter;
	Camera busCamera;
	/// <summary>
	/// Set by part, paint and upgrade handlers, cleared in Show, and read in Hide to decide whether
	/// to synchronize.
	/// </summary>
	bool needSyncOnHide;
	/// <summary>
	/// Looping blink tween; its OnKill callback nulls this field, so null means no tween is
	/// running.
	/// </summary>
	Sequence blinkSequence;
	UnitParamsPanelData[] panels;
	List<BusSlotButton> slotButtons;
	/// <summary>
	/// corpseClicks counts taps on the bus body that are each at most 0.7 s apart, timed by
	/// lastCorpseClickTime.
	/// </summary>
	float lastCorpseClickTime;
	int corpseClicks;
	/// <summary>
	/// Non-null while SmokeRolling runs; corpse taps are ignored until StopSomokeRolling clears it.
	/// </summary>
	Coroutine smokeRolling;

	protected override void Awake()
	{
		base.Awake();
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
		buttonUpgrade.onClick.AddListener(OnButtonUpgradeClicked);
		busCamera = MapController.Instance.BusCamera;
		InitCamera();
		// Parts are equipped before the slot buttons are created and refreshed, so the buttons
		// start from the equipped state.
		CarPartsManager.Instance.EquipPartsWithoutPosition(BusManager.Instance.CurrentBus, CarPartPositionsStorage.Default.Positions);
		slotButtons = new List<BusSlotButton>();
		foreach (BusManager.Slot slot in BusManager.Instance.Slots.Values)
			CreateSlotButton(slot);
		UpdateSlotButtons();
		doorButton.onClick.AddListener(OnDoorButtonClicked);
		topDoorButton.onClick.AddListener(OnTopDoorButtonClicked);
		busCorpseButton.onClick.AddListener(OnBusCorpseButtonClicked);
	}

	protected override void OnDestroy()
	{
		if (buttonUpgradeMaterial.enabled)
			buttonUpgradeMaterial.enabled = false;
		ClearCamera();
		if (SoundManager.Instance) SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsBusUpgrade);
		base.OnDestroy();
	}

	void OnEnable()
	{
		MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] += OnCoinsChanged;
		RankStorage.Instance.LevelGained += OnRankChanged;
		CarPartsManager.Instance.PartsChanged += UpdateSlotButtons;
		BusManager.Instance.BusUpgraded += UpdateSlotButtons;
		BusManager.Instance.RequireRedMarkRefresh += UpdateSlotButtons;
		PaintManager.Instance.PaintsChanged += UpdateSlotButtons;
		// Mask widths depend on the HUD canvas width, so they are recomputed on every enable.
		SetupDarknesMask(darknessMaskBgL);
		SetupDarknesMask(darknessMaskBgR);
	}

	void OnDisable()
	{
		MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] -= OnCoinsChanged;
		RankStorage.Instance.LevelGained -= OnRankChanged;
		CarPartsManager.Instance.PartsChanged -= UpdateSlotButtons;
		BusManager.Instance.BusUpgraded -= UpdateSlotButtons;
		BusManager.Instance.RequireRedMarkRefresh -= UpdateSlotButtons;
		PaintManager.Instance.PaintsChanged -= UpdateSlotButtons;
	}

	void SetupDarknesMask(Image img)
	{
		// Each mask covers half the HUD width. Example: a 1000-wide canvas gives 500; with an
		// 800-wide sprite the mask stays 800 wide and shows 500/800 = 0.625 of it, while with a
		// 400-wide sprite the sliced image is stretched to 500.
		float screenWidth = ((RectTransform)MapController.Instance.CanvasHUD.transform).sizeDelta.x;
		float startLineX = screenWidth * 0.5f;
		if (startLineX < img.sprite.bounds.size.x)
		{
			// shrink menu centered mask by line on center
			img.rectTransform.sizeDelta = new Vector2(img.sprite.bounds.size.x, img.rectTransform.sizeDelta.y);
			img.type = Image.Type.Filled;
			img.fillMethod = Image.FillMethod.Horizontal;
			img.fillOrigin = 0;
			img.fillAmount = startLineX / img.sprite.bounds.size.x;
		}
		else
		{
			// stretch menu centered mask background by line on center
			img.rectTransform.sizeDelta = new Vector2(startLineX, img.rectTransform.sizeDelta.y);
			img.type = Image.Type.Sliced;
		}
	}

	/// <summary>
	/// Each button is reset first, then given only the new parts not already claimed by an earlier
	/// button. A part that is new in both slot A and slot B shows a mark only on whichever button
	/// comes first in slotButtons.
	/// </summary>
	void UpdateSlotButtons()
	{
		foreach (BusSlotButton slotButton in slotButtons)
			slotButton.InitBusButton();

		List<OwnedPart> previousSlotsNewParts = new List<OwnedPart>();
		foreach (BusSlotButton slotButton in slotButtons)
		{
			IEnumerable<OwnedPart> newPartsInSlot = BusManager.Instance.GetNewPartsInSlot(slotButton.SlotID);
			List<OwnedPart> newPartsWithoutPreviousSlotsNewParts = newPartsInSlot.Where(p => !previousSlotsNewParts.Contains(p)).ToList();
			foreach (OwnedPart newPart in newPartsWithoutPreviousSlotsNewParts)
				previousSlotsNewParts.Add(newPart);
			slotButton.SetNewParts(newPartsWithoutPreviousSlotsNewParts);
		}
	}

	void CreateSlotButton(BusManager.Slot info)
	{
		BusSlotButton slotButton = Instantiate(scriptable.GetButtonPrefab(info.ButtonType));
		slotButton.transform.SetParent(slotButtonsHolder, false);
		slotButton.BusRepainted += OnBusRepainted;
		slotButton.PartRemoved += OnPartRemoved;
		slotButton.PartPlaced += OnPartPlaced;
		slotButton.OpeningPutItemMenu += OnSlotButtonOpeningPutItemMenu;
		// Handlers are attached before Setup, so events raised during Setup still reach this menu.
		slotButton.Setup(info, slotButtonsScroll.viewport);
		slotButtons.Add(slotButton);
	}

	void OnSlotButtonOpeningPutItemMenu()
	{
		// Stops the scroll's inertia so the list doesn't keep drifting behind the opened menu.
		slotButtonsScroll.StopMovement();
	}

	void OnPartPlaced(OwnedPart part)
	{
		needSyncOnHide = true;
		busPresenter.SpawnPart(part);
		SoundManager.Instance.TryPlayOn((SoundsBusUpgrade m) => m.PlayBusPartMount(true));
		// Any running smoke effect is stopped before the touch roll starts, so the two rolling
		// effects never overlap.
		StopSomokeRolling();
		busPresenter.Skin.LayerEffects.StartRollingTouch();
		UpdateInterface();
		UpdateSlotButtons();
	}

	/// <summary>
	/// When replacing is true, only the visual part is removed. Sound, effects and the UI refresh
	/// are skipped.
	/// </summary>
	void OnPartRemoved(OwnedPart part, bool replacing)
	{ 
		needSyncOnHide = true;
		busPresenter.RemovePart(part);
		if (!replacing)
		{
			SoundManager.Instance.TryPlayOn((SoundsBusUpgrade m) => m.PlayBusPartMount(false));
			StopSomokeRolling();
			busPresenter.Skin.LayerEffects.StartRollingTouch();
			UpdateInterface();
			UpdateSlotButtons();
		}
	}

	void OnBusRepainted()
	{
		needSyncOnHide = true;
		SoundManager.Instance.TryPlayOn((SoundsBusUpgrade m) => m.PlayBusSpray());
		// Repainting respawns the whole bus with the current paint rather than recoloring it in
		// place.
		busPresenter.SpawnBus(PaintManager.Instance.Current);
		StopSomokeRolling();
		busPresenter.Skin.LayerEffects.StartRollingTouch();
	}

	void OnCoinsChanged(int current, int delta)
	{
		UpdateInterface();
	}

	void OnRankChanged()
	{
		UpdateInterface();
	}

	public override void Show()
	{
		base.Show();
		UpdateInterface();
		// Hide destroys the presenter and sets this field to null, so every Show after a Hide
		// creates a fresh one, offset inside the bus camera.
		if (busPresenter == null)
		{
			busPresenter = Instantiate(busPresenterPrefab);
			busPresenter.transform.SetParent(MapController.Instance.BusCamera.transform, false);
			Vector3 offset = new Vector3(-59, 10, 50);
			busPresenter.transform.localPosition += offset;
			busPresenter.ShadowZ = 100;
			if (!Game.IsProduction && Application.isEditor)
				busPresenter.gameObject.AddComponent<BusDebugController>().Init(busPresenter);
		}
		busPresenter.SpawnBus(PaintManager.Instance.Current);
		// These handlers are removed again in Hide, before the presenter is destroyed.
		busPresenter.DoorTopLastFrameReached += OnTopDoorLastFrame;
		busPresenter.DoorAnimationEvent += OnDoorAnimationEvent;
		busCamera.gameObject.SetActive(true);
		needSyncOnHide = false;
		MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
		
		// Kills any leftover tween so only one blink loop runs at a time.
		if (blinkSequence != null)
		{
			blinkSequence.Kill();
			blinkSequence = null;
		}
		
		darknessGroup.alpha = NormalDarkness;
		lightGroup.alpha = NormalLight;
		blinkSequence = DOTween.Sequence();
		// The timeline starts 3 s in. The first blink goes to darkness 1 and light 0.1 at 3 s and
		// is back by 3.12 s. The second runs from 4.62 s to 4.77 s, and the third from 4.87 s to
		// 5.02 s. The sequence then repeats forever.
		float t = 3f;
		AppendBlink(DarkTime, 0.1f, NormalLight, 0.1f, ref t); // fadeIn/Out
		t += 1.5f;
		AppendBlink(0.07f, 0.07f, 0.7f, 0.7f, ref t);
		t += 0.1f;
		AppendBlink(0.07f, 0.07f, 0.7f, 0.3f, ref t);
		blinkSequence.SetLoops(-1);
		blinkSequence.OnKill(() => blinkSequence = null);
		slotButtonsScroll.horizontalNormalizedPosition = 0;
	}

	public override void ShowCompleted()
	{
		base.ShowCompleted();
		busPresenter.Skin.LayerEffects.Jump();
	}

	/// <summary>
	/// Fades both groups to the given alphas, waits DarkTime, then fades both back to the resting
	/// alphas. It advances time past the whole blink so the caller can chain the next one.
	/// </summary>
	void AppendBlink(float fadeInTime, float fadeOutTime, float darkness, float light, ref float time)
	{
		blinkSequence.Insert(time, darknessGroup.DOFade(darkness, fadeInTime));
		blinkSequence.Insert(time, lightGroup.DOFade(light, fadeInTime));
		time += fadeInTime;
		time += DarkTime;

		blinkSequence.Insert(time, darknessGroup.DOFade(NormalDarkness, fadeOutTime));
		blinkSequence.Insert(time, lightGroup.DOFade(NormalLight, fadeOutTime));
		time += fadeOutTime;
	}

	public override void Hide()
	{
		base.Hide();
		StopSomokeRolling();
		MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);
		busPresenter.DoorTopLastFrameReached -= OnTopDoorLastFrame;
		busPresenter.DoorAnimationEvent -= OnDoorAnimationEvent;
		// The presenter is destroyed before the menu is hidden again, so Show must run before any
		// handler that uses busPresenter.
		Destroy(busPresenter.gameObject);
		busPresenter = null;
		buttonUpgrade.RequireGlow = false;
		busCamera.gameObject.SetActive(false);
		if (needSyncOnHide)
			SyncManager.Instance.Synchronize(false);
		if (blinkSequence != null)
		{
			blinkSequence.Kill();
			blinkSequence = null;
		}
	}

	void InitCamera()
	{
		MapController.Instance.ToggleUI(MapController.MapUIStates.HideBgUI);
		// The orthographic size is half the visible height, so at HUD zoom 1 a 1080-pixel-high
		// screen gives 540, which is one world unit per pixel. Zoom 2 gives 270.
		busCamera.orthographicSize = (float)Screen.height / (2 * ScreenUtils.GetZoomForHUD());
		GameObject tmp = new GameObject("GarageBG");
		tmp.transform.SetParent(busCamera.transform, false);
		tmp.transform.localPosition = new Vector3(0, 0, 190);
		SpriteRenderer sr = tmp.AddComponent<SpriteRenderer>();
		sr.sprite = garageSprite;
	}

	void ClearCamera()
	{
		if (MapController.Instance != null)
			MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
		busCamera.gameObject.SetActive(false);
		// Removes every child of the camera, including the GarageBG object added in InitCamera.
		busCamera.transform.DestroyChilds();
	}

	void UpdateInterface()
	{
		textButtonBack.text = LocalizationManager.Instance.Get("gui.btn.back");
		nextLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.nextLevel");
		string galleryLevelLockedFormat = LocalizationManager.Instance.Get("gui.menu.levelNumber");
		textCurrentLevel.text = string.Format(galleryLevelLockedFormat, BusManager.Instance.Level);
		// True while the bus is below max level. The upgrade button, its cost and the rank text
		// are shown only in that case.
		bool needHideButtonUpgrade = !BusManager.Instance.MaxLevelReached;
		buttonUpgrade.gameObject.SetActive(needHideButtonUpgrade);
		if (buttonUpgradeMaterial.enabled)
			buttonUpgradeMaterial.enabled = false;
		if (needHideButtonUpgrade)
		{
			buttonUpgradeCost.SetCost(InGameCurrencies.Coins, BusManager.Instance.UpgradeCost);

			bool coinIsEnough = BusManager.Instance.UpgradeAvailableByCoins;
			bool rankIsEnough = BusManager.Instance.UpgradeAvailableByRank;
			// The button glows only when both coins and rank allow the upgrade. A missing rank
			// also enables the material replacer on the button.
			buttonUpgrade.RequireGlow = coinIsEnough && rankIsEnough;

			if (rankIsEnough)
			{
				int nextLevelIndex = BusManager.Instance.Level + 1;
				upgradeText.text = string.Format(LocalizationManager.Instance.Get("gui.menu.bus.upgradeText"), nextLevelIndex);
				upgradeText.color = Colors.GreenAvailableText;
			}
			else
			{
				int level = BusManager.Instance.Level + 1;
				upgradeText.text = string.Format(LocalizationManager.Instance.Get("gui.menu.bus.needRank"), level);
				upgradeText.color = Colors.MoneyTextInsufficient;
			}

			if (!buttonUpgradeMaterial.enabled && !rankIsEnough)
				buttonUpgradeMaterial.enabled = true;
		}
		else
		{
			upgradeText.text = LocalizationManager.Instance.Get("gui.menu.upgrade.maxLevelReached");
			upgradeText.color = Colors.GreenAvailableText;
		}
		UpdateParamsPanels();
	}

	void UpdateParamsPanels()
	{
		// Panels are created once, on the first refresh, and are only re-initialized after that.
		if (panels == null)
		{
			panels = new UnitParamsPanelData[UpgradePanels.Length];
			for (int i = 0; i < panels.Length; i++)
				panels[i] = new UnitParamsPanelData(unitParamPanelPrefab, unitParamPanelsHolder, UpgradePanels[i]);
		}
		foreach (UnitParamsPanelData panel in panels)
			panel.Update();
		// The next-level label shows when at least one panel's next value is not white. Otherwise
		// the placeholder takes its place.
		bool thereAreNoGreenPanels = panels.All(panel => panel.IsWhiteText());
		nextLevel.gameObject.SetActive(!thereAreNoGreenPanels);
		nextLevelPlaceHolder.gameObject.SetActive(thereAreNoGreenPanels);
	}

	void OnButtonUpgradeClicked()
	{
		// Guard: UpdateInterface hides this button at max level.
		if (BusManager.Instance.MaxLevelReached)
			throw new Exception("Upgrade button shouldn't be active if max level reached");
		// The rank check comes first. Without the rank, only a warning naming the next level is
		// shown.
		if (!BusManager.Instance.UpgradeAvailableByRank)
		{
			WarningMessageManager.Instance.ShowMessage(string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needRank"), BusManager.Instance.Level + 1));
			return;
		}
		if (!BusManager.Instance.UpgradeAvailableByCoins)
		{
			// When coins are short, the cost goes to the shop's spend flow, and the method returns
			// if that spend is declined.
			QuestReward cost = new QuestReward();
			cost.Currencies[InGameCurrencies.Coins] = BusManager.Instance.UpgradeCost;
			if (!Billing.ShopUtils.TrySpendCurrency(cost))
				return;
			throw new Exception();
		}
		SoundManager.Instance.TryPlayOn((SoundsMap m) => m.Upgrade());
		BusManager.Instance.Upgrade();
		// The upgrade marks the menu dirty so Hide synchronizes, then the bus jumps and the UI
		// refreshes.
		needSyncOnHide = true;
		busPresenter.Skin.LayerEffects.Jump();
		UpdateInterface();
	}

	void OnBusCorpseButtonClicked()
	{
		if (smokeRolling != null)
			return;
		// Example: taps at 0.0, 0.5 and 1.0 s are each within 0.7 s of the previous one, so the
		// third starts the smoke roll. A gap longer than 0.7 s restarts the count at 1.
		if (lastCorpseClickTime + 0.7f < Time.fixedTime)
			corpseClicks = 0;
		lastCorpseClickTime = Time.fixedTime;
		corpseClicks++;
		if (corpseClicks >= 3)
		{
			corpseClicks = 0;
			smokeRolling = StartCoroutine(SmokeRolling());
			SoundManager.Instance.TryPlayOn((SoundsMap m) => m.StartMission());
		}
		else
			busPresenter.Skin.LayerEffects.StartRollingTouch();
	}
	
	IEnumerator SmokeRolling()
	{
		// Rolls down and rolls endlessly (-1) with black smoke from every part for 2 s, then stops
		// through StopSomokeRolling.
		busPresenter.Skin.LayerEffects.SetRollToDown(0);
		busPresenter.Skin.LayerEffects.StartRolling(-1);
		foreach (CarPartSmoke smoke in busPresenter.SmokeByParts)
			smoke.StartSmoke(FxBlackSmoke.SmokeSettings.None);
		yield return new WaitForSeconds(2);
		StopSomokeRolling();
	}
	
	private void StopSomokeRolling()
	{
		if (smokeRolling != null)
		{
			StopCoroutine(smokeRolling);
			smokeRolling = null;
		}
		// Smoke and rolling are stopped even if no coroutine was running. This also ends the touch
		// roll started by other handlers.
		foreach (CarPartSmoke smoke in busPresenter.SmokeByParts)
			smoke.StopSmoke();
		busPresenter.Skin.LayerEffects.StopRolling();
	}

	void OnTopDoorButtonClicked()
	{
		SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.PlayBusDoors(m.SourceGuiAddit, false));
		// The top door plays open first, and OnTopDoorLastFrame chains it to close and then hides
		// it.
		busPresenter.Skin.SetDoorTopAnimation(BusSkin.DoorTopAnimation.open);
		busPresenter.Skin.DoorTop.gameObject.SetActive(true);
		busPresenter.Skin.DoorTop.Restart();
	}

	void OnTopDoorLastFrame()
	{
		// When open ends, the close animation starts. When close ends, the door object is hidden.
		// Any other state only logs a warning.
		switch (busPresenter.Skin.CurrentDoorTopAnimation)
		{
			case BusSkin.DoorTopAnimation.open:
				busPresenter.Skin.SetDoorTopAnimation(BusSkin.DoorTopAnimation.close);
				busPresenter.Skin.DoorTop.Restart();
				break;
			case BusSkin.DoorTopAnimation.close:
				busPresenter.Skin.DoorTop.gameObject.SetActive(false);
				break;
			default:
				Debug.LogWarning("Unexpected CurrentDoorTopAnimation: " + busPresenter.Skin.CurrentDoorTopAnimation);
				break;
		}
	}

	void OnDoorAnimationEvent(RepaintableAnimation animation)
	{
		SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.PlayBusDoors(m.SourceGuiAddit, false));
	}

	void OnDoorButtonClicked()
	{
		SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.PlayBusDoors(m.SourceGuiAddit, true));
		busPresenter.Skin.DoorAnimation.Restart();
	}

	public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
	{
		initializer = null;
		actionAfterPresent = null;
		// The menu opts out of saved state, so it has no initializer or post-present action.
		stopSavingState = true;
	}

	/// <summary>
	/// Pairs one bus feature with its spawned panel. Update re-initializes the panel from that
	/// feature, and IsWhiteText reports whether the panel's next value is drawn white.
	/// </summary>
	class UnitParamsPanelData
	{
		BusManager.Feature panelType;
		UnitParamPanel instance;

		public UnitParamsPanelData(UnitParamPanel prefab, RectTransform holder, BusManager.Feature panelType)
		{
			this.panelType = panelType;
			instance = Instantiate(prefab, holder, false);
		}

		public void Update()
		{
			instance.Init(panelType);
		}

		public bool IsWhiteText()
		{
			return instance.NextValueColor == UnitParamPanel.TextColor.White;
		}
	}
}
