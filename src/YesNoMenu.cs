/*
 * Abstract base for two-button confirmation windows. Awake wires the close, yes and no buttons to
 * abstract handlers, sets localized button captions, and then calls SetTexts so the subclass can
 * fill the description. Show and Hide also start the character's appear and disappear animations
 * after the base call.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class YesNoMenu : WindowMenu
{
	[SerializeField]
	private Button buttonYes;

	[SerializeField]
	private Button buttonNo;

	[SerializeField]
	private TextV2 description;

	[SerializeField]
	private TextV2 yesText;

	[SerializeField]
	private TextV2 noText;

	[SerializeField]
	private Character character;

	protected TextV2 Description
	{
		get
		{
			return description;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		ButtonClose.onClick.AddListener(OnClickClose);
		buttonYes.onClick.AddListener(OnClickYes);
		buttonNo.onClick.AddListener(OnClickNo);
		yesText.text = LocalizationManager.Instance.Get("gui.btn.yes");
		noText.text = LocalizationManager.Instance.Get("gui.btn.no");
		SetTexts();
	}

	protected abstract void SetTexts();

	public override void Show()
	{
		base.Show();
		character.BeginAppearing();
	}

	public override void Hide()
	{
		base.Hide();
		character.BeginDisappearing();
	}

	protected abstract void OnClickClose();

	protected abstract void OnClickNo();

	protected abstract void OnClickYes();
}
