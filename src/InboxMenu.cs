/*
 * Lists the player's Facebook inbox requests as fuel panels and lets the player accept fuel gifts
 * or answer fuel requests. Show subscribes to inbox, loading-state and stamina events and asks for
 * an inbox load; Hide and OnDisable unsubscribe. Every inbox change destroys and rebuilds all
 * panels, while accepting or sending removes single panels locally and closes the menu once none
 * remain. Stamina decides whether accept buttons are grayed, since fuel is refused while stamina
 * is full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InboxMenu : WindowMenu
{
	//
	// Fields
	//
	[SerializeField]
	private TextV2 caption;

	[SerializeField]
	private Button buttonAcceptAll;

	[SerializeField]
	private VerticalLayoutGroup scrollContent;

	[SerializeField]
	private InboxMenuPanelFuel panelPrefabFuel;

	[SerializeField]
	private RectTransform activityIndicator;
  

	/// <summary>
	/// Mirrors the children built by CreatePanels; single-panel removals must drop entries here
	/// too, because CloseIfEmpty checks only this list.
	/// </summary>
	private List<InboxMenuPanel> panels = new List<InboxMenuPanel>();

	/// <summary>
	/// Set only while RemoveInboxRequest calls into FbRequests, so an inbox change raised during
	/// that call doesn't rebuild the panels.
	/// </summary>
	private bool ignoreInboxChangedEvent;

	//
	// Methods
	//
	protected override void Awake()
	{

		base.Awake();
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		caption.text = LocalizationManager.Instance.Get("menu.Inbox.Title");
		buttonAcceptAll.onClick.AddListener(OnButtonAcceptAllClicked);
		buttonAcceptAll.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("menu.Inbox.AcceptAll");
	}

	public override void Show()
	{
		base.Show();

		Subscribe();

		FacebookManager.FbRequests.LoadInbox(force: false);
	}

	public override void Hide()
	{
		// Unsubscribe runs from both Hide and OnDisable; removing a handler that isn't attached is
		// a no-op for C# events, so the second call does nothing.
		Unsubscribe();
		base.Hide();
	}

	private void OnDisable()
	{
		Unsubscribe();
	}

	private void Subscribe()
	{
		FacebookManager.FbRequests.InboxChanged += OnInboxChanged;
		// Each subscription is followed by a direct call with the current state so the view is
		// right before any event arrives; allowClosing is false here so an empty inbox doesn't
		// close the menu as it opens.
		OnInboxChangedInternal(FacebookManager.FbRequests.Inbox.Any(), allowClosing: false);

		FacebookManager.FbRequests.InboxLoadingStateChanged += OnInboxLoadingStateChanged;
		OnInboxLoadingStateChanged(FacebookManager.FbRequests.IsLoadingInbox);

		StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
		OnStaminaChanged(StaminaManager.Instance.Stamina, StaminaManager.Instance.Stamina);
	}

	private void Unsubscribe()
	{
		FacebookManager.FbRequests.InboxChanged -= OnInboxChanged;
		FacebookManager.FbRequests.InboxLoadingStateChanged -= OnInboxLoadingStateChanged;
		StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
	}

	private void OnInboxChanged(bool hasInboxItems, bool hasNewItems)
	{
		OnInboxChangedInternal(hasInboxItems, allowClosing: true);
	}

	private void OnInboxChangedInternal(bool hasInboxItems, bool allowClosing)
	{
		if (ignoreInboxChangedEvent)
			return;

		CreatePanels();

		if (!hasInboxItems)
		{
			if (allowClosing)
				RaiseMenuClosed();
		}
	}

	private void OnInboxLoadingStateChanged(bool isLoading)
	{
		activityIndicator.gameObject.SetActive(isLoading);
	}

	private void OnStaminaChanged(int oldValue, int value)
	{
		UpdateButtons();
	}

	private void UpdateButtons()
	{
		UpdateAcceptAllButton();
		UpdatePanelButtons();
	}

	private void UpdateAcceptAllButton()
	{
		bool disabled;
		if (StaminaManager.Instance.IsFull)
		{
			disabled = true;
		}
		else
		{
            // Gray when stamina is full or when no panel holds a fuel gift to accept; AskFuel
            // panels don't count.
            disabled = !panels.Any(p => p.PanelType == InboxMenuPanel.PanelTypeEnum.Fuel &&
                                       ((InboxMenuPanelFuel)p).RequestMode == FbRequests.RequestMode.SendFuel);
		}

		Disabler.SetUIElementGrayscale(buttonAcceptAll.transform, disabled);
	}

	private void UpdatePanelButtons()
	{
		bool isStaminaFull = StaminaManager.Instance.IsFull;

		foreach (InboxMenuPanel p in panels)
		{
			if (p.PanelType == InboxMenuPanel.PanelTypeEnum.Fuel)
			{
				InboxMenuPanelFuel panelFuel = (InboxMenuPanelFuel)p;
				if (panelFuel.RequestMode == FbRequests.RequestMode.SendFuel)
				{
					panelFuel.SetButtonActive(!isStaminaFull);
				}
			}
		}
	}

	private void OnButtonAcceptAllClicked()
	{
		if (StaminaManager.Instance.IsFull)
		{
			ShowFuelIsFullWarning();
			return;
		}

		int staminaNeeded = StaminaManager.Instance.MaxStamina -
			StaminaManager.Instance.Stamina;

		int staminaInRequest = WebConfigParams.Instance.StaminaPerFacebookRequest;
		// Rounds up: with 13 stamina missing and 5 per request, 13 / 5 = 2 remainder 3, so 3
		// requests are accepted and 15 stamina is given.
		int requestsNeeded = staminaNeeded / staminaInRequest;
		if (staminaNeeded % staminaInRequest > 0)
			requestsNeeded++;

		List<InboxMenuPanelFuel> panelsToAccept = new List<InboxMenuPanelFuel>();
		// Gifts are taken in panel order, which follows the inbox order used by CreatePanels.
		foreach (InboxMenuPanel panel in panels)
		{
			if (panelsToAccept.Count >= requestsNeeded)
				break;

			if (panel.PanelType != InboxMenuPanel.PanelTypeEnum.Fuel)
				continue;

			InboxMenuPanelFuel p = (InboxMenuPanelFuel)panel;
			if (p.RequestMode == FbRequests.RequestMode.SendFuel)
			{
				panelsToAccept.Add(p);
			}
		}

		if (panelsToAccept.Count == 0)
			return;

		QuestReward r = new QuestReward
			{
				Stamina = panelsToAccept.Count * staminaInRequest,
			};

		r.Give(animate: true, markAsGiven: true, seed: DropManager.RandomSeed.Common);
		Analytics.Instance.LogRewardReceived("FBAcceptFuelAll", r);

		Vector3[] wc = new Vector3[4];
        ((RectTransform)buttonAcceptAll.transform).GetWorldCorners(wc);
		// Corners 0 and 2 are bottom-left and top-right, so their midpoint is the button's center,
		// where the flying reward starts.
		Vector3 worldPos = (wc[0] + wc[2]) / 2.0f;

		Game.Instance.FlyingRewardAnimator.AnimateReward(r,
			(rewardType, positions) =>
			{
				positions.StartPosition = new FlyingMoney.AnimPosition(worldPos);
			});

		foreach (InboxMenuPanelFuel p in panelsToAccept)
		{
			RemoveInboxRequest(panel: p);
		}

		CloseIfEmpty();
	}

	private void CloseIfEmpty()
	{
		if (panels.Count == 0)
		{
			RaiseMenuClosed();
		}
	}

	private void DestroyPanels()
	{
		// Walks children from last to first and destroys every child of the scroll content, not
		// just the entries in panels.
		int total = scrollContent.transform.childCount;
		for (int i = total - 1; i >= 0; i--)
		{
			Destroy(scrollContent.transform.GetChild(i).gameObject);
		}

		panels.Clear();
	}

	private void CreatePanels()
	{
		DestroyPanels();

		IEnumerable<FbRequests.InboxItem> inboxRequests = FacebookManager.FbRequests.Inbox;
		foreach (FbRequests.InboxItem item in inboxRequests)
		{
			InboxMenuPanelFuel panel = Instantiate(panelPrefabFuel, scrollContent.transform, false);
			panel.Init(item.Mode, item.FbFriend);
			panels.Add(panel);
			panel.ButtonClicked += OnPanelButtonClicked;

			panel.gameObject.SetActive(true);
		}

		// Runs after all panels exist so their gray state matches current stamina.
		UpdateButtons();
	}

	private void OnPanelButtonClicked(InboxMenuPanelFuel panel)
	{
		switch (panel.RequestMode)
		{
			case FbRequests.RequestMode.SendFuel:
				if (StaminaManager.Instance.IsFull)
				{
					ShowFuelIsFullWarning();
				}
				else
				{
					AcceptFuel(panel);
				}
				break;

			case FbRequests.RequestMode.AskFuel:
				// Answering a fuel request sends a SendFuel request back to that one friend; the
				// panel is removed only if the send succeeds.
				FacebookManager.FbRequests.SendRequest(FbRequests.RequestMode.SendFuel, new FbFriend[] { panel.FbFriend }, success =>
					{
						Debug.Log("InboxMenu, send request done");
						if (success)
							SendFuel(panel);
					});
				break;
		}
	}

	private void ShowFuelIsFullWarning()
	{
		WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("menu.Inbox.FuelIsFull"));
	}

	private void AcceptFuel(InboxMenuPanelFuel panel)
	{
		if (panel.RequestMode != FbRequests.RequestMode.SendFuel)
		{
			// Only SendFuel panels may be accepted; OnPanelButtonClicked checks the mode before
			// calling, so this throws only on misuse.
			throw new InvalidOperationException(panel.RequestMode.ToString());
		}

		QuestReward r = new QuestReward
			{
				Stamina = WebConfigParams.Instance.StaminaPerFacebookRequest,
			};

		r.Give(animate: true, markAsGiven: true, seed: DropManager.RandomSeed.Common);
		Analytics.Instance.LogRewardReceived("FBAcceptFuelOne", r);
		
		Vector3[] wc = new Vector3[4];
		((RectTransform)panel.Button.transform).GetWorldCorners(wc);
		Vector3 worldPos = (wc[0] + wc[2]) / 2.0f;
        
		Game.Instance.FlyingRewardAnimator.AnimateReward(r,
			(rewardType, positions) =>
			{
				positions.StartPosition = new FlyingMoney.AnimPosition(worldPos);
			});

		RemoveInboxRequest(panel);
		CloseIfEmpty();
	}

	private void SendFuel(InboxMenuPanelFuel panel)
	{
		if (panel.RequestMode != FbRequests.RequestMode.AskFuel)
			throw new InvalidOperationException(panel.RequestMode.ToString());

		RemoveInboxRequest(panel);
		CloseIfEmpty();
	}

	private void RemoveInboxRequest(InboxMenuPanelFuel panel)
	{
		// The flag is cleared right after the call, so only events raised synchronously inside it
		// are ignored; this panel is then removed by hand instead of rebuilding every panel.
		ignoreInboxChangedEvent = true;
		FacebookManager.FbRequests.RemoveInboxRequest(panel.FbFriend.Id, panel.RequestMode);
		ignoreInboxChangedEvent = false;
		panels.Remove(panel);
		Destroy(panel.gameObject);
	}
}
