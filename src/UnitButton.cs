/*
 * Button for one unit type, drawn in one of four modes. Init stores the unit, mode, background
 * shade and balloon parent, reads the unit's cost, optionally starts the offer indicator and calls
 * Refresh. Refresh toggles the golden light and dispatches on CurrentButtonType. Hire mode grays
 * only the icon and may show a notification, rank lock grays background and icon and shows a lock,
 * and simple and cost modes stay in full color, with cost mode adding the price and level icon.
 * Clicks are forwarded through Clicked, and the glow tween and tutorial balloons are driven from
 * outside.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnitButton : MonoBehaviour
{
    private const int Width = 48;

    [SerializeField]
    private Button button;
    [SerializeField]
    private Image mainIcon;
    [SerializeField]
    private TextV2 textCost;
    [SerializeField]
    private RectTransform movablePart;
    [SerializeField]
    private SpriteHolder spriteHolderUnits;
    [SerializeField]
    private SpriteHolder spriteHolderBattleItems;

    [SerializeField]
    private Image imageNotification;

    [SerializeField]
    private SectionSelector selectorBackground;
    [SerializeField]
    private MaterialGroupReplacer materialGroupReplacerGrayscaleBackground;
    [SerializeField]
    private MaterialGroupReplacer materialGroupReplacerGrayscaleMainIcon;
    [SerializeField]
    private Image imageGlow;

    [SerializeField]
    private OfferIndicator indicator;

    [SerializeField]
    private Transform lockIcon;

    [SerializeField]
    private PrefabInstance prefabInstanceUnitLevelIcon;

    [SerializeField]
    private Transform goldenLight;

    public CreatureTemplate.CreatureType UnitId { get; private set; }

    public event Action<UnitButton> Clicked = delegate { };

    /// <summary>
    /// Kept so the looping fade can be killed when glow is turned off or the object is destroyed.
    /// </summary>
    private DG.Tweening.Tweener tweenerGlow;

    /// <summary>
    /// Values are cast to int as the section index of selectorBackground, so their order must match
    /// its sections: Light 0, Medium 1, Dark 2.
    /// </summary>
    public enum BackgroundType
    {
        Light,
        Medium,
        Dark
    }

    public enum ButtonType
    {
        Simple,
        Cost,
        AvailableToHire,
        LockedByRank,
    }

    public ButtonType CurrentButtonType { get; private set; }
    private BackgroundType backgroundType;

    private BalloonMessage tutorialBuyMessage;
    private BalloonMessage tutorialUpgradeMessage;

    private Transform balloonParent;
    /// <summary>
    /// Read only in Init, so Refresh shows the cost from the last Init call.
    /// </summary>
    private CreatureTemplate.CostInfo cost;

    #region Unity methods

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
        // Glow starts hidden so that the first SetGlowEnabled(true) passes its early-return check
        // and starts the tween.
        imageGlow.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (tweenerGlow != null)
        {
            DG.Tweening.TweenExtensions.Kill(tweenerGlow);
        }
    }

    #endregion

    public void Init(CreatureTemplate.CreatureType id, ButtonType type, BackgroundType backgroundType, Transform balloonParent = null, bool canShowRedStar = true)
    {
        UnitId = id;
        CurrentButtonType = type;
        this.backgroundType = backgroundType;
        this.balloonParent = balloonParent;

        cost = UnitsManager.Instance.GetUnitCost(id);

        if (canShowRedStar)
        {
            indicator.Init(id, true);
        }

        Refresh();
    }

    private BalloonMessage TutorialBalloonSpawner(string localizationKey)
    {
        string localizedText = LocalizationManager.Instance.Get(localizationKey);
        // Anchored to the balloonParent given to Init rather than to this button.
        BalloonMessage balloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(localizedText, balloonParent, Corners.CornerType.Bottom, true, 0, false, false);
        return balloon;
    }

    public void CheckTutorialBuyBalloon(bool needBalloon)
    {
        // The lambda defers the localization lookup and spawn until CheckBalloon decides a balloon
        // is needed.
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref tutorialBuyMessage, () => TutorialBalloonSpawner("gui.balloon.buyUnitTutorial.btn.unit"));
    }

    public void CheckTutorialUpgradeBalloon(bool needBalloon)
    {
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref tutorialUpgradeMessage, () => TutorialBalloonSpawner("gui.balloon.upgradetutorial.btn.unit"));
    }

    #region Refresh methods

    private Sprite GetSprite(CreatureTemplate.CreatureType unitId)
    {
        // Human units take sprites from spriteHolderUnits and everything else from
        // spriteHolderBattleItems, both keyed by the enum name.
        if (UnitsManager.IsHumanPerson(unitId))
        {
            return spriteHolderUnits.GetSprite(unitId.ToString());
        }
        else
        {
            return spriteHolderBattleItems.GetSprite(unitId.ToString());
        }
    }

    public void Refresh()
    {
        goldenLight.gameObject.SetActive(UnitsManager.Instance.GetUpgradeCategory(UnitId) == CreatureTemplate.CreatureUpgradeCategory.Golden);

        switch (CurrentButtonType)
        {
            case ButtonType.AvailableToHire:
                RefreshAsAvailableToHire();
                break;
            case ButtonType.LockedByRank:
                RefreshAsLockedByRank();
                break;
            case ButtonType.Simple:
            case ButtonType.Cost:
                RefreshAsUnlocked();
                break;
            // A ButtonType value with no case here throws with its name.
            default:
                throw new Exception(CurrentButtonType.ToString());
        }
    }

    private void RefreshAsAvailableToHire()
    {
        SetupUnitIcon();

        materialGroupReplacerGrayscaleBackground.enabled = false;
        // For hireable units only the icon is grayscale and the background keeps its color, unlike
        // LockedByRank, where both are gray.
        materialGroupReplacerGrayscaleMainIcon.enabled = true;

        selectorBackground.ActiveSectionIndex = (int)backgroundType;

        imageNotification.gameObject.SetActive(UnitsManager.Instance.CanBuyUnitForInGameCurrencyNow(UnitId));

        textCost.gameObject.SetActive(false);
        lockIcon.gameObject.SetActive(false);

        GetUnitLevelIcon().gameObject.SetActive(false);
    }

    private void RefreshAsLockedByRank()
    {
        SetupUnitIcon();

        materialGroupReplacerGrayscaleBackground.enabled = true;
        materialGroupReplacerGrayscaleMainIcon.enabled = true;
        selectorBackground.ActiveSectionIndex = (int)backgroundType;

        imageNotification.gameObject.SetActive(false);

        textCost.gameObject.SetActive(false);
        lockIcon.gameObject.SetActive(true);

        GetUnitLevelIcon().gameObject.SetActive(false);
    }

    private void RefreshAsUnlocked()
    {
        SetupUnitIcon();

        materialGroupReplacerGrayscaleBackground.enabled = false;
        materialGroupReplacerGrayscaleMainIcon.enabled = false;
        selectorBackground.ActiveSectionIndex = (int)backgroundType;

        imageNotification.gameObject.SetActive(false);

        RefreshTextCostAsUnlocked();
        RefreshUnitLevelAsUnlocked();

        lockIcon.gameObject.SetActive(false);
    }

    private void RefreshUnitLevelAsUnlocked()
    {
        // Simple buttons hide the level icon and price; only Cost mode fills them in.
        if (CurrentButtonType == ButtonType.Simple)
        {
            GetUnitLevelIcon().gameObject.SetActive(false);
        }
        else
        {
            GetUnitLevelIcon().Init(UnitId);
        }
    }

    private void RefreshTextCostAsUnlocked()
    {
        if (CurrentButtonType == ButtonType.Simple)
        {
            textCost.gameObject.SetActive(false);
        }
        else
        {
            textCost.gameObject.SetActive(true);

            textCost.text = cost.Amount.ToString();
            // Colored by the resource the unit is paid in, looked up in
            // Colors.ActiveBattleButtonColors.
            textCost.color = Colors.ActiveBattleButtonColors[cost.Resource];
        }
    }

    private void SetupUnitIcon()
    {
        mainIcon.gameObject.SetActive(true);
        mainIcon.sprite = GetSprite(UnitId);
        // Resizes the image to the new sprite so each unit's icon keeps its own dimensions.
        mainIcon.SetNativeSize();
    }

    #endregion

    #region OnEvent methods

    private void OnButtonClicked()
    {
        Clicked(this);
    }

    #endregion

    public void SetGlowEnabled(bool isEnabled)
    {
        // Returning on a matching state keeps a second enable from starting another tween on top
        // of the first.
        if (imageGlow.gameObject.activeSelf == isEnabled)
        {
            return;
        }

        imageGlow.gameObject.SetActive(isEnabled);
        // Resets to full opacity because a killed yoyo tween can leave the image part-faded.
        imageGlow.color = Color.white;

        if (isEnabled)
        {
            // Fades alpha to 0.3 over 1 second and back without end (-1 loops, yoyo), so the glow
            // pulses between 1 and 0.3.
            tweenerGlow = imageGlow.DOFade(0.3f, 1).SetEase(DG.Tweening.Ease.Linear).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
        }
        else
        {
            DG.Tweening.TweenExtensions.Kill(tweenerGlow);
            tweenerGlow = null;
        }
    }

    private UnitLevelIcon unitLevelIcon;

    private UnitLevelIcon GetUnitLevelIcon()
    {
        // Fetches the instance from the PrefabInstance on first use and caches it, so later calls
        // reuse the same icon.
        return unitLevelIcon ?? (unitLevelIcon = prefabInstanceUnitLevelIcon.GetInstance<UnitLevelIcon>());
    }
}
