// Job 7 (battle results, the map's part): the reward of a won mission is given on the map load after the win.
// Job 6: a unit hired by a tap in mission 1's tutorial walks to the barricade and hits it through AttackManager.
// Job 42: no scene the code loads holds MapEditorController.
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

    /// The taps the first tutorial step asks for: the guide away, the h_naked card, the guide away again.
    internal static void FollowTutorialAndHire()
    {
        // The guide takes taps once its balloon shows.
        TestGame.RunUntil(() => GameHost.Find("balloon") != null, 600, "the driver's guide");
        Assert.True(GameHost.Tap("driver"));
        TestGame.RunUntil(() => GameHost.Find("driver") == null && GameHost.Find("commonHireBtnPrefab(Clone)/buttonToPress") != null, 120, "the hire card");
        Assert.True(GameHost.Tap("commonHireBtnPrefab(Clone)/buttonToPress"));
        TestGame.RunUntil(() => GameHost.Find("balloon") != null, 300, "the guide on the water bar");
        Assert.True(GameHost.Tap("driver"));
        TestGame.RunUntil(() => !GameController.Instance.IsBattlePaused, 120, "the battle to go on");
    }

    /// The game saves when it goes to the background (Game.OnApplicationPause), not on quit.
    static void PauseAndQuit()
    {
        UnityEngine.EngineLoop.Pause(true);
        GameHost.Stop();
    }
}
