/*
 * Base class for windows that show a localized caption, a giver image and a vertical list of link
 * panels. Subclasses supply the caption key and the panel types. Awake builds one panel per type
 * and stores it by type so subclasses can reach it. Show fills the caption, image and panels each
 * time the menu opens.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class LinksMenu : WindowMenu
{
    [SerializeField]
    private Sprite giverSprite;
    [SerializeField]
    private PrefabInstance linksMenuContentInstance;
    /// <summary>
    /// Resolved on first use and cached; stays null until LinksMenuContent is first read.
    /// </summary>
    private LinksMenuContent linksMenuContent;
    /// <summary>
    /// Null until Awake runs, so subclasses must call base.Awake before indexing SpawnedPanels.
    /// </summary>
    private System.Collections.Generic.Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> spawnedPanels;

    protected override Button ButtonClose
    {
        get
        {
            return LinksMenuContent.ButtonClose;
        }
    }

    protected override CanvasGroup CanvasGroup
    {
        get
        {
            return LinksMenuContent.CanvasGroup;
        }
    }

    protected System.Collections.Generic.Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> SpawnedPanels
    {
        get
        {
            return spawnedPanels;
        }
    }

    protected LinksMenuContent LinksMenuContent
    {
        get
        {
            // The ?? runs GetInstance only while the cache is empty, so every later read returns
            // the same content object.
            return linksMenuContent ?? (linksMenuContent = linksMenuContentInstance.GetInstance<LinksMenuContent>());
        }
    }

    protected abstract string Caption { get; }

    protected abstract LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn { get; }

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        spawnedPanels = new System.Collections.Generic.Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel>();
        // Dictionary.Add throws if PanelsToSpawn lists the same type twice.
        foreach (LinksMenuPanel.LinksMenuPanelType type in PanelsToSpawn)
        {
            LinksMenuPanel linksMenuPanel = Object.Instantiate(LinksMenuContent.PanelPrefab);
            // Passing false keeps the prefab's local layout values instead of its world position.
            linksMenuPanel.transform.SetParent(LinksMenuContent.PanelsHolder.transform, false);
            linksMenuPanel.Init(type);
            spawnedPanels.Add(type, linksMenuPanel);
        }
    }

    public override void Show()
    {
        base.Show();
        // Caption is localized again on every Show because a subclass may return a different key
        // each time.
        LinksMenuContent.Caption = LocalizationManager.Instance.Get(Caption);
        LinksMenuContent.GiverImage.sprite = giverSprite;
        foreach (System.Collections.Generic.KeyValuePair<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> spawnedPanel in spawnedPanels)
        {
            spawnedPanel.Value.SetCurrency(this);
            spawnedPanel.Value.UpdatePanel();
        }
    }

    public override bool CanSaveState()
    {
        return false;
    }
}
