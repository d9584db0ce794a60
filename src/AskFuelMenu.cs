/*
 * Builds a Facebook friend picker that either asks for fuel or sends fuel, depending on the mode
 * given to Init. Show subscribes to friend-list events, starts loading the list and shows the
 * activity indicator while loading. Each time the list state changes, the grid is rebuilt with one
 * checked panel per permitted friend. A select-all toggle and the individual panels drive each
 * other, and the action button is usable only while at least one panel is checked. Init is
 * expected before Show so that mode, captions and the toggle are set when panels are built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AskFuelMenu : WindowMenu
{
	[SerializeField] private PrefabInstance toggleSelectAllInstance;
	[SerializeField] private TextV2 caption;
	[SerializeField] private Button button;
	[SerializeField] private GridLayoutGroup gridLayoutGroup;
	[SerializeField] private AskFuelMenuPanel panelPrefab;
	[SerializeField] private TextV2 textTomorrow;
	[SerializeField] private RectTransform activityIndicator;

	private FbRequests.RequestMode mode;
	private List<AskFuelMenuPanel> panels = new List<AskFuelMenuPanel>();
	
	/// <summary>
	/// Set while the code changes SelectAllToggle itself, so OnSelectAllToggleChanged does not
	/// overwrite every panel's state.
	/// </summary>
	private bool ignoreToggleEvent;
	private Toggle selectAllToggle;
	private Toggle SelectAllToggle => selectAllToggle ?? (selectAllToggle = toggleSelectAllInstance.GetInstance<Toggle>());

	protected override void Awake()
	{
		base.Awake();
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
		SelectAllToggle.onValueChanged.AddListener(OnSelectAllToggleChanged);
		SelectAllToggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("menu.askfuel.selectall");
		button.onClick.AddListener(OnButtonClicked);
	}

	public void Init(FbRequests.RequestMode mode)
	{
		this.mode = mode;
		caption.text = LocalizationManager.Instance.Get(mode == FbRequests.RequestMode.AskFuel ? "menu.askfuel.askfuel" : "menu.askfuel.sendfuel");
		button.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get(mode == FbRequests.RequestMode.AskFuel ? "gui.btn.ask" : "gui.btn.send");
		
		// Turns the toggle on to match new panels, which always start checked, without the
		// callback touching any existing panels.
		ignoreToggleEvent = true;
		SelectAllToggle.isOn = true;
		ignoreToggleEvent = false;

		textTomorrow.text = LocalizationManager.Instance.Get(mode == FbRequests.RequestMode.AskFuel ? "menu.askfuel.asklimit": "menu.askfuel.sendlimit");
	}

	public override void Show()
	{
		base.Show();
		Subscribe();
		FacebookManager.FbFriends.LoadFriendList();
	}

	public override void Hide()
	{
		Unsubscribe();
		base.Hide();
	}

	private void OnDisable()
	{
		Unsubscribe();
	}

	private void Subscribe()
	{
		FacebookManager.FbFriends.FriendListLoadingStateChanged += FbFriends_FriendListLoadingStateChanged;
		// Each handler is called at once with the current state, so the indicator and grid are
		// right even if no change event follows.
		FbFriends_FriendListLoadingStateChanged(FacebookManager.FbFriends.IsLoadingFriendList);
		FacebookManager.FbFriends.FriendListStateChanged += FbFriends_FriendListStateChanged;
		FbFriends_FriendListStateChanged(FacebookManager.FbFriends.HasFriendList);
	}

	private void Unsubscribe()
	{
		FacebookManager.FbFriends.FriendListLoadingStateChanged -= FbFriends_FriendListLoadingStateChanged;
		FacebookManager.FbFriends.FriendListStateChanged -= FbFriends_FriendListStateChanged;
	}

	private void FbFriends_FriendListLoadingStateChanged(bool isLoading)
	{
		activityIndicator.gameObject.SetActive(isLoading);
	}

	private void FbFriends_FriendListStateChanged(bool hasList)
	{
		// Removes every child of the grid, not just tracked panels, so a list that is lost or
		// reloaded leaves no stale entries.
		int childs = gridLayoutGroup.transform.childCount;
		for (int i = childs - 1; i >= 0; i--)
			Destroy(gridLayoutGroup.transform.GetChild(i).gameObject);
		panels.Clear();

		var anyFriend = false;
		if (hasList)
		{
			var permitedFriends = FacebookManager.FbRequests.GetPermittedFriends(mode);
			foreach (var friend in permitedFriends)
			{
				var panel = Instantiate(panelPrefab, gridLayoutGroup.transform, false);
				panel.Init(friend);
				panels.Add(panel);
				panel.Clicked += OnPanelClicked;
				panel.gameObject.SetActive(true);
				anyFriend = true;
			}
		}

		// The limit text appears whenever no panel was created, both when no friend is permitted
		// and when no list exists.
		textTomorrow.gameObject.SetActive(!anyFriend);
		UpdateButton();
	}

	private void UpdateButton()
	{
		var hasFriendList = FacebookManager.FbFriends.HasFriendList;
		// With no friend list or no checked panel, the button is passed false, for example right
		// after every panel is unchecked.
		var anySelected = hasFriendList && panels.Any(p => p.IsChecked);
		Disabler.SetUIElementInteractableOrGrayscale(button, anySelected);
	}

	private void OnButtonClicked()
	{
		// This query runs only when SendRequest enumerates it, reading the check state at that
		// moment.
		var selectedFriends = panels.Where(p => p.IsChecked)
			.Select(p => p.Friend);
		FacebookManager.FbRequests.SendRequest(mode, selectedFriends, success =>
		{
			// On a failed request the menu stays open, so the user can try again.
			if (success)
				RaiseMenuClosed();
		});
	}

	private void OnSelectAllToggleChanged(bool isOn)
	{
		if (ignoreToggleEvent)
			return;

		SelectAllToggle.isOn = isOn;
		// Setting IsChecked does not raise a panel's Clicked event, so this loop does not re-enter
		// OnPanelClicked.
		foreach (var panel in panels)
			panel.IsChecked = isOn;
		UpdateButton();
	}

	private void OnPanelClicked(bool isChecked)
	{
		// Unchecking any one panel clears select-all but leaves the other panels as they are.
		// Checking every panel by hand does not turn select-all back on.
		if (!isChecked && SelectAllToggle.isOn)
		{
			ignoreToggleEvent = true;
			SelectAllToggle.isOn = false;
			ignoreToggleEvent = false;
		}

		UpdateButton();
	}
}
