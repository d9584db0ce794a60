/*
 * Animates the bus driver who walks out of the bus, spits, may speak a tutorial line, and walks
 * back when told to. When the bus reports that it has finished slowing, or SummonDriver is called,
 * the door animation restarts, and its event shows the driver and starts CoDriverActions.
 * Fallback, which is also triggered when the enemy base is destroyed, sets needReturnToBus; every
 * wait loop checks that flag, so setting it cuts the sequence short and starts the walk back.
 * After that walk, the door replays until its event hides the driver, and then this object
 * deactivates. InitDistToMove should be called before the driver appears, and ChangeState chooses
 * the balloon texts.
 */
using System;
using System.Collections;
using UnityEngine;

public class DriverMoveFromBus : MonoBehaviour
{
    [SerializeField]
    private BattleBus bus;
    [SerializeField]
    private HumanSpawner humanSpawner;
    [SerializeField]
    private FxBalloon fxBalloon;
    [SerializeField]
    private Animator driverAnimator;
    [SerializeField]
    private AudioSource doorAudioSource;

    /// <summary>
    /// Stays 0 until InitDistToMove runs, and while it is 0 the walk-out loop does nothing.
    /// </summary>
    private float distToMove;

    private DriverState state;

    /// <summary>
    /// Nothing in this class clears this flag, so once set, every later wait ends early.
    /// </summary>
    private bool needReturnToBus;
    private bool isSpitStarted;
    
    /// <summary>
    /// The empty default delegate lets the event be raised with no subscribers.
    /// </summary>
    public event Action DriverActionsCompleted = () => { };

    private const float IdleTime = 0.4f;
    /// <summary>
    /// Speeds are units per second and are applied once per fixed step. For example, at 30 the
    /// normal 75-unit walk takes 2.5 s, and the 55 return speed covers it in about 1.36 s.
    /// </summary>
    private const float DriverSpeed = 30f;
    private const float DriverFallbackSpeed = 55f;
    private const float SmallMoveDist = 37;
    private const float NormalMoveDist = 75;

    private CommonBaseBehaviour enemyBase;

    private void Awake()
    {
        enemyBase = GameController.Instance.GetOtherTeam(humanSpawner.Team).Base;
    }

    private void Start()
    {
        bus.CarSlowsFinished += BusSlowsFinished;
        // The enemy base may be null, so the subscription is skipped in that case, and OnDestroy
        // checks for it the same way.
        if (enemyBase != null)
        {
            enemyBase.BaseDestroyed += OnEnemyBaseDestroyed;
        }
    }

    private void OnDestroy()
    {
        bus.CarSlowsFinished -= BusSlowsFinished;
        if (enemyBase != null)
        {
            enemyBase.BaseDestroyed -= OnEnemyBaseDestroyed;
        }
    }

    public void InitDistToMove(bool isSmall)
    {
        distToMove = !isSmall ? NormalMoveDist : SmallMoveDist;
    }

    public void ChangeState(DriverState newState)
    {
        state = newState;
    }

    public void Fallback()
    {
        needReturnToBus = true;
    }

    public void DoSpit()
    {
        // CoSpit runs at most once, because isSpitStarted is never cleared.
        if (isSpitStarted)
        {
            return;
        }

        isSpitStarted = true;
        StartCoroutine(CoSpit());
    }

    private void BusSlowsFinished()
    {
        SummonDriver();
    }

    public void SummonDriver()
    {
        // The handler is declared first so the lambda can unsubscribe itself, which makes it run
        // only on the door's next animation event.
        Action<RepaintableAnimation> onDoorOpened = null;
        onDoorOpened = a =>
        {
            bus.Door.OnAnimationEvent -= onDoorOpened;
            SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(doorAudioSource));
            driverAnimator.gameObject.SetActive(true);
            StartCoroutine(CoDriverActions());
        };

        bus.Door.OnAnimationEvent += onDoorOpened;

        PlayDoorAnimator();
    }

    private void PlayDoorAnimator()
    {
        bus.Door.Restart();

        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(doorAudioSource, isOpen: true));
    }

    /// <summary>
    /// Only true once the layer-0 state is this clip and has played through at least once.
    /// </summary>
    private bool IsClipEnded(Animator animator, string clipName)
    {
        var animatorInfo = animator.GetCurrentAnimatorStateInfo(0);
        return animatorInfo.normalizedTime >= 1 && animatorInfo.IsName(clipName);
    }

    private IEnumerator CoDriverActions()
    {
        driverAnimator.Play("h_busdriver_idle", 0, 0f);
        // Waits use Time.fixedTime because each loop yields on FixedUpdate.
        var time = Time.fixedTime;
        while (Time.fixedTime - time < IdleTime && !needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }

        if (driverAnimator.gameObject.activeInHierarchy)
        {
            driverAnimator.SetFloat("MovePPS", DriverSpeed);
        }

        driverAnimator.Play("h_busdriver_move", 0, 0f);
        
        float moveDistance = 0;

        // moveDistance grows by the same step as the position, so it records the distance actually
        // walked, which the return trip retraces. For example, with fixedDeltaTime 0.02 each step
        // is 0.6 units, so 75 units takes 125 steps, and an interrupted walk gets a shorter
        // return.
        while (moveDistance < distToMove && !needReturnToBus)
        {
            driverAnimator.transform.SetLocalX(driverAnimator.transform.localPosition.x + DriverSpeed * Time.fixedDeltaTime);

            moveDistance += DriverSpeed * Time.fixedDeltaTime;
            yield return WaitFor.FixedUpdate;
        }

        driverAnimator.Play("h_busdriver_spit", 0, 0f);
        while (!IsClipEnded(driverAnimator, "h_busdriver_spit") && !needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }

        driverAnimator.Play("h_busdriver_idle", 0, 0f);

        time = Time.fixedTime;
        while (Time.fixedTime - time < 0.2f && !needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }

        // Tutorial4 skips the speech and its 2.4 s pause, while states that DoFirstReplic does not
        // list still wait 2.4 s with no balloon.
        if (state != DriverState.Tutorial4 && !needReturnToBus)
        {
            DoFirstReplic();
            time = Time.fixedTime;
            while (Time.fixedTime - time < 2.4f && !needReturnToBus)
            {
                yield return WaitFor.FixedUpdate;
            }
        }

        // Raised even when the sequence was cut short by Fallback.
        DriverActionsCompleted();

        while (!needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }

        // The return trip runs as a separate coroutine, and this one ends.
        StartCoroutine(CoDriverFallbackActions(moveDistance));
    }
    
    private IEnumerator CoSpit()
    {
        while (true)
        {
            // Random.Range with ints excludes the upper bound, so the pause is 4 to 8 whole
            // seconds.
            var time = Time.fixedTime + UnityEngine.Random.Range(4, 9);
            while (Time.fixedTime < time && !needReturnToBus)
            {
                yield return WaitFor.FixedUpdate;
            }
            if (needReturnToBus)
            {
                yield break;
            }
            driverAnimator.Play("h_busdriver_spit", 0, 0f);
            while (!IsClipEnded(driverAnimator, "h_busdriver_spit"))
            {
                if (needReturnToBus)
                {
                    yield break;
                }
                yield return WaitFor.FixedUpdate;
            }
            if (needReturnToBus)
            {
                yield break;
            }
            driverAnimator.Play("h_busdriver_idle", 0, 0f);
            time = Time.fixedTime + 3f;
            while (Time.fixedTime < time && !needReturnToBus)
            {
                yield return WaitFor.FixedUpdate;
            }
        }
    }

    public void DoFirstReplic()
    {
        if (state == DriverState.Tutorial1)
        {
            SpawnBalloon("balloon.tutorial_1.1");
        }
        else if (state == DriverState.Tutorial2)
        {
            SpawnBalloon("balloon.tutorial_2.1");
        }
        else if (state == DriverState.Tutorial3)
        {
            SpawnBalloon("balloon.tutorial_3.1");
        }
        else if (state == DriverState.FinalCutScene)
        {
            SpawnBalloon("balloon.cutScene_final");
        }
    }

    public void DoSecondReplic()
    {
        if (state == DriverState.Tutorial1)
        {
            SpawnBalloon("balloon.tutorial_1.3");
        }
        else if (state == DriverState.Tutorial2)
        {
            SpawnBalloon("balloon.tutorial_2.2");
        }
    }

    private void OnEnemyBaseDestroyed()
    {
        Fallback();
    }

    private IEnumerator CoDriverFallbackActions(float moveDistance)
    {
        // Negating the x scale mirrors the driver so he faces back toward the bus.
        driverAnimator.transform.localScale = new Vector3(
            -driverAnimator.transform.localScale.x,
            driverAnimator.transform.localScale.y,
            driverAnimator.transform.localScale.z
        );

        driverAnimator.SetFloat("MovePPS", DriverFallbackSpeed);
        driverAnimator.Play("h_busdriver_move", 0, 0f);
        
        // The return trip lowers the world x position, whereas the walk out raised the local x
        // position.
        while (moveDistance > 0)
        {
            var x = driverAnimator.transform.position.x - DriverFallbackSpeed * Time.fixedDeltaTime;

            moveDistance -= DriverFallbackSpeed * Time.fixedDeltaTime;
            driverAnimator.transform.position = new Vector3(
                x,
                driverAnimator.transform.position.y,
                driverAnimator.transform.position.z
            );
            yield return WaitFor.FixedUpdate;
        }
        
        // Set by the door handler below, which ends the wait loop.
        bool done = false;

        Action<RepaintableAnimation> onDoorOpened = null;
        onDoorOpened = a =>
        {
            bus.Door.OnAnimationEvent -= onDoorOpened;
            SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(doorAudioSource, isOpen: false));
            driverAnimator.gameObject.SetActive(false);
            done = true;
        };

        bus.Door.OnAnimationEvent += onDoorOpened;

        driverAnimator.Play("h_busdriver_idle", 0, 0f);

        while (!done)
        {
            // Whenever the door animation has ended without firing its event, it is restarted, so
            // the loop keeps trying until the handler hides the driver.
            if (bus.Door.Ended)
            {
                PlayDoorAnimator();
            }

            yield return WaitFor.FixedUpdate;
        }

        // Deactivating the object stops this component's coroutines.
        gameObject.SetActive(false);
    }

    private void SpawnBalloon(string balloonTextId)
    {
        // The balloon is parented to the driver with local coordinates kept, placed 60 units above
        // him and slightly forward in z, and its text is looked up by id.
        var balloon = Instantiate(fxBalloon);
        balloon.transform.SetParent(driverAnimator.transform, false);
        balloon.transform.localPosition = new Vector3(0, 60, -0.01f);
        balloon.Text = LocalizationManager.Instance.Get(balloonTextId);
    }
}
