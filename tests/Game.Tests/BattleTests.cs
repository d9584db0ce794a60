// Job 7 (battle results, the map's part): the reward of a won mission is given on the map load after the win.
// Job 6: units spawned in the battle scene by the bus's spawner take hits through AttackManager.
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

    // Job 6 (issue 7): two h_naked units made by the battle's own path (HumanSpawner.SpawnUnit -> InitHuman ->
    // CreatureInstance from the config) in the loaded Battle scene; a hit through AttackManager.DoAttack takes
    // the resisted damage off the target, and the hit that empties its health kills it; a dead unit takes no more.
    // (A critical hit isn't dealt here: its crit text, FxDamageWordEffect.Spawn, picks from the blank prefab's empty word list.)
    [Fact]
    public void AnAttackTakesTheResistedDamageAndKillsAtZero() => TestGame.Fresh(Attack_);

    static void Attack_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.RunUntil(() => MapLoader.Instance != null && MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        MapController.Instance.LoadBattle(MissionsStorage.Instance.Missions[1]);
        TestGame.RunUntil(() => GameController.Instance != null && HumanSpawner.Instance != null, 300, "the battle scene");
        var spawner = GameController.Instance.BattleBus.Spawner; // readied by GameController.InitHumanBus
        var dealer = spawner.SpawnUnit(CreatureTemplate.CreatureType.h_naked, 100, 250, 1, Colors.DefaultUnitColor);
        var target = spawner.SpawnUnit(CreatureTemplate.CreatureType.h_naked, 120, 250, -1, Colors.DefaultUnitColor);
        var hp = target.Creature.HealthPoints;
        int full = hp.Current;
        Assert.Equal(UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.h_naked).MaxHP, full);
        int dealt = DamageResist.ApplyResistToDamage(DamageType.Melee, 7, target.GetResist(DamageType.Melee), dealer.GetAntiResist(DamageType.Melee));
        Assert.True(dealt > 0);

        Assert.False(AttackManager.DoAttack(dealer, target, 7, DamageType.Melee, 1));
        Assert.Equal(full - dealt, hp.Current);

        Assert.True(AttackManager.DoAttack(dealer, target, hp.Current * 10, DamageType.Melee, 1));
        Assert.Equal(0, hp.Current);
        Assert.True(target.IsDead);
        Assert.False(AttackManager.DoAttack(dealer, target, 7, DamageType.Melee, 1));
        GameHost.Stop();
    }

    /// The game saves when it goes to the background (Game.OnApplicationPause), not on quit.
    static void PauseAndQuit()
    {
        UnityEngine.EngineLoop.Pause(true);
        GameHost.Stop();
    }
}
