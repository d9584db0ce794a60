/*
 * Runs the morale tutorial step, which TutorialManager activates once a left-team human unit has
 * low morale. Unlike the medkit step, it starts its sequence directly in Awake: stripes, hidden
 * HUD, hidden fade, the driver appearing and a paused battle. Driver events then show the balloon
 * at the morale icon, restore the UI, resume the battle and mark the step passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialMorale : BaseTutorialStep
{
    public override string TutorialName
    {
        get { return "TutorialMorale"; }
    }

    public override bool CanStart
    {
        // Reading this throws. The manager activates this step from its morale watcher and leaves
        // it out of the Awake list that reads CanStart.
        get { throw new System.InvalidOperationException(); }
    }

    protected override void Awake()
    {
        // Everything here runs on the step's first activation only, since Awake does not repeat on
        // later enables.
        base.Awake();

        Balloon.BalloonDescId = "balloon.tutorial_morale.1";

        Stripes.Show(false);
        DisableUI();
        FadeController.InstantHideFade();
        Driver.BeginAppearing();
        GameController.Instance.IsBattlePaused = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartDisappear;
    }

    protected override void OnDisable()
    {
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;
        Driver.CharacterDisappeared -= OnDriverDisappeared;
        base.OnDisable();
    }

    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.MoraleIcon);
    }

    private void OnDriverStartDisappear()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;
        MakePassed();
        // Deactivation triggers OnDisable, which unhooks the three driver events.
        gameObject.SetActive(false);
    }

    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
