// Job 6 (fight a battle), from the map: the Battle scene's GameController.Awake and Start run through.
using System.Linq;
using Xunit;

public class BattleRunTests
{
    // MapController.LoadBattle -> GameController.Awake (InitCampaignTeams: the bus from the player's bus parts, the
    // mission's barricade) -> Start; the bus's health is the bus's full durability, the barricade's the mission's HP,
    // both bases are registered, and the mission's first zombie comes on the right while the battle is in progress.
    [Fact]
    public void ABattleFromTheMapSetsUpBothBasesAndZombiesCome() => TestGame.Fresh(Run_);

    static void Run_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.RunUntil(() => MapLoader.Instance != null && MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        var mission = MissionsStorage.Instance.Missions[1];
        MapController.Instance.LoadBattle(mission);
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        var g = GameController.Instance;
        TestGame.RunUntil(() => g.UnitRegister.RightUnits.Any(u => UnitsManager.IsZombie(u.CreatureType)), 300, "a zombie");

        var bus = (BusBehaviour)g.LeftTeam.Base;
        Assert.Same(g.BattleBus, bus.Bus);
        Assert.Equal((int)BusManager.Instance.GetFeatureValue(BusManager.Feature.Durability, BusManager.FeatureSource.Full, BusManager.FeatureLevel.Current), bus.HealthPoints.Current);
        var barricade = g.RightTeam.Base;
        Assert.Equal((int)mission.HP, barricade.HealthPoints.Current);
        Assert.Contains(bus, g.UnitRegister.LeftUnits);
        Assert.Contains(barricade, g.UnitRegister.RightUnits);
        Assert.Equal(GameController.BattleStateEnum.InProgress, g.BattleState);

        // A strong hit (more than three times its health) disintegrates the zombie into the mega-damage effect, which
        // keeps its cracks 5 s, fades them over 2 s and goes, with no tween throwing; so does its blood.
        int tweenThrew = 0;
        UnityEngine.Application.logMessageReceived += (m, t, type) => { if (m.StartsWith("DOTween: a tween threw")) tweenThrew++; };
        ZombieBehaviour zombie = null;
        TestGame.RunUntil(() => (zombie = g.UnitRegister.RightUnits.OfType<ZombieBehaviour>().FirstOrDefault()) != null, 300, "the zombie");
        AttackManager.DoAttack(null, zombie, zombie.Creature.HealthPoints.Current * 4, DamageType.Explosion, 1);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<FxZombieMegaDamage>());
        // Its blood (FadingBattleFx) shows once started, then fades and goes the same way.
        GameHost.Run(1);
        var blood = UnityEngine.Object.FindObjectsOfType<FadingBattleFx>();
        Assert.NotEmpty(blood);
        GameHost.Run(300);
        Assert.Equal(0, tweenThrew);
        Assert.Null(UnityEngine.Object.FindObjectOfType<FxZombieMegaDamage>());
        Assert.All(blood, b => Assert.True(b == null));
        GameHost.Stop();
    }
}
