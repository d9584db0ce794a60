/*
 * Base window for entering a map tile. Awake wires the fullscreen close and OK buttons once. Each
 * Show then runs the virtual steps SetStars, SetTileImage with index 0 and ResetRewardPanel, and
 * subclasses override these. ResetRewardPanel creates the reward panel on first use and then calls
 * SetReward. Protected properties expose the serialized widgets to subclasses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnterTheTileMenu : WindowMenu
{
    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    [SerializeField]
    private TextV2 textCaption;

    [SerializeField]
    private TextV2 textName;

    [SerializeField]
    private TextV2 textReward;

    [SerializeField]
    private TextV2 buttonOkText;

    [SerializeField]
    private Image imageTile;

    [SerializeField]
    private Image imageTileShadow;

    [SerializeField]
    private Image starsBackground;

    [SerializeField]
    private Image buttonOkResourceImage;

    [SerializeField]
    private RawImage fadeFg;

    [SerializeField]
    private GameObject skull;

    [SerializeField]
    private List<GameObject> stars;

    [SerializeField]
    private Button buttonOK;

    [SerializeField]
    private GreenGlow glow;

    [SerializeField]
    private HintPanel hint;

    /// <summary>
    /// Fetched from rewardPanelInstance on the first Show; null before that.
    /// </summary>
    private RewardPanel rewardPanel;

    protected TextV2 TextCaption { get { return textCaption; } }
    protected TextV2 TextName { get { return textName; } }
    protected TextV2 TextButtonOk { get { return buttonOkText; } }
    protected RewardPanel RewardPanel { get { return rewardPanel; } }
    protected List<GameObject> Stars { get { return stars; } }
    protected Image StarsBackground { get { return starsBackground; } }
    protected GameObject Skull { get { return skull; } }
    protected RawImage FadeFg { get { return fadeFg; } }
    protected Image ButtonOkResourceImage { get { return buttonOkResourceImage; } }


    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonOK.onClick.AddListener(OnButtonOKClicked);
        buttonOK.gameObject.AddComponent<OnClickSound>();
    }

    protected virtual void SetReward()
    {
        rewardPanel.Reset();
    }

    private void ResetRewardPanel()
    {
        // The caption and toggle subscription are set only when the panel is first fetched, so
        // repeated Shows do not subscribe twice.
        if (rewardPanel == null)
        {
            textReward.text = LocalizationManager.Instance.Get("quest.reward");
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
            rewardPanel.ToggleInfoClicked += OnToggleInfoClicked;
        }
        SetReward();
    }

    protected virtual void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        // Zero or negative indexes fall back to tile 1, so the base Show's 0 loads sprite "tile1".
        if (tileIndex <= 0)
        {
            tileIndex = 1;
        }

        var image = tilesHolder.GetSprite("tile" + tileIndex);
        imageTile.sprite = image;
        imageTileShadow.sprite = image;
        // Both images share one sprite and are resized to its native size.
        imageTile.SetNativeSize();
        imageTileShadow.SetNativeSize();
    }

    protected virtual void SetStars()
    {
        for (int i = 0; i < stars.Count; i++)
        {
            stars[i].SetActive(false);
        }
        skull.gameObject.SetActive(false);
        starsBackground.gameObject.SetActive(false);
    }

    public override void Show()
    {
        base.Show();
        glow.gameObject.SetActive(true);
        SetStars();
        // Subclasses that override SetTileImage can replace this index.
        SetTileImage(0, MapController.Instance.MapGenerator.TilesSpriteHolder);
        ResetRewardPanel();
    }

    public override void Hide()
    {
        base.Hide();
        glow.gameObject.SetActive(false);
        hint.HideTip();
    }

    /// <summary>
    /// Empty hook that subclasses override to react to the reward info toggle.
    /// </summary>
    protected virtual void OnToggleInfoClicked(Toggle toggle)
    {
    }

    protected void OnItemListMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        // Unsubscribing first ties each handler call to one opened list before the toggle is
        // reset.
        menu.MenuClosed -= OnItemListMenuClosed;
        RewardPanel.ToggleInfo.isOn = false;
    }

    /// <summary>
    /// Empty hook that subclasses override; Awake binds it to the OK button.
    /// </summary>
    protected virtual void OnButtonOKClicked()
    {
    }
}
