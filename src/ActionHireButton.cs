/*
 * A hire card for one-off actions such as a grenade: a tap arms it, a later press away from the
 * button starts a drag, and on release ActionHired is raised with the drop area's final position.
 * Pointer callbacks from the base class and the per-frame Update drive a three-state machine.
 * SetState applies each state's side effects: it blocks or unblocks the game scroller, shows or
 * hides the drop area and refreshes the card offset. Pressing the card and dragging straight off
 * it skips the armed state. InitAction must run first, because it creates the raycast buffers and
 * stores the drop area.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ActionHireButton : CommonHireButton
{
    private DropAreaViewer dropAreaViewer;
    private HireState state;
    private PointerEventData eventData;
    private List<RaycastResult> raycastResults;
    /// <summary>
    /// Starts with an empty handler so HireAction can raise it without a null check.
    /// </summary>
    public event Action<ActionHireButton, Vector3> ActionHired = (a, b) => { };

    public void InitBillShoot(DropAreaViewer dropAreaViewer)
    {
    }

    public void InitAction(CreatureTemplate.CreatureType unitId, DropAreaViewer dropAreaViewer,
        CooldownManager cooldownManager, Sprite sprite)
    {
        CommonInit(dropAreaViewer);
        CreatureTemplate.CostInfo costInfo = null;

        // Only the grenade gets a cost, read from the weekly event config. Every other id passes a
        // null cost to InitCard.
        if (unitId == CreatureTemplate.CreatureType.item_grenade)
            costInfo = new CreatureTemplate.CostInfo(0, WeeklyEventManager.Config.Rage.GrenadeCost);

        InitCard(unitId, cooldownManager, sprite, costInfo);

        // Forced because state already defaults to None, so the None side effects would otherwise
        // be skipped.
        SetState(HireState.None, true);
    }

    private void CommonInit(DropAreaViewer dropAreaViewer)
    {
        this.dropAreaViewer = dropAreaViewer;

        eventData = new PointerEventData(EventSystem.current);
        raycastResults = new List<RaycastResult>();

        CheckInteractable = false;

        // Removed again in OnDestroy.
        Events.Instance.TutorialUIActiveChanging += OnTutorialUIActiveChanging;
    }

    private bool IsMouseOverButton()
    {
        eventData.position = Input.mousePosition;
        // Hits from every raycaster are checked. A match on this button's own GameObject means the
        // press landed on the card rather than the road.
        EventSystem.current.RaycastAll(eventData, raycastResults);

        foreach (var result in raycastResults)
        {
            if (result.gameObject != null && result.gameObject == gameObject)
                return true;
        }

        return false;
    }

    protected override void Update()
    {
        base.Update();

        switch (state)
        {
            // Once armed, a press anywhere but on the card begins the drag. A press on the card is
            // handled by OnPointerUp, which disarms it.
            case HireState.WaitingTouchDownOnRoad:
            {
                if (Input.GetMouseButtonDown(0) && !IsMouseOverButton())
                {
                    SetState(HireState.Drag);
                }

                break;
            }
            case HireState.Drag:
            {
                // Releasing the mouse anywhere ends the drag and tries to hire at the drop
                // position.
                if (Input.GetMouseButtonUp(0))
                {
                    HireAction(dropAreaViewer.GetFinalPosition());
                    SetState(HireState.None);
                }

                break;
            }
        }
    }

    private void OnTutorialUIActiveChanging()
    {
        // When tutorial UI toggles, the press is released and the card returns to the idle state.
        base.OnPointerUp();
        SetState(HireState.None);
    }

    protected override void OnPointerUp()
    {
        base.OnPointerUp();

        switch (state)
        {
            case HireState.None:
            {
                if (PointerInside)
                {
                    SetState(HireState.WaitingTouchDownOnRoad);
                }

                break;
            }
            case HireState.WaitingTouchDownOnRoad:
            {
                if (PointerInside)
                {
                    SetState(HireState.None);
                }

                break;
            }
            case HireState.Drag:
            {
                HireAction(dropAreaViewer.GetFinalPosition());
                SetState(HireState.None);
                break;
            }
        }
    }

    protected override void OnPointerExit()
    {
        base.OnPointerExit();
        // The card was pressed while idle and the pointer has left it, so the drag starts without
        // arming.
        if (state == HireState.None && IsPressed)
        {
            SetState(HireState.Drag);
        }
    }

    private void HireAction(Vector3 pos)
    {
        // When the drop area is hidden or the card is unaffordable, no event is raised. The
        // callers still reset the state to None.
        if (!dropAreaViewer.IsVisible || !CanBuyCard())
            return;

        ActionHired(this, pos);
    }

    private void OnDestroy()
    {
        Events.Instance.TutorialUIActiveChanging -= OnTutorialUIActiveChanging;
    }

    private void SetState(HireState state, bool force = false)
    {
        // Without a GameController the request is ignored and the stored state is kept.
        if (GameController.Instance == null)
            return;

        if (this.state == state && !force)
            return;

        this.state = state;

        switch (state)
        {
            case HireState.None:
                {
                    if (GameController.Instance != null && GameController.Instance.Scroller != null)
                        GameController.Instance.Scroller.IsBlocked = false;

                    if (dropAreaViewer != null)
                        dropAreaViewer.Hide();
                    break;
                }
            case HireState.Drag:
                {
                    GameController.Instance.Scroller.IsBlocked = true;
                    dropAreaViewer.Show(UnitId, CanBuyCard);
                    break;
                }
            case HireState.WaitingTouchDownOnRoad:
                {
                    GameController.Instance.Scroller.IsBlocked = true;

                    dropAreaViewer.Hide();

                    break;
                }
        }

        UpdateOffset();
    }

    protected override void UpdateOffset()
    {
        float offsetY;
        // The card sits 8 units lower while armed, dragging, pressed or unaffordable, and rests at
        // 0 otherwise.
        if (state != HireState.None || IsPressed || !CanBuyCard())
        {
            offsetY = -8f;
        }
        else
        {
            offsetY = 0f;
        }

        SetOffsetY(offsetY);
    }

    public override void CancelAction()
    {
        base.CancelAction();

        SetState(HireState.None);
    }

    #region TYPES

    private enum Mode
    {
        BattleItem,
        BillShoot
    }

    private enum HireState
    {
        None,
        Drag,
        WaitingTouchDownOnRoad,
    }

    #endregion

}
