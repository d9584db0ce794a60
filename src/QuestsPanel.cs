/*
 * Keeps a scrolling column of quest buttons up to date for one side of the UI: Left or Right. Each
 * side has its own set of manager events, and each side creates and removes its own kinds of
 * button. Start waits a frame or more for layout and then calls CreateButtons, which subscribes to
 * that side's events and builds the first buttons. After that, event handlers add, refresh or hide
 * single buttons. A button that has not been seen before waits in a separate queue container until
 * an animation brings it into the scroll content. All appear, complete and hide animations go
 * through one action queue, so only one plays at a time. Each queued action must call
 * OnQueuedActionFinished so the next one can start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class QuestsPanel : MonoBehaviour {
	/// <summary>
	/// Chooses which events CreateButtons subscribes to and which buttons it builds; None matches
	/// no case in either switch, so such a panel gets no buttons or subscriptions.
	/// </summary>
	public  enum PanelType { None = -1, Left, Right }

	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private Image arrowUp;
	[SerializeField] private Image arrowDown;
	[SerializeField] private QuestButton questButtonPrefab;
	[SerializeField] private TimeBoxesQuestButton timeBoxesQuestButtonPrefab;
	[SerializeField] private WeeklyEventQuestButton weeklyEventQuestButtonPrefab;
	[SerializeField] private BaseQuestButton offersButtonPrefab;
	[SerializeField] private CanvasGroup scrollCanvasGroup;
	[SerializeField] private PanelType panelType;
	/// <summary>
	/// Stays false while the first CreateButtons pass runs. While it is false, CoAnimateNewQuests
	/// does nothing, and some creators decide from it whether a new button goes to the queue.
	/// </summary>
	private bool didCreateButtons;
	/// <summary>
	/// Buttons that sit in the scroll content. The list order follows sibling order, because every
	/// insertion pairs Add with a last-sibling placement or Insert(0) with SetAsFirstSibling.
	/// </summary>
	private List<BaseQuestButton> visibleButtons = new List<BaseQuestButton>();
	/// <summary>
	/// Buttons waiting in newQuestsQueue to be animated into the content; the queued animation
	/// moves them into visibleButtons.
	/// </summary>
	private List<BaseQuestButton> newButtons = new List<BaseQuestButton>();
	/// <summary>
	/// Animation steps waiting their turn; isQueueBusy is true from the moment one starts until it
	/// calls OnQueuedActionFinished.
	/// </summary>
	private Queue<Action> queuedActions = new Queue<Action>();
	private bool isQueueBusy;
	private RectTransform newQuestsQueue;
	/// <summary>
	/// Set on every click through OnQuestButtonClicked; FindLastClickedButton uses it to find the
	/// button again after the crash menu closes.
	/// </summary>
	private BaseQuestButton.QuestType lastClickedButtonType;

	/// <summary>
	/// Filters out visible buttons whose IsInteractable is false; HideButton and
	/// FindLastClickedButton only consider what passes this filter.
	/// </summary>
	private IEnumerable<BaseQuestButton> VisibleButtons {
		get { return visibleButtons.Where(b => b.IsInteractable); }
	}

	/// <summary>
	/// Lazily yields the visible buttons first and then the queued ones. Lookups by type use it, so
	/// a button still waiting in the queue counts as existing and is not created twice.
	/// </summary>
	private IEnumerable<BaseQuestButton> AllButtons {
		get {
			foreach (var b in visibleButtons) {
				yield return b;
			}
			foreach (var b in newButtons) {
				yield return b;
			}
		}
	}


	/// <summary>
	/// The setter is not run for this initial value, so the canvas group keeps its inspector alpha
	/// and raycast settings until IsExpanded is first assigned.
	/// </summary>
	private bool isExpanded = true;

	/// <summary>
	/// A collapsed panel keeps its buttons but shows none and takes no taps.
	/// </summary>
	public bool IsExpanded {
		get { return isExpanded; }
		set {
			isExpanded = value;
			// Only alpha and raycast blocking change; the panel's GameObject stays active, so
			// collapsing it does not affect the activeInHierarchy check in HideButton.
			scrollCanvasGroup.alpha = value ? 1f : 0f;
			scrollCanvasGroup.blocksRaycasts = value;
		}
	}

	/// <summary>
	/// Drops the buttons of quests that ended while the panel was inactive and could not animate
	/// them away (see HideButton).
	/// </summary>
	public void ClearQuests() {
		// Walks backwards so that RemoveAt does not shift entries that are still to be checked.
		// The null test also catches buttons Unity has already destroyed.
		for (int i = visibleButtons.Count - 1; i >= 0; i--) {
			BaseQuestButton button = visibleButtons[i];
			if (button == null || !button.IsInteractable) {
				visibleButtons.RemoveAt(i);
				if (button != null) {
					Destroy(button.gameObject);
				}
			}
		}
	}

	//--------------------------------------------------------------------------
	private void Awake() {
		scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
		// The queue container is parented to the panel itself, not to the scroll content, so
		// buttons waiting in it take no part in the content's layout; the result of Init is kept
		// as the queue parent.
		RectTransform newQuestsQueueContainer = Instantiate(CommonUIPrefabs.Instance.Empty, transform, false);
		newQuestsQueueContainer.name = "NewQuestsQueue";
		newQuestsQueue = newQuestsQueueContainer.Init();
	}

	private void Start() {
		// Building is deferred to a coroutine so it can wait for layout before the first buttons
		// are created.
		StartCoroutine(CoWaitForScrollContent());
	}

	private void OnDestroy() {
		// Removes exactly the handlers CreateButtons added for this panel type; the two switches
		// must list the same events or a destroyed panel keeps receiving callbacks.
		switch (panelType) {
			case PanelType.Left: {
				SpecialQuestManager.Instance.CoinsVideo.QuestButtonStateChanged -= OnVideoQuestButtonStateChanged;
				SpecialQuestManager.Instance.StaminaVideo.QuestButtonStateChanged -= OnVideoQuestButtonStateChanged;
				RateGame.Instance.NeedRateChanged -= OnNeedRateGameChanged;
				RateGame.Instance.Rated -= OnGameRated;
				SpecialQuestManager.Instance.CrossPromoQuestDA.NeedCheckForCreateButton -= OnNeedCheckCreateFirstDeadAhead;
				SpecialQuestManager.Instance.CrossPromoQuestDA.HideFromPanel -= OnNeedHideDeadAheadCrossPromo;
				SpecialQuestManager.Instance.Inbox.InboxChanged -= CheckInboxButton;
				FacebookManager.FbLogin.SessionStateChanged -= FbLogin_SessionStateChanged;
				RouletteManager.Instance.FeatureAvailableChanged -= RouletteAvailableChanged;
				DailyQuestManager.Instance.DailyQuestChanged -= OnDailyBonusChanged;
				break;
			}
			case PanelType.Right: {
				TimeBoxes.Instance.FeatureBecameAvailable -= OnTimeBoxesFeatureBecameAvailable;
				DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Changed -= OnValuePacksChanged;
				DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Changed -= OnShopBundlesChanged;
				WeeklyEventManager.Instance.EventData.EventVisibleStateChanged -= OnEventVisibleStateChanged;
				break;
			}
		}
	}

	private IEnumerator CoWaitForScrollContent() {
		// Waits only while there are visible buttons and both the content and the viewport have no
		// height. With an empty list the condition is false at once and CreateButtons runs on the
		// coroutine's first step.
		while (visibleButtons.Count > 0 && scrollRect.content.rect.height <= 0f && ((RectTransform)scrollRect.transform).rect.height <= 0f)
			yield return null;
		CreateButtons();
		// Sets the arrows once for the freshly built content, before any scroll event has fired.
		OnScrollValueChanged(new Vector2(0f, 1f));
	}


	//--------------------------------------------------------------------------
	private void EnqueueAction(Action action) {
		queuedActions.Enqueue(action);
		DoQueuedActions();
	}

	/// <summary>
	/// Starts at most one action. The busy flag is set before the action is invoked, so an
	/// EnqueueAction made from inside that action only queues and does not nest.
	/// </summary>
	private void DoQueuedActions() {
		if (isQueueBusy) {
			return;
		}
		if (queuedActions.Count > 0) {
			Action action = queuedActions.Dequeue();
			isQueueBusy = true;
			action();
		}
	}

	/// <summary>
	/// Every queued action must call this exactly once when it ends; a call while nothing is
	/// running throws, and each call starts the next waiting action, if there is one.
	/// </summary>
	private void OnQueuedActionFinished() {
		if (!isQueueBusy) {
			throw new InvalidOperationException();
		}
		isQueueBusy = false;
		DoQueuedActions();
	}


	//--------------------------------------------------------------------------
	private void OnVideoQuestButtonStateChanged(VideoQuest quest, bool isActive) {
		var type = BaseQuestButton.QuestType.CoinsVideo;
		if (quest == SpecialQuestManager.Instance.StaminaVideo) {
			type = BaseQuestButton.QuestType.StaminaVideo;
		}
		var button = AllButtons.FirstOrDefault(b => b.Type == type);
		if (isActive) {
			if (button == null) {
				// create video button
				CreateCommonVideoButton(type);
				// During the first build didCreateButtons is false, so this coroutine ends at once
				// and the button only moves in when CoAnimateCompletedAndNewQuests runs later.
				StartCoroutine(CoAnimateNewQuests());
			}
			else {
				// if video wait for claim
				if (quest.IsWaitingForClaim) {
					// animate complete
					AnimateCompletedQuest(button);
				}
			}
		}
		else {
			if (button != null) {
				// hide button
				HideButton(button);
			}
		}
	}

	private void HideButton(Func<BaseQuestButton, bool> predicate) {
		var button = AllButtons.FirstOrDefault(predicate);
		if (button != null) {
			HideButton(button);
		}
	}

	/// <summary>
	/// A button that is still waiting in the queue was never shown, so it is destroyed at once
	/// without an animation. Anything else must be a visible, interactable button or the call
	/// throws.
	/// </summary>
	private void HideButton(BaseQuestButton button) {
		int newButtonIndex = newButtons.IndexOf(button);
		if (newButtonIndex != -1) {
			newButtons.RemoveAt(newButtonIndex);
			Destroy(button.gameObject);
			return;
		}

		if (VisibleButtons.FirstOrDefault(b => b == button) == null) {
			throw new InvalidOperationException("button not found in VisibleButtons");
		}

		// Coroutines cannot start on an inactive object, so while the panel is inactive nothing
		// happens here and the button stays in visibleButtons.
		if (gameObject.activeInHierarchy) {
			StartCoroutine(CoAnimateButtonHiding(button));
		}
	}

	private void OnNeedRateGameChanged() {
		// CreateRateGameButton looks only at NeedRate, so a button is added whenever the event
		// fires while rating is needed.
		CreateRateGameButton();
	}

	private void OnNeedCheckCreateFirstDeadAhead() {
		TryCreateCrossPromoDeadAhead();
	}

	private void OnGameRated() {
		// hide rate game button
		HideButton(b => b.Type == BaseQuestButton.QuestType.RateGame);
	}

	private void OnNeedHideDeadAheadCrossPromo() {
		// hide dead ahead button if exists
		HideButton(b => b.Type == BaseQuestButton.QuestType.DownloadDA);
	}

	private void OnDailyBonusChanged(DailyQuestManager.DailyQuestData data, bool isNew, bool isComplete) {
		// The event arguments are not used; the button is rebuilt from the manager's current
		// state.
		CreateOrUpdateDailyQuestButton();
	}

	private void CheckInboxButton(bool hasInboxItems, bool hasNewItems) {
		Debug.LogFormat("CheckInboxButton hasInboxItems:{0} hasNewItems:{1}", hasInboxItems, hasNewItems);
		const BaseQuestButton.QuestType type = BaseQuestButton.QuestType.Inbox;
		var button = AllButtons.FirstOrDefault(b => b.Type == type);
		if (hasInboxItems) {
			if (button == null) {
				// create inbox button
				CreateInboxButton();
				StartCoroutine(CoAnimateNewQuests());
			}
			else {
				// The red mark is only ever switched on here, when the inbox is new and the
				// InboxMenu is not on screen; CheckInboxButton never clears it.
				if (SpecialQuestManager.Instance.Inbox.IsNew && !MenuManager.Instance.GetMenu<InboxMenu>().IsShowing) {
					button.SetRedMark(true);
				}
			}
		}
		else {
			if (button != null) {
				// hide button
				HideButton(button);
			}
		}
	}

	private void CreateInboxButton() {
		InboxQuest quest = SpecialQuestManager.Instance.Inbox;
		QuestButton button = Instantiate(questButtonPrefab);
		// Once the first build is done every new inbox button goes to the queue; during the first
		// build only one that never appeared before does.
		AddButton(button, didCreateButtons || (!quest.DidAppearOnQuestsPanel));
		button.InitSpecial(BaseQuestButton.QuestType.Inbox);
		button.ButtonClicked += OnQuestButtonClicked;
	}

	private void OnTimeBoxesFeatureBecameAvailable() {
		CreateTimeBoxesButton();
	}

	private void CreateCommonVideoButton(BaseQuestButton.QuestType type) {
		var quest = SpecialQuestManager.Instance.GetVideoQuest(type);
		// && binds tighter than ||, so this reads didCreateButtons || (!IsWaitingForClaim &&
		// !DidAppearOnQuestsPanel). During the first build, a quest already waiting for a claim
		// goes straight into the content without the appear animation.
		var animate = didCreateButtons || !quest.IsWaitingForClaim && (!quest.DidAppearOnQuestsPanel);
		var button = Instantiate(questButtonPrefab);
		AddButton(button, animate);
		button.InitSpecial(type);
		button.ButtonClicked += OnQuestButtonClicked;
	}

	private void CheckSBDiscountButton() {
		var button = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.Offers);
		var discountIsAvailable = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current != null;
		var discountButtonExists = (button != null);
		// The availability of a current shop bundle is compared with whether a button exists. If
		// they agree, an existing button only refreshes its timer. If they differ, a button is
		// created or hidden.
		if (discountIsAvailable == discountButtonExists) {
			if (discountButtonExists) {
				button.GetComponent<OfferTimer>().Refresh();
			}
		}
		else {
			if (discountIsAvailable) {
				// create discount button
				var discountButton = Instantiate(offersButtonPrefab);
				AddButton(discountButton, !SpecialQuestManager.Instance.OffersQuest.DidAppearOnQuestsPanel);
				discountButton.Init(PanelType.Right, BaseQuestButton.QuestType.Offers);
				// subscribe
				discountButton.Button.onClick.AddListener(OnOffersButtonClicked);
				discountButton.GetComponent<OfferTimer>().Refresh();
				// LastSibling makes the queued animation append this button at the bottom instead
				// of inserting it at the top.
				discountButton.LastSibling = true;
				// A button the panel has shown before goes straight into the content; a new one
				// waits in the queue container until CoAnimateNewQuests brings it in.
				StartCoroutine(CoAnimateNewQuests());
			}
			else {
				// hide discount button
				HideButton(button);
			}
		}
	}

	private void CheckValuePackButton() {
		var button = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.ValuePack);
		var valuePackIsAvailable = DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Current != null;
		var valuePackButtonExists = (button != null);
		// Same four cases as CheckSBDiscountButton. The OfferTimer is set to the ValuePack service
		// each time before Refresh, for existing buttons as well as new ones.
		if (valuePackIsAvailable == valuePackButtonExists) {
			if (valuePackButtonExists) {
				OfferTimer timer = button.GetComponent<OfferTimer>();
				timer.ServiceType = Discount.ServiceTypes.ValuePack;
				timer.Refresh();
			}
		}
		else {
			if (valuePackIsAvailable) {
				var valuePackButton = Instantiate(offersButtonPrefab);
				AddButton(valuePackButton, !SpecialQuestManager.Instance.OffersQuest.DidAppearOnQuestsPanel);
				valuePackButton.Init(PanelType.Right, BaseQuestButton.QuestType.ValuePack);
				// subscribe
				valuePackButton.Button.onClick.AddListener(OnValuePackButtonClicked);
				OfferTimer giftTimer = valuePackButton.GetComponent<OfferTimer>();
				giftTimer.ServiceType = Discount.ServiceTypes.ValuePack;
				giftTimer.Refresh();
				valuePackButton.LastSibling = true;
				// The new button starts inactive; CoAnimateNewQuestsQueuedAction switches it back
				// on when it takes the button from the queue.
				valuePackButton.gameObject.SetActive(false);
				StartCoroutine(CoAnimateNewQuests());
			}
			else {
				// hide value pack button
				HideButton(button);
			}
		}
	}

	private void OnValuePackButtonClicked() {
		// Clicking with no active value pack is treated as an error and throws instead of opening
		// the shop.
		if (ShopItemPack.InvalidId == Shop.Instance.ActiveValuePack) {
			throw new Exception("ValuePack button clicked but valuePack not exist");
		}
		MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ValuePack, false));
	}

	private void OnOffersButtonClicked() {
		Debug.Log("QuestsPanel.OnOffersButtonClicked");
		if (ShopItemPack.InvalidId == Shop.Instance.ActiveShopBundle) {
			throw new Exception("Discount button clicked but discount not exists");
		}
		MenuManager.Instance.Present<OfferMenu>(m => m.InitActiveShopBundle());
	}

	private void CreateTimeBoxesButton() {
		// No check for an existing button is made here, and no appear animation is started; a
		// queued button waits for the next CoAnimateNewQuests run.
		if (TimeBoxes.Instance.IsFeatureAvailable) {
			TimeBoxesQuestButton button = Instantiate(timeBoxesQuestButtonPrefab);
			AddButton(button, !SpecialQuestManager.Instance.TimeBoxesQuest.DidAppearOnQuestsPanel);
			button.Init(this);
			button.ButtonClicked += OnQuestButtonClicked;
		}
	}

	private void TryCreateWeeklyEventButton() {
		var button = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.WeeklyEvent);
		// An existing button is removed only when the feature goes away. A new one also needs
		// EventButtonVisible, so a button hidden through EventVisibleStateChanged comes back only
		// after that flag is set again.
		if (button != null) {
			if (!WeeklyEventManager.Instance.IsFeatureAvailable) {
				HideButton(b => b.Type == BaseQuestButton.QuestType.WeeklyEvent);
			}
		}
		else {
			if (!WeeklyEventManager.Instance.IsFeatureAvailable || !WeeklyEventManager.Instance.EventData.EventButtonVisible) {
				return;
			}
			var created = Instantiate(weeklyEventQuestButtonPrefab);
			AddButton(created, !SpecialQuestManager.Instance.WeeklyEventQuest.DidAppearOnQuestsPanel);
			created.Init();
			created.ButtonClicked += OnQuestButtonClicked;
			created.LastSibling = true;
			// Before the first build is done, the appear animation is left to
			// CoAnimateCompletedAndNewQuests.
			if (didCreateButtons) {
				StartCoroutine(CoAnimateNewQuests());
			}
		}
	}

	private void TryCreateRouletteButton() {
		var button = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.Roulette);
		if (button != null) {
			if (!RouletteManager.Instance.IsFeatureAvailable) {
				HideButton(b => b.Type == BaseQuestButton.QuestType.Roulette);
			}
		}
		else {
			if (!RouletteManager.Instance.IsFeatureAvailable) {
				return;
			}
			var created = Instantiate(questButtonPrefab);
			AddButton(created, !SpecialQuestManager.Instance.RouletteQuest.DidAppearOnQuestsPanel);
			created.InitSpecial(BaseQuestButton.QuestType.Roulette);
			created.ButtonClicked += OnQuestButtonClicked;
			if (didCreateButtons) {
				StartCoroutine(CoAnimateNewQuests());
			}
		}
	}

	private void TryCreateCrossPromoDeadAhead() {
		// Nothing is created unless the quest asks to be on the panel, and an existing DownloadDA
		// button is never duplicated.
		if (!SpecialQuestManager.Instance.CrossPromoQuestDA.IsNeedOnPanel())
			return;

		var button = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.DownloadDA);
		if (button != null) {
			// button already exists
			return;
		}

		var created = Instantiate(questButtonPrefab);
		AddButton(created, !SpecialQuestManager.Instance.CrossPromoQuestDA.DidAppearOnQuestsPanel);
		created.InitSpecial(BaseQuestButton.QuestType.DownloadDA);
		created.ButtonClicked += OnQuestButtonClicked;
		if (didCreateButtons) {
			StartCoroutine(CoAnimateNewQuests());
		}
	}

	private void CreateRateGameButton() {
		if (RateGame.Instance.NeedRate) {
			var button = Instantiate(questButtonPrefab);
			AddButton(button, !SpecialQuestManager.Instance.RateGameQuest.DidAppearOnQuestsPanel);
			button.InitSpecial(BaseQuestButton.QuestType.RateGame);
			button.ButtonClicked += OnQuestButtonClicked;
		}
	}

	private void CreateOrUpdateDailyQuestButton() {
		// Without a daily quest any existing button is hidden. With one, the button is created if
		// needed, and then its red mark and completed state are set from the manager in both
		// branches.
		if (DailyQuestManager.Instance.HasQuest) {
			var button = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.DailyQuest) as QuestButton;
			bool isNew = false;
			if (button == null) {
				isNew = true;
				button = Instantiate(questButtonPrefab);
				AddButton(button, !SpecialQuestManager.Instance.DailyQuest.DidAppearOnQuestsPanel);
				button.InitSpecial(BaseQuestButton.QuestType.DailyQuest);
				button.ButtonClicked += OnQuestButtonClicked;
				StartCoroutine(CoAnimateNewQuests());
			}
			if (!DailyQuestManager.Instance.IsComplete) {
				button.SetRedMark(DailyQuestManager.Instance.IsUpdated);
				button.SetCompleted(false);
			}
			else {
				button.SetRedMark(DailyQuestManager.Instance.IsUpdated);
				button.SetCompleted(true);
				// A button created in this call shows the completed state without the queued
				// completion animation; only a button that already existed plays it.
				if (!isNew) {
					AnimateCompletedQuest(button);
				}
			}
		}
		else {
			HideButton(b => b.Type == BaseQuestButton.QuestType.DailyQuest);
		}
	}

	private void CreateCrashButton() {
		if (SpecialQuestManager.Instance.CrashQuest.IsActive) {
			var created = Instantiate(questButtonPrefab);
			AddButton(created, !SpecialQuestManager.Instance.CrashQuest.DidAppearOnQuestsPanel);
			created.InitSpecial(BaseQuestButton.QuestType.CrashSupport);
			created.ButtonClicked += OnQuestButtonClicked;
		}
	}

	private void CreateButtons() {
		// Precondition: this runs once per panel, before any button exists; a second call would
		// throw here.
		if (visibleButtons.Count != 0) {
			throw new InvalidOperationException();
		}

		// Destroy takes effect at the end of the frame, so childCount stays the same during this
		// loop and the ascending index reaches every child.
		for (int i = 0; i < scrollRect.content.childCount; i++) {
			Destroy(scrollRect.content.GetChild(i).gameObject);
		}

		switch (panelType) {
			case PanelType.Left: {
				SpecialQuestManager.Instance.CoinsVideo.QuestButtonStateChanged += OnVideoQuestButtonStateChanged;
				SpecialQuestManager.Instance.StaminaVideo.QuestButtonStateChanged += OnVideoQuestButtonStateChanged;
				RateGame.Instance.NeedRateChanged += OnNeedRateGameChanged;
				RateGame.Instance.Rated += OnGameRated;
				SpecialQuestManager.Instance.CrossPromoQuestDA.NeedCheckForCreateButton += OnNeedCheckCreateFirstDeadAhead;
				SpecialQuestManager.Instance.CrossPromoQuestDA.HideFromPanel += OnNeedHideDeadAheadCrossPromo;
				DailyQuestManager.Instance.DailyQuestChanged += OnDailyBonusChanged;
				SpecialQuestManager.Instance.Inbox.InboxChanged += CheckInboxButton;
				FacebookManager.FbLogin.SessionStateChanged += FbLogin_SessionStateChanged;
				RouletteManager.Instance.FeatureAvailableChanged += RouletteAvailableChanged;
				break;
			}
			case PanelType.Right: {
				TimeBoxes.Instance.FeatureBecameAvailable += OnTimeBoxesFeatureBecameAvailable;
				DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Changed += OnValuePacksChanged;
				DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Changed += OnShopBundlesChanged;
				WeeklyEventManager.Instance.EventData.EventVisibleStateChanged += OnEventVisibleStateChanged;
				break;
			}
		}

		// First build for this side. Handlers that normally react to events are called here with
		// current state, so the same code decides the initial buttons.
		switch (panelType) {
			case PanelType.Left: {
				CreateCrashButton();
				CreateRateGameButton();
				CreateOrUpdateDailyQuestButton();
				OnVideoQuestButtonStateChanged(SpecialQuestManager.Instance.CoinsVideo, SpecialQuestManager.Instance.CoinsVideo.IsQuestButtonActive);
				OnVideoQuestButtonStateChanged(SpecialQuestManager.Instance.StaminaVideo, SpecialQuestManager.Instance.StaminaVideo.IsQuestButtonActive);
				TryCreateCrossPromoDeadAhead();
				TryCreateRouletteButton();
				CheckInboxButton(FacebookManager.FbRequests.Inbox.Any(), SpecialQuestManager.Instance.Inbox.IsNew);
				FbLogin_SessionStateChanged(FacebookManager.FbLogin.State);
				break;
			}
			case PanelType.Right: {
				CreateTimeBoxesButton();
				CheckSBDiscountButton();
				CheckValuePackButton();
				TryCreateWeeklyEventButton();
				break;
			}
		}

		// Forces layout so the content height includes the new buttons before the arrows are
		// worked out.
		Canvas.ForceUpdateCanvases();
		OnScrollValueChanged(scrollRect.normalizedPosition);
		// Set last, so that every creator above treats its buttons as part of the first build.
		didCreateButtons = true;
	}

	private void OnEventVisibleStateChanged(bool show) {
		if (show) {
			TryCreateWeeklyEventButton();
		}
		else {
			// The weekly event quest is reset before its button is taken away.
			SpecialQuestManager.Instance.WeeklyEventQuest.ResetQuest();
			HideButton(x => x.Type == BaseQuestButton.QuestType.WeeklyEvent);
		}
	}

	private void RouletteAvailableChanged() {
		TryCreateRouletteButton();
	}

	private void FbLogin_SessionStateChanged(FbLogin.LoginState state) {
		if (state == FbLogin.LoginState.LoggedIn) {
			// Only a transition to LoggedIn reloads the inbox; any other state is ignored.
			FacebookManager.FbRequests.LoadInbox(false);
		}
	}

	private void OnValuePacksChanged(Discount.IService service) {
		CheckValuePackButton();
	}

	private void OnShopBundlesChanged(Discount.IService service) {
		CheckSBDiscountButton();
	}

	private void AddButton(BaseQuestButton button, bool animate) {
		// Init runs before the button is parented, so each creator's later InitSpecial or Init
		// call comes after the panel side is already set.
		button.Init(panelType);
		if (animate) {
			newButtons.Add(button);
			button.transform.SetParent(newQuestsQueue, false);
		}
		else {
			visibleButtons.Add(button);
			button.transform.SetParent(scrollRect.content, false);
			// Layout is rebuilt before SetInitialPosition so the animation starts from the
			// button's laid-out spot, not from where it was instantiated.
			Canvas.ForceUpdateCanvases();
			button.QuestAnimation.SetInitialPosition(true, true);
		}
	}

	private void OnQuestButtonClicked(BaseQuestButton button) {
		// Recorded before the switch for every type, including types with no case below, which do
		// nothing further here.
		lastClickedButtonType = button.Type;
		switch (button.Type) {
			case BaseQuestButton.QuestType.CrashSupport: {
				var menu = MenuManager.Instance.GetMenu<QuestUnitMenu>();
				// The crash menu is shown with Show rather than Present and is watched through
				// MenuClosed; the handler unsubscribes itself when called.
				menu.MenuClosed += OnQuestUnitMenuClosed;
				menu.InitCrash();
				MenuManager.Instance.Show<QuestUnitMenu>();
				break;
			}
			case BaseQuestButton.QuestType.CoinsVideo:
			case BaseQuestButton.QuestType.StaminaVideo: {
				MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitVideo(button.Type, false));
				break;
			}
			case BaseQuestButton.QuestType.TimeBoxes: {
				MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init());
				break;
			}
			case BaseQuestButton.QuestType.Roulette: {
				MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitRoulette());
				break;
			}
			case BaseQuestButton.QuestType.RateGame: {
				MenuManager.Instance.Present<RateGameMenu>();
				break;
			}
			case BaseQuestButton.QuestType.DownloadDA: {
				MenuManager.Instance.Present<CrossPromoMenu>(m => m.Init(SpecialQuestManager.Instance.CrossPromoQuestDA));
				break;
			}
			case BaseQuestButton.QuestType.Trader: {
				MenuManager.Instance.Present<TraderMenu>(m => m.Init(false));
				break;
			}
			case BaseQuestButton.QuestType.Inbox: {
				MenuManager.Instance.Present<InboxMenu>();
				break;
			}
			case BaseQuestButton.QuestType.WeeklyEvent: {
				MenuManager.Instance.Present<WeeklyEventMenu>();
				break;
			}
			case BaseQuestButton.QuestType.DailyQuest: {
				DailyQuestManager.Instance.SetViewed();
				MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitDailyBonus(DailyQuestManager.Instance.Description));
				break;
			}
		}
	}

	private BaseQuestButton FindLastClickedButton() {
		// Returns the first interactable visible button of the last clicked type, or null;
		// CoAnimateButtonHiding accepts null and then only passes its turn in the queue.
		return VisibleButtons.FirstOrDefault(b => {
			return lastClickedButtonType == b.Type;
		});
	}

	private void OnQuestUnitMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options) {
		var menu = (QuestUnitMenu) commonMenu;
		// The handler unsubscribes first, so each Show of the crash menu is handled once. Only a
		// menu of type CrashSupport disables its quest and animates the button away.
		menu.MenuClosed -= OnQuestUnitMenuClosed;
		MenuManager.Instance.Hide<QuestUnitMenu>();
		switch (menu.MenuType) {
			case BaseQuestButton.QuestType.CrashSupport: {
				SpecialQuestManager.Instance.CrashQuest.Disable();
				StartCoroutine(CoAnimateButtonHiding(FindLastClickedButton()));
				break;
			}
		}
	}

	private void OnScrollValueChanged(Vector2 value) {
		float yUp = scrollRect.content.localPosition.y;
		Color colorUp = arrowUp.color;
		// The arrow fades in over the first 20 units of offset: content y of 10 gives alpha 0.5.
		// At 0 or below the alpha is 0 and the arrow is switched off.
		float alphaUp = yUp < 0 ? 0 : (yUp / 20f);
		arrowUp.gameObject.SetActive(alphaUp != 0);
		colorUp.a = alphaUp;
		arrowUp.color = colorUp;

		float viewHeight = ((RectTransform)scrollRect.transform).rect.height;
		if (viewHeight <= 0) {
			viewHeight = 0;
		}
		// The part of the content below the top edge, less the viewport height, is the hidden
		// amount below. For example, height 250, y 40 and viewport 200 give 210 - 200 = 10, so
		// alpha is 0.5.
		float yDown = scrollRect.content.rect.height - scrollRect.content.localPosition.y;
		float diffDown = yDown - viewHeight;
		Color colorDown = arrowDown.color;
		float alphaDown = diffDown < 0 ? 0 : (diffDown / 20f);
		arrowDown.gameObject.SetActive(alphaDown != 0);
		colorDown.a = alphaDown;
		arrowDown.color = colorDown;
	}


	//==========================================================================
	public IEnumerator CoAnimateCompletedAndNewQuests() {
		// Completions play first, then the queued new buttons, one after the other; both go
		// through the shared action queue.
		yield return StartCoroutine(CoAnimateCompletedQuests());
		yield return StartCoroutine(CoAnimateNewQuests());
	}

	private IEnumerator CoAnimateCompletedQuests() {
		// A snapshot is iterated because visibleButtons can change while this coroutine yields
		// between animations.
		var completeList = new List<BaseQuestButton>();

		foreach (var button in visibleButtons) {
			if (button.NeedAnimateAsCompleted) {
				completeList.Add(button);
			}
		}

		foreach (var button in completeList) {
			yield return StartCoroutine(CoAnimateCompletedQuest(button));
		}
	}

	public void AnimateCompletedQuest(BaseQuestButton button) {
		// The flag is set before queuing, so a button still waiting in newQuestsQueue also plays
		// its completion after it appears.
		button.NeedAnimateAsCompleted = true;
		EnqueueAction(() => {
			StartCoroutine(CoAnimateCompletedQuestQueuedAction(button));
		});
	}

	private IEnumerator CoAnimateCompletedQuest(BaseQuestButton button) {
		bool isFinished = false;
		// The queued action flips isFinished through its callback; this coroutine polls it each
		// frame so a caller can yield until the animation is done.
		EnqueueAction(() => {
			StartCoroutine(CoAnimateCompletedQuestQueuedAction(button, () => {
				isFinished = true;
			}));
		});
		while (!isFinished) {
			yield return null;
		}
	}

	private IEnumerator CoAnimateCompletedQuestQueuedAction(BaseQuestButton button, Action onFinish = null) {
		// A null button skips the animation and the one-second wait but still releases the queue,
		// so later actions are not blocked.
		if (button != null) {
			button.AnimateAsCompleted();
			yield return WaitFor.Second;
		}
		// The queue is released before onFinish, so the next action may already be running when
		// the waiting coroutine resumes.
		OnQueuedActionFinished();
		if (onFinish != null) {
			onFinish();
		}
	}

	private IEnumerator CoAnimateNewQuests() {
		// Before the first build is done this ends at once without queuing anything.
		if (didCreateButtons) {
			bool isFinished = false;
			EnqueueAction(() => {
				StartCoroutine(CoAnimateNewQuestsQueuedAction(() => {
					isFinished = true;
				}));
			});
			while (!isFinished) {
				yield return null;
			}
		}
	}

	private IEnumerator CoAnimateNewQuestsQueuedAction(Action onFinish) {
		const float displayDeltaTime = 0.2f;
		// If nothing is waiting, the turn ends at once; interaction is disabled only when at least
		// one button will move.
		if (newQuestsQueue.childCount == 0) {
			OnQueuedActionFinished();
			onFinish();
			yield break;
		}
		List<float> diffs = new List<float>();
		scrollCanvasGroup.interactable = false;
		VerticalLayoutGroup layoutGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
		do {
			// Always takes child 0. SetParent moves it out of the container, so the next child
			// becomes index 0, and the loop ends once the container is empty.
			var button = newQuestsQueue.GetChild(0).GetComponent<BaseQuestButton>();
			BaseQuestButton buttonRemoved = button;
			bool removed = newButtons.Remove(buttonRemoved);
			buttonRemoved.transform.SetParent(scrollRect.content, false);

			#region Content animation

			// A child that is not listed in newButtons is still moved into the content, but it is
			// neither animated nor added to visibleButtons.
			if (removed) {
				if (buttonRemoved.LastSibling) {
					visibleButtons.Add(buttonRemoved);
					buttonRemoved.transform.SetAsLastSibling();
				}
				else {
					visibleButtons.Insert(0, buttonRemoved);
					buttonRemoved.transform.SetAsFirstSibling();
				}
				Canvas.ForceUpdateCanvases();
				// With the new button in place and laid out, the y of each entry from index 1
				// onward is recorded. These become the end points of the move tweens below.
				diffs.Clear();
				for (int i = 1; i < visibleButtons.Count; i++) {
					var visibleButton = visibleButtons[i];
					diffs.Add(visibleButton.transform.localPosition.y);
				}

				// Removing the new button and rebuilding puts the other buttons back where they
				// were. Turning the layout group off keeps them there, so the tweens can move them
				// to the recorded positions.
				buttonRemoved.gameObject.SetActive(false);
				Canvas.ForceUpdateCanvases();
				layoutGroup.enabled = false;
				buttonRemoved.gameObject.SetActive(true);

				buttonRemoved.QuestAnimation.SetInitialPosition(true, true);
				// The button starts fully off to the left; the appear sequence brings it in from
				// there.
				buttonRemoved.QuestAnimation.HideToLeftImmediate();
				SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.NewQuest());
				buttonRemoved.OnAppearedOnQuestsPanel();

				var appearSequence = buttonRemoved.QuestAnimation.CreateSequenceAppear();
				// The 0.6 s pause is added at the end of the appear sequence, so the next button
				// waits for it.
				appearSequence.AppendInterval(0.6f);
				for (int i = 1; i < visibleButtons.Count; i++) {
					var visibleButton = visibleButtons[i];
					// Each move lasts 0.2 s and is inserted at time 0, so the existing buttons
					// shift while the new one slides in.
					var moveSequence = visibleButton.transform.DOLocalMoveY(diffs[i - 1], displayDeltaTime, false);
					appearSequence.Insert(0f, moveSequence);
				}
				appearSequence.Play();
				yield return appearSequence.WaitForCompletion();

				if (buttonRemoved.NeedAnimateAsCompleted) {
					buttonRemoved.AnimateAsCompleted();
					yield return WaitFor.Second;
				}
				// The layout group is turned back on after every single button, so the next
				// iteration measures from a real layout.
				layoutGroup.enabled = true;
			}

			#endregion Content animation
		} while (newQuestsQueue.childCount > 0);

		// Interaction returns only after every queued button has appeared.
		scrollCanvasGroup.interactable = true;
		OnQueuedActionFinished();
		onFinish();
	}

	private IEnumerator CoAnimateButtonHiding(BaseQuestButton buttonToHide) {
		if (buttonToHide != null) {
			// The button is disabled at once, before its turn in the queue comes, so it cannot be
			// tapped while earlier animations play.
			buttonToHide.DisableButton();
		}
		bool isFinished = false;
		EnqueueAction(() => {
			StartCoroutine(CoAnimateButtonHidingQueuedAction(buttonToHide, () => {
				isFinished = true;
			}));
		});
		while (!isFinished) {
			yield return null;
		}
	}

	private IEnumerator CoAnimateButtonHidingQueuedAction(BaseQuestButton buttonToHide, Action onFinish) {
		if (buttonToHide == null) {
			OnQueuedActionFinished();
			onFinish();
			yield break;
		}
		// Positions are measured with the button switched off, which gives the spots the buttons
		// below it will move up to. Example: hiding index 1 of 4 records the entries at 2 and 3 as
		// diffs 0 and 1.
		int index = visibleButtons.FindIndex(b => b == buttonToHide);
		buttonToHide.gameObject.SetActive(false);
		Canvas.ForceUpdateCanvases();

		List<float> diffs = new List<float>();
		for (int i = index + 1; i < visibleButtons.Count; i++) {
			var visibleButton = visibleButtons[i];
			diffs.Add(visibleButton.transform.localPosition.y);
		}
		buttonToHide.gameObject.SetActive(true);

		buttonToHide.Unsubscribe();
		buttonToHide.SetRedMark(false);

		Canvas.ForceUpdateCanvases();
		// Scrolling and layout are frozen during the tween, so the manual position changes are not
		// overridden.
		scrollRect.enabled = false;
		VerticalLayoutGroup layoutGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
		layoutGroup.enabled = false;
		scrollCanvasGroup.interactable = false;

		// Disappear and the 0.2 s moves of the buttons below start together, and the wait lasts
		// until the whole sequence is complete.
		buttonToHide.QuestAnimation.SetInitialPosition(false, true);
		var sequence = buttonToHide.QuestAnimation.CreateSequenceDisappear();
		for (int i = index + 1; i < visibleButtons.Count; i++) {
			int diffIndex = i - (index + 1);
			var visibleButton = visibleButtons[i];
			var moveSequence = visibleButton.transform.DOLocalMoveY(diffs[diffIndex], 0.2f, false);
			sequence.Insert(0f, moveSequence);
		}
		sequence.Play();
		yield return sequence.WaitForCompletion();

		Destroy(buttonToHide.gameObject);
		visibleButtons.Remove(buttonToHide);
		// Destroy takes effect at the end of the frame. Waiting one frame means the layout group
		// is turned back on only after the object has left the content.
		yield return null;

		scrollRect.enabled = true;
		layoutGroup.enabled = true;
		scrollCanvasGroup.interactable = true;
		OnQueuedActionFinished();
		onFinish();
	}
}
