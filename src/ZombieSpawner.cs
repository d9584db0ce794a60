/*
 * Spawns units for one team along a road strip whose depth runs from 0 to 92. InitZombieSpawner
 * fixes the team, the optional base and the entry x. It can also place random zombies taken from a
 * config string. BeginSpawn runs once and sets up density weights, waves, an optional start wave
 * and the under-road spawner, then launches the main coroutine. Regular spawns arrive in groups:
 * CheckGroupParams picks a density and counts the cards up to the next delay, and
 * PrepareGroupPositions fills a band of depth positions for them. AutoSpawn then consumes those
 * positions one by one, and ActionOnDelay repeats the setup at each delay card.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public partial class ZombieSpawner : Spawner
{
    /// <summary>
    /// Start-wave units are placed between these x values, and road spawns stay this far in front
    /// of the zombie base.
    /// </summary>
    private const float StartGroupSpawnMinX = 82;
    private const float StartGroupSpawneMaxX = 360;
    private const float OffsetFromZombieBarricade = 30;

    private SkeletonSpawner skeletonSpawner;

    private int currentGroupCount;
    private bool isBoomerInGroup;

    /// <summary>
    /// Share of road width, in percent, that one group may spread across; 100 uses the whole
    /// 92-unit width.
    /// </summary>
    private int currentSpawnDensity = 100;

    /// <summary>
    /// Depth positions prepared for the current group; GetRandomZ removes one per use.
    /// </summary>
    private readonly List<float> currentGroupPositions = new List<float>();

    private bool startWaveCancelled;
    /// <summary>
    /// Parsed from space-separated token pairs: the first token of each pair is stored as Elem2 and
    /// the second as Elem1, and CheckGroupParams hands both to DropManager.GenerateDrop to pick a
    /// density.
    /// </summary>
    private List<Pair<int, int>> densityPairs;

    private Transform baseTransform;

    public bool IsSpawning { get; private set; }

    public float StartX { get; private set; }

    public float StartTime { get; private set; }

    /// <summary>
    /// Without a base the value is pushed to the far edge for the team, min for Left and max for
    /// Right, with 0 for any other team. With a base it is 10 units past the base x in the team's
    /// direction.
    /// </summary>
    public override float XPosUnderShooterFire
    {
        get
        {
            if (this.baseTransform == null)
            {
                if (this.Team == UnitTeam.Left)
                {
                    return float.MinValue;
                }

                if (this.Team == UnitTeam.Right)
                {
                    return float.MaxValue;
                }

                return 0;
            }

            return this.baseTransform.position.x + 10 * TeamToDir(Team);
        }
    }

    public static Vector3 ClampToRoadXZ(float x, float z)
    {
        return new Vector3(ClampRoadX(x), 0, ClampRoadZ(z));
    }

    /// <summary>
    /// Keeps x between -191 and 30 units before the zombie base; with the base at 400, x 500
    /// becomes 370.
    /// </summary>
    public static float ClampRoadX(float x)
    {
        float min = -191;
        float max = GameController.Instance.ZombieBase.transform.position.x - OffsetFromZombieBarricade;
        return Mathf.Clamp(x, min, max);
    }

    public static float ClampRoadZ(float z)
    {
        float min = 0;
        float max = 92;
        return Mathf.Clamp(z, min, max);
    }

    private void Awake()
    {
        this.skeletonSpawner = this.GetComponent<SkeletonSpawner>();
    }

    /// <summary>
    /// The entry x sits 249 units beyond the base when one is given, otherwise at a fixed 490.
    /// </summary>
    public void InitZombieSpawner(UnitTeam team, Transform baseTransform = null, bool allowSpawnRandomZombies = false)
    {
        this.Init(team);
        this.baseTransform = baseTransform;

        if (baseTransform != null)
        {
            this.StartX = baseTransform.position.x + 249;
        }
        else
        {
            this.StartX = 490;
        }

        if (allowSpawnRandomZombies)
        {
            this.SpawnRandomZombies();
        }
    }

    /// <summary>
    /// Tutorial missions and missions with guaranteed bus damage get no random zombies.
    /// </summary>
    private void SpawnRandomZombies()
    {
        if (TutorialManager.IsTutorialMission)
        {
            return;
        }

        if (MissionsStorage.Instance.IsMissionWithGuaranteedBusDamage(GameController.Settings.Mission))
        {
            return;
        }

        // Entries are separated by ';', and each holds four space-separated tokens: unit type,
        // chance, x percent and z percent; anything malformed throws.
        string[] zombies = BattleParams.Instance.RandomSpawnZombies.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var description in zombies)
        {
            string[] tokens = description.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != 4)
            {
                throw new Exception("Invalid random zombies config value (need 4 tokens): " + description);
            }

            CreatureTemplate.CreatureType zombieType;
            if (!CreatureTemplate.ParseUnit(tokens[0], out zombieType, true))
            {
                throw new Exception("Failed to parse random zombie from config: " + tokens[0]);
            }

            // When set index 1 is active and a free-hugs entry is reached, the method returns, so
            // entries after it are not processed.
            var isSet2 = SetManager.Instance.ActiveSet == 1;
            if (zombieType == CreatureTemplate.CreatureType.z_freehugs)
            {
                if (isSet2)
                {
                    return;
                }
            }

            // Invariant culture makes "12.5" parse the same under any system locale.
            var chance = Convert.ToSingle(tokens[1], System.Globalization.CultureInfo.InvariantCulture);
            var xPercent = Convert.ToSingle(tokens[2], System.Globalization.CultureInfo.InvariantCulture);
            var zPercent = Convert.ToSingle(tokens[3], System.Globalization.CultureInfo.InvariantCulture);

            // Random.Range on ints returns 0 to 99, so a chance of 25 spawns on 25 of the 100
            // values.
            if (UnityEngine.Random.Range(0, 100) < chance)
            {
                // Maps the percent onto the span from -197 to the right base: with that base at
                // 403 the span is 600 and 50% gives x 103; a z percent of 25 gives depth 23.
                var x = -197 + Mathf.Abs(GameController.Instance.RightTeam.Base.XZ.x - -197) * xPercent / 100f; //x percent defines percent of road length
                var z = Mathf.Abs(92) * zPercent / 100f; //zPercent defines percent of road width
                var overrideColor = Colors.DefaultUnitColor;
                GameController.Instance.ZombieSpawner.SpawnUnit(zombieType, x, z, -1, overrideColor, CreatureTemplate.CreatureType.None, 0, false);
            }
        }
    }

    /// <summary>
    /// A second call while already spawning is ignored; CancelStartWave has to be called before
    /// this to suppress the start wave.
    /// </summary>
    public void BeginSpawn(string startWave, string spawnUnderRoad, string mainWave, string finalWave = null, int missionTimeSeconds = -1)
    {
        if (this.IsSpawning)
        {
            return;
        }

        this.IsSpawning = true;
        this.StartTime = Time.fixedTime;
        this.PrepareDensityPairs();

        // A battle-level start group replaces the given main and final waves, and no start wave is
        // spawned in that case.
        if (!string.IsNullOrEmpty(BattleParams.Instance.ZombieStartGroup))
        {
            this.InitWaves(BattleParams.Instance.ZombieStartGroup, -1, null);
        }
        else
        {
            this.InitWaves(mainWave, missionTimeSeconds, finalWave);
            if (!this.startWaveCancelled)
            {
                var creatureTypeList = ParseDeckFromString(startWave);
                this.SpawnStartWave(creatureTypeList);
            }
        }

        if (!string.IsNullOrEmpty(spawnUnderRoad))
        {
            this.skeletonSpawner.Init(spawnUnderRoad);
        }

        // Order matters here: the density pairs must exist before CheckGroupParams, which in turn
        // sets the count, boomer flag and density that PrepareGroupPositions reads.
        this.CheckGroupParams();
        this.PrepareGroupPositions();

        this.State = SpawnerState.Starting;
        this.StartCoroutine(this.CoMain());
    }

    /// <summary>
    /// Runs at each delay card so the next group gets a fresh density, count and position band.
    /// </summary>
    public override void ActionOnDelay()
    {
        this.CheckGroupParams();
        this.PrepareGroupPositions();
    }

    public void CancelStartWave()
    {
        this.startWaveCancelled = true;
    }

    /// <summary>
    /// Enters at StartX and takes its depth from the prepared group positions, facing direction 1.
    /// </summary>
    public override void AutoSpawn(CreatureTemplate.CreatureType type, bool fromFinalWave = false)
    {
        this.RequestSpawn(type, this.StartX, this.GetRandomZ(true), 1, Colors.DefaultUnitColor, CreatureTemplate.CreatureType.None, 0, false, fromFinalWave);
    }

    /// <summary>
    /// Single point every spawn path goes through, so an override can intercept or alter all
    /// spawns.
    /// </summary>
    protected virtual void RequestSpawn(
        CreatureTemplate.CreatureType visualType,
        float startXPos,
        float posZ,
        int spawnLookDirectionX,
        Color overrideColor,
        CreatureTemplate.CreatureType resurrectFrom = CreatureTemplate.CreatureType.None,
        int resurrectCounter = 0,
        bool fromStartWave = false,
        bool fromFinalWave = false)
    {
        this.SpawnUnit(visualType, startXPos, posZ, spawnLookDirectionX, overrideColor, resurrectFrom, resurrectCounter, fromStartWave, fromFinalWave);
    }

    /// <summary>
    /// The boss stands 30 units before the barricade at depth 50, taking the live zombie base
    /// position when a game controller exists and the static barricade position otherwise.
    /// </summary>
    public static Vector2 GetRandomPosForStartWave(CreatureTemplate.CreatureType creature, float defaultZ)
    {
        float x = 0;
        float z = 0;
        if (creature == CreatureTemplate.CreatureType.z_boss)
        {
            float barricadeX = GameController.BarricadePosition.x;
            if (GameController.Instance != null)
            {
                barricadeX = GameController.Instance.ZombieBase.transform.position.x;
            }

            x = barricadeX - OffsetFromZombieBarricade;
            z = 50;
        }
        else if (creature == CreatureTemplate.CreatureType.z_egg)
        {
            // Eggs spread from x 82 up to 100 units short of the barricade; every other unit uses
            // the 82 to 360 range with the given depth.
            const int offsetFromBarricade = 100;
            x = UnityEngine.Random.Range(StartGroupSpawnMinX, GameController.BarricadePosition.x - offsetFromBarricade);
            z = defaultZ;
        }
        else
        {
            x = UnityEngine.Random.Range(StartGroupSpawnMinX, StartGroupSpawneMaxX);
            z = defaultZ;
        }

        return new Vector2(x, z);
    }

    private void SpawnStartWave(List<DeckItem> startWave)
    {
        if (startWave == null)
        {
            return;
        }

        foreach (var unit in startWave)
        {
            // The cephalopoda always uses the fixed point (147, -10); every other unit gets a
            // random start position and depth.
            var pos = unit.CreatureType == CreatureTemplate.CreatureType.z_cephalopoda
                ? new Vector2(147, -10)
                : GetRandomPosForStartWave(unit.CreatureType, GetRandomZ());

            this.RequestSpawn(unit.CreatureType, pos.x, pos.y, 1, Colors.DefaultUnitColor, CreatureTemplate.CreatureType.None, 0, true);
        }
    }

    public void SpawnOneUnit(CreatureTemplate.CreatureType type)
    {
        this.RequestSpawn(type, this.StartX, this.GetRandomZ(), 1, Colors.DefaultUnitColor);
    }

    /// <summary>
    /// Clamps the point onto the road first, then spawns facing the team direction with z_base as
    /// the resurrect source.
    /// </summary>
    public void SpawnUnitOnRoad(CreatureTemplate.CreatureType type, float x, float z)
    {
        var newPos = ClampToRoadXZ(x, z);
        this.RequestSpawn(type, newPos.x, newPos.z, TeamToDir(Team), Colors.DefaultUnitColor, CreatureTemplate.CreatureType.z_base);
    }

    public void SpawnFromRoad(CreatureTemplate.CreatureType creature)
    {
        if (this.State == SpawnerState.Inactive)
        {
            return;
        }

        var randomZ = this.GetRandomZ();
        // x is drawn between half of (base x - 197) and 30 before the base; with the base at 403
        // that range is 103 to 373.
        var randomX = UnityEngine.Random.Range(
            (GameController.Instance.ZombieBase.transform.position.x - 197) / 2,
            GameController.Instance.ZombieBase.transform.position.x - OffsetFromZombieBarricade);
        this.RequestSpawn(creature, randomX, randomZ, TeamToDir(Team), Colors.DefaultUnitColor, CreatureTemplate.CreatureType.z_base);
    }

    /// <summary>
    /// With groups, a random prepared position is removed and jittered by up to 4, so 40 yields 36
    /// to 44. Once the list is empty, or when groups are not requested, a uniform depth from 0 to
    /// 92 is used.
    /// </summary>
    private float GetRandomZ(bool useGroups = false)
    {
        if (useGroups && this.currentGroupPositions.Count > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, this.currentGroupPositions.Count);
            float retVal = this.currentGroupPositions[randomIndex];
            this.currentGroupPositions.RemoveAt(randomIndex);
            const float extraOffset = 4;
            return retVal + UnityEngine.Random.Range(-extraOffset, extraOffset);
        }
        else
        {
            return GetConstRandomZ();
        }
    }

    public static float GetConstRandomZ()
    {
        float min = 0;
        float max = 92;
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// Counts the group that starts at the current card: delay cards are skipped, then cards are
    /// counted until the next delay. For a wave [A, B, Delay, C] starting at index 0 the count is
    /// 2.
    /// </summary>
    private void CheckGroupParams()
    {
        this.currentSpawnDensity = DropManager.GenerateDrop(this.densityPairs.Count, (i) => this.densityPairs[i].Elem2, (i) => this.densityPairs[i].Elem1);

        this.isBoomerInGroup = false;
        this.currentGroupCount = 0;
        var index = this.CurrentCardIndex;
        // Both loops wrap to the start of the wave, so they end only if it holds at least one
        // Delay card and one non-Delay card.
        while (this.CurrentWave[index].Type == DeckItem.ItemType.Delay)
        {
            ++index;
            if (index >= this.CurrentWave.Count)
            {
                index = 0;
            }
        }

        while (true)
        {
            var nextWave = this.CurrentWave[index];
            if (nextWave.Type == DeckItem.ItemType.Delay)
            {
                break;
            }

            // Any boomer in the group makes PrepareGroupPositions center the band on the road.
            if (nextWave.CreatureType == CreatureTemplate.CreatureType.z_boomer)
            {
                this.isBoomerInGroup = true;
            }

            this.currentGroupCount++;
            index++;
            if (index >= this.CurrentWave.Count)
            {
                index = 0;
            }
        }
    }

    /// <summary>
    /// Builds one random depth per group member inside a band whose width is the density share of
    /// 92. At density 50 the band is 46 wide.
    /// </summary>
    private void PrepareGroupPositions()
    {
        float roadWidth = Mathf.Abs(92f);
        float groupWidth = roadWidth / 100f * this.currentSpawnDensity;
        float groupLowerLimit = 0;
        this.currentGroupPositions.Clear();
        if (isBoomerInGroup)
        {
            // With a boomer the band is centered: at density 50 it spans 23 to 69.
            groupLowerLimit = 46 - groupWidth / 2;
        }
        else
        {
            // Otherwise the band starts anywhere from 0 to 92 minus its width, so it stays within
            // the road.
            groupLowerLimit = UnityEngine.Random.Range(0, 92 - groupWidth);
        }

        float groupHigherLimit = groupLowerLimit + groupWidth;
        for (int i = 0; i < this.currentGroupCount; ++i)
        {
            this.currentGroupPositions.Add(UnityEngine.Random.Range(groupLowerLimit, groupHigherLimit));
        }
    }

    /// <summary>
    /// Battle parameters take priority over the mission setting; with neither, a single pair of 100
    /// and 100 is used.
    /// </summary>
    private void PrepareDensityPairs()
    {
        if (!string.IsNullOrEmpty(BattleParams.Instance.ZombieSpawnDensity))
        {
            this.ParseDensityPairs(BattleParams.Instance.ZombieSpawnDensity);
        }
        else if (GameController.Settings.Mission != null)
        {
            this.ParseDensityPairs(GameController.Settings.Mission.ZombieSpawnDensity);
        }
        else
        {
            this.densityPairs = new List<Pair<int, int>>() { new Pair<int, int>(100, 100) };
        }
    }

    /// <summary>
    /// Requires an even token count of at least two; "30 1 70 3" yields two pairs, with Elem1
    /// values 1 and 3 and Elem2 values 30 and 70. Convert.ToInt32 throws on a non-numeric token.
    /// </summary>
    private bool ParseDensityPairs(string unparsedStr)
    {
        string[] splitted = unparsedStr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        int tokensCount = splitted.Length;
        if (tokensCount > 1 && tokensCount % 2 == 0)
        {
            tokensCount /= 2;
            this.densityPairs = new List<Pair<int, int>>(tokensCount);
            int index = 0;
            for (int i = 0; i < tokensCount; ++i)
            {
                this.densityPairs.Add(new Pair<int, int>(Convert.ToInt32(splitted[index + 1]), Convert.ToInt32(splitted[index])));
                index += 2;
            }

            return true;
        }
        else
        {
            // On a bad length densityPairs is not replaced, so it keeps its previous value or
            // falls back to a single pair with density 100.
            Debug.LogError("ZombieSpawnDensity has incorrect length");
            if (this.densityPairs == null)
            {
                this.densityPairs = new List<Pair<int, int>>() { new Pair<int, int>(100, 100) };
            }

            return false;
        }
    }

    public void SpawnAction(CreatureTemplate.CreatureType unitId,  Vector3 pos, bool skipStartAnimation = false)
    {
        var creatureName = unitId.ToString();

        // Generators and turrets are instantiated at the point and initialized for UnitTeam.Left,
        // whatever this spawner's team is.
        if (unitId == CreatureTemplate.CreatureType.item_generator)
        {
            var generator = UnityEngine.Object.Instantiate(GameController.Instance.GeneratorPrefab, pos, Quaternion.identity);
            generator.Init(UnitTeam.Left);
        }
        else if (unitId == CreatureTemplate.CreatureType.item_turret)
        {
            var generator = UnityEngine.Object.Instantiate(GameController.Instance.TurretPrefab, pos, Quaternion.identity);
            generator.Init(UnitTeam.Left);
        }
        else
        {
            // Other items use the prefab registered under the enum name, and the instance is given
            // that same name.
            var prefab = GameController.Instance.HolderActionDrops.GetPrefab(creatureName);
            var instance = GameObject.Instantiate(prefab, pos, Quaternion.identity);
            instance.name = creatureName;

            // Only items with a MedkitBehaviour receive this spawner's team for healing and the
            // skip-animation flag.
            var behaviour = instance.GetComponent<MedkitBehaviour>();
            if (behaviour != null)
            {
                behaviour.TeamForHealing = this.Team;
                behaviour.SkipStartAnimation = skipStartAnimation;
            }
        }
    }
}
