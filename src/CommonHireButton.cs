/*
 * Battle hire card for one unit type that shows its icon, cost, level badge, lock and cooldown,
 * and enables the button only while the unit can be bought. Awake binds the click and caches the
 * left team's WaterManager and the button height. InitCard sets the unit, cost and cooldown
 * source, then subscribes to resource changes. Per-frame cooldown polling in Update and resource
 * changes both go through UpdateElements, which recomputes CanBuyCard and restyles the card.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CommonHireButton : MonoBehaviour
{
    /// <summary>
    /// Y offset applied to the content when the card is pressed or cannot be bought; otherwise the
    /// offset is 0.
    /// </summary>
    public const float VerticalOffset = -8.0f;

    [SerializeField] private Button buttonToPress = null;
    [SerializeField] private Image unitIcon = null;
    [SerializeField] private Image unitIconBrown = null;
    [SerializeField] private Image background = null;
    [SerializeField] private Image backgroundBrown = null;
    [SerializeField] private TextV2 costText = null;
    [SerializeField] private CanvasGroup canvasGroup = null;
    [SerializeField] private Image cooldownImage = null;
    [SerializeField] private Image lvlIcon = null;
    [SerializeField] private Image lvlIconBrown = null;
    [SerializeField] private TextV2 lvlText = null;
    [SerializeField] private Image lockIcon = null;

    private WaterManager.Resource resourceToSpend;
    /// <summary>
    /// Translucent tint for the background, icon and level icon while the card cannot be bought.
    /// </summary>
    private Color cooldownAlpha = new Color(1f, 1f, 1f, 0.3f);
    private float buttonHeight;
    /// <summary>
    /// Starts at float.MinValue so the first Update never matches a real ratio and always draws.
    /// </summary>
    private float prevCooldownRatio = float.MinValue;
    private int unitLevel;
    private bool isUnitBought;

    /// <summary>
    /// Events start with empty handlers so they can be raised without a null check.
    /// </summary>
    public event System.Action<CommonHireButton> Clicked = (a) => { };
    public event System.Action<CommonHireButton> PointerDown = (a) => { };

    public CreatureTemplate.CreatureType UnitId { get; private set; }
    public CreatureTemplate.CostInfo CostInfo { get; private set; }
    public Image ButtonImage { get { return background; } }

    protected bool IsPressed { get; private set; }
    protected bool PointerInside { get; private set; }
    protected Image UnitIcon { get { return unitIcon; } }
    protected Image UnitIconBrown { get { return unitIconBrown; } }

    /// <summary>
    /// When true, the Raise methods ignore pointer input while the button is not interactable.
    /// Awake sets it to true, and subclasses may clear it.
    /// </summary>
    protected bool CheckInteractable { get; set; }

    public CooldownManager CooldownManager { get; private set; }
    public WaterManager WaterManager { get; private set; }

    private void Awake()
    {
        buttonToPress.onClick.AddListener(OnClick);
        // This is read in Awake, so GameController.Instance and its left team must exist before
        // this card awakes. OnDestroy unsubscribes from this same manager.
        this.WaterManager = GameController.Instance.LeftTeam.WaterManager;
        buttonHeight = background.rectTransform.sizeDelta.y;
        CheckInteractable = true;
    }

    public void InitCard(CreatureTemplate.CreatureType unitId, CooldownManager cooldownManager, Sprite sprite = null, CreatureTemplate.CostInfo cost = null)
    {
        UnitId = unitId;
        CooldownManager = cooldownManager;
        // A unit counts as bought if it is listed in AvailableUnits, and the grenade item and
        // h_bill always count as bought. An unbought card shows the lock, hides the cooldown bar
        // and never passes CanBuyCard.
        isUnitBought = UnitsManager.Instance.AvailableUnits.Any(unit => unit.UnitId == UnitId) || 
            unitId == CreatureTemplate.CreatureType.item_grenade || 
            unitId == CreatureTemplate.CreatureType.h_bill;
        lockIcon.gameObject.SetActive(!isUnitBought);

        if (sprite != null)
        {
            UnitIcon.sprite = UnitIconBrown.sprite = sprite;
        }

        if (cost == null)
        {
            // Without an explicit cost, the unit's default cost comes from UnitsManager.
            CostInfo = UnitsManager.Instance.GetUnitCost(unitId);
        }
        else
        {
            CostInfo = cost;
        }

        cooldownImage.gameObject.SetActive(cooldownManager != null && isUnitBought);
        costText.text = CostInfo.Amount.ToString();
        resourceToSpend = CostInfo.Resource;

        if (unitId != CreatureTemplate.CreatureType.item_grenade)
        {
            InitLVLIcon(unitId);
        }

        this.WaterManager.ResourcesChanged += OnResourcesCountChanged;
        // The immediate call styles the card from the current resources instead of waiting for the
        // first change.
        OnResourcesCountChanged();
    }

    /// <summary>
    /// Sets the level badge by category. Human persons use their upgrade record rank and items use
    /// their battle item level, and either shows the badge only above 0. Special humans always hide
    /// it, and other types leave it as it is. unitLevel keeps the level so UpdateElements knows
    /// whether the brown badge applies.
    /// </summary>
    protected void InitLVLIcon(CreatureTemplate.CreatureType creatureType)
    {
        if (UnitsManager.IsHumanPerson(creatureType))
        {
            var record = UnitUpgradeManager.Instance.GetRecord(creatureType);
            if (record != null && record.CurrentRank > 0)
            {
                lvlIcon.gameObject.SetActive(true);
                lvlIconBrown.gameObject.SetActive(true);
                unitLevel = record.CurrentRank;
                lvlText.text = record.CurrentRank.ToString();
            }
            else
            {
                lvlIcon.gameObject.SetActive(false);
                lvlIconBrown.gameObject.SetActive(false);
            }
        }
        else if (UnitsManager.IsHumanItem(creatureType))
        {
            unitLevel = BattleItemUpgradeManager.Instance.GetCurrentLevel(creatureType);
            if (unitLevel > 0)
            {
                lvlIcon.gameObject.SetActive(true);
                lvlIconBrown.gameObject.SetActive(true);
                lvlText.text = unitLevel.ToString();
            }
            else
            {
                lvlIcon.gameObject.SetActive(false);
                lvlIconBrown.gameObject.SetActive(false);
            }
        }
        else if (UnitsManager.IsSpecialHuman(creatureType))
        {
            lvlIcon.gameObject.SetActive(false);
            lvlIconBrown.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        unitIcon.SetNativeSize();
        unitIconBrown.SetNativeSize();
    }

    private void OnDestroy()
    {
        this.WaterManager.ResourcesChanged -= OnResourcesCountChanged;
    }

    public void RaiseOnPointerDown()
    {
        // Pointer-down input from outside is ignored while the button is inactive, or while it is
        // not interactable and CheckInteractable is set.
        if (!buttonToPress.IsActive())
        {
            return;
        }
        if (CheckInteractable && !buttonToPress.IsInteractable())
        {
            return;
        }
        OnPointerDown();
    }

    public void RaiseOnPointerUp()
    {
        // A release matters only after an accepted press, so a press rejected by
        // RaiseOnPointerDown gets no release handling.
        if (IsPressed)
        {
            OnPointerUp();
        }
    }

    public void RaiseOnPointerEnter()
    {
        // PointerInside is updated before the gating checks, so it tracks the pointer even when
        // input is ignored. The enter and exit handlers fire only during a press.
        PointerInside = true;
        if (!buttonToPress.IsActive())
        {
            return;
        }
        if (CheckInteractable && !buttonToPress.IsInteractable())
        {
            return;
        }
        if (IsPressed)
        {
            OnPointerEnter();
        }
    }

    public void RaiseOnPointerExit()
    {
        PointerInside = false;
        if (!buttonToPress.IsActive())
        {
            return;
        }
        if (CheckInteractable && !buttonToPress.IsInteractable())
        {
            return;
        }
        if (IsPressed)
        {
            OnPointerExit();
        }
    }

    protected virtual void OnPointerDown()
    {
        // Marks the press, lowers the content through UpdateOffset and notifies PointerDown
        // listeners.
        PointerInside = true;
        IsPressed = true;
        UpdateOffset();
        PointerDown(this);
    }

    protected virtual void OnPointerUp()
    {
        IsPressed = false;
        UpdateOffset();
    }

    protected virtual void OnPointerEnter() { }

    protected virtual void OnPointerExit() { }

    private void OnClick()
    {
        Clicked(this);
    }

    protected virtual void Update()
    {
        if (CooldownManager == null)
        {
            return;
        }

        // Example: with buttonHeight 100 and a ratio of 0.25, the cooldown image becomes 75 high;
        // at a ratio of 1 it shrinks to 0.
        var cooldownRatio = CooldownManager.GetCooldownRatio(UnitId);

        // An unchanged ratio skips resizing and restyling, so an idle card does no work per frame.
        if (prevCooldownRatio == cooldownRatio)
        {
            return;
        }

        if (isUnitBought)
        {
            var sizeDelta = cooldownImage.rectTransform.sizeDelta;
            sizeDelta.y = buttonHeight * (1.0f - cooldownRatio);
            cooldownImage.rectTransform.sizeDelta = sizeDelta;
        }
        prevCooldownRatio = cooldownRatio;

        UpdateElements();
    }

    protected bool IsOnCooldown()
    {
        return CooldownManager != null && !CooldownManager.IsCooldownOver(UnitId);
    }

    public bool CanBuyCard()
    {
        // Buying needs all four: enough resources for CostInfo, no running cooldown, no X-ray
        // block, and a bought unit.
        return this.WaterManager.CanSpendResources(CostInfo) && !IsOnCooldown() && !IsBuyBlockedByXRay() && isUnitBought;
    }

    private bool IsBuyBlockedByXRay()
    {
        // Costs with a rage part are blocked while the X-ray special is active.
        return CostInfo.Rage > 0 && XRayManager.Instance.IsSpecialActive;
    }

    private void OnResourcesCountChanged()
    {
        UpdateElements();
    }

    private void UpdateElements()
    {
        bool canBuy = CanBuyCard();
        buttonToPress.interactable = canBuy;
        // Both color tables are indexed by resourceToSpend and pick the active or inactive shade.
        costText.color = canBuy ?
            Colors.ActiveBattleButtonColors[resourceToSpend] :
            Colors.InActiveBattleButtonColors[resourceToSpend];

        // Brown overlays appear while the card cannot be bought, and the brown level icon also
        // needs a level above 0.
        backgroundBrown.gameObject.SetActive(!canBuy);
        unitIconBrown.gameObject.SetActive(!canBuy);
        lvlIconBrown.gameObject.SetActive(!canBuy && unitLevel > 0);
        // The background, icon and level icon all become white when the card is buyable and take
        // the cooldownAlpha tint otherwise.
        background.color = unitIcon.color = 
            lvlIcon.color = canBuy ?
            background.color = Color.white :
            background.color = cooldownAlpha;

        UpdateOffset();
    }

    protected virtual void UpdateOffset()
    {
        // Content sits at 0 only when the card is buyable and not pressed; otherwise it drops by
        // VerticalOffset.
        var offset = CanBuyCard() && !IsPressed ? 0.0f : VerticalOffset;
        SetOffsetY(offset);
    }

    protected void SetOffsetY(float y)
    {
        // Without a canvas group there is nothing to move.
        if (canvasGroup == null)
        {
            return;
        }

        ((RectTransform)canvasGroup.transform).SetAnchoredPosY(y);
    }

    public virtual void CancelAction() { }

    private static readonly Color BuffedCooldownColor = new Color32(255, 2, 242, 102);
    private static readonly Color NormalCooldownColor = new Color32(37, 32, 24, 127);

    public void SetCooldownBuffActive(bool active)
    {
        cooldownImage.color = active ? BuffedCooldownColor : NormalCooldownColor;
    }
}
