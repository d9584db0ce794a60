/*
 * Drives a bandit truck car through two coroutine phases. CoSlow places the truck at local x 400,
 * brakes its wheels with a tween while moveAnimator plays, then switches to Waiting. CoMove runs a
 * scripted run: lunge forward with the attack collider on, dip the carcass, reverse a little,
 * activate the spawner, wait for it, return to the start x and switch to Waiting. The tween of
 * each running phase is kept in attackSequence, so a state change or destruction can kill it. Door
 * clip events come in through the handler and are raised as DoorTrigger, and HP changes drive fire
 * and smoke effects once ListenHpChange is called.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using ZaltaTor.Battle;
using UnityEngine.Assertions;

public class BanditTruckController : CommonCar
{
    /// <summary>
    /// Part key for the wheels. It is requested in Awake and its request is cancelled in OnDestroy.
    /// </summary>
    private const string BanditTruckWheels = "bandittruckwheels";
    /// <summary>
    /// Carcass dip offsets passed to InsertCorpseOffsetToSequence. DurationCarcassUp is also reused
    /// in Moving as the pause after reversing.
    /// </summary>
    private const float CorpseOffsetCarcassX = -2f;
    private const float CorpseOffsetCarcassY = -3f;
    private const float DurationCarcassUp = 0.2f;

    /// <summary>
    /// Starts as an empty lambda, so OnDoorAnimationEvent can invoke it with no null check.
    /// </summary>
    public event Action DoorTrigger = () => { };

    [SerializeField] private Animator moveAnimator;
    [SerializeField] private Animator doorAnimator;
    [SerializeField] private AnimationEventHandler doorAnimationHandler;

    [SerializeField] private BanditTruckBehaviour behaviour;
    [SerializeField] private BanditSpawner spawner;

    [SerializeField] private AnimatedBattleFx explosionPrefab;

    [SerializeField] private BattleUnit unitPrefab;

    [SerializeField] private Vector3[] dustOffsets;

    [SerializeField] private Transform layerHolder;
    [SerializeField] private Transform layerBack;
    [SerializeField] private Transform layerMiddle;
    [SerializeField] private Transform layerFront;

    [SerializeField] private Collider attackCollider;

    [SerializeField] private Animator busDamageFirePrefab1;
    [SerializeField] private Animator busDamageFirePrefab2;
    [SerializeField] private FxBlackSmoke blackSmokePrefab;

    /// <summary>
    /// Tween that is driving the current Moving phase. Each phase's OnKill passes its local and
    /// this field to TweenUtils.SetToNull, and KillAttackSequence kills whatever is stored here.
    /// </summary>
    private Sequence attackSequence;
    private CarDamageEffects damageEffects;
    /// <summary>
    /// True only after ListenHpChange. OnDestroy unsubscribes only when it is set.
    /// </summary>
    private bool subscribedOnChangeHP;
    private CarPartWheels wheels;

    public AnimationEventHandler DoorAnimationHandler
    {
        get { return doorAnimationHandler; }
    }

    public Animator DoorAnimator
    {
        get { return doorAnimator; }
    }

    public BanditTruckBehaviour Behaviour
    {
        get { return behaviour; }
    }

    public BanditSpawner Spawner
    {
        get { return spawner; }
    }

    /// <summary>
    /// Last speed given to SetWheelsSpeed. CoSlow's braking tween reads it as the start value,
    /// which is 1 right after SetWheelsSpeed(1).
    /// </summary>
    private float LastWheelsSpeed { get; set; }
    private Sequence SlowSequence { get; set; }

    public AnimatedBattleFx ExplosionPrefab
    {
        get { return explosionPrefab; }
    }

    public BanditBillBehaviour BanditBill { get; private set; }
    private bool DestroyCalled { get; set; }
    /// <summary>
    /// Checked before every step of CoMove, so Moving is abandoned once the object is being
    /// destroyed or the state leaves Moving.
    /// </summary>
    private bool ContinueAttack => !DestroyCalled && CarState == State.Moving;

    protected override void Awake()
    {
        LastWheelsSpeed = 0;
        ResetDoorAnimation();

        // Dust offsets and layer effects are assigned before base.Awake runs.
        WheelsDustOffsets = dustOffsets;
        WheelsDustScaleX = -1;

        LayerEffects = new CarLayersEffects(WheelsTransform, layerBack, layerMiddle, layerFront, layerHolder);
        
        base.Awake();
        DoorAnimationHandler.AnimationEvent += OnDoorAnimationEvent;
        InitCarDamageEffects();
        // The returned part is discarded. This request is matched by CancelRequestPart(BusWheels1)
        // in OnDestroy.
        BusManager.Instance.RequestPart(CarPartId.BusWheels1.ToString());
        // Passing true keeps the instantiated wheels' world position while parenting them under
        // WheelsTransform.
        wheels = Instantiate(BusManager.Instance.RequestPart(BanditTruckWheels), WheelsTransform, true).GetComponent<CarPartWheels>();
    }

    /// <summary>
    /// Adds a CarDamageEffects component at runtime with two fire and smoke entries, each with its
    /// own fire prefab and three positions, plus the black smoke prefab and the front and back
    /// layers.
    /// </summary>
    private void InitCarDamageEffects()
    {
        float zOffset;
        zOffset = -0.05f;
        float xOffset;
        xOffset = 0.05f;
        var initInfo = new[]
        {
            new CarDamageEffects.FireAndSmokeInitInfo
            (100, busDamageFirePrefab1, new Vector3(-86, 61, zOffset), new Vector3(-86, 61, zOffset), new Vector3(-95, 65, xOffset)),
            new CarDamageEffects.FireAndSmokeInitInfo
            (30, busDamageFirePrefab2, new Vector3(-81, 60, zOffset), new Vector3(-86, 60, zOffset), new Vector3(-66, 60, xOffset))
        };
        Transform layerFron = layerFront;
        Transform layerBac = layerBack;
        damageEffects = gameObject.AddComponent<CarDamageEffects>();
        damageEffects.InitFireAndSmoke(blackSmokePrefab, initInfo, layerFron, layerBac);
    }

    public void CreateBanditBill()
    {
        BattleUnit unit = Instantiate(unitPrefab);
        // If Init fails, BanditBill stays unset and every BanditBill?. call in the coroutines
        // becomes a no-op.
        if (!unit.Init(CreatureTemplate.CreatureType.b_bill, Colors.DefaultUnitColor))
            return;

        // Passing false keeps the local transform, so the unit sits inside the truck's layer
        // holder.
        unit.transform.SetParent(layerHolder, false);
        unit.gameObject.layer = Layers.LayerDefault;
        BanditBillBehaviour banditBill = unit.gameObject.AddComponent<BanditBillBehaviour>();
        banditBill.InitBandit(Behaviour.Team, CreatureTemplate.CreatureType.b_bill, unit);
        unit.SpriteScale = new Vector3(1f, 1f, 1f);

        this.BanditBill = banditBill;
        UpdateBillPosition();
    }

    private void UpdateBillPosition()
    {
        if (this.BanditBill == null)
            return;
        // The Y position is corrected by the sprite offset for the truck's current world z. CoSlow
        // calls this again whenever z changes during its animation.
        this.BanditBill.transform.localPosition = new Vector3(-37f, 79f - ApplySpriteOffsetY.Get(transform.position.z), -0.05f);
    }

    /// <summary>
    /// Must be called for the damage effects to follow the truck's health points.
    /// </summary>
    public void ListenHpChange()
    {
        subscribedOnChangeHP = true;
        Behaviour.HealthPoints.Changed += OnTruckHealthPointsChanged;
    }

    private void OnTruckHealthPointsChanged()
    {
        damageEffects.UpdateEffects(Behaviour.HealthPoints);
    }

    protected override void Start()
    {
        base.Start();
        CarState = State.Slows;
    }

    private void OnDoorAnimationEvent()
    {
        DoorTrigger();
    }

    public void PlayDoorAnimation()
    {
        // Plays the spawn state on layer 0, almost from its start.
        DoorAnimator.Play(ClipData.HashSpawn, 0, 0.0001f);
    }

    public void ResetDoorAnimation()
    {
        DoorAnimator.Play(ClipData.HashIdle, 0, 0.0001f);
    }

    /// <summary>
    /// Keeps the layers rolling in direction -1 in every state except Waiting.
    /// </summary>
    protected override void UpdateCarcass()
    {
        if (CarState == State.Waiting)
            LayerEffects.StopRolling();
        else
            LayerEffects.StartRolling(-1);
    }

    /// <summary>
    /// UpdateWheelsAnimation casts this enum to int and uses it as the wheel speed. In Moving, Idle
    /// is returned, while Moving sets the speeds itself.
    /// </summary>
    protected override WheelsState GetWheelsAnimationState()
    {
        if (CarState == State.Slows)
            return WheelsState.RotateForward;
        if (CarState == State.Moving)
        {
            return WheelsState.Idle;
        }
        return base.GetWheelsAnimationState();
    }

    protected override void UpdateWheelsAnimation()
    {
        SetWheelsSpeed((int)GetWheelsAnimationState());
    }

    private void SetWheelsSpeed(float speed)
    {
        LastWheelsSpeed = speed;
        wheels.SetAnimationSpeed(speed);
    }

    private void KillAttackSequence()
    {
        if (attackSequence != null)
        {
            attackSequence.Kill(false);
            attackSequence = null;
        }
    }
    
    protected override void MoveBack()
    {
        base.MoveBack();
        // Target x is 384 plus the carcass sprite width plus 100. For example, a width of 200
        // gives 684. MoveBackCompleted starts once the 2-second tween completes.
        int moveOffset = 384 + (int)CarcassSprite.sprite.bounds.size.x + 100;
        transform.DOLocalMoveX(moveOffset, 2f)
       .SetEase(Ease.InCirc)
       .OnComplete(() => { StartCoroutine(MoveBackCompleted()); });
    }

    private const float SafeOffsetZ = 28f;

    public float GetSafePositionZ()
    {
        // A world z that is 28 units less than the truck's own z.
        return transform.position.z - SafeOffsetZ;
    }

    public Vector2 GetDoorXZ()
    {
        // Random point near the door: x within ±3 of the truck and z between 35 and 28 units less
        // than the truck's z. The z value is returned as the vector's y.
        var posX = transform.position.x + UnityEngine.Random.Range(-3f, 3f);
        var posY = transform.position.z + UnityEngine.Random.Range(-35f, -28f);
        return new Vector2(posX, posY);
    }

    protected override void OnDestroy()
    {
        // Set first so that ContinueAttack is false before the tweens are killed and CoMove stops
        // stepping.
        DestroyCalled = true;
        KillAttackSequence();
        if (DoorAnimationHandler != null)
            DoorAnimationHandler.AnimationEvent -= OnDoorAnimationEvent;

        LayerEffects.Kill();
        LayerEffects = null;

        if (SlowSequence != null)
        {
            SlowSequence.Kill(false);
            SlowSequence = null;
        }
        if (subscribedOnChangeHP && Behaviour != null)
        {
            Behaviour.HealthPoints.Changed -= OnTruckHealthPointsChanged;
            subscribedOnChangeHP = false;
        }
        BusManager.Instance.CancelRequestPart(CarPartId.BusWheels1.ToString());
        BusManager.Instance.CancelRequestPart(BanditTruckWheels);
        base.OnDestroy();
    }

    /// <summary>
    /// Steps Moving by hand instead of yielding it whole, so ContinueAttack is checked between
    /// steps and the run ends as soon as it turns false.
    /// </summary>
    protected override IEnumerator CoMove()
    {
        IEnumerator moving = Moving();
        while (ContinueAttack && moving.MoveNext())
        {
            yield return moving.Current;
        }
    }

    protected IEnumerator Moving()
    {
        // Bill is kept from engaging during the run and is only let back in at the end. The run
        // does not start until Bill reaches the Fsm state.
        BanditBill?.SetShouldEngage(false);
        while (BanditBill != null && BanditBill.State != AnimatedEnemyBehaviour.UnitState.Fsm)
            yield return WaitFor.FixedUpdate;

        UpdateCarcass();

        float defaultPosX = transform.localPosition.x;
        // For example, a start x of 200 gives a lunge to 100 and a reverse to 130, and the last
        // phase returns to 200.
        float nextPosX = defaultPosX - 100f;
        float backPosX = nextPosX + 30f;

        SetWheelsSpeed(1f);

        // The attack collider is on only during the forward lunge.
        attackCollider.enabled = true;
        SpawnDust(false);
        Sequence firstMoveSequence = null;
        firstMoveSequence = DOTween.Sequence().Pause().SetAutoKill()
           .Append(transform.DOLocalMoveX(nextPosX, 1.4f).SetEase(Ease.InQuad))
           .OnKill(() => { TweenUtils.SetToNull(ref firstMoveSequence, ref attackSequence); });
        firstMoveSequence.Play();
        attackSequence = firstMoveSequence;
        // SetAutoKill kills the sequence when it completes. KillAttackSequence can also kill it
        // early, so this wait ends in either case.
        yield return firstMoveSequence.WaitForKill();

        SetWheelsSpeed(0f);
        attackCollider.enabled = false;
        LayerEffects.StopRolling();

        Sequence carcassDownSequence = null;
        carcassDownSequence = DOTween.Sequence().Pause().SetAutoKill();
        CorpseOffsetOptions carcassOptions = new CorpseOffsetOptions
        {
            TimeStartSlow = 0,
            TimeEndSlow = DurationCarcassUp,
            OffsetCarcassX = CorpseOffsetCarcassX,
            OffsetCarcassY = CorpseOffsetCarcassY,
            DurationCarcassUp = DurationCarcassUp
        };
        // Carcass dip with no slow-down delay, lasting DurationCarcassUp.
        InsertCorpseOffsetToSequence(carcassDownSequence, carcassOptions);
        carcassDownSequence.OnKill(() => { TweenUtils.SetToNull(ref carcassDownSequence, ref attackSequence); });
        carcassDownSequence.Play();
        attackSequence = carcassDownSequence;
        yield return carcassDownSequence.WaitForKill();

        float stopTime = Time.fixedTime;
        // Waits one second of fixed time before reversing.
        while (Time.fixedTime - stopTime < 1f)
        {
            yield return WaitFor.FixedUpdate;
        }
        SetWheelsSpeed(-0.6f);
        LayerEffects.StartRolling(-1);

        Sequence moveBackSequence = null;
        moveBackSequence = DOTween.Sequence().Pause().SetAutoKill()
        .Append(transform.DOLocalMoveX(backPosX, 1f).SetEase(Ease.InQuad))
        .OnKill(() => { TweenUtils.SetToNull(ref moveBackSequence, ref attackSequence); });
        moveBackSequence.Play();
        attackSequence = moveBackSequence;
        yield return moveBackSequence.WaitForKill();

        SetWheelsSpeed(0f);
        LayerEffects.StopRolling();

        stopTime = Time.fixedTime;
        while (Time.fixedTime - stopTime < DurationCarcassUp)
        {
            yield return WaitFor.FixedUpdate;
        }

        BanditBill?.SpawnBalloon(UnitReplics.ReplicType.BanditTruckSpawner);

        Spawner.ActivateSpawner();

        // The spawner has been activated. Waits until it either freezes on its first card or
        // reaches Fsm, then drives back.
        while (!Spawner.FreezeOnFirstCard && Spawner.State != BanditSpawner.UnitState.Fsm)
        {
            yield return WaitFor.FixedUpdate;
        }

        SetWheelsSpeed(-0.6f);

        Sequence finalMoveSequence = null;
        finalMoveSequence = DOTween.Sequence().Pause().SetAutoKill()
        .Append(transform.DOLocalMoveX(defaultPosX, 1f).SetEase(Ease.InOutQuad))
        .OnKill(() => { TweenUtils.SetToNull(ref finalMoveSequence, ref attackSequence); });
        finalMoveSequence.Play();
        attackSequence = finalMoveSequence;
        yield return finalMoveSequence.WaitForKill();

        SetWheelsSpeed(0f);
        LayerEffects.StopRolling();

        BanditBill?.SetShouldEngage(true);
        // Ends the run. Waiting stops the layer rolling in UpdateCarcass.
        CarState = State.Waiting;
    }
    
    /// <summary>
    /// Checks identity, so a newer SlowSequence is never cleared by an older one's completion.
    /// </summary>
    void SetSlowSequenceToNull(Sequence sequence)
    {
        if (SlowSequence == sequence)
            SlowSequence = null;
    }

    /// <summary>
    /// Any state change stops the running attack tween, turns off the attack collider and
    /// deactivates the spawner.
    /// </summary>
    protected override void CarStateChanged()
    {
        base.CarStateChanged();
        KillAttackSequence();
        attackCollider.enabled = false;
        this.Spawner.DeactivateSpawner();
    }

    public override void ShakeCarcassOnHit()
    {
        LayerEffects.StartRollingTouch();
    }

    /// <summary>
    /// Only one brake can run at a time, and a second call while SlowSequence is set throws.
    /// </summary>
    protected override IEnumerator CoSlow()
    {
        if (SlowSequence != null)
        {
            throw new Exception("BanditTruck shouldn't call CoSlow while another slowSequence not null");
        }

        Vector3 startPos = transform.localPosition;
        // Every entry starts at local x 400, whatever the previous position was.
        startPos.x = 400f;
        transform.localPosition = startPos;

        LayerEffects.StartRolling(1);

        SetWheelsSpeed(1);
        float duration = 1.2f;
        Sequence slowSequence = null;
        slowSequence = DOTween.Sequence().Pause().SetAutoKill()
           .Append(DOTween.To(() => LastWheelsSpeed, (c) => {SetWheelsSpeed(c);}, 0, duration).SetEase(Ease.Linear));

        CorpseOffsetOptions carcassOptions = new CorpseOffsetOptions
        {
            TimeStartSlow = 0.7f,
            TimeEndSlow = duration,
            OffsetCarcassX = CorpseOffsetCarcassX,
            OffsetCarcassY = CorpseOffsetCarcassY,
            DurationCarcassUp = DurationCarcassUp
        };
        InsertCorpseOffsetToSequence(slowSequence, carcassOptions);

        slowSequence.OnComplete(() => { SetSlowSequenceToNull(slowSequence); });
        slowSequence.Play();
        SlowSequence = slowSequence;
        moveAnimator.enabled = true;

        var currposz = transform.position.z;


        // Runs until the move animation on layer 0 reaches its end. Bill's position is refreshed
        // only when the truck's z actually changed.
        while (moveAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return WaitFor.FixedUpdate;
            if(currposz != transform.position.z)
            {
                currposz = transform.position.z;
                UpdateBillPosition();
            }
        }
        moveAnimator.enabled = false;

        // The sequence's OnComplete clears SlowSequence. It is null here if braking already
        // finished, and only a still-running brake is awaited.
        if (SlowSequence != null)
            yield return SlowSequence.WaitForKill();

        BanditBill?.SetShouldEngage(true);
        RaiseCarSlowsFinished();
        CarState = State.Waiting;
    }
}
