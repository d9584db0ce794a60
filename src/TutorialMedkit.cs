/*
 * Runs the medkit tutorial step. When activated, it starts zombie spawning, hides part of the HUD,
 * shows stripes and waits for the bus to finish slowing. Bus and driver events then drive the
 * sequence. The driver appears with the battle paused and a balloon points at the medkit. When the
 * driver leaves, the UI returns, the battle resumes, and the step is marked passed and
 * deactivated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialMedkit : BaseTutorialStep
{
    private BattleBus bus;

    public override string TutorialName
    {
        get { return "TutorialMedkit"; }
    }

    public override bool CanStart
    {
        // Besides the base conditions, requires the medkit item to be among the units selected for
        // battle; TutorialManager reads this in its Awake.
        get { return base.CanStart && UnitsManager.Instance.UnitsSelectedForBattle.Contains(CreatureTemplate.CreatureType.item_medkit); }
    }

    protected override void Awake()
    {
        base.Awake();

        // Cached in Awake because OnEnable, which subscribes to this bus, runs right after Awake.
        bus = (GameController.Instance.LeftTeam.Spawner as HumanSpawner).CarController;
        MissionInfo settings = GameController.Settings.Mission;
        // Zombie spawning begins here from the mission settings, so it starts when this step
        // object is activated.
        GameController.Instance.ZombieSpawner.BeginSpawn(settings.ZombieStartWave, settings.SpawnUnderTheRoad,
            settings.ZombieMainWave, settings.ZombieFinalWave, settings.MissionTimeSeconds);

        Balloon.BalloonDescId = "balloon.tutorial_medkit.1";
    }

    private void Start()
    {
        DisableUI();
        Stripes.Show(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearing;
        bus.CarSlowsFinished += OnBusSlowsFinished;
    }

    protected override void OnDisable()
    {
        bus.CarSlowsFinished -= OnBusSlowsFinished;
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearing;
        Driver.CharacterDisappeared -= OnDriverDisappeared;
        base.OnDisable();
    }

    private void OnBusSlowsFinished()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.Medkit);
    }
    
    private void OnDriverStartedDisappearing()
    {
        // The UI comes back as the driver starts leaving, before OnDriverDisappeared unpauses the
        // battle.
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;
        MakePassed();
        // Deactivating runs OnDisable, which drops all four subscriptions.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Yields the four HUD objects used by the base class's UI disabling and enabling.
    /// </summary>
    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
