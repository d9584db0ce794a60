/*
 * Runs the first tutorial, which teaches hiring the h_naked unit: one z_naked is placed near the
 * enemy base, and an arrow marks the h_naked button whenever the UI is enabled and water covers
 * its cost. Start hides the water and rage bars, turns the water manager off and funds one
 * h_naked; the first hire brings them back. The driver visits twice with the battle paused: the
 * first visit follows the bus move, and the second starts the first time water again covers an
 * h_naked after a hire. Each visit has its own appear, start-disappear and disappear handlers,
 * swapped in OnResourcesCountChanged, and the end of the second visit marks the step passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialHireNaked : BaseTutorialStep
{
    /// <summary>
    /// Cost of one h_naked, read in Start; UpdateArrow and the second-visit check compare water
    /// against it.
    /// </summary>
    private CreatureTemplate.CostInfo nakedCost;
    /// <summary>
    /// Counts every hire of any unit type; the first one restores the water economy.
    /// </summary>
    private int purchasesCount;
    /// <summary>
    /// Keeps the second driver visit to a single run.
    /// </summary>
    private bool didShowSecondPart;

    private Arrow unitTutorialArrow;

    public override string TutorialName
    {
        get { return "TutorialStep1"; }
    }
    protected override void Awake()
    {
        base.Awake();

        unitTutorialArrow = GameController.Instance.CanvasHudBattle.TutorialArrowHireUnit;

        DriverMoveFromBus.gameObject.SetActive (true);
        DriverMoveFromBus.InitDistToMove (false);
        Balloon.BalloonDescId = "balloon.tutorial_1.2";
    }
    protected override void OnEnable()
    {
        base.OnEnable ();

        // The zombie is created on each enable, not once per step.
        CreateTutorialZombie();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartDisappear;

        DriverMoveFromBus.DriverActionsCompleted += OnDriverActionsCompleted;

        WaterManager.ResourcesChanged += OnResourcesCountChanged;

        GameController.Instance.BattleEnded += OnBattleEnded;

        Events.Instance.UnitHired += OnUnitHired;
    }
    protected override void OnDisable()
    {
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterDisappeared -= OnDriverDisappeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;

        Driver.CharacterAppeared -= OnDriverSecondAppeared;
        Driver.CharacterDisappeared -= OnDriverSecondDisappeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartSecondDisappear;

        DriverMoveFromBus.DriverActionsCompleted -= OnDriverActionsCompleted;
        if (WaterManager != null)
        {
            WaterManager.ResourcesChanged -= OnResourcesCountChanged;
        }
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }

        Events.Instance.UnitHired -= OnUnitHired;

        base.OnDisable ();
    }

    private void Start()
    {
        nakedCost = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_naked);

        Stripes.Show(false);
        WaterManager.SetActive(false);
        // Water is topped up to one h_naked while the water manager is off, so the first hire is
        // affordable.
        WaterManager.CompensateResources(nakedCost);

        var unitButton = GameController.Instance.CanvasHudBattle.UnitsPanel.FindButton(CreatureTemplate.CreatureType.h_naked);
        if (unitButton != null)
        {
            unitTutorialArrow.transform.SetParent(unitButton.transform, false);
            // Places the arrow above the button by the sprite's full height plus 20; without a
            // button the arrow keeps its current parent.
            unitTutorialArrow.transform.localPosition = Vector3.up * (unitButton.ButtonImage.sprite.bounds.extents.y * 2 + 20);
        }

        DisableUI();
        UpdateArrow();

        MenuManager.Instance.WaterBar.gameObject.SetActive (false);
        MenuManager.Instance.RageBar.gameObject.SetActive (false);
    }

    private void CreateTutorialZombie ()
    {
        float xPos;
        float zPos = 46;

        // The zombie stands 100 units towards negative x from the right base, at z = 46; a base at
        // x = 300 gives x = 200.
        var pos = GameController.Instance.RightTeam.Base.XYZ;
        float xMin = pos.x - 100;
        xPos = xMin;

        var type = CreatureTemplate.CreatureType.z_naked;

        var tutorialUnit = Instantiate(GameController.Instance.BattleUnitPrefab);
        // If the unit cannot be set up for this type, no zombie is placed and the tutorial goes on
        // without one.
        if (!tutorialUnit.Init(type, Colors.DefaultUnitColor))
        {
            return;
        }
        // Built by hand from the battle unit prefab rather than through the zombie spawner, with
        // layer, position and TutorialZombieBehaviour set here.
        tutorialUnit.gameObject.layer = Layers.LayerRightTeamVictim;
        tutorialUnit.transform.position = new Vector3(xPos, 0, zPos);
        var zombie = tutorialUnit.gameObject.AddComponent<TutorialZombieBehaviour>();
        zombie.VisualType = type;
        zombie.InitMeleeZombie(UnitTeam.Right, type, tutorialUnit, -1, CreatureTemplate.CreatureType.None, false, false);
    }

    private void OnDriverActionsCompleted()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();

        GameController.Instance.IsBattlePaused = true;
    }
    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.Empty);
    }
    private void OnDriverStartDisappear()
    {
        Stripes.Hide(true);

        Balloon.Hide();
        EnableUI();

        UpdateArrow();
    }
    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;
        TutorialManager.IsTutorialUIActive = false;

        DriverMoveFromBus.DoSpit();
    }

    private void OnUnitHired(CreatureTemplate.CreatureType unitId)
    {
        purchasesCount++;

        // Only the first hire restores the bars and water manager; later hires just raise the
        // count.
        if (purchasesCount == 1)
        {
            MenuManager.Instance.WaterBar.gameObject.SetActive (true);
            MenuManager.Instance.RageBar.gameObject.SetActive (true);

            WaterManager.SetActive(true);
        }
    }

    private void OnResourcesCountChanged()
    {
        // Runs only after a hire and only once, when water next covers an h_naked.
        if (!didShowSecondPart && purchasesCount >= 1)
        {
            if (WaterManager.CanSpendResources(nakedCost))
            {
                didShowSecondPart = true;

                DisableUI();
                Balloon.BalloonDescId = "balloon.tutorial_1.3";

                // The first visit's handlers are removed so they cannot run during the second
                // visit.
                Driver.CharacterAppeared -= OnDriverAppeared;
                Driver.CharacterDisappeared -= OnDriverDisappeared;
                Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;

                Driver.CharacterAppeared += OnDriverSecondAppeared;
                Driver.CharacterDisappeared += OnDriverSecondDisappeared;
                Driver.CharacterStartedDisappearing += OnDriverStartSecondDisappear;

                Stripes.Show(true);

                FadeController.InstantHideFade();
                Driver.BeginAppearing();

                GameController.Instance.IsBattlePaused = true;
                TutorialManager.IsTutorialUIActive = true;
            }
        }
        // Also runs after the DisableUI above on the transition, so the arrow follows the new UI
        // state.
        UpdateArrow();
    }

    private void UpdateArrow ()
    {
        // Shown only while the UI is enabled and the player can pay for an h_naked.
        unitTutorialArrow.gameObject.SetActive(!IsUiDisabled && WaterManager.CanSpendResources(nakedCost));
    }

    private void OnDriverSecondAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.WaterBar);
        Analytics.Instance.LogEventCompletedTutorial(1, 2);
    }
    private void OnDriverStartSecondDisappear()
    {
        Stripes.Hide(true);

        Balloon.Hide();
        EnableUI();

        UpdateArrow();
    }
    private void OnDriverSecondDisappeared()
    {
        TutorialManager.IsTutorialUIActive = false;
        GameController.Instance.IsBattlePaused = false;

        // The step counts as passed only when the second visit ends.
        MakePassed();
        DriverMoveFromBus.DoSpit();
    }

    private void OnBattleEnded()
    {
        gameObject.SetActive (false);
    }
    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
