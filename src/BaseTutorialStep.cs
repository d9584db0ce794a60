/*
 * Base class for tutorial steps as MonoBehaviours, where enabling a step marks a tutorial in
 * progress and disabling it clears that mark. The static TutorialManager flags act as a lock:
 * OnEnable throws if a step is already in progress, so only one step may be enabled at a time, and
 * OnDisable throws if none is. Subclasses name the step, which is the key for its pass state in
 * TutorialStorage, and list the UI objects that DisableUI and EnableUI hide and show. Accessors
 * read battle HUD objects through the GameController singleton each time they are used.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseTutorialStep : MonoBehaviour
{
    /// <summary>
    /// These accessors go through GameController.Instance on every read, so the singleton and its
    /// battle HUD must exist whenever a step uses them.
    /// </summary>
    protected DriverMenu DriverMenu => GameController.Instance.CanvasHudBattle.DriverMenu;
    protected Character Driver => DriverMenu.Driver;
    protected BalloonAppear Balloon => DriverMenu.Balloon;
    protected Stripes Stripes => GameController.Instance.CanvasHudBattle.Stripes;
    protected BattleFadeController FadeController => GameController.Instance.FadeController;

    /// <summary>
    /// Set once in Awake, and the cast there throws if the left team's spawner is not a
    /// HumanSpawner.
    /// </summary>
    protected DriverMoveFromBus DriverMoveFromBus { get; private set; }
    
    protected bool IsUiDisabled { get; private set; }
    
    public abstract string TutorialName { get; }
    /// <summary>
    /// By default a step may start only while storage does not record it as passed.
    /// </summary>
    public virtual bool CanStart => !IsPassed();

    private WaterManager waterManager;
        
    /// <summary>
    /// Cached after the first non-null lookup, and while GameController.Instance is null it returns
    /// null and tries again on the next read.
    /// </summary>
    protected WaterManager WaterManager
    {
        get
        {
            if (waterManager == null && GameController.Instance != null)
            {
                waterManager = GameController.Instance.LeftTeam.WaterManager;
            }
            return waterManager;
        }
    }

    protected virtual void Awake()
    {
        DriverMoveFromBus = ((HumanSpawner)GameController.Instance.LeftTeam.Spawner).CarController.DriverMoveFromBus;
    }

    /// <summary>
    /// The guard makes overlapping steps fail loudly instead of silently sharing the flags.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (TutorialManager.IsTutorialStepInProgress)
        {
            throw new UnityException("TutorialManager.IsTutorialStepInProgress is already true");
        }

        TutorialManager.IsTutorialStepInProgress = true;
        TutorialManager.IsTutorialUIActive = true;
        Debug.Log("IsTutorialStepInProgress = true");
    }

    protected virtual void OnDisable()
    {
        if (!TutorialManager.IsTutorialStepInProgress)
        {
            throw new UnityException("TutorialManager.IsTutorialStepInProgress is already false");
        }

        TutorialManager.IsTutorialUIActive = false;
        TutorialManager.IsTutorialStepInProgress = false;
        Debug.Log("IsTutorialStepInProgress = false");
    }

    /// <summary>
    /// Elements with a CanvasGroup are made invisible and non-interactive but stay active, so their
    /// scripts keep running; elements without one are deactivated. BuffButtons under each element,
    /// including inactive ones, lose the tutorial active reason.
    /// </summary>
    protected void DisableUI()
    {
        IsUiDisabled = true;
        
        foreach (var element in GetElementsToDisable())
        {
            if (element != null)
            {
                var canvasGroup = element.GetComponent<CanvasGroup>();

                var buffs = element.GetComponentsInChildren<BuffButton>(true);
                
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0;
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                }
                else
                {
                    element.gameObject.SetActive(false);
                }

                if (buffs != null)
                {
                    foreach (var buff in buffs)
                    {
                        buff.ToggleActiveReason(BuffButton.ActiveReason.ActiveByTutorial, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets fixed visible values rather than restoring earlier ones, so an element that was hidden
    /// before DisableUI ends up shown.
    /// </summary>
    protected void EnableUI()
    {
        IsUiDisabled = false;
        
        foreach (var element in GetElementsToDisable())
        {
            if (element != null)
            {
                var canvasGroup = element.GetComponent<CanvasGroup>();
                var buffs = element.GetComponentsInChildren<BuffButton>(true);

                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1;
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                }
                else
                {
                    element.gameObject.SetActive(true);
                }

                if (buffs != null)
                {
                    foreach (var buff in buffs)
                    {
                        buff.ToggleActiveReason(BuffButton.ActiveReason.ActiveByTutorial, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called again by every DisableUI and EnableUI, and null entries are skipped.
    /// </summary>
    protected abstract IEnumerable<GameObject> GetElementsToDisable();

    public virtual bool IsPassed()
    {
        return TutorialStorage.Instance.IsTutorialPassed(TutorialName);
    }

    /// <summary>
    /// Writes this step's TutorialName to TutorialStorage, which IsPassed reads back.
    /// </summary>
    protected void MakePassed()
    {
        Debug.Log("BaseTutorialStep.MakePassed " + TutorialName);
        TutorialStorage.Instance.UpdateTutorial(TutorialName);
    }
}
