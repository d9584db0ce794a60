/*
 * Shows a scrollable list of one panel per language, with the current language highlighted. Init
 * resets the scroll and viewport height and, on first use, builds the panels a frame later.
 * Picking the current language just closes the menu; picking another locks the menu, fades in a
 * foreground image, stores the language and reloads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectMenu : CommonMenu
{
	//
	// Fields
	//
	[SerializeField]
	private CanvasGroup mainContent;

	[SerializeField]
	private VerticalLayoutGroup itemPanelsParent;

	[SerializeField]
	private ScrollRect scroller;

	[SerializeField]
	private TextV2 headerText;

	[SerializeField]
	private LanguageSelectPanel prefabPanel;

	[SerializeField]
	private RawImage fadeFg;

	private List<LanguageSelectPanel> panels = new List<LanguageSelectPanel>();

	//
	// Methods
	//
	protected override void Awake()
	{
		base.Awake();

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		// watchdog on the scroll rect
		scroller.gameObject.AddComponent<ScrollRectWatchDog>();

		// Clears whatever children the parent holds at startup so only panels built by
		// CreateItemPanel remain.
		for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
		{
			Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
		}

		headerText.text = "Choose language:";
	}

	public override void Hide()
	{
		base.Hide();

		// hide the menu completely after it's closed,
		gameObject.SetActive(false);
		// The object is deactivated and hide-finished is raised at once, with no closing
		// animation.
		RaiseHideFinished();
	}

	public void Init()
	{
		// always scroll to top
		scroller.normalizedPosition = new Vector2(0.0f, 1.0f);

		// set the height so the panels are not cut in the middle
		LayoutElement layout = scroller.viewport.GetComponent<LayoutElement>();
		float visibleCount = 8.0f;
		// visibleCount is always clamped to 5.5, giving 5.5 * 44 + 4.5 * 1 = 246.5 for the
		// preferred height.
		if (visibleCount > 5.5f)
			visibleCount = 5.5f;
		const float spaceSize = 1;
		const float panelHeight = 44;
		layout.preferredHeight = visibleCount * panelHeight + (visibleCount - 1) * spaceSize;

		if (panels.Count == 0)
		{
			StartCoroutine(CoDelayedInitItems());
		}
	}

	private IEnumerator CoDelayedInitItems()
	{
		yield return null;
		// Checked again after the wait because Init can start several coroutines before a frame
		// passes; the first one to run fills the list and the rest do nothing.
		if (panels.Count == 0)
		{
			LocalizationManager.LanguageCode current = LocalizationManager.Instance.CurrentLanguageCode;
			for (int i = 0; i < EnumUtil.GetLength<LocalizationManager.LanguageCode>(); i++)
			{
				// Expects LanguageCode values numbered 0 to count - 1.
				LocalizationManager.LanguageCode code = (LocalizationManager.LanguageCode)i;
				CreateItemPanel(code, isHighlighted: code == current);
			}
		}
	}

	private void CreateItemPanel(LocalizationManager.LanguageCode languageCode, bool isHighlighted)
	{
		// create panel below the starting panels
		LanguageSelectPanel panel = Instantiate(prefabPanel, itemPanelsParent.transform, false);
		RectTransform newRectTransform = (RectTransform)panel.transform;

		panel.Init(languageCode, isHighlighted);
		panel.PanelClicked += OnPanelPressed;
		panels.Add(panel);
	}
    
	// ###### callbacks #######
	private void OnPanelPressed(LanguageSelectPanel panel)
	{
		// Converts by numeric value, so Language and LanguageCode must list languages in the same
		// order.
		LocalizationManager.Language selectedLanguage = (LocalizationManager.Language)panel.LanguageCode;
		if (LocalizationManager.Instance.CurrentLanguage == selectedLanguage)
		{
			RaiseMenuClosed();
			return;
		}

		AnimateLanguageChange(selectedLanguage);
	}
    
	// ###### animations #######
	private void AnimateLanguageChange(LocalizationManager.Language language)
	{
		Lock();

		mainContent.DOFade(0.0f, 0.1f);

		fadeFg.gameObject.SetActive(true);
		fadeFg.DOFade(1.0f, 0.5f).SetEase(Ease.Linear)
			.OnComplete(() =>
				{
					// The language is set only after the 0.5 s fade-in completes, and the scene
					// reload follows at once; the menu never unlocks itself.
					LocalizationManager.Instance.CurrentLanguage = language;
					SceneSwitcher.Instance.ReloadScene();
				});
	}
}
