/*
 * Congratulates the player on clearing the active set, showing earned versus maximum stars, and
 * records that this menu has been shown for that set. Closing it fades the canvas out over
 * ShowTime before deactivating. The OK button closes the menu and opens the set selection menu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SetCompletedMenu : CommonMenu
{
	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private RawImage fadeImage;

	[SerializeField]
	private TextV2 caption0;

	[SerializeField]
	private TextV2 caption1;

	[SerializeField]
	private Button buttonOk;

	[SerializeField]
	private TextV2 textOk;

	[SerializeField]
	private TextV2 barText;

	protected override void Awake()
	{
		base.Awake();
		buttonOk.onClick.AddListener(OnButtonOkClicked);
	}

	public override void ShowFade()
	{
		if (fadeImage != null)
		{
			fadeImage.DOFade(0.6f, 0.1f);
		}
	}

	public override void HideFade()
	{
		if (fadeImage != null)
		{
			fadeImage.DOFade(0f, 0.1f);
		}
	}

	public override void Show()
	{
		base.Show();
		ShowFade();
		canvasGroup.alpha = 1f;
		int activeSet = SetManager.Instance.ActiveSet;
		int earnedStars = MissionsStorage.Instance.GetEarnedStars(activeSet);
		int maxStars = MissionsStorage.Instance.GetMaxStars(activeSet);
		barText.text = $"{earnedStars}/{maxStars}";
		SetManager.Instance.MarkSetCompletedMenuAsShowed(activeSet);
		caption0.text = LocalizationManager.Instance.Get("gui.menu.setcompleted.congratulations");
		// The localized format string receives the active set number as argument {0}.
		caption1.text = string.Format(LocalizationManager.Instance.Get("gui.menu.setcompleted.locationcleared"), activeSet);
		textOk.text = LocalizationManager.Instance.Get("gui.btn.ok");
	}

	public override void Hide()
	{
		base.Hide();
		canvasGroup.alpha = 1f;
		// Alpha is reset to 1 so the fade always starts fully visible. Deactivation and
		// HideFinished happen only after the fade completes.
		canvasGroup.DOFade(0f, ShowTime).OnComplete(delegate
		{
			base.gameObject.SetActive(false);
			RaiseHideFinished();
		});
		HideFade();
	}

	private void OnButtonOkClicked()
	{
		RaiseMenuClosed();
		// The menu is closed before the set selection menu is presented.
		MenuManager.Instance.Present((SetSelectMenu_v2 m)
			=> { m.Init(true); });
	}
}
