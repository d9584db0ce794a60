/*
 * Stamina links menu with four fixed panels, whose caption switches when stamina is full. Awake
 * wires the video and open-link panels to their handlers and adds a fuel bar under the content's
 * holder. It also subscribes to stamina changes and application resume, and OnDestroy unsubscribes
 * both. Stamina changes refresh the video panel, and resume refreshes the open-link panel while
 * the menu is showing.
 */
using UnityEngine;

public class StaminaMenu : LinksMenu
{
    private const string CaptionKey = "gui.menu.stamina.title";

    private const string CaptionKeyFullStamina = "gui.menu.stamina.titleFull";

    private static readonly LinksMenuPanel.LinksMenuPanelType[] Panels = new LinksMenuPanel.LinksMenuPanelType[]
    {
        LinksMenuPanel.LinksMenuPanelType.facebookFuel,
        LinksMenuPanel.LinksMenuPanelType.MilitaryCasePack,
        LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo,
        LinksMenuPanel.LinksMenuPanelType.openDeadahead
    };

    [SerializeField]
    private FuelBar fuelBarPrefab;

    [SerializeField]
    private Color textColor;

    [SerializeField]
    private Color outlineColor;

    protected override string Caption
    {
        get
        {
            // For example, with Stamina 10 and MaxStamina 10 the full-stamina key is chosen, and
            // with 9 of 10 the plain key.
            return StaminaManager.Instance.Stamina >= StaminaManager.Instance.MaxStamina ? CaptionKeyFullStamina : CaptionKey;
        }
    }

    protected override LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn
    {
        get
        {
            return Panels;
        }
    }

    protected override void Awake()
    {
        // base.Awake must run first so SpawnedPanels holds the panels indexed below; a type
        // missing from Panels throws there.
        base.Awake();
        SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo].ButtonClicked += OnVideoPanelButtonClicked;
        SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.openDeadahead].ButtonClicked += OnOpenDaClicked;
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
        FuelBar fuelBar = Object.Instantiate(fuelBarPrefab);
        fuelBar.SetTimerTextStyle(textColor, outlineColor, false);
        fuelBar.transform.position = Vector3.zero;
        fuelBar.UITransform.pivot = new Vector2(0.5f, 0.5f);
        // Keeps the bar's current width and sets its height to 30.
        fuelBar.UITransform.sizeDelta = new Vector2(fuelBar.UITransform.rect.width, 30f);
        LinksMenuContent.FuelBarHolder.gameObject.SetActive(true);
        fuelBar.transform.SetParent(LinksMenuContent.FuelBarHolder.transform, false);
        fuelBar.transform.SetAsLastSibling();
        // Selects the first rect layout stored in the changer.
        LinksMenuContent.RectTransformChanger.RectParamsIndex = 0;
        Game.Instance.ApplicationResumed += OnApplicationResumed;
    }

    private void OnApplicationResumed()
    {
        if (IsShowing)
        {
            SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.openDeadahead].UpdatePanel();
        }
    }

    private void OnVideoPanelButtonClicked()
    {
        MenuManager.Instance.Present<QuestUnitMenu>(delegate (QuestUnitMenu m)
       {
           m.InitVideo(BaseQuestButton.QuestType.StaminaVideo, false);
        }, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
    }

    private void OnOpenDaClicked()
    {
        DeeplinksManager.Instance.OpenDeadahead();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Game.Instance != null)
        {
            Game.Instance.ApplicationResumed -= OnApplicationResumed;
        }

        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
    }

    private void OnStaminaChanged(int oldValue, int value)
    {
        // The caption is refreshed here only when stamina becomes full; otherwise it changes on
        // the next Show.
        if (StaminaManager.Instance.IsFull)
        {
            LinksMenuContent.Caption = LocalizationManager.Instance.Get(Caption);
        }

        SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo].UpdatePanel();
    }
}
