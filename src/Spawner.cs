/*
 * Turns deck strings into timed lists of DeckItem cards and plays them out over fixed-update time.
 * When a spawner is activated, CoMain steps the main wave through CoLoop and switches to the final
 * wave once missionTimeSeconds have passed. Delay cards pause the wave, and every other card is
 * handed to the AutoSpawn hook that subclasses override. Restart and Stop only change the shared
 * state field, which the running coroutines read to decide whether to continue. SpawnUnit creates
 * the prefab, picks its team layer and attaches the behaviour component that matches its creature
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract partial class Spawner : MonoBehaviour
{
    [SerializeField] private BattleUnit battleUnitPrefab;

    /// <summary>
    /// Starts with an empty handler, so it can be invoked without a null check. CoLoop raises it
    /// each time the main wave wraps back to its first card.
    /// </summary>
    public event Action WaveRestarting = () => { };
    /// <summary>
    /// Read by CoMain, CoLoop and CoFinalWave, and written by Restart and Stop, so a change takes
    /// effect at the coroutines' next check.
    /// </summary>
    private SpawnerState state;
    /// <summary>
    /// -1 is passed by InitWithDeckString. In InitWaves, 0 means the value is derived from the main
    /// wave's delays.
    /// </summary>
    private int missionTimeSeconds = -1;
    private List<DeckItem> mainWave;
    /// <summary>
    /// Null when no final-wave string was given, which makes SecondsFromStartToFinalWave return
    /// int.MaxValue.
    /// </summary>
    private List<DeckItem> finalWave;
    public UnitTeam Team
    {
        get;
        private set;
    }
    public SpawnerState State
    {
        get { return state; }
        protected set
        {
            state = value;
        }
    }

    protected List<DeckItem> CurrentWave { get; set; }
    protected int CurrentCardIndex { get; private set; }

    protected BattleUnit BattleUnitPrefab
    {
        get { return battleUnitPrefab; }
    }

    public bool IsStopped
    {
        get
        {
            return State == SpawnerState.Stopped;
        }
    }

    public bool FreezeOnFirstCard { get; protected set; }

    /// <summary>
    /// Example: missionTimeSeconds 60 and a final wave whose first two cards are delays of 5 and 3
    /// gives 68.
    /// </summary>
    public int SecondsFromStartToFinalWave
    {
        get
        {
            if (finalWave == null)
            {
                return int.MaxValue;
            }
            int expectedTime = missionTimeSeconds;
            expectedTime += FinalWavePrepareTime;
            return expectedTime;
        }
    }

    /// <summary>
    /// Counts only the delays before the final wave's first non-delay card. Delays 5 and 3, then a
    /// creature, then a delay of 10 give 8.
    /// </summary>
    private int FinalWavePrepareTime
    {
        get
        {
            if (finalWave == null)
            {
                return 0;
            }
            int timeSumm = 0;
            foreach (var item in finalWave)
            {
                if (item.Type == DeckItem.ItemType.Delay)
                {
                    timeSumm += item.DelaySec;
                }
                else
                {
                    break;
                }
            }
            return timeSumm;
        }
    }

    abstract public float XPosUnderShooterFire { get; }

    public static int TeamToDir(UnitTeam team)
    {
        // Only Right faces -1, so Left, Neutral and any other team face +1.
        return team == UnitTeam.Right ? -1 : 1;
    }

    /// <summary>
    /// Splits on spaces and carriage returns. Each token is a single item, optionally followed by
    /// "-count" to repeat it. Returns null for a null or empty string, which is how waves are
    /// marked as absent.
    /// </summary>
    public static List<DeckItem> ParseDeckFromString(string deckString)
    {
        if (string.IsNullOrEmpty(deckString))
        {
            return null;
        }
        List<DeckItem> deal = new List<DeckItem>();

        var elements = deckString.Split(new[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var element in elements)
        {
            var counter = element.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

            // A token with more than one dash-separated part is rejected.
            if (counter.Count() > 2)
            {
                throw new Exception(string.Format("Invalid config value: {0}", deckString));
            }

            var firstElement = DeckItem.FromString(counter[0]);

            if (firstElement == null)
            {
                throw new Exception(string.Format("Invalid token element: {0}", counter[0]));
            }
            // int.Parse throws on a non-numeric count, and a count of zero or less adds nothing
            // because the loop in AddSomeItemsInList never runs.
            AddSomeItemsInList(deal, firstElement, counter.Count() >= 2 ? int.Parse(counter[1]) : 1);
        }
        return deal;
    }

    private static void AddSomeItemsInList<T>(List<T> list, T item, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            list.Add(item);
        }
    }

    public static void SetLayerByTeam(UnitTeam team, GameObject obj)
    {
        int layer;
        // Any team other than Left or Right gets the neutral victim layer.
        if (team == UnitTeam.Left)
        {
            layer = Layers.LayerLeftTeamVictim;
        }
        else if (team == UnitTeam.Right)
        {
            layer = Layers.LayerRightTeamVictim;
        }
        else
        {
            layer = Layers.LayerNeutralVictim;
        }

        obj.layer = layer;
    }

    protected void Init(UnitTeam team)
    {
        Team = team;
    }

    /// <summary>
    /// Sets up a main wave only, with no final wave. Leaving the state at Stopped keeps CoMain
    /// waiting until Restart is called.
    /// </summary>
    public void InitWithDeckString(string deckString)
    {
        InitWaves(deckString, -1, null);
        state = SpawnerState.Stopped;
    }

    protected void InitWaves(string mainWave, int missionTimeSeconds, string finalWave)
    {
        this.mainWave = ParseDeckFromString(mainWave);
        CurrentWave = this.mainWave;
        this.missionTimeSeconds = missionTimeSeconds;
        this.finalWave = ParseDeckFromString(finalWave);
        // With a final wave and a mission time of 0, the final wave begins after one pass of the
        // main wave's delays. For example, delays of 10 and 20 give 30 seconds.
        if (this.finalWave != null && this.missionTimeSeconds == 0)
        {
            this.missionTimeSeconds = this.mainWave.Where(i => i.Type == DeckItem.ItemType.Delay).Sum(i => i.DelaySec);
        }
    }

    protected IEnumerator CoMain()
    {
        while (true)
        {
            // Polls once per fixed update. Restart's Starting state is what ends the wait.
            while (state == SpawnerState.Stopped)
            {
                yield return WaitFor.FixedUpdate;
            }
            state = SpawnerState.Active;

            bool hasFinal = finalWave != null && finalWave.Count > 0;
            float timeToStartFinalWave = float.PositiveInfinity;
            if (hasFinal)
            {
                // An absolute Time.fixedTime deadline, measured from the moment of activation.
                timeToStartFinalWave = Time.fixedTime + missionTimeSeconds;
            }

            // CoLoop is stepped by hand rather than yielded whole, so the final-wave deadline is
            // checked between each of its steps and the main wave can be abandoned partway
            // through.
            IEnumerator coWave = CoLoop();
            while (true)
            {
                if (hasFinal && Time.fixedTime >= timeToStartFinalWave)
                {
                    // In WallMart and Xmas modes the final wave repeats for as long as the state
                    // stays Active.
                    bool loop = GameController.Settings.Mode == GameController.Mode.WallMart ||
                        GameController.Settings.Mode == GameController.Mode.Xmas;
                    coWave = CoFinalWave(loop);
                    while (coWave.MoveNext())
                    {
                        yield return coWave.Current;
                    }
                    // After the final wave the main wave is not resumed. Control falls through to
                    // the Starting check.
                    break;
                }

                // CoLoop finishes only after the state leaves Active.
                if (!coWave.MoveNext())
                {
                    break;
                }
                yield return coWave.Current;
            }
            // If Restart ran during the wave, the state is Starting, so the outer loop reactivates
            // at once and replays from card 0 instead of stopping.
            if (state != SpawnerState.Starting)
            {
                Stop();
            }
        }
    }

    private IEnumerator CoLoop()
    {
        CurrentCardIndex = 0;
        float timeSinceStart = Time.fixedTime;

        while (state == SpawnerState.Active)
        {
            // While frozen, timeSinceStart is reset every tick, so the first delay counts from the
            // moment of unfreezing.
            if (CurrentCardIndex == 0 && FreezeOnFirstCard)
            {
                yield return WaitFor.FixedUpdate;
                timeSinceStart = Time.fixedTime;
                continue;
            }

            var card = CurrentWave[CurrentCardIndex];

            if (card.Type == DeckItem.ItemType.Delay)
            {
                int delay = card.DelaySec;
                ActionOnDelay();
                // The end time is built from the previous end time, not the current time, so
                // delays do not drift. Starting at 10, delays of 2 and 3 end at 12 and 15 even if
                // a frame overshoots.
                float endTime = timeSinceStart + delay;

                while (state == SpawnerState.Active && Time.fixedTime < endTime)
                {
                    yield return WaitFor.FixedUpdate;
                }

                if (state == SpawnerState.Active)
                {
                    timeSinceStart = endTime;
                }
                else
                {
                    // Leaves CurrentCardIndex on the interrupted delay card.
                    break;
                }
            }
            else
            {
                // Creature cards do not yield, so consecutive creature cards all spawn within the
                // same fixed step.
                AutoSpawn(card.CreatureType);
            }

            CurrentCardIndex++;
            if (CurrentCardIndex >= CurrentWave.Count)
            {
                CurrentCardIndex = 0;
                WaveRestarting();
            }
        }
    }

    /// <summary>
    /// The length of one pass of the current wave, in seconds. Only delay cards contribute.
    /// </summary>
    public int GetCurrentWaveSpawnTime()
    {
        if (CurrentWave == null)
        {
            return 0;
        }

        return CurrentWave.Sum(c => c.Type == DeckItem.ItemType.Delay ? c.DelaySec : 0);
    }

    /// <summary>
    /// Works like CoLoop but over finalWave, using a local index. It skips ActionOnDelay and the
    /// freeze, marks its spawns as fromFinalWave, and ends after the last card unless loop is set.
    /// </summary>
    private IEnumerator CoFinalWave(bool loop)
    {
        if (state != SpawnerState.Active)
        {
            yield break;
        }

        float timeSinceStart = Time.fixedTime;
        int i = 0;
        while (state == SpawnerState.Active)
        {
            var card = finalWave[i];

            if (card.Type == DeckItem.ItemType.Delay)
            {
                int delay = card.DelaySec;
                float endTime = timeSinceStart + delay;

                while (state == SpawnerState.Active && Time.fixedTime < endTime)
                {
                    yield return WaitFor.FixedUpdate;
                }

                if (state == SpawnerState.Active)
                {
                    timeSinceStart = endTime;
                }
                else
                {
                    break;
                }
            }
            else
            {
                AutoSpawn(card.CreatureType, true);
            }

            i++;
            if (i >= finalWave.Count)
            {
                if (loop)
                {
                    i = 0;
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Hook called by CoLoop at each main-wave delay card. It does nothing unless a subclass
    /// overrides it.
    /// </summary>
    public virtual void ActionOnDelay()
    {
    }

    /// <summary>
    /// Does nothing here. Subclasses decide how a card becomes a unit.
    /// </summary>
    public virtual void AutoSpawn(CreatureTemplate.CreatureType type, bool fromFinalWave = false)
    {
    }

    /// <summary>
    /// If the wave is idle, CoMain leaves its Stopped wait. If a wave is running, the active
    /// coroutine exits and CoMain starts again from the first card.
    /// </summary>
    public virtual void Restart()
    {
        state = SpawnerState.Starting;
    }

    /// <summary>
    /// The running wave ends at its next state check, and CoMain then waits.
    /// </summary>
    public virtual void Stop()
    {
        state = SpawnerState.Stopped;
    }

    /// <summary>
    /// Returns null when the unit's Init fails. Campaign final-wave units become Neutral if the
    /// mission's main wave has bandits. Throws if the creature type has no behaviour type, or if
    /// that type is not a CommonBehaviour.
    /// </summary>
    public CommonUnitBehaviour SpawnUnit(
        CreatureTemplate.CreatureType visualType,
        float startXPos,
        float posZ,
        int spawnLookDirectionX,
        Color overrideColor,
        CreatureTemplate.CreatureType resurrectFrom = CreatureTemplate.CreatureType.None,
        int resurrectCounter = 0,
        bool fromStartWave = false,
        bool fromFinalWave = false,
        UnitRandomizer.Bonus bonus = UnitRandomizer.Bonus.None)
    {
        var unit = GameObject.Instantiate(battleUnitPrefab);
        if (!unit.Init(visualType, overrideColor))
        {
            return null;
        }
        var realType = UnitsManager.GetRealType(visualType);
        var team = Team;

        if (fromFinalWave)
        {
            switch (GameController.Settings.Mode)
            {
                case GameController.Mode.Campaign:
                    if (GameController.Settings.Mission.MainWaveHasBandits)
                    {
                        team = UnitTeam.Neutral;
                    }
                    break;
            }
        }

        SetLayerByTeam(team, unit.gameObject);

        unit.transform.position =
            new Vector3(startXPos, 0, posZ);

        Type behaviourType = null;
        if (CreatureTemplate.TryGetBehaviourType(out behaviourType, realType))
        {
            Type expectedType = typeof(CommonBehaviour);
            if (!expectedType.IsAssignableFrom(behaviourType))
            {
                string message =
                    string.Format("Invalid type of behaviour. Expect: {0}; Real: {1}", expectedType, behaviourType);
                throw new InvalidOperationException(message);
            }

            // FindsTargetsEverywhere is true only in PvP mode, and only for human person types.
            SpawnInfo spawnInfo = new SpawnInfo
            {
                Spawner = this,
                Team = team,
                BattleUnit = unit,
                OverrideColor = overrideColor,
                RealType = realType,
                ResurrectFrom = resurrectFrom,
                VisualType = visualType,
                SpawnLookDirectionX = spawnLookDirectionX,
                ResurrectCounter = resurrectCounter,
                Bonus = bonus,
                FromStartWave = fromStartWave,
                FromFinalWave = fromFinalWave,
                FindsTargetsEverywhere =
                    (GameController.Settings.Mode == GameController.Mode.PvP) &&
                    UnitsManager.IsHumanPerson(realType)
            };

            if (GameController.Settings.Mode == GameController.Mode.Rage &&
                UnitsManager.IsHumanPersonOrUnCollectibleHuman(realType))
            {
                // Rage mode swaps the behaviour for human types after the type check above, so the
                // replacement type is not checked.
                behaviourType = typeof(RageEventHumanBehaviour);
            }

            CommonUnitBehaviour commonBehaviour =
                (CommonUnitBehaviour)unit.gameObject.
                AddComponent(behaviourType);

            // Behaviour initialisation runs before the unit is told a behaviour was added.
            commonBehaviour.SpawnerInitialization(spawnInfo);
            unit.BehaviourAdded();
            return commonBehaviour;
        }
        else
        {
            throw new InvalidOperationException
                ("Failed to get behaviour type for: " + realType);
        }
    }

    /// <summary>
    /// Inactive shares Stopped's value, so IsStopped is true for both.
    /// </summary>
    public enum SpawnerState
    {
        Stopped,
        Starting,
        Active,
        // The name ZombieSpawner checks for a spawner that does not spawn.
        Inactive = Stopped
    }

    /// <summary>
    /// Carries every SpawnUnit argument, plus the resolved team and real type, into the behaviour's
    /// SpawnerInitialization.
    /// </summary>
    public class SpawnInfo
    {
        public Spawner Spawner
        {
            get; set;
        }

        public UnitTeam Team
        {
            get; set;
        }

        public Color OverrideColor
        {
            get; set;
        }

        public BattleUnit BattleUnit
        {
            get; set;
        }

        public CreatureTemplate.CreatureType RealType
        {
            get; set;
        }

        public CreatureTemplate.CreatureType ResurrectFrom
        {
            get; set;
        }

        public CreatureTemplate.CreatureType VisualType
        {
            get; set;
        }

        public UnitRandomizer.Bonus Bonus
        {
            get; set;
        }

        public int SpawnLookDirectionX
        {
            get; set;
        }

        public int ResurrectCounter
        {
            get; set;
        }

        public bool FromStartWave
        {
            get; set;
        }

        public bool FromFinalWave
        {
            get; set;
        }

        public bool FindsTargetsEverywhere
        {
            get; set;
        }
    }
}
