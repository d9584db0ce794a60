/*
 * Shows one friend's name and picture with a checkbox drawn by a SectionSelector, where section 0
 * means checked and 1 means unchecked. A button click flips the state and raises Clicked with the
 * new value. Changing IsChecked or calling Init only updates the state, without raising Clicked.
 * Init always starts a panel checked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AskFuelMenuPanel : MonoBehaviour
{
	[SerializeField] private Image checkboxImage;
	[SerializeField] private SectionSelector checkboxSelector;
	[SerializeField] private Button button;
	[SerializeField] private TextV2 textFriendName;
	[SerializeField] private FbUserPicture fbUserPicture;

	private bool isChecked;
	
	public event Action<bool> Clicked = a => { };

	public bool IsChecked
	{
		get { return isChecked; }
		set { SetChecked(value); }
	}

	public FbFriend Friend { get; private set; }

	private void Awake()
	{
		button.onClick.AddListener(OnButtonClicked);
	}

	public void Init(FbFriend friend)
	{
		Friend = friend;
		SetChecked(true);
		textFriendName.text = friend.Name;
		fbUserPicture.Init(friend.Id);
	}

	private void SetChecked(bool isChecked)
	{
		this.isChecked = isChecked;
		checkboxSelector.ActiveSectionIndex = isChecked ? 0 : 1;
	}

	private void OnButtonClicked()
	{
		SetChecked(!isChecked);
		Clicked(isChecked);
	}
}
