/*
 * Decides which tutorial step objects to switch on during a battle. Awake activates the first of
 * the hire, barrel and medkit steps that reports it can start, and marks the mission as a tutorial
 * one. Start then launches watcher coroutines for the morale, noise, final-wave, minigun and
 * elite-unit steps; each skips a step already passed. Each watcher waits until its trigger holds
 * and the shared static IsTutorialStepInProgress flag is false, then activates its step once.
 * Ending the battle deactivates this object, which stops the watchers and unhooks the battle
 * event.
 */
using System.Collections;
using UnityEngine;
using Tutorial;
using Debug = UnityEngine.Debug;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Fraction of MaxNoise at or above which the noise watcher fires; with a MaxNoise of 100, a
    /// noise of 65 or more qualifies.
    /// </summary>
    private const float AlphaShowNoiseAmount = 0.65f;

    private static bool isTutorialUIActive;

    public static bool IsTutorialUIActive
    {
        get { return isTutorialUIActive; }
        set
        {
            // Assigning the current value returns early, so neither event fires when nothing
            // changes.
            if (isTutorialUIActive == value)
            {
                return;
            }

            // Raised before the field changes, so Changing handlers still read the old value and
            // Changed handlers read the new one.
            Events.Instance.RaiseTutorialUIActiveChanging();

            Debug.Log("TutorialManager.IsTutorialUIActive = " + value);
            isTutorialUIActive = value;

            Events.Instance.RaiseTutorialUIActiveChanged();
        }
    }

    [SerializeField]
    private TutorialHireNaked tutorialHireNaked;
    
    [SerializeField] 
    private TutorialBarrel tutorialBarrel;

    [SerializeField] 
    private TutorialMedkit tutorialMedkit;
    
    [SerializeField]
    private TutorialMorale tutorialMorale;

    [SerializeField]
    private UnscriptedNoiseStep noiseStep;

    [SerializeField]
    private TutorialFinalWave finalBarStep;

    [SerializeField]
    private TutorialMinigun minigunStep;

    [SerializeField]
    private TutorialEliteUnit tutorialEliteUnit;

    public static bool IsStripesAreShown { get; set; }
    public static bool IsTutorialStepInProgress { get; set; }
    public static bool IsTutorialMission { get; set; }

    /// <summary>
    /// Set by Awake to the step it activated, or left null when none of the three could start.
    /// </summary>
    public static BaseTutorialStep ActivatedTutorialStepOnAwake { get; private set; }

    private NoiseManager noiseManager;
    /// <summary>
    /// Set by OnEliteHumanUnitSpawned and awaited by CoCheckEliteUnit.
    /// </summary>
    private bool didSpawnEliteHumanUnit;

    private void Awake()
    {
        // These statics outlive any one instance, so they are reset here before a step is chosen.
        IsTutorialUIActive = false;
        IsTutorialMission = false;
        ActivatedTutorialStepOnAwake = null;

        // Order sets priority: only the first step whose CanStart is true is activated. For
        // example, if both the barrel and medkit steps can start, only the barrel step runs.
        var steps = new BaseTutorialStep[]
        {
            tutorialHireNaked,
            tutorialBarrel,
            tutorialMedkit
        };
        
        foreach (var step in steps)
        {
            if (!step.CanStart)
                continue;

            IsTutorialMission = true;
            ActivateStepObject(step);
            ActivatedTutorialStepOnAwake = step;
            break;
        }
    }

    private void Start()
    {
        GameController.Instance.BattleEnded += OnBattleEnded;
        noiseManager = GameController.Instance.NoiseManager;

        // When the debug manager reports a simulation, no watcher runs, so this class activates
        // none of these five steps.
        if (!GameController.Instance.DebugManager.IsSimulationInProgress())
        {
            StartCoroutine(CoCheckMoraleState());
            StartCoroutine(CoCheckNoiseBar());
            StartCoroutine(CoCheckFinalWave());
            StartCoroutine(CoCheckMinigun());
            StartCoroutine(CoCheckEliteUnit());
        }
    }

    private void OnBattleEnded()
    {
        // Deactivating the object stops every coroutine started on it and triggers OnDisable,
        // which unhooks this handler.
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Cleared on each enable so that a spawn reported during an earlier activation does not
        // carry over.
        didSpawnEliteHumanUnit = false;
    }

    private void OnDisable()
    {
        // Skips unsubscribing when no GameController instance exists.
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    private IEnumerator CoCheckMoraleState()
    {
        if (!tutorialMorale.IsPassed())
        {
            while (true)
            {
                var hasLowMoraleUnit = false;

                // Looks only at left-team units of type Human; the cast below relies on that type
                // check.
                foreach (var commonBehaviour in GameController.Instance.UnitRegister.LeftUnits)
                {
                    if (commonBehaviour.Type != UnitType.Human)
                        continue;

                    var unit = (CommonHumanBehaviour) commonBehaviour;
                    // A low-morale unit counts only while no other step is in progress, so an
                    // active step postpones this one.
                    if (unit.IsMoraleLow && !IsTutorialStepInProgress)
                    {
                        hasLowMoraleUnit = true;
                        break;
                    }
                }

                if (!hasLowMoraleUnit)
                {
                    yield return WaitFor.FixedUpdate;
                    continue;
                }

                ActivateStepObject(tutorialMorale);
                break;
            }
        }
    }

    private IEnumerator CoCheckNoiseBar()
    {
        if (!noiseStep.IsPassed())
        {
            while (true)
            {
                // For example, a Noise of 70 with a MaxNoise of 100 gives 0.7, which passes the
                // 0.65 threshold.
                var noiseNormalized = noiseManager.Noise / noiseManager.MaxNoise;
                if (noiseNormalized < AlphaShowNoiseAmount || IsTutorialStepInProgress)
                {
                    yield return WaitFor.FixedUpdate;
                    continue;
                }

                // Once the threshold is met, waits one second of fixed time; the noise level is
                // not checked again afterwards.
                var noiseTime = Time.fixedTime;
                while (Time.fixedTime - noiseTime < 1f)
                {
                    yield return WaitFor.FixedUpdate;
                }

                // If another step started during that second, the loop goes back and tests the
                // threshold again.
                if (!IsTutorialStepInProgress)
                {
                    ActivateStepObject(noiseStep);
                    break;
                }

                yield return WaitFor.FixedUpdate;
            }
        }
    }

    private IEnumerator CoCheckFinalWave()
    {
        if (!finalBarStep.IsPassed())
        {
            // Elapsed time is measured from when this watcher started, which is the manager's
            // Start.
            var spawnStartTime = Time.fixedTime;
            var finalWaveTime = GameController.Instance.ZombieSpawner.SecondsFromStartToFinalWave;

            while (true)
            {
                if (IsTutorialStepInProgress)
                {
                    yield return WaitFor.FixedUpdate;
                    continue;
                }

                var time = Time.fixedTime - spawnStartTime;
                // Elapsed seconds as a percentage of the time to the final wave. With 200 s to the
                // final wave, 1% is 2 s, so 160 s elapsed gives 80 and the check passes.
                var percent = time/(finalWaveTime/100f);
                if (percent < 80f)
                {
                    yield return WaitFor.FixedUpdate;
                    continue;
                }

                // A three-second delay follows. If a step began meanwhile, the loop repeats; since
                // the percent stays at or above 80, it waits another three seconds.
                var tutorialTime = Time.fixedTime + 3;
                while (Time.fixedTime < tutorialTime)
                {
                    yield return WaitFor.FixedUpdate;
                }

                if (IsTutorialStepInProgress)
                {
                    yield return WaitFor.FixedUpdate;
                    continue;
                }

                ActivateStepObject(finalBarStep);
                finalBarStep.Init("balloon.tutorial_finalbar.1", BalloonAppear.Selection.FinalWave);

                break;
            }
        }
    }

    private IEnumerator CoCheckMinigun()
    {
        // Runs only when UnitsManager reports that some battle unit could rage.
        if (!minigunStep.IsPassed() && UnitsManager.Instance.WasAnyBattleUnitRageable)
        {
            var rage = GameController.Instance.LeftTeam.WaterManager.Rage;

            while (true)
            {
                // Waits for full rage with no step in progress; rage is not checked again after
                // the two-second delay below.
                while (IsTutorialStepInProgress || rage.Resource < rage.MaxValue)
                {
                    yield return WaitFor.FixedUpdate;
                }

                var tutorialTime = Time.fixedTime + 2;
                while (Time.fixedTime < tutorialTime)
                {
                    yield return WaitFor.FixedUpdate;
                }

                // Only in-progress steps are awaited here, so this step can appear after rage has
                // dropped.
                while (IsTutorialStepInProgress)
                {
                    yield return WaitFor.FixedUpdate;
                }

                ActivateStepObject(minigunStep);
                minigunStep.Init("balloon.tutorial_minigun.1", BalloonAppear.Selection.RageButton);

                break;
            }
        }
    }

    /// <summary>
    /// Lets CoCheckEliteUnit proceed past its wait.
    /// </summary>
    public void OnEliteHumanUnitSpawned()
    {
        didSpawnEliteHumanUnit = true;
    }

    private IEnumerator CoCheckEliteUnit()
    {
        if (!tutorialEliteUnit.IsPassed())
        {
            // WaitWhile tests the flag once per frame, unlike the fixed-update waits elsewhere.
            yield return new WaitWhile(() => !didSpawnEliteHumanUnit);

            var tutorialTime = Time.fixedTime + 1.5f;
            while (Time.fixedTime < tutorialTime)
            {
                yield return WaitFor.FixedUpdate;
            }

            while (IsTutorialStepInProgress)
            {
                yield return WaitFor.FixedUpdate;
            }

            ActivateStepObject(tutorialEliteUnit);
            tutorialEliteUnit.Init("balloon.tutorial_elite.1", BalloonAppear.Selection.EliteUnit);
        }
    }

    /// <summary>
    /// Activation is the only action taken. If the step object was inactive, Unity runs its Awake
    /// (on first activation) and OnEnable here, and that is where the steps set themselves up.
    /// </summary>
    private void ActivateStepObject(BaseTutorialStep step)
    {
        step.gameObject.SetActive(true);
    }
}
