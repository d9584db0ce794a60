/*
 * The battle bus, a car that carries the unit spawner, the driver and an optional Bill unit. Awake
 * caches the collider and BusBehaviour and waits for BusInited before it subscribes to hit point
 * changes; Init then creates the presenter skin and fire-and-smoke effects and only after that
 * runs the base Awake. ShowWithBill creates Bill and puts the car into the Slows state. CoSlow
 * tweens the bus in from 60 units to the left, raises CarSlowsFinished and sets Waiting, and that
 * event activates the spawner. MoveBack drives the bus off to the left. OnDestroy kills the slow
 * tween and removes both subscriptions.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class BattleBus : CommonCar
{
    /// <summary>
    /// This depth is given to the presenter's shadow, and the smoke spawned in CoMoveSmoke is
    /// placed relative to it.
    /// </summary>
    private const float ShadowZ = 7f;

    [SerializeField] private HumanSpawner spawner;
    [SerializeField] private DriverMoveFromBus driverMoveFromBus;
    [SerializeField] private BattleUnit billPrefab;
    [SerializeField] private FxBusDamage minigunFx;
    [SerializeField] private Transform busPresenterHolder;
    [SerializeField] private Animator busDamageFirePrefab1;
    [SerializeField] private Animator busDamageFirePrefab2;
    [SerializeField] private FxBlackSmoke blackSmokePrefab;

    private BoxCollider boxCollider;
    private BusPresenter busPresenter;

    /// <summary>
    /// Bill's local offset under the presenter holder.
    /// </summary>
    private Vector3 localBillPos = new Vector3(103.5f, -30f, -0.01f);

    /// <summary>
    /// Records whether OnBusHPChanged was attached, so OnDestroy only reaches into HealthPoints to
    /// detach it when it was.
    /// </summary>
    private bool subscribedOnChangeHP;
    private CarDamageEffects damageEffects;
    /// <summary>
    /// Kept so a new CoSlow or OnDestroy can kill the running sequence; its OnKill callback sets
    /// the field back to null.
    /// </summary>
    private Sequence slowSequence;

    public HumanSpawner Spawner {
        get { return spawner; }
    }

    public BusBehaviour BusBehaviour { get; private set; }

    public DriverMoveFromBus DriverMoveFromBus {
        get { return driverMoveFromBus; }
    }

    public FxBusDamage MinigunFx {
        get { return minigunFx; }
    }

    public RepaintableAnimation Door {
        get { return busPresenter.Skin.DoorAnimation; }
    }

    public BusPresenter Presenter {
        get { return busPresenter; }
    }

    public BillBehaviour Bill { get; private set; }

    public override CarLayersEffects LayerEffects {
        get { return Presenter.Skin.LayerEffects; }
    }

    /// <summary>
    /// When the presenter has no wheels, this logs a warning and falls back to the bus's own
    /// transform instead of failing.
    /// </summary>
    protected override Transform WheelsTransform {
        get {
            var wheels = Presenter.Wheels;
            if (wheels == null) {
                Debug.LogWarning("Not found wheels transform in bus", this);
                return transform;
            }

            return Presenter.Wheels.transform;
        }
    }

    public override SpriteRenderer CarcassSprite {
        get { return Presenter.Skin.SkinFront; }
    }

    /// <summary>
    /// base.Awake is left out here and called from Init. The presenter-backed overrides such as
    /// CarcassSprite and LayerEffects dereference busPresenter, which is still null at this point.
    /// </summary>
    protected override void Awake() {
        boxCollider = GetComponent<BoxCollider>();
        boxCollider.enabled = true;

        BusBehaviour = GetComponent<BusBehaviour>();
        BusBehaviour.BusInited += OnBusInited;
    }

    /// <summary>
    /// InitPresenter must run before base.Awake, so call this once the object is awake and before
    /// the car logic is used.
    /// </summary>
    public void Init(BusPresenter present) {
        InitPresenter(present);

        base.Awake();
    }

    /// <summary>
    /// Hit test in the XZ plane on the collider's rectangle, widened by 12 in x and 30 in z. With
    /// size.x 200, center.x 0 and position x 0 the x range is (-106, 106), and points on the edge
    /// count as outside because the comparisons are strict.
    /// </summary>
    public bool IsInsideBus(float x, float z) {
        float width = boxCollider.size.x + 12f;
        float height = boxCollider.size.z + 30f;

        Rect rect = new Rect(
            new Vector2(transform.position.x + boxCollider.center.x - width / 2,
                transform.position.z + boxCollider.center.z - height / 2),
            new Vector2(width, height)
        );

        return rect.xMin < x && rect.xMax > x &&
               rect.yMin < z && rect.yMax > z;
    }

    private void InitDamageEffects() {
        float yFireZ = -1;
        float ySmokeZ = 1;

        // There are two fire and smoke emitters, each with its own prefab and its spawn, fire and
        // smoke points; fire sits at z -1 and smoke at z 1.
        var fireAndSmokeInitInfo = new[] {
            new CarDamageEffects.FireAndSmokeInitInfo(100, busDamageFirePrefab1,
                new Vector3(140, -15, yFireZ), // spawnCord, 
                new Vector3(140, -15, yFireZ), // firePoint, 
                new Vector3(144, -50, ySmokeZ) // smokePoint
            ),
            new CarDamageEffects.FireAndSmokeInitInfo(30, busDamageFirePrefab2,
                new Vector3(140, -19, yFireZ), // spawnCord, 
                new Vector3(140, -40, yFireZ), // firePoint, 
                new Vector3(120, -30, ySmokeZ) // smokePoint
            )
        };

        Transform effectHolderFront = Presenter.Skin.LayerFront.transform;
        Transform effectHolderBack = Presenter.Skin.LayerBack.transform;

        damageEffects = gameObject.AddComponent<CarDamageEffects>();
        damageEffects.InitFireAndSmoke(blackSmokePrefab, fireAndSmokeInitInfo, effectHolderFront, effectHolderBack, 1);
    }

    private void OnBusInited() {
        // The flag is set together with the subscription so that OnDestroy can undo exactly what
        // was done.
        subscribedOnChangeHP = true;
        BusBehaviour.HealthPoints.Changed += OnBusHPChanged;
    }

    protected override void OnDestroy() {
        // The slow tween is killed and its field cleared before the event handlers are detached.
        TweenUtils.KillAndNull(ref slowSequence, false);

        if (BusBehaviour != null) {
            BusBehaviour.BusInited -= OnBusInited;

            if (subscribedOnChangeHP) {
                BusBehaviour.HealthPoints.Changed -= OnBusHPChanged;
                subscribedOnChangeHP = false;
            }
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Bill is created first, then the car begins slowing; the spawner only activates once slowing
    /// finishes, while ShowWithoutBill activates it at once.
    /// </summary>
    public void ShowWithBill(WaterManager waterManager) {
        CreateBill(waterManager);

        CarSlowsFinished += OnCarSlowsFinished;
        CarState = State.Slows;
    }

    public void ShowWithoutBill() {
        Spawner.Activate();
    }

    private void OnCarSlowsFinished() {
        // The handler removes itself, so each ShowWithBill activates the spawner exactly once.
        CarSlowsFinished -= OnCarSlowsFinished;
        Spawner.Activate();
    }

    private void InitPresenter(BusPresenter presenter) {
        // The presenter prefab is only instantiated on the first call; later calls reuse it and
        // only respawn the skin with the current paint.
        if (busPresenter == null) {
            busPresenter = Instantiate(presenter);
            busPresenter.transform.SetParent(busPresenterHolder, false);
            busPresenter.ShadowZ = ShadowZ;
        }

        busPresenter.SpawnBus(PaintManager.Instance.Current);
        busPresenter.SqueezeBus();

        InitDamageEffects();
    }

    private void OnBusHPChanged() {
        // The fire and smoke follow the human base's hit points; a change in the bus's own hit
        // points is only the trigger for the update.
        damageEffects.UpdateEffects(GameController.Instance.HumanBase.HealthPoints);
    }

    private void CreateBill(WaterManager waterManager) {
        BattleUnit bill = Instantiate(billPrefab);
        // If Bill fails to initialise the method returns early, so the Bill property keeps its
        // previous value.
        if (!bill.Init(CreatureTemplate.CreatureType.h_bill, Colors.DefaultUnitColor)) {
            return;
        }

        bill.transform.SetParent(busPresenterHolder, false);
        bill.transform.localPosition = localBillPos;
        bill.gameObject.layer = Layers.LayerLeftTeamVictim;

        BillBehaviour badGuyBillsBehaviour = bill.gameObject.AddComponent<BillBehaviour>();
        badGuyBillsBehaviour.InitBill(UnitTeam.Left, CreatureTemplate.CreatureType.h_bill, bill, this, waterManager);

        Bill = badGuyBillsBehaviour;
    }

    protected override void UpdateWheelsAnimation() {
        CarPartWheels wheels = Presenter.Wheels;
        if (wheels == null) {
            Debug.LogError("Trying to update wheels animation, but wheels not found", this);
            return;
        }

        // The wheels state enum is cast to an int and used as the animation speed.
        wheels.SetAnimationSpeed((int) GetWheelsAnimationState());
    }

    protected override void UpdateCarcass() {
        // The carcass rocks in every state except Waiting.
        if (CarState == State.Waiting) {
            Presenter.Skin.LayerEffects.StopRolling();
        } else {
            Presenter.Skin.LayerEffects.StartRolling(-1);
        }
    }

    public override void ShakeCarcassOnHit() {
        Presenter.Skin.LayerEffects.StartRollingTouch();
    }

    protected override void MoveBack() {
        base.MoveBack();

        // The carcass drops 2 units when driving off.
        CarcassLocalPositionY -= 2f;

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.PlayBusSound(CarAudioSource, CarState); });

        int xTo;
        // The target lies the sprite's width plus 100 beyond -382; a sprite 300 wide gives -382 -
        // 300 - 100 = -782.
        xTo = -382 - (int) CarcassSprite.sprite.bounds.size.x - 100;

        // The bus accelerates off over 2 seconds with InCirc easing, then MoveBackCompleted starts
        // as a coroutine.
        transform.DOLocalMoveX(xTo, 2f).SetEase(Ease.InCirc).OnComplete(() => { StartCoroutine(MoveBackCompleted()); });
    }

    private IEnumerator CoMoveSmoke() {
        // The exhaust smoke starts 0.85 seconds after the bus begins moving.
        yield return new WaitForSeconds(.85f);
        var effect = Instantiate(blackSmokePrefab, transform, false);
        effect.transform.localPosition = new Vector3(-85, -35, 6.9f); //z = shadowZ - 0.1f
        effect.Setup(FxBlackSmoke.SmokeSettings.BusPartSmoke);

        var effect2 = Instantiate(blackSmokePrefab, transform, false);
        effect2.transform.localPosition = new Vector3(-65, -55, 6.9f); //z = shadowZ - 0.1f
        effect2.Setup(FxBlackSmoke.SmokeSettings.BusPartSmoke);

        foreach (var partSmoke in Presenter.SmokeByParts) {
            partSmoke.StartSmoke(FxBlackSmoke.SmokeSettings.BusPartSmoke);
        }
    }

    protected override void CarStateChanged() {
        base.CarStateChanged();

        // The collider is enabled only while the bus is Moving.
        if (CarState == State.Moving) {
            StartCoroutine(CoMoveSmoke());
            boxCollider.enabled = true;
        } else {
            boxCollider.enabled = false;
        }
    }

    protected override IEnumerator CoSlow() {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(
            m => { m.PlayBusSound(CarAudioSource, CarState); });

        // The bus jumps 60 units left of its position and then eases back to the stored x over 1
        // second, with the carcass offset playing in the same sequence.
        float xPos = transform.localPosition.x;
        Vector3 pos = transform.localPosition;
        pos.x -= 60f;
        transform.localPosition = pos;

        // Any previous slow sequence is killed first, so two sequences never drive the same
        // transform.
        TweenUtils.KillAndNull(ref slowSequence, false);
        slowSequence = DOTween.Sequence();

        CorpseOffsetOptions options = new CorpseOffsetOptions();
        options.TimeStartSlow = .5f;
        options.TimeEndSlow = 1;
        options.OffsetCarcassX = 2;
        options.OffsetCarcassY = -2;
        options.DurationCarcassUp = .1f;
        InsertCorpseOffsetToSequence(slowSequence, options);

        slowSequence.Insert(0, transform.DOLocalMoveX(xPos, 1f).SetEase(Ease.OutCubic));
        slowSequence.OnKill(() => slowSequence = null);

        // The wait is 1.1 seconds, the 1 second move plus the 0.1 second carcass rise.
        yield return new WaitForSeconds(1 + options.DurationCarcassUp);

        // The event is raised before the state becomes Waiting, so its handlers, such as the one
        // that activates the spawner, run while the car is still slowing.
        RaiseCarSlowsFinished();
        CarState = State.Waiting;
    }
}
