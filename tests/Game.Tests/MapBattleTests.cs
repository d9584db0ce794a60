// Jobs 5 (pick a mission on the map), 7 (battle results), 22 (fuel) and 26 (buffs), run from the game's start.
// Job 42 (map editor) can't run here: no scene the code loads holds MapEditorController.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapBattleTests
{
    // Job 5: the map's cells are set 1's data (Resources/Sets/1: 36 tiles, missions 1..4); only mission 1, next
    // to the start, can be tapped open; the battle menu's OK handler (EnterTheBattleMenu.OnButtonOKClicked)
    // takes the fuel and MapController.LoadBattle loads the Battle scene for that mission.
    [Fact]
    public void MapCellsComeFromTheSetAndAnOpenMissionStartsItsBattle() => TestGame.Fresh(PickMission_);

    static void PickMission_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        // The load screen draws the set, then the map and its loader come up.
        TestGame.RunUntil(() => MapLoader.Instance != null && MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map to show");
        var cells = TilesStorage.Instance.CellCollection;
        Assert.Equal(36, cells.MainTiles.Count());
        Assert.Equal(new[] { 1, 2, 3, 4 }, cells.MissionCoords.Select(p => p.Key));
        Assert.Equal(new Vector2(3, 1), cells.MissionCoords.First(p => p.Key == 2).Value);
        Assert.All(cells.MissionCoords, p => Assert.Equal(Cell.Type.Mission, cells.GetCell(p.Value).CellType));
        // MapViewer opens EnterTheBattleMenu for a mission cell from PreGreen on.
        var open = cells.MissionCoords.Where(p => cells.GetCell(p.Value).CellColor >= Cell.Color.PreGreen).Select(p => p.Key);
        Assert.Equal(new[] { 1 }, open);

        var mission = MissionsStorage.Instance.Missions[1];
        int cost = WebConfigParams.Instance.StaminaSpendBattle;
        int fuel = StaminaManager.Instance.Stamina;
        Assert.True(cost > 0 && fuel >= cost);
        StaminaManager.Instance.Remove(cost);
        MapController.Instance.LoadBattle(mission);
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        Assert.Equal("Battle", GameHost.LoadedScenes.Last());
        Assert.Same(mission, GameController.Settings.Mission);
        Assert.Equal(GameController.Mode.Campaign, GameController.Settings.Mode);
        Assert.Equal(fuel - cost, StaminaManager.Instance.Stamina);
        GameHost.Stop();
    }

    // Job 22: fuel below full refills one unit per StaminaManager.RefillPeriod of the game's clock (a long
    // frame moves it on), never above the full tank, and the amount is saved.
    [Fact]
    public void FuelTakenRefillsWithTimeUpToFull()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(FuelTaken_);
        TestGame.Fresh(FuelReloaded_);
    }

    static void FuelTaken_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var fuel = StaminaManager.Instance;
        Assert.True(fuel.IsFull);
        fuel.Remove(3);
        Assert.Equal(fuel.MaxStamina - 3, fuel.Stamina);
        EngineLoop.Frame((float)StaminaManager.RefillPeriod.TotalSeconds + 5f);
        GameHost.Run(1);
        Assert.Equal(fuel.MaxStamina - 2, fuel.Stamina);
        EngineLoop.Frame((float)StaminaManager.RefillPeriod.TotalSeconds * 10f);
        GameHost.Run(1);
        Assert.Equal(fuel.MaxStamina, fuel.Stamina);
        fuel.Remove(4);
        PauseAndQuit();
    }

    static void FuelReloaded_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(StaminaManager.Instance.MaxStamina - 4, StaminaManager.Instance.Stamina);
        GameHost.Stop();
    }

    // Job 7: mission 1's tutorial battle won by taps (the guide, the hire card): the barricade falls, the battle
    // ends once with the left team's win, VictoryMenu shows, and the mission's win and stars (MissionsStorage.AddMissionWin
    // in GameController.OnBattleEnded) are recorded once and are still there after a restart.
    [Fact]
    public void ABattleWonByTapsShowsVictoryAndItsStarsAreSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(Win_);
        TestGame.Fresh(WinReloaded_);
    }

    static void Win_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var missions = MissionsStorage.Instance;
        Assert.Equal(0, missions.GetTotalEarnedStars());
        TestGame.RunUntil(() => MapLoader.Instance != null && MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        MapController.Instance.LoadBattle(missions.Missions[1]);
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        BattleTests.FollowTutorialAndHire();
        TestGame.RunUntil(() => GameHost.Find("VictoryMenu(Clone)/buttonOk") != null, 3600, "the victory menu");
        Assert.Equal(GameController.BattleStateEnum.LeftTeamWon, GameController.Instance.BattleState);
        Assert.Equal(1, missions.GetMissionData(1).Wins);
        Assert.InRange(missions.GetMissionData(1).Stars, 1, 3);
        Assert.Equal(missions.GetMissionData(1).Stars, missions.GetTotalEarnedStars());
        GameHost.Stop();
    }

    static void WinReloaded_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var missions = MissionsStorage.Instance;
        Assert.Equal(1, missions.GetMissionData(1).Wins);
        Assert.InRange(missions.GetMissionData(1).Stars, 1, 3);
        Assert.Equal(missions.GetMissionData(1).Stars, missions.GetTotalEarnedStars());
        GameHost.Stop();
    }

    // Job 26: a buff given to the player is stored and saved; taking more than is held is refused and
    // leaves the stock as it was (BuffActionsManager takes one per use in battle).
    [Fact]
    public void ABuffIsStoredAndSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(BuffStored_);
        TestGame.Fresh(BuffReloaded_);
    }

    static void BuffStored_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var buffs = BuffManager.Instance;
        int changes = 0;
        buffs.BuffStorageChanged += () => changes++;
        buffs.AddBuffToStorage(BuffManager.Type.EnhancedTeam, 2);
        buffs.AddBuffToStorage(BuffManager.Type.EnhancedTeam, -1);
        Assert.Throws<InvalidOperationException>(() => buffs.AddBuffToStorage(BuffManager.Type.EnhancedTeam, -2));
        Assert.Equal(1, buffs.GetBuffCount(BuffManager.Type.EnhancedTeam));
        Assert.Equal(1, buffs.TotalBuffCount);
        Assert.Equal(2, changes);
        PauseAndQuit();
    }

    static void BuffReloaded_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(1, BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam));
        GameHost.Stop();
    }

    /// The game saves when it goes to the background (Game.OnApplicationPause -> SaveGameService), not on quit.
    static void PauseAndQuit()
    {
        EngineLoop.Pause(true);
        GameHost.Stop();
    }
}
