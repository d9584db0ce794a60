/*
 * Runs the barrel tutorial in battle. A driver character appears with balloons while the battle is
 * paused, and an arrow points the player at the barrel button until a zombie is killed by a
 * barrel, then at the h_naked button. Awake starts the mission's zombie waves, and OnEnable spawns
 * one z_naked and wires the handlers. The driver's appear and disappear events go to different
 * handlers per phase, added and removed at each transition, while flags such as
 * isPointingToBarrel, isShowingArrows and isKilledSomebody hold the phase that
 * OnResourcesCountChanged and OnUnitHired read. A barrel placed before any kill shows a fail
 * balloon, removes placed barrels and refunds one; hiring an h_naked afterwards, a missing h_naked
 * button or the battle ending deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialBarrel : BaseTutorialStep
{
    /// <summary>
    /// Gates the hire arrow: false until the driver first leaves and again during the success
    /// balloon, and OnResourcesCountChanged hides the arrow while it is false.
    /// </summary>
    private bool isShowingArrows;
    private bool isKilledSomebody;
    private bool isWaitingToHireNaked;

    private UnitsPanel unitsPanel;
    private Arrow arrow;

    private TextV2 barrelTip;

    public override string TutorialName
    {
        get { return "TutorialBarrel"; }
    }
    public override bool CanStart
    {
        // The step only applies when the barrel is among the units chosen for this battle.
        get { return base.CanStart && UnitsManager.Instance.UnitsSelectedForBattle.Contains(CreatureTemplate.CreatureType.item_barrel); }
    }

    /// <summary>
    /// True until the first barrel kill; selects whether the arrow, refunds and hire checks target
    /// the barrel or the h_naked unit.
    /// </summary>
    private bool isPointingToBarrel = true;
    /// <summary>
    /// Makes the h_naked arrow setup one-shot: cleared once that arrow is shown or once its button
    /// turns out to be missing.
    /// </summary>
    private bool waitingToShowNakedArrow = true;

    protected override void Awake()
    {
        base.Awake();

        unitsPanel = GameController.Instance.CanvasHudBattle.UnitsPanel;
        arrow = GameController.Instance.CanvasHudBattle.TutorialArrowHireUnit;

        barrelTip = GameController.Instance.CanvasHudBattle.DriverMenu.TextBarrelTip;

        var mission = GameController.Settings.Mission;
        // Starts the mission's normal waves, so zombies keep coming while the lesson runs.
        GameController.Instance.ZombieSpawner.BeginSpawn (
            mission.ZombieStartWave,
            mission.SpawnUnderTheRoad,
            mission.ZombieMainWave,
            mission.ZombieFinalWave,
            mission.MissionTimeSeconds);

        DriverMoveFromBus.ChangeState (DriverState.Tutorial4);
        DriverMoveFromBus.gameObject.SetActive (true);
        DriverMoveFromBus.InitDistToMove (true);
        Balloon.BalloonDescId = "balloon.tutorial_4.1";

        // The tip text is filled now but stays hidden until the driver first starts leaving.
        barrelTip.text = LocalizationManager.Instance.Get ("balloon.tutorial_4.5");
    }
    protected override void OnEnable()
    {
        base.OnEnable ();

        Driver.CharacterAppeared += OnDriverFirstAppeared;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearingFirst;

        // Stays subscribed for the whole step, so it runs after every driver visit, including next
        // to OnDriverSuccessDisappear, which was added later and so runs after it.
        Driver.CharacterDisappeared += OnDriverDisappeared;

        DriverMoveFromBus.DriverActionsCompleted += OnDriverActionsCompleted;
        GameController.Instance.UnitRegister.LeftUnitAdded += OnHumanAdded;

        GameController.Instance.BattleEnded += OnBattleEnded;

        Events.Instance.ZombieKilledByBarrel += OnKilledByBarrel;

        WaterManager.ResourcesChanged += OnResourcesCountChanged;
        // Called once so the arrow starts in a known state; isShowingArrows is still false here,
        // so this hides it.
        OnResourcesCountChanged();

        unitsPanel.UnitHired += OnUnitHired;

        CreateTutorialZombie ();
    }

    private void CreateTutorialZombie ()
    {
        float zLeft = GameController.Instance.RightTeam.Base.XZ.x;
        float offsetFromBase = 120f;

        // Midway between x = -197 and the right base, then 120 towards positive x; with the base
        // at x = 300 this gives (-197 + 300) / 2 + 120 = 171.5.
        float xPos = (-197f + zLeft) / 2f + offsetFromBase;
        float zPos = 46f;

        var type = CreatureTemplate.CreatureType.z_naked;

        GameController.Instance.ZombieSpawner.SpawnUnit (type, xPos, zPos);
    }

    protected override void OnDisable ()
    {
        // Removes every handler any phase may have added; removing a delegate that was never added
        // does nothing in C#.
        Driver.CharacterAppeared -= OnDriverFirstAppeared;
        Driver.CharacterAppeared -= OnDriverSuccessAppeared;
        Driver.CharacterAppeared -= OnDriverAppearedAfterBarrelFail;

        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingFirst;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelKill;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelFail;

        Driver.CharacterDisappeared -= OnDriverDisappeared;
        Driver.CharacterDisappeared -= OnDriverSuccessDisappear;

        DriverMoveFromBus.DriverActionsCompleted -= OnDriverActionsCompleted;

        Events.Instance.ZombieKilledByBarrel -= OnKilledByBarrel;

        // These singletons may already be gone when the object is disabled during teardown, so
        // they are checked first.
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.LeftUnitAdded -= OnHumanAdded;
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
        if (WaterManager != null)
        {
            WaterManager.ResourcesChanged -= OnResourcesCountChanged;
        }

        unitsPanel.UnitHired -= OnUnitHired;

        if (arrow != null)
        {
            arrow.gameObject.SetActive (false);
        }
        base.OnDisable ();
    }
    private void Start()
    {
        // Makes the barrel hireable at once instead of waiting out its cooldown.
        GameController.Instance.CooldownManager.ForceCooldownEnd (CreatureTemplate.CreatureType.item_barrel);

        Stripes.Show(false);
        DisableUI();

        // The step is marked passed as soon as it starts, not when the player finishes it.
        MakePassed();
    }

    private bool InitArrow(CreatureTemplate.CreatureType unitType)
    {
        var unitButton = unitsPanel.FindButton(unitType);
        if (unitButton == null)
        {
            return false;
        }

        var arrowRect = (RectTransform) arrow.transform;
        arrowRect.SetParent(unitButton.transform, false);
        // Puts the arrow above the button by the sprite's full height (twice its half extent) plus
        // 20; a 60-unit-tall sprite gives y = 80.
        arrowRect.localPosition = Vector3.up * (unitButton.ButtonImage.sprite.bounds.extents.y * 2 + 20);
        return true;
    }

    /// <summary>
    /// Fired once the driver's move from the bus is done; the first balloon is shown with the
    /// battle paused.
    /// </summary>
    private void OnDriverActionsCompleted()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();

        GameController.Instance.IsBattlePaused = true;
    }
    private void OnDriverFirstAppeared()
    {
        // One-shot: later appearances are handled by the fail or success handlers instead.
        Driver.CharacterAppeared -= OnDriverFirstAppeared;

        Balloon.SetBarrelHireCost(UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.item_barrel).Rage);
        Balloon.ShowAgain(BalloonAppear.Selection.Barrel);
        Analytics.Instance.LogEventCompletedTutorial(4, 1);
    }
    private void OnDriverSuccessAppeared()
    {
        // Resets water to the battle's starting amount before the success balloon explains the
        // rage bar.
        WaterManager.Water.Resource = BattleParams.Instance.StartingManaResource;

        Balloon.SetRageBarText(WaterManager.MaxRage);
        Balloon.ShowAgain(BalloonAppear.Selection.RageBar);
    }
    private void OnDriverAppearedAfterBarrelFail()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.AimZombie);
    }

    private void OnDriverStartedDisappearingFirst()
    {
        Stripes.Hide(true);

        Balloon.Hide();
        EnableUI();

        barrelTip.gameObject.SetActive (true);
    }

    /// <summary>
    /// Tops water up by the unit's cost so the player can afford that unit.
    /// </summary>
    private void EnsureWaterAmount (CreatureTemplate.CreatureType type)
    {
        var unitCost = UnitsManager.Instance.GetUnitCost (type);
        WaterManager.CompensateResources(unitCost);
    }
    private void OnUnitHired (CreatureTemplate.CreatureType type)
    {
        // In the barrel phase a barrel hire only hides the tip; in the h_naked phase, once the
        // arrow is up, hiring an h_naked ends the step.
        if (isPointingToBarrel)
        {
            if (type == CreatureTemplate.CreatureType.item_barrel)
            {
                barrelTip.gameObject.SetActive (false);
            }
        }
        else if (isWaitingToHireNaked)
        {
            if (type == CreatureTemplate.CreatureType.h_naked)
            {
                isWaitingToHireNaked = false;
                // Deactivating runs OnDisable, which removes all handlers and hides the arrow.
                gameObject.SetActive (false);
            }
        }
    }

    private void OnDriverStartedDisappearingAfterBarrelFail()
    {
        Stripes.Hide(true);

        Balloon.Hide();
        EnableUI();

        // Barrels are gathered first and destroyed in a second loop, so LeftUnits is not being
        // walked while units are destroyed.
        var barrels = new List<ICommonBehaviour>();
        foreach (var unit in GameController.Instance.UnitRegister.LeftUnits)
        {
            var behaviour = unit as BarrelBehaviour;
            if (behaviour != null)
            {
                barrels.Add (unit);
            }
        }
        foreach (var unit in barrels)
        {
            unit.Destroy();
        }

        barrelTip.gameObject.SetActive (true);

        // Refunds the barrel and clears its cooldown so the player can try again at once.
        EnsureWaterAmount (CreatureTemplate.CreatureType.item_barrel);
        GameController.Instance.CooldownManager.ForceCooldownEnd (CreatureTemplate.CreatureType.item_barrel);

        // The fail handlers serve one visit only; OnHumanAdded adds them again if another barrel
        // is placed before a kill.
        Driver.CharacterAppeared -= OnDriverAppearedAfterBarrelFail;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelFail;
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;
        TutorialManager.IsTutorialUIActive = false;

        DriverMoveFromBus.DoSpit();

        isShowingArrows = true;

        // Only in the barrel phase; after the success visit no refund is given.
        if (isPointingToBarrel)
        {
            EnsureWaterAmount(CreatureTemplate.CreatureType.item_barrel);
        }
    }

    private void OnHumanAdded(ICommonBehaviour unit)
    {
        // Runs for every left-side unit added; only a barrel placed while no kill is recorded
        // starts the fail visit.
        if (unit.CreatureType == CreatureTemplate.CreatureType.item_barrel)
        {
            if (!isKilledSomebody)
            {
                DisableUI();
                Balloon.BalloonDescId = "balloon.tutorial_4.3";

                Driver.CharacterAppeared += OnDriverAppearedAfterBarrelFail;
                // The first-visit disappear handler is swapped for the fail one, which also
                // destroys barrels and refunds.
                Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingFirst;
                Driver.CharacterStartedDisappearing += OnDriverStartedDisappearingAfterBarrelFail;

                barrelTip.gameObject.SetActive (false);
                Stripes.Show (true);

                FadeController.InstantHideFade();
                Driver.BeginAppearing();

                GameController.Instance.IsBattlePaused = true;
                TutorialManager.IsTutorialUIActive = true;
            }
        }
    }

    private void OnKilledByBarrel()
    {
        isPointingToBarrel = false;

        // With both removed, later barrel kills or placements no longer change the step.
        Events.Instance.ZombieKilledByBarrel -= OnKilledByBarrel;
        GameController.Instance.UnitRegister.LeftUnitAdded -= OnHumanAdded;

        DisableUI();

        StartCoroutine (CoShowSuccessBalloon());
    }
    private IEnumerator CoShowSuccessBalloon()
    {
        // Measured in fixed time and waited out in FixedUpdate steps, so the one-second delay
        // follows the physics clock.
        var startTime = Time.fixedTime;

        barrelTip.gameObject.SetActive (false);
        arrow.gameObject.SetActive (false);

        isShowingArrows = false;
        isKilledSomebody = true;

        while (Time.fixedTime - startTime < 1f)
        {
            yield return WaitFor.FixedUpdate;
        }

        Balloon.BalloonDescId = "balloon.tutorial_4.2";
        Analytics.Instance.LogEventCompletedTutorial(4, 2);

        Driver.CharacterAppeared += OnDriverSuccessAppeared;
        // Removed again so the first-visit handler cannot also run on this visit.
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingFirst;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearingAfterBarrelKill;
        Driver.CharacterDisappeared += OnDriverSuccessDisappear;

        Stripes.Show (true);

        FadeController.InstantHideFade();
        Driver.BeginAppearing();

        GameController.Instance.IsBattlePaused = true;
        TutorialManager.IsTutorialUIActive = true;
    }

    private void OnDriverStartedDisappearingAfterBarrelKill()
    {
        Stripes.Hide(true);

        Balloon.Hide();
        EnableUI();
    }
    private void OnDriverSuccessDisappear()
    {
        Driver.CharacterDisappeared -= OnDriverSuccessDisappear;

        // Runs after OnDriverDisappeared, which has already unpaused the battle and set
        // isShowingArrows.
        DriverMoveFromBus.Fallback();

        isShowingArrows = true;
    }

    /// <summary>
    /// Runs on every water change and decides where the arrow points and whether it shows.
    /// </summary>
    private void OnResourcesCountChanged()
    {
        if (!isShowingArrows)
        {
            arrow.gameObject.SetActive(false);
            return;
        }
        if (isPointingToBarrel)
        {
            var unitCost = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.item_barrel);
            InitArrow(CreatureTemplate.CreatureType.item_barrel);

            arrow.gameObject.SetActive(WaterManager.CanSpendResources(unitCost));

            WaterManager.BoundResources(unitCost);
        }
        else
        {
            if (waitingToShowNakedArrow)
            {
                // A missing h_naked button ends the step at once; if the button exists but the
                // unit is not yet affordable, the flag stays set and the check repeats on the next
                // water change.
                if (InitArrow (CreatureTemplate.CreatureType.h_naked))
                {
                    var unitCost = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_naked);
                    if (WaterManager.CanSpendResources (unitCost))
                    {
                        waitingToShowNakedArrow = false;

                        arrow.gameObject.SetActive (true);

                        isWaitingToHireNaked = true;
                    }
                }
                else
                {
                    waitingToShowNakedArrow = false;
                    gameObject.SetActive (false);
                }
            }
        }
    }

    private void OnBattleEnded()
    {
        gameObject.SetActive (false);
    }
    /// <summary>
    /// HUD objects handed to the base step; as an iterator, GameController is only read when the
    /// sequence is walked.
    /// </summary>
    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
