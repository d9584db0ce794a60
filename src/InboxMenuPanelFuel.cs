/*
 * One inbox row for a friend's fuel request: Init stores the mode and friend and fills the texts
 * and picture, and button clicks are forwarded to InboxMenu through ButtonClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InboxMenuPanelFuel : InboxMenuPanel
{
	//
	// Fields
	//
	[SerializeField]
	private FbUserPicture fbUserPicture;

	[SerializeField]
	private TextV2 textTop;

	[SerializeField]
	private TextV2 textBottom;

	[SerializeField]
	private GreenButton button;

    /// <summary>
    /// Starts with an empty handler so OnButtonClicked can invoke it without a null check.
    /// </summary>
    public event Action<InboxMenuPanelFuel> ButtonClicked = (a) => { };

	//
	// Properties
	//
	public FbRequests.RequestMode RequestMode { get; private set; }

	public FbFriend FbFriend { get; private set; }

	public Button Button { get { return this.button; } }

	public override PanelTypeEnum PanelType { get { return PanelTypeEnum.Fuel; } }

	//
	// Methods
	//
	private void Awake()
	{
		button.onClick.AddListener(OnButtonClicked);
	}

	public void Init(FbRequests.RequestMode mode, FbFriend fbFriend)
	{
		RequestMode = mode;
		FbFriend = fbFriend;

		string top;
		string bottom;
		// Any mode other than SendFuel gets the asking-for-help texts; the friend's name fills the
		// format placeholder.
		if (mode == FbRequests.RequestMode.SendFuel)
		{
			top = LocalizationManager.Instance.Get("menu.Inbox.GotGift");
			bottom = string.Format(LocalizationManager.Instance.Get("menu.Inbox.SentYouFuel"), fbFriend.Name);
		}
		else
		{
			top = LocalizationManager.Instance.Get("menu.Inbox.NeedHelp");
			bottom = string.Format(LocalizationManager.Instance.Get("menu.Inbox.AskedFuel"), fbFriend.Name);
		}

		textTop.text = top;
		textBottom.text = bottom;
		// AskFuel shows a send label and every other mode an accept label.
		button.Text.text = LocalizationManager.Instance.Get(mode == FbRequests.RequestMode.AskFuel ?
			"gui.btn.send" : "menu.Inbox.Accept");

		fbUserPicture.Init(fbFriend.Id);
	}

	private void OnButtonClicked()
	{
		ButtonClicked(this);
	}

	public void SetButtonActive(bool active)
	{
		Disabler.SetUIElementGrayscale(button.transform, !active);
	}
}
