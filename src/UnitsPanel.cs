/*
 * Builds the battle hire bar. Init puts one button per deck entry into the horizontal layout,
 * choosing a tap-to-hire or a drop-on-area button for each, then adds a minigun button and, in
 * Rage mode, a grenade button placed beside the layout. Button events route back into the handlers
 * here, which record analytics, start cooldowns, spawn through HumanSpawner and raise UnitHired.
 * Rage changes drive minigun visibility, and cooldown buff changes are pushed to every button.
 * Init must run before any handler fires, since the handlers and OnDestroy read the managers and
 * MinigunButton that it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitsPanel : MonoBehaviour
{
    [SerializeField] private CommonHireButton commonHireBtnPrefab;
    [SerializeField] private ActionHireButton actionHireBtnPref; 
    private HorizontalLayoutGroup group;
    public CommonHireButton MinigunButton { get; private set; }
    public ActionHireButton BillGrenadeButton { get; private set; }
    /// <summary>
    /// Holds every created button: deck, minigun and grenade. ActionHireButton entries fit here
    /// because that type is assignable to CommonHireButton.
    /// </summary>
    private List<CommonHireButton> buttons = new List<CommonHireButton>();
    private WaterManager waterManager;
    private CooldownManager cooldownManager;

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event Action<CreatureTemplate.CreatureType> UnitHired = _ => { };

    private void Awake()
    {
    }

    /// <summary>
    /// Picks the button kind. h_specops always gets a tap button while SandEffect is active.
    /// Otherwise drop-area units get an action button, and the rest get a tap button only if they
    /// are human persons.
    /// </summary>
    private bool UseCommonHireButton(CreatureTemplate.CreatureType unitId)
    {
        if (SandEffect.Active && unitId == CreatureTemplate.CreatureType.h_specops)
            return true;
        
        if (UnitsManager.IsSpawnByDropAreaUnit(unitId))
            return false;
        
        return UnitsManager.IsHumanPerson(unitId);
    }
    
    public void Init(IEnumerable<CreatureTemplate.CreatureType> battleDeck, WaterManager waterManager, DropAreaViewer dropAreaViewer, CooldownManager cooldownManager)
    {
        this.waterManager = waterManager;
        this.cooldownManager = cooldownManager;
        waterManager.Rage.ResourceChanged += OnRageChanged;
        group = GetComponent<HorizontalLayoutGroup>();

        // Copies the deck into a list so the incoming sequence is enumerated once.
        var deckWithoutBrute = new List<CreatureTemplate.CreatureType>(battleDeck);

        foreach (var id in deckWithoutBrute)
        {
            CommonHireButton button;            
            // Human persons take their icon from the unit sprite holder and everything else from
            // the battle item holder, keyed by the type name.
            var holder = UnitsManager.IsHumanPerson(id) ? GameController.Instance.SpriteHolderUnits : GameController.Instance.SpriteHolderBattleItems;
            var sprite = holder.GetSprite(id.ToString());
            
            if (UseCommonHireButton(id))
            {
                var b = Instantiate(commonHireBtnPrefab, group.transform, false);
                
                b.InitCard(id, GameController.Instance.CooldownManager, sprite, null);
                
                b.Clicked += OnUnitButtonClicked;
                button = b;
            }
            else
            {
                var b = Instantiate(actionHireBtnPref, group.transform, false);
                b.InitAction(id, dropAreaViewer, GameController.Instance.CooldownManager, sprite);
                b.ActionHired += OnBattleItemHired;
                button = b;
            }

            buttons.Add(button);
        }
        
        //MINIGUN
        {
            // The minigun button is taken out of layout flow and sized from its LayoutElement
            // minimums, since the layout no longer sizes it. It is anchored at the group's
            // bottom-right corner with a bottom-left pivot, so it sits just right of the group,
            // one spacing away.
            var b = Instantiate(commonHireBtnPrefab, group.transform, false);
            MinigunButton = b;
            var le = b.GetComponent<LayoutElement>();
            var rt = (RectTransform) b.transform;
            rt.sizeDelta = new Vector2(le.minWidth, le.minHeight);
            le.ignoreLayout = true;
            var rtMinigunButton = (RectTransform) b.transform;
            rtMinigunButton.anchorMin = new Vector2(1f, 0f);
            rtMinigunButton.anchorMax = new Vector2(1f, 0f);
            rtMinigunButton.pivot = new Vector2(0f, 0f);
            rtMinigunButton.anchoredPosition = new Vector2(group.spacing, 0f);
            var wr = new CreatureTemplate.CostInfo(0, WaterManager.MaxRage);
            
            var sprite = GameController.Instance.SpriteHolderBattleItems.GetSprite("special_minigun");
            // Unlike deck buttons, it gets null instead of a cooldown manager.
            b.InitCard(CreatureTemplate.CreatureType.h_bill, null, sprite, wr);

            b.Clicked += OnMinigunClicked;
            buttons.Add(b);
        }
        
        //BILL GRENADE
        if (GameController.Settings.Mode == GameController.Mode.Rage)
        {
            // The grenade button copies the minigun's placement and takes the same spot beside the
            // layout; in Rage mode OnRageChanged keeps the minigun hidden.
            var b = Instantiate(actionHireBtnPref, group.transform, false);
            BillGrenadeButton = b;
            var le = b.GetComponent<LayoutElement>();
            var rt = (RectTransform) b.transform;
            rt.sizeDelta = new Vector2(le.minWidth, le.minHeight);
            le.ignoreLayout = true;
            var rtMinigunButton = (RectTransform) b.transform;
            rtMinigunButton.anchorMin = new Vector2(1f, 0f);
            rtMinigunButton.anchorMax = new Vector2(1f, 0f);
            rtMinigunButton.pivot = new Vector2(0f, 0f);
            rtMinigunButton.anchoredPosition = new Vector2(group.spacing, 0f);
            var sprite = GameController.Instance.SpriteHolderBattleItems.GetSprite("billrifle");
            b.InitAction(CreatureTemplate.CreatureType.item_grenade, dropAreaViewer, GameController.Instance.CooldownManager, sprite);
            b.ActionHired += OnGrenadeClicked;
            buttons.Add(b);

        }
        
        // Pointer-down is wired only after all buttons exist, so each press can cancel every other
        // button, special buttons included.
        foreach (var b in buttons)
        {
            b.PointerDown += OnButtonPointerDown;
        }
        
        // Applies the initial minigun visibility; this must follow the minigun's creation because
        // OnRageChanged reads MinigunButton.
        OnRageChanged(0);
        
        cooldownManager.IsBuffActiveChanged += CooldownManager_IsBuffActiveChanged;
        // Pushes the current buff state once, so buttons start in sync without waiting for a
        // change event.
        CooldownManager_IsBuffActiveChanged(cooldownManager.IsBuffActive);
    }

    private void OnDestroy()
    {
        // Unsubscribes from the managers captured in Init, so Init must have run before this
        // object is destroyed.
        waterManager.Rage.ResourceChanged -= OnRageChanged;
        cooldownManager.IsBuffActiveChanged -= CooldownManager_IsBuffActiveChanged;
    }

    private void OnMinigunClicked(CommonHireButton button)
    {
        // Ignores clicks the button can't afford and clicks made outside the Battle state.
        if (!button.CanBuyCard())
        {
            return;
        }

        if (GameController.Instance.BattleState != GameController.BattleStateType.Battle)
        {
            return;
        }

        XRayManager.Instance.ActivateSpecial(XRayManager.SpecialsType.Minigun, Vector3.zero);
        // With unlimited rage the button stays visible for reuse; otherwise it hides until
        // OnRageChanged shows it again.
        if (!button.WaterManager.Rage.IsResourceUnlimited)
            MinigunButton.gameObject.SetActive(false);
    }

    private void OnUnitButtonClicked(CommonHireButton button)
    {
        if (!button.CanBuyCard())
        {
            return;
        }

        // Order of steps: analytics if a mission is tracked, the hire event, cooldown start, spawn
        // with payment, then UnitHired for outside listeners.
        var type = button.UnitId;

        if(Analytics.Instance.CurrentMissionStats != null)
            Analytics.Instance.CurrentMissionStats.AddUnit(type);

        Events.Instance.RaiseUnitHired(type);
        button.CooldownManager.UpdateLastCallTime(type);
        HumanSpawner.Instance.SpawnFromDoorAndPay(type);
        UnitHired(type);
    }

    private void OnBattleItemHired(ActionHireButton button, Vector3 pos)
    {
        var type = button.UnitId;
        if(Analytics.Instance.CurrentMissionStats != null)
            Analytics.Instance.CurrentMissionStats.AddUnit(type);
        button.CooldownManager.UpdateLastCallTime(type);
        // Spawns the item at the point the button reports rather than from the door.
        HumanSpawner.Instance.SpawnAction(type, pos, false);
        Events.Instance.RaiseActionHired(type);
        UnitHired(type);
    }


    private void OnButtonHired(CommonHireButton button)
        => UnitHired(button.UnitId);

    void OnGrenadeClicked(ActionHireButton button, Vector3 battlePoint)
    {
        // Fires the grenade special at the dropped point and starts its cooldown, with no
        // analytics or UnitHired event.
        XRayManager.Instance.ActivateSpecial(XRayManager.SpecialsType.Grenade, battlePoint);
        button.CooldownManager.UpdateLastCallTime(CreatureTemplate.CreatureType.item_grenade);
    }
    
    /// <summary>
    /// Find button by type.
    /// </summary>
    /// <returns>Button or null.</returns>
    public CommonHireButton FindButton(CreatureTemplate.CreatureType unitId)
    {
        // Returns the first button in creation order whose UnitId matches, or null.
        return buttons.Find(b => b.UnitId == unitId);
    }
    
    void OnRageChanged(int delta)
    {
        var current = waterManager.Rage;

        // Shows the minigun one rage point early: with a rage cost of 10 it appears at 9. It stays
        // hidden while any special is active, and always in Rage mode.
        var enoughRage = current.Resource >= MinigunButton.CostInfo.Rage - 1 && !XRayManager.Instance.IsSpecialActive;
        MinigunButton.gameObject.SetActive( enoughRage && GameController.Settings.Mode != GameController.Mode.Rage);
        
    }

    private void OnButtonPointerDown(CommonHireButton pressedButton)
    {
        foreach (var b in buttons)
        {
            if (b == pressedButton)
            {
                continue;
            }

            // Cancels every other button, so only the pressed one keeps its action going.
            b.CancelAction();
        }
    }

    private void CooldownManager_IsBuffActiveChanged(bool isActive)
    {        
        foreach (var b in buttons)
        {
            b.SetCooldownBuffActive(isActive);
        }
    }
}
