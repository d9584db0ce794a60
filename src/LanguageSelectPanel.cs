/*
 * One language row in LanguageSelectMenu: Init sets the flag, highlight color and language label,
 * and clicks are passed on through PanelClicked. While the row is enabled, the label is drawn in
 * that language's own font. OnDisable switches it back to the default font and asks
 * FontsController to unload that language's library.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectPanel : MonoBehaviour
{
	//
	// Constants
	//

	public const int PanelDefaultHeight = 44;

	//
	// Static
	//
	private static readonly Color32 ColorNormal = new Color32(190, 190, 174, 255);
	private static readonly Color32 ColorHighlighted = new Color32(146, 150, 133, 255);

	//
	// Fields
	//
	[SerializeField]
	private Image flagImage;

	[SerializeField]
	private Button button;

	[SerializeField]
	private SpriteHolder spriteHolderFlags;

	[SerializeField]
	private TextV2 textLanguage;

	private bool panelInitComplete;

    public event Action<LanguageSelectPanel> PanelClicked = (a) => { };

    //
    // Properties
    //
    public LocalizationManager.LanguageCode LanguageCode { get; private set; }

    //
    // Methods
    //
    private void Awake()
	{
		button.onClick.AddListener(OnButtonClicked);
	}

	private void OnEnable()
	{
		InitFont();
	}

	private void OnDisable()
	{
		// Nothing to release before Init has run, since no language library was picked for this
		// row.
		if (!panelInitComplete)
			return;

		if (Game.Instance == null)
			return;

		textLanguage.font = Game.Instance.FontsController.DefaultLibrary.Arial10;
		Game.Instance.FontsController.TryUnloadLibrary(FontsController.GetLibraryByCode(LanguageCode));
	}

	private void InitFont()
	{
		// OnEnable can run before Init, so this waits for Init to mark the panel ready and call
		// it.
		if (!panelInitComplete)
			return;

		textLanguage.DenyFontReplacing = true;

		FontsController.FontsLibraryType libraryType = FontsController.GetLibraryByCode(LanguageCode);
		BMFont defaultFont = Game.Instance.FontsController.DefaultLibrary.Arial10;
		textLanguage.font = Game.Instance.FontsController.GetOverrideFont(libraryType, defaultFont);

		textLanguage.text = LocalizationManager.Instance.GetLanguageText(LanguageCode);
	}

	public void Init(LocalizationManager.LanguageCode languageCode,
		bool isHighlighted)
	{
		LanguageCode = languageCode;

		flagImage.sprite = spriteHolderFlags.GetSprite(languageCode.ToString());

		// The row's own Image is tinted darker when it is the current language.
		gameObject.GetComponent<Image>().color = isHighlighted ? ColorHighlighted : ColorNormal;

		panelInitComplete = true;
		InitFont();
	}
	
	private void OnButtonClicked()
	{
		PanelClicked(this);
	}
}
