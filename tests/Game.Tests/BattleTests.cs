// Job 7 (battle results, the map's part): the reward of a won mission is given on the map load after the win.
// Job 6: a unit hired by a tap in mission 1's tutorial walks to the barricade and hits it through AttackManager.
// Mission 2 is won by taps: the barrel dragged onto the road kills the zombie under it and stands, hires leave the
// bus, meet the zombies and fight, and the battle ends once, won.
// Job 42: no scene the code loads holds MapEditorController.
using System.Linq;
using Xunit;

public class BattleTests
{
    // Job 7: GameController.OnBattleEnded records a win with MissionsStorage.AddMissionWin, which marks the
    // mission's reward as due; the next map load (MapLoader.CoShowUnlockables -> MapViewer.CoAnimateCompletedMission)
    // gives the mission's first-win coins once, and the cleared mark is saved, so a later start gives nothing.
    [Fact]
    public void AWonMissionsRewardIsGivenOnceOnTheNextMapLoad()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(Won_);
        TestGame.Fresh(RewardGiven_);
        TestGame.Fresh(RewardNotGivenAgain_);
    }

    static void Won_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        MissionsStorage.Instance.AddMissionWin(1, 2, 60);
        PauseAndQuit();
    }

    static void RewardGiven_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var missions = MissionsStorage.Instance;
        Assert.Equal(1, missions.MissionIdToGiveReward);
        int coins = MoneyManager.Instance.Coins;
        int reward = missions.GetMission(1).FirstCoins;
        Assert.True(reward > 0);
        TestGame.RunUntil(() => missions.MissionIdToGiveReward == 0, 900, "the mission's reward");
        GameHost.Run(5);
        Assert.Equal(coins + reward, MoneyManager.Instance.Coins);
        PauseAndQuit();
    }

    static void RewardNotGivenAgain_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(0, MissionsStorage.Instance.MissionIdToGiveReward);
        int coins = MoneyManager.Instance.Coins;
        TestGame.RunUntil(() => MapLoader.Instance != null && MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        GameHost.Run(150);
        Assert.Equal(coins, MoneyManager.Instance.Coins);
        GameHost.Stop();
    }

    // Job 7 with job 25: a first win whose stars open set 2 (set_2: 8 stars) gives its reward on the next map load all
    // the same, and the map stays on the won mission's set until set 2 is chosen from the set menu.
    [Fact]
    public void AWinThatOpensTheNextSetGivesItsRewardOnItsOwnSet()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(WonOpeningSet2_);
        TestGame.Fresh(RewardGivenOnSet1_);
    }

    static void WonOpeningSet2_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        MissionsStorage.Instance.AddMissionWin(1, 3, 100);
        MissionsStorage.Instance.AddMissionWin(2, 3, 100);
        MissionsStorage.Instance.AddMissionWin(3, 2, 60);
        Assert.True(SetManager.Instance.IsSetUnlocked(2));
        PauseAndQuit();
    }

    static void RewardGivenOnSet1_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        int coins = MoneyManager.Instance.Coins;
        TestGame.RunUntil(() => MissionsStorage.Instance.MissionIdToGiveReward == 0 && MapLoader.Instance.IsShowUnlockablesFinished, 900, "the map to show the won mission");
        GameHost.Run(5);
        Assert.Equal(coins + MissionsStorage.Instance.GetMission(3).FirstCoins, MoneyManager.Instance.Coins);
        Assert.Equal(1, SetManager.Instance.ActiveSet);
        GameHost.Stop();
    }

    // Job 6: mission 1 from a new save is the tutorial battle. The bus drives in, its door's frame event lets the
    // driver out, the driver menu's guide appears and a tap sends it away; a tap on the hire card sends h_naked out,
    // the guide explains the water bar (another tap), and the unit walks to the barricade and hits it (its melee
    // clip's event -> CommonUnitBehaviour.Attack -> AttackManager.DoAttack), taking the barricade's health.
    [Fact]
    public void AUnitHiredByTapInTheTutorialHitsTheBarricade() => TestGame.Fresh(Hire_);

    static void Hire_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.RunUntil(() => MapLoader.Instance != null && MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        MapController.Instance.LoadBattle(MissionsStorage.Instance.Missions[1]);
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        FollowTutorialAndHire();
        var g = GameController.Instance;
        var barricade = g.RightTeam.Base;
        int full = barricade.HealthPoints.Current;
        TestGame.RunUntil(() => barricade.HealthPoints.Current < full, 600, "a hit on the barricade");
        Assert.Contains(g.UnitRegister.LeftUnits, u => u.CreatureType == CreatureTemplate.CreatureType.h_naked);
        GameHost.Stop();
    }

    // Mission 2, as a player plays it after mission 1: its deck holds the barrel (UnitsManager claims it on mission 1's first
    // attempt) and its tutorial (TutorialBarrel) asks for it. After the guide's tap the barrel's card is pressed, dragged
    // onto the road where the walking tutorial zombie will be and released (ActionHireButton, DropAreaViewer, which shows
    // the drop a finger's distance above the touch: ScreenUtils.TouchPointToBattlePoint): the barrel drops (BarrelDrop: its
    // clip's first event sets off BoxColliderExplosion, whose trigger hits the zombie under it; the second lands it), and
    // stands as the left team's obstacle with the hit points of its level. Then each tap on the h_naked card (once its
    // cooldown is over and the water pays; the guide's balloons are tapped away) sends a unit out of the bus door, onto
    // the road, where hired units and zombies meet and hit each other; the hires break the barricade, and the battle ends
    // once, won, in VictoryMenu, with no exception logged. A lost battle is played again as a player does (PlayWithRetries;
    // the tutorial is passed once it starts, so a retry is played by the hire card alone).
    [Fact]
    public void Mission2IsWonByTapsOnTheHireCardAndADroppedBarrel() => TestGame.Fresh(Mission2_);

    static void Mission2_()
    {
        int exceptions = 0;
        UnityEngine.Application.logMessageReceived += (m, t, type) => { if (type == UnityEngine.LogType.Exception) exceptions++; };
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        MissionsStorage.Instance.AddMissionWin(1, 3, 100);
        TutorialStorage.Instance.UpdateTutorial("TutorialStep1");
        TestGame.RunUntil(() => MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        MapController.Instance.LoadBattle(MissionsStorage.Instance.Missions[2]);
        TestGame.RunUntil(() => GameHost.Find("balloon") != null, 900, "the driver's guide");
        Assert.True(GameHost.Tap("driver"));
        const string barrelCard = "actionHireBtnPref(Clone)/buttonToPress";
        TestGame.RunUntil(() => GameHost.Find(barrelCard) != null, 120, "the barrel's card");
        int humansHit = 0, zombiesHit = 0, ends = 0;
        var hired = new System.Collections.Generic.HashSet<ICommonBehaviour>();
        var g = PlayWithRetries((battle, first) =>
        {
            var units = battle.UnitRegister;
            units.UnitWasAttacked += (dealer, attacked, damage, type, dir, options) =>
            {
                if (dealer == null) return;
                if (dealer.CreatureType == CreatureTemplate.CreatureType.h_naked && UnitsManager.IsZombie(attacked.CreatureType)) zombiesHit++;
                if (UnitsManager.IsZombie(dealer.CreatureType) && attacked.CreatureType == CreatureTemplate.CreatureType.h_naked) humansHit++;
            };
            ends = 0;
            battle.BattleEnded += () => ends++;
            if (first) // the tutorial's barrel (TutorialBarrel is passed once it starts: a retry plays without it)
            {
                // The blast deals the barrel's ExplosionDamageIn (50), not its ExplosionRadius, which the config gives
                // the same numbers: the radius is set apart here.
                var items = (System.Collections.IDictionary)typeof(BattleItemUpgradeManager).GetField("webconfig",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(BattleItemUpgradeManager.Instance);
                var entry = items[CreatureTemplate.CreatureType.item_barrel];
                var parameters = (System.Collections.Generic.Dictionary<BattleItemUpgradeManager.UpgradeType, System.Collections.Generic.List<float>>)
                    entry.GetType().GetProperty("Parameters").GetValue(entry);
                parameters[BattleItemUpgradeManager.UpgradeType.ExplosionRadius] = new System.Collections.Generic.List<float> { 1, 1, 1, 1 };
                var zombie = units.RightUnits.Where(u => u.CreatureType == CreatureTemplate.CreatureType.z_naked).OrderBy(u => u.XZ.x).First();
                var drop = DropOnto(zombie);
                Assert.True(GameHost.Drag(barrelCard, drop.x, drop.y));
                TestGame.RunUntil(() => units.LeftUnits.Any(u => u is BarrelBehaviour), 60, "the barrel to land");
                var barrel = (BarrelBehaviour)units.LeftUnits.Single(u => u is BarrelBehaviour);
                Assert.Equal(100, barrel.HealthPoints.Current);
                Assert.True(zombie.IsDead, "the barrel's explosion kills the zombie under it");
            }
            const string card = "commonHireBtnPrefab(Clone)/buttonToPress";
            for (int frames = 0; battle.BattleState == GameController.BattleStateEnum.InProgress; frames += 30)
            {
                Assert.True(frames < 6000, "the battle to end");
                if (GameHost.Find("balloon") != null) GameHost.Tap("driver");
                else if (!GameHost.Tap(card)) GameHost.Run(30);
                foreach (var u in units.LeftUnits)
                    if (u.CreatureType == CreatureTemplate.CreatureType.h_naked && u.XZ.x > BusBehaviour.BusRight) hired.Add(u);
            }
        });
        Assert.True(hired.Count >= 2, "hires leave the bus");
        Assert.True(zombiesHit > 0 && humansHit > 0, "hired units and zombies hit each other: " + zombiesHit + ", " + humansHit);
        Assert.Equal(GameController.BattleStateEnum.LeftTeamWon, g.BattleState);
        TestGame.RunUntil(() => GameHost.OpenMenus().Any(m => m is VictoryMenu), 1200, "the victory menu");
        Assert.Equal(1, ends);
        Assert.Equal(0, exceptions);
        GameHost.Stop();
    }

    /// The taps the first tutorial step asks for: the guide away, the h_naked card, the guide away again.
    internal static void FollowTutorialAndHire()
    {
        // The guide takes taps once its balloon shows, its words on the screen.
        TestGame.RunUntil(() => GameHost.Find("balloon") != null, 600, "the driver's guide");
        AssertGuideShows();
        Assert.True(GameHost.Tap("driver"));
        TestGame.RunUntil(() => GameHost.Find("driver") == null && GameHost.Find("commonHireBtnPrefab(Clone)/buttonToPress") != null, 120, "the hire card");
        Assert.True(GameHost.Tap("commonHireBtnPrefab(Clone)/buttonToPress"));
        TestGame.RunUntil(() => GameHost.Find("balloon") != null, 300, "the guide on the water bar");
        AssertGuideShows();
        Assert.True(GameHost.Tap("driver"));
        TestGame.RunUntil(() => !GameController.Instance.IsBattlePaused, 120, "the battle to go on");
    }

    /// A mission won by a player's taps from the map: its battle is loaded (the call EnterTheBattleMenu's OK makes),
    /// mission 1's tutorial is followed, the guide's balloons are tapped away, the barrel (from mission 2's tutorial
    /// on) is dropped onto the zombie nearest the bus whenever its card can be bought and a zombie is past the road's
    /// middle, and the hire card is tapped until the battle ends (a lost one is retried: PlayWithRetries); VictoryMenu's
    /// OK goes back to the map. With loaded, the battle was started from EnterTheBattleMenu's OK already.
    internal static void WinByTaps(int mission, bool loaded = false)
    {
        if (!loaded)
        {
            TestGame.RunUntil(() => MapController.Instance != null && MapController.Instance.MapGenerator.AreAllTilesInitialized, 900, "the map's tiles");
            MapController.Instance.LoadBattle(MissionsStorage.Instance.Missions[mission]);
        }
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        const string card = "commonHireBtnPrefab(Clone)/buttonToPress", barrel = "actionHireBtnPref(Clone)/buttonToPress";
        var g = PlayWithRetries((battle, first) =>
        {
            if (!TutorialStorage.Instance.IsTutorialPassed("TutorialStep1")) FollowTutorialAndHire();
            for (int frames = 0; battle.BattleState == GameController.BattleStateEnum.InProgress; frames += 30)
            {
                Assert.True(frames < 9000, "mission " + mission + " to end");
                if (GameHost.Find("balloon") != null) GameHost.Tap("driver");
                else if (GameHost.Find(barrel) != null && UnityEngine.Object.FindObjectOfType<ActionHireButton>().CanBuyCard()
                    && battle.UnitRegister.RightUnits.Any(u => UnitsManager.IsZombie(u.CreatureType) && u.XZ.x < 0f))
                {
                    var drop = DropOnto(battle.UnitRegister.RightUnits.Where(u => UnitsManager.IsZombie(u.CreatureType)).OrderBy(u => u.XZ.x).First());
                    GameHost.Drag(barrel, drop.x, drop.y);
                }
                else if (!GameHost.Tap(card)) GameHost.Run(30);
            }
        });
        Assert.Equal(GameController.BattleStateEnum.LeftTeamWon, g.BattleState);
        TestGame.RunUntil(() => GameHost.Find("VictoryMenu(Clone)/buttonOk") != null, 3600, "the victory menu's OK");
        Assert.True(GameHost.Tap("VictoryMenu(Clone)/buttonOk"));
        TestGame.RunUntil(() => MapController.Instance != null, 600, "the map");
    }

    /// A battle played as a player plays it: play(battle, first try) taps until it ends; a lost one (RightTeamWon) is
    /// played again by DefeatMenu's retry, which takes fuel and restarts the mission, 3 battles at most. Returns the last.
    internal static GameController PlayWithRetries(System.Action<GameController, bool> play)
    {
        for (int tries = 1; ; tries++)
        {
            var g = GameController.Instance;
            play(g, tries == 1);
            if (g.BattleState != GameController.BattleStateEnum.RightTeamWon || tries == 3) return g;
            const string retry = "DefeatMenu(Clone)/retryStaminaButtonHolder/prefab(Clone)/buttonRetry";
            TestGame.RunUntil(() => GameHost.Find(retry) != null, 2400, "the defeat menu's retry");
            Assert.True(GameHost.Tap(retry));
            TestGame.RunUntil(() => GameController.Instance != null && !ReferenceEquals(GameController.Instance, g), 300, "the battle to restart");
        }
    }

    /// Where a player releases a battle item's card to drop it onto the unit: below the unit by the finger's offset
    /// (DropAreaViewer drops above the finger), a little before it for its walk over the drag and the fall.
    static UnityEngine.Vector3 DropOnto(ICommonBehaviour unit)
    {
        float finger = 80f * DpiManager.DPI / DpiManager.BaseDPI / ScreenUtils.GetZoomForBattleCamera();
        return UnityEngine.Camera.main.WorldToScreenPoint(new UnityEngine.Vector3(unit.XZ.x - 20f, unit.XZ.y / 2f - finger, 0f));
    }

    /// While the guide waits, the screen shows its balloon's words and the driver as something to tap.
    static void AssertGuideShows()
    {
        var screen = GameHost.Screen();
        Assert.Matches(@"\n  \S+/driver\n(.*\n)*map:", screen);
        Assert.Matches("/balloon/descTop \"[^\"]+\"", screen);
    }

    /// The game saves when it goes to the background (Game.OnApplicationPause), not on quit.
    static void PauseAndQuit()
    {
        UnityEngine.EngineLoop.Pause(true);
        GameHost.Stop();
    }
}
