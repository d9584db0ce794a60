/*
 * Spawns the player-side units and placed items for a battle bus. Queued units leave through the
 * bus door via the shared door loop, with this class restarting the door animation, playing the
 * sounds and picking a randomised spawn point near the door. Paid spawns deduct the unit cost
 * through the WaterManager, so InitHumanSpawner must run before any of them. Other code reaches
 * the live instance through the static Instance property, which Awake sets and OnDestroy clears.
 */
using UnityEngine;
using ZaltaTor.Battle;

public class HumanSpawner : CarsDoorSpawner<BattleBus>
{
    public static HumanSpawner Instance { get; private set; }

    [SerializeField] private AudioSource doorAudioSource;

    public override float XPosUnderShooterFire => transform.position.x + 156f;

    public WaterManager WaterManager { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void InitHumanSpawner(UnitTeam team, BattleBus bus, WaterManager waterManager)
    {
        // Assigned before InitDoorSpawner, which starts the coroutines.
        WaterManager = waterManager;
        InitDoorSpawner(team, bus);
    }

    protected override void StartStateControlCoroutine()
    {
        StartCoroutine(CoMain());
    }

    protected override void SubscribeOnDoorAnimationEvent()
    {
        CarController.Door.OnAnimationEvent += DoorEvent;
    }

    private void DoorEvent(RepaintableAnimation door)
    {
        SoundManager.Instance.TryPlayOn((SoundsCommon m) => { m.PlayBusDoors(doorAudioSource); });
        DoorTriggered();
    }

    protected override bool IsDoorClipEnded()
    {
        return CarController.Door.Ended;
    }

    protected override void PlayDoorAnimator()
    {
        CarController.Door.Restart();
        SoundManager.Instance.TryPlayOn((SoundsCommon m) => { m.PlayBusDoors(doorAudioSource, true); });
    }

    protected override void ResetDoorAnimator()
    {
        CarController.Door.Reset();
    }

    protected override Vector2 GetDoorSpawnXZ()
    {
        var look = GetLookDirection();
        // For the Left team (look 1) with the door at x 100, the base is 87, the first component
        // falls between 87 and 117, and the second falls between 52 and 64. For look -1 the base
        // becomes 113 and the range runs toward 83.
        float x = CarController.Door.transform.position.x - 13 * look;
        float z = Random.Range(x, x + 30 * look);
        float y = Random.Range(52f, 64f);
        return new Vector2(z, y);
    }

    private void SpendResources(CreatureTemplate.CreatureType unitId)
    {
        WaterManager.SpendResources(UnitsManager.Instance.GetUnitCost(unitId));
    }

    public void SpawnFromDoorAndPay(CreatureTemplate.CreatureType unitId)
    {
        // The cost is taken when the unit is queued, not when it leaves the door.
        SpendResources(unitId);
        AutoSpawn(unitId);
    }

    public GameObject SpawnAction(CreatureTemplate.CreatureType unitId, Vector3 pos, bool skipStartAnimation = false)
    {
        // No cost is spent when skipStartAnimation is true.
        if (!skipStartAnimation)
        {
            SpendResources(unitId);
        }

        var holderActionDropsKey = unitId.ToString();

        // Generators and turrets come from dedicated prefabs and are initialised for the Left
        // team, not for this spawner's Team.
        if (unitId == CreatureTemplate.CreatureType.item_generator)
        {
            GeneratorBehaviour instGenerator =
                Instantiate(GameController.Instance.GeneratorPrefab, pos, Quaternion.identity);
            instGenerator.Init(UnitTeam.Left);
            return instGenerator.gameObject;
        }

        if (unitId == CreatureTemplate.CreatureType.item_turret)
        {
            TurretBehaviour goTurret = Instantiate(GameController.Instance.TurretPrefab, pos, Quaternion.identity);
            goTurret.Init(UnitTeam.Left);
            return goTurret.gameObject;
        }

        // Any other id is looked up as a drop prefab by its enum name, and that name is also given
        // to the new instance.
        var drop = GameController.Instance.HolderActionDrops.GetPrefab(holderActionDropsKey);
        GameObject spawnedDrop = Instantiate(drop, pos, Quaternion.identity);
        spawnedDrop.name = holderActionDropsKey;

        var medkit = spawnedDrop.GetComponent<MedkitBehaviour>();
        // Only drops that carry a MedkitBehaviour receive this spawner's team and the animation
        // flag.
        if (medkit != null)
        {
            medkit.TeamForHealing = Team;
            medkit.SkipStartAnimation = skipStartAnimation;
        }

        return spawnedDrop;
    }
}
