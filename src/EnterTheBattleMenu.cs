/*
 * Configures and runs the pre-battle window for one mission on top of the show and hide flow of
 * EnterTheTileMenu. Init must run before Show, because Show, SetStars, SetTileImage, SetReward and
 * the click handlers all read the stored mission. Init picks the icon, complexity text, battle or
 * locked-by-stars section and weather button. Show fills the captions and stamina cost and creates
 * the buffs viewer once. The OK button spends stamina, fades screen and music, then loads the
 * battle after GUI sound stops, while the weather, buff and background handlers close each other's
 * balloons.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EnterTheBattleMenu : EnterTheTileMenu
{
    [SerializeField]
    private PrefabInstance missionComplexityText;

    [SerializeField]
    private BuffPanel_buttonsViewer buffsViewerPrefab;

    [SerializeField]
    private RectTransform buffsViewerHolder;

    [SerializeField]
    private Image image;

    [SerializeField]
    private SectionSelector sectionSelector;

    [SerializeField]
    private TextV2 isNotAvailableTextLeft;

    [SerializeField]
    private TextV2 isNotAvailableTextRight;

    [SerializeField]
    private TextV2 starsCount;

    [SerializeField]
    private TextV2 debugMissionID;

    [SerializeField]
    private PrefabInstance weatherButtonHolder;

    [SerializeField]
    private Button weatherBgCloseButton;

    /// <summary>
    /// Set by Init and read by most overrides; null until Init has run.
    /// </summary>
    private MissionInfo mission;
    /// <summary>
    /// Used once in ShowCompleted to switch the reward info toggle on, then cleared so later shows
    /// do not reopen it.
    /// </summary>
    private bool openInfoOnShowComplete;
    /// <summary>
    /// Created on the first Show that finds buffs available and kept afterwards; every use checks
    /// for null, which means no buff UI.
    /// </summary>
    private BuffPanel_buttonsViewer buffsViewer;
    /// <summary>
    /// Assigned only in Init, and only for missions that have a weather type.
    /// </summary>
    private WeatherButton weatherButton;

    protected override void SetReward()
    {
        base.SetReward();
        // A mission with no recorded wins yet is passed to GetReward with justCompleted true.
        var justCompleted = MissionsStorage.Instance.GetMissionData(mission.Id).Wins == 0;
        var possibleReward = MissionsStorage.Instance.CalcPossibleMissionReward(mission);
        RewardPanel.Set(mission.GetReward(justCompleted));
        // The possible-items marker appears only when the calculated possible reward holds at
        // least one non-null item.
        if (possibleReward.Items.Any(r => r != null))
            RewardPanel.SetPossibleItems();
    }

    public void Init(MissionInfo missionInfo, bool openInfo)
    {
        string imageName;
        // Boss missions take precedence: a boss mission that also needs 3 unlock stars still gets
        // the skull icon.
        if (MissionsStorage.Instance.IsBossMission(missionInfo))
            imageName = "skullMenu";
        else if (missionInfo.UnlockStars > 0)
            imageName = "starsMenu";
        else
            imageName = "zombiesMenu";

        image.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite(imageName);

        this.mission = missionInfo;
        this.openInfoOnShowComplete = openInfo;

        missionComplexityText.GetInstance<MissionComplexityText>().InitForMission(missionInfo, MissionComplexityText.Format.EnterTheBattle);
        ActivateLockedByStarsPanel(missionInfo);

        if (Settings.Instance.LocalSave.DebugSimulation)
        {
            debugMissionID.text = "ID: " + missionInfo.Id;
            debugMissionID.gameObject.SetActive(true);
        }
        else
            debugMissionID.gameObject.SetActive(false);

        if (missionInfo.WeatherType == WeatherType.None)
        {
            weatherButtonHolder.gameObject.SetActive(false);
        }
        else
        {
            weatherButtonHolder.gameObject.SetActive(true);
            weatherButton = weatherButtonHolder.GetInstance<WeatherButton>();
            weatherButton.Setup(missionInfo.WeatherType);
            // Removing before adding leaves a single subscription when Init runs again on the same
            // button instance.
            weatherButton.OnButtonValueChangedEvent -= OnWeatherButtonValueChanged;
            weatherButton.OnButtonValueChangedEvent += OnWeatherButtonValueChanged;
        }

        // The background close button starts hidden; OnWeatherButtonValueChanged turns it on and
        // off with the weather toggle.
        weatherBgCloseButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Chooses between the battle section and the section asking for more stars.
    /// </summary>
    private void ActivateLockedByStarsPanel(MissionInfo missionInfo)
    {
        if (!MissionsStorage.Instance.IsMissionLockedByStars(missionInfo))
        {
            sectionSelector.ActiveSectionIndex = (int)EnterTheBattleSection.Battle;
            return;
        }

        // The localized string must split into at least two parts, used for the left and right
        // texts around the star count.
        var texts = LocalizationManager.Instance.GetSplit("menu.CollectToUnlock");
        isNotAvailableTextLeft.text = texts[0];
        isNotAvailableTextRight.text = texts[1];
        starsCount.text = missionInfo.UnlockStars.ToString();

        sectionSelector.ActiveSectionIndex = (int)EnterTheBattleSection.LockedByStars;
    }

    private void OnEnable()
    {
        // Paired with OnDisable, so an inactive menu stops reacting to buff changes and background
        // clicks.
        BuffManager.Instance.BuffStorageChanged += OnBuffStorageChanged;
        weatherBgCloseButton.onClick.AddListener(OnWeatherBgCloseButtonClick);
    }

    private void OnDisable()
    {
        BuffManager.Instance.BuffStorageChanged -= OnBuffStorageChanged;
        weatherBgCloseButton.onClick.RemoveListener(OnWeatherBgCloseButtonClick);
    }

    private void OnBuffStorageChanged()
    {
        if (buffsViewer != null)
        {
            buffsViewer.CheckBuffButtons(true);
        }
    }

    protected override void SetStars()
    {
        base.SetStars();
        if (MissionsStorage.Instance.IsMissionCompleted(mission.Id))
        {
            Skull.gameObject.SetActive(false);
            var starCount = MissionsStorage.Instance.GetStarCount(mission.Id);
            // The background stays on only while stars are missing: 2 of 3 stars keeps it, 3 of 3
            // hides it.
            StarsBackground.gameObject.SetActive(starCount != Stars.Count);
            for (var i = 0; i < Stars.Count; ++i)
            {
                // Activates the first starCount entries; with starCount 2, indexes 0 and 1 are on.
                Stars[i].SetActive(i <= starCount - 1);
            }
        }
        else
        {
            Skull.gameObject.SetActive(true);
            StarsBackground.gameObject.SetActive(false);
            for (var i = 0; i < Stars.Count; ++i)
            {
                Stars[i].SetActive(false);
            }
        }
    }

    protected override void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        // The passed index is replaced by the tile of the map cell holding this mission, so the
        // base Show's 0 is ignored.
        tileIndex = TilesStorage.Instance.CellCollection.GetCellByMission(mission.Id).TileId;
        base.SetTileImage(tileIndex, tilesHolder);
    }

    public override void Show()
    {
        base.Show();

        TextCaption.text = LocalizationManager.Instance.Get("gui.menu.entrybattle.title");
        TextName.text = LocalizationManager.Instance.Get("mission.id" + mission.Id);
        // The OK button shows the stamina cost, which uses a separate value for additional
        // missions.
        TextButtonOk.text = mission.IsAdditional ? WebConfigParams.Instance.StaminaSpendSideBattle.ToString() : WebConfigParams.Instance.StaminaSpendBattle.ToString();

        // The viewer is built at most once; later Shows reuse it and only refresh its buttons.
        if (BuffManager.Instance.IsFeatureAvailable && BuffManager.Instance.TotalBuffCount > 0 && buffsViewer == null)
        {
            buffsViewer = Instantiate(buffsViewerPrefab);
            buffsViewer.transform.SetParent(buffsViewerHolder, false);
            buffsViewer.Init(this);
            buffsViewer.ShowBalloons = true;
            buffsViewer.BuffCalled += OnBuffsClicked;
        }
        if (buffsViewer != null)
        {
            buffsViewer.CheckBuffButtons(true);
        }
    }

    public override void Hide()
    {
        base.Hide();
        if (buffsViewer != null)
        {
            buffsViewer.BalloonClose();
        }

        if (weatherButton != null)
        {
            weatherButton.CloseBalloonMessage();
        }
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();

        // RewardPanel exists only after a base Show has created it.
        if (RewardPanel != null &&
            openInfoOnShowComplete)
        {
            openInfoOnShowComplete = false;
            RewardPanel.ToggleInfo.isOn = true;
        }
    }

    protected override void OnToggleInfoClicked(Toggle toggle)
    {
        // Only switching on opens the list; OnItemListMenuClosed switches the toggle off again
        // when the list closes.
        if (!toggle.isOn)
        {
            return;
        }

        var possibleReward = MissionsStorage.Instance.CalcPossibleMissionReward(mission);
        // World corners run bottom-left, top-left, top-right, bottom-right, so averaging
        // corners[1] and corners[2] gives the toggle's top-edge midpoint, which becomes the arrow
        // position after a 4-unit downward shift in the menu's local space.
        var corners = new Vector3[4];
        ((RectTransform)toggle.transform).GetWorldCorners(corners);
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            m.MenuClosed += OnItemListMenuClosed;
            var options = new PutItemMenuOptions();
            options.SetPossibleMissionRewards(possibleReward, m.ItemsHolder, m.BarsHolder);
            options.ArrowPosition = m.transform.InverseTransformPoint((corners[1] + corners[2]) / 2) + new Vector3(0, -4, 0);
            options.HeaderText = LocalizationManager.Instance.Get("gui.menu.putitem.caption.possibleRewards");
            m.Init(options);
        });
    }

    protected override void OnButtonOKClicked()
    {
        // While a rank reward waits to be taken, the click is ignored.
        if (RankStorage.Instance.NeedTakeReward)
        {
            return;
        }

        var missionStamina = mission.IsAdditional ? WebConfigParams.Instance.StaminaSpendSideBattle : WebConfigParams.Instance.StaminaSpendBattle;
        // Stamina is checked before anything is spent or faded; with too little, the click only
        // logs.
        if (StaminaManager.Instance.Stamina < missionStamina)
        {
            Debug.Log("EnterTheBattleMenu.OnButtonOKClicked");
            return;
        }


        // Both ad calls run before the battle setup steps, each with a number and a label.
        YAdsController.ShowInsert(3, "进入每个关卡 弹出 50%");

        YAdsController.ShowFullVideo(1, "开启游戏第一次进入游戏主界面 弹出100%");

        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.StartMission());

        MapController.Instance.PrepareForBattleLoad();
        // Stamina is spent only after both checks have passed.
        StaminaManager.Instance.Remove(missionStamina);
        if (buffsViewer != null)
        {
            buffsViewer.BalloonClose();
            foreach (var btn in buffsViewer.Buttons)
            {
                // Buff buttons drop their panel-active state and the bar fades out over 0.2
                // seconds before the scene change.
                btn.ToggleActiveReason(BuffButton.ActiveReason.ActiveByPanel, false);
            }
            buffsViewer.BarCanvas.DOFade(0, 0.2f);
        }
        if (weatherButton != null)
        {
            weatherButton.CloseBalloonMessage();
        }
        // The overlay moves to the parent and is drawn last, so it covers sibling UI and not just
        // this menu.
        FadeFg.transform.SetParent(transform.parent, true);
        FadeFg.transform.SetAsLastSibling();
        FadeFg.gameObject.SetActive(true);
        // Loading is chained after the 0.5-second fade and then waits in LoadBattleAfterSound; the
        // music fades to 0 over the same 0.5 seconds.
        FadeFg.DOFade(1f, 0.5f).SetEase(Ease.OutQuad).OnComplete(() => StartCoroutine(LoadBattleAfterSound()));
        AudioPlayer.Instance.FadeMusic(new AudioPlayer.FadeSettings(0.5f, AudioPlayer.Instance.MusicVolume, 0));
    }

    private void OnWeatherButtonValueChanged(bool isOn)
    {
        // The buff balloon closes on any weather toggle change, whether on or off.
        weatherBgCloseButton.gameObject.SetActive(isOn);
        if (buffsViewer != null)
        {
            buffsViewer.BalloonClose();
        }
    }

    private void OnWeatherBgCloseButtonClick()
    {
        if (weatherButton != null)
        {
            weatherButton.CloseBalloonMessage();
        }
    }

    private void OnBuffsClicked(BuffButton btn)
    {
        // Mirrors OnWeatherButtonValueChanged: opening buff info closes the weather balloon.
        if (weatherButton != null)
        {
            weatherButton.CloseBalloonMessage();
        }
    }

    private IEnumerator LoadBattleAfterSound()
    {
        // Polls on each fixed update until the GUI sound flag clears, so a playing GUI sound can
        // finish before the battle loads.
        while (SoundManager.Instance.CommonGuiAdditPlaying)
            yield return WaitFor.FixedUpdate;
        MapController.Instance.LoadBattle(mission);
    }


    public override void SaveState(out System.Action<CommonMenu> initializer,
                                   out System.Action<CommonMenu> actionAfterPresent,
                                   out bool stopSavingState)
    {
        // On restore the menu is rebuilt for the same mission with openInfo false, so the reward
        // info does not reopen on its own.
        initializer = m => ((EnterTheBattleMenu)m).Init(mission, false);
        actionAfterPresent = null;
        stopSavingState = false;
    }
}
