// Jobs 5 (pick a mission on the map), 7 (battle results), 22 (fuel) and 26 (buffs), run from the game's start.
// Job 42 (map editor) can't run here: no scene the code loads holds MapEditorController.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapBattleTests
{
    // Job 5: the map's cells are set 1's data (Resources/Sets/1: 11 tiles on paths from the start, missions 1..4); a first
    // start offers mission 1 in EnterTheBattleMenu; tapping mission 1's tile (cell 1 1, next to the start) opens that
    // menu. Once it is won, the tile beside it (cell 2 1) is opened for fuel, once, and shows open: it brings mission 2
    // in reach. Once that is won, the tile after it (cell 4 2), opened for fuel, brings mission 4, whose tile opens its
    // menu; after a restart the opened tiles stay open. Set 2 (unlocked by the stars of set 1's wins) opens onto its
    // mission 5, whose tile opens it the same way, and its OK button takes the fuel and loads the Battle scene.
    [Fact]
    public void TappingAMissionTileOpensItsMenuAndItsOkButtonStartsTheBattle()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(PickMission_);
        TestGame.Fresh(OpenTileToMission2_);
        TestGame.Fresh(OpenTileToMission4_);
    }

    static void PickMission_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.RunUntil(() => GameHost.OpenMenus().Any(m => m is EnterTheBattleMenu), 600, "the first battle to be offered");
        var cells = TilesStorage.Instance.CellCollection;
        Assert.Equal(11, cells.MainTiles.Count());
        Assert.Equal(new[] { 1, 2, 3, 4 }, cells.MissionCoords.Select(p => p.Key));
        Assert.Equal(new Vector2(1, 1), cells.MissionCoords.First(p => p.Key == 1).Value);
        Assert.Contains("textName \"Mission 1\"", GameHost.Screen());
        Assert.Contains("EnterTheBattleMenu(Clone)/buttonOkText \"" + WebConfigParams.Instance.StaminaSpendBattle + "\"", GameHost.Screen());

        Assert.True(GameHost.Tap("buttonClose"));
        Assert.Empty(GameHost.OpenMenus());
        Assert.Contains("map/cells/Cell 1 1 (over MapController/mapScroller)", GameHost.Screen());
        Assert.True(GameHost.Tap("Cell 1 1"));
        Assert.IsType<EnterTheBattleMenu>(GameHost.OpenMenus().Single());
        Assert.Contains("textName \"Mission 1\"", GameHost.Screen());
        Assert.True(GameHost.Tap("buttonClose"));
        MissionsStorage.Instance.AddMissionWin(1, 3, 100);
        PauseAndQuit();
    }

    static void OpenTileToMission2_()
    {
        ShowMap(true);
        Assert.Contains("map/cells/Cell 2 1 (over MapController/mapScroller) at 1120,780 [preGreenMaterial]", GameHost.Screen());
        AssertOpensForFuelOnce("Cell 2 1");
        Assert.Contains("map/cells/Cell 2 1 (over MapController/mapScroller) at 1120,780\n", GameHost.Screen());
        AssertOpensMissionMenu("Cell 3 1", 2);
        MissionsStorage.Instance.AddMissionWin(2, 3, 100);
        PauseAndQuit();
    }

    static void OpenTileToMission4_()
    {
        ShowMap(false);
        int fuel = StaminaManager.Instance.Stamina;
        Assert.True(GameHost.Tap("Cell 2 1"));   // opened before the restart
        Assert.Equal(fuel, StaminaManager.Instance.Stamina);
        AssertOpensForFuelOnce("Cell 4 2");
        GameHost.Run(60);
        Assert.True(GameHost.Drag("mapScroller", 600, 300));   // the map dragged down and left shows the tiles above
        AssertOpensMissionMenu("Cell 4 4", 4);
        Assert.True(GameHost.Tap("buttonClose"));

        // Set 1 won with all its stars unlocks set 2; its card in the set menu changes the set.
        foreach (var id in new[] { 1, 2, 3, 4 }) MissionsStorage.Instance.AddMissionWin(id, 3, 100);
        Assert.True(SetManager.Instance.IsSetUnlocked(2));
        Assert.True(GameHost.Tap("setChangeButton/smallButton"));
        Assert.IsType<SetSelectMenu_v2>(GameHost.OpenMenus().First());
        Assert.True(GameHost.Tap(TestGame.SetCardButton(2, "bigEnterButton")));
        TestGame.RunUntil(() => SetManager.Instance.ActiveSet == 2 && MapController.Instance.MapGenerator.AreAllTilesInitialized, 300, "set 2's map");
        Assert.Equal(new[] { 5 }, TilesStorage.Instance.CellCollection.MissionCoords.Select(p => p.Key));
        AssertOpensMissionMenu("Cell 1 1", 5);

        fuel = StaminaManager.Instance.Stamina;
        Assert.True(GameHost.Tap("buttonOK"));
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        Assert.Equal("Battle", GameHost.LoadedScenes.Last());
        Assert.Same(MissionsStorage.Instance.Missions[5], GameController.Settings.Mission);
        Assert.Equal(GameController.Mode.Campaign, GameController.Settings.Mode);
        Assert.Equal(fuel - WebConfigParams.Instance.StaminaSpendBattle, StaminaManager.Instance.Stamina);
        GameHost.Stop();
    }

    /// A restart after a win: the map shows the won mission (and on the first restart, its new offer, which the player
    /// closes) and takes taps.
    static void ShowMap(bool offer)
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.RunUntil(() => MissionsStorage.Instance.MissionIdToGiveReward == 0 && MapController.Instance.MapGenerator.AreAllTilesInitialized
            && MapLoader.Instance.IsShowUnlockablesFinished, 600, "the map to show the won mission");
        if (offer) TestGame.CloseTheOffer();
    }

    /// A tile in reach takes the tile's fuel and opens (green); a second tap takes none.
    static void AssertOpensForFuelOnce(string tile)
    {
        var cell = GameHost.Find(tile).GetComponent<CellViewer>().Cell;
        int fuel = StaminaManager.Instance.Stamina;
        Assert.True(GameHost.Tap(tile));
        Assert.Equal(fuel - WebConfigParams.Instance.StaminaSpendTile, StaminaManager.Instance.Stamina);
        Assert.Equal(Cell.Color.Green, cell.CellColor);
        GameHost.Run(30);
        Assert.True(GameHost.Tap(tile));
        Assert.Equal(fuel - WebConfigParams.Instance.StaminaSpendTile, StaminaManager.Instance.Stamina);
    }

    internal static void AssertOpensMissionMenu(string tile, int mission)
    {
        TestGame.RunUntil(() => GameHost.Tap(tile) && GameHost.OpenMenus().Any(), 20, "mission " + mission + "'s menu");
        Assert.IsType<EnterTheBattleMenu>(GameHost.OpenMenus().Single());
        Assert.Contains("textName \"Mission " + mission + "\"", GameHost.Screen());
    }

    // Job 5's rules (CellCollection, replaying the taps as a map's load does): whichever tile in reach is opened or
    // mission in reach is won next, set 1's map never locks: every order ends with all its missions won and all its
    // tiles open.
    [Fact]
    public void Set1sMapLeadsToEveryMissionWhicheverTileOpensFirst() => TestGame.Fresh(AnyOrder_);

    static void AnyOrder_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var map = TilesStorage.Instance.CellCollection;
        var seen = new System.Collections.Generic.HashSet<string>();
        var plays = new System.Collections.Generic.Stack<CellCollection.TappedTileInfo[]>();
        plays.Push(new CellCollection.TappedTileInfo[0]);
        while (plays.Count > 0)
        {
            var taps = plays.Pop();
            var cells = map.Clone();
            cells.ClearCells();
            cells.InitStartingCell();
            foreach (var tap in taps) cells.MakeCellCompleted(tap);
            if (!seen.Add(string.Join(" ", cells.MainTiles.Select(c => c.CellColor + "/" + c.CellStatus)))) continue;
            var next = cells.MainTiles.Where(c => c.CellType == Cell.Type.Mission ? c.CellColor >= Cell.Color.PreGreen
                    : c.CellColor == Cell.Color.PreGreen && c.CellStatus == Cell.Status.EnoughStamina)
                .Select(c => c.CellType == Cell.Type.Mission ? new CellCollection.TappedTileInfo(map.GetMissionIdByCoord(c.Coord)) : new CellCollection.TappedTileInfo(c.Coord))
                .Except(taps).ToList();
            Assert.True(next.Count > 0 || cells.MainTiles.All(c => c.CellColor == Cell.Color.Green), "the map locks after " + string.Join(" ", taps));
            foreach (var tap in next) plays.Push(taps.Concat(new[] { tap }).ToArray());
        }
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

    // Job 22: with too little fuel for a tile the map presents the fuel menu (MapViewer: Present<StaminaMenu>());
    // its Facebook panel's button opens the ask-fuel menu, which with nobody signed in lists no friend and
    // keeps its ask button off, so nothing is sent; it closes to the map (a links menu is not restored).
    [Fact]
    public void FuelAskedForFromTheFuelMenuFindsNoFriendWhileSignedOut() => TestGame.Fresh(AskFuel_);

    static void AskFuel_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        StaminaManager.Instance.Remove(StaminaManager.Instance.Stamina);
        MenuManager.Instance.Present<StaminaMenu>();
        GameHost.Run(15);
        var screen = GameHost.Screen();
        Assert.Contains("menus: StaminaMenu", screen);
        Assert.Contains("fuelCount \"0/50\"", screen);

        Assert.True(GameHost.Tap("LinksMenuPanel_facebookFuel/button"));
        Assert.IsType<AskFuelMenu>(MenuManager.Instance.CurrentMenu);
        screen = GameHost.Screen();
        Assert.Contains("textTomorrow \"You can ask for more fuel tomorrow.\"", screen); // no friend to ask
        Assert.DoesNotContain("AskFuelMenu(Clone)/button ", screen);       // the ask button is off
        GameHost.Tap("AskFuelMenu(Clone)/button");
        Assert.IsType<AskFuelMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Empty(FacebookManager.FbRequests.GetPermittedFriends(FbRequests.RequestMode.AskFuel));

        Assert.True(GameHost.Tap("AskFuelMenu(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the menu to close");
        Assert.Equal(0, StaminaManager.Instance.Stamina);
        GameHost.Stop();
    }

    // Job 7: mission 1's tutorial battle, offered on the first start, won by taps (its OK, the guide, the hire card):
    // the battle ends once with the left team's win, VictoryMenu shows the mission's stars one by one, then its OK
    // button, which goes back to the map; the map gives the mission's coins and XP once and shows the new offer, which
    // the player closes. The won mission's tile, at the
    // screen's centre, opens its menu again (job 5); the tiles next to it, opened for fuel, bring missions 3 (cell 0 2)
    // and 2 (cell 2 1) in reach, and mission 3's tile opens its menu. The next mission then starts by taps, its bus on its
    // wheels, and nothing on the way logs an exception or a text key missing from the localization. All of it is saved
    // (the game going to the background) and still there after a restart.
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
        var exceptions = new System.Collections.Generic.List<string>();
        var untranslated = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (text, stack, type) => {
            if (type == LogType.Exception) exceptions.Add(text);
            if (text.StartsWith("translation not found")) untranslated.Add(text);
        };
        TestGame.RunUntil(() => GameHost.OpenMenus().Any(m => m is EnterTheBattleMenu), 600, "the first battle to be offered");
        Assert.True(GameHost.Tap("buttonOK"));
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        BattleTests.FollowTutorialAndHire();
        TestGame.RunUntil(() => GameHost.Find("VictoryMenu(Clone)/buttonOk") != null, 3600, "the victory menu's OK");
        Assert.Equal(GameController.BattleStateEnum.LeftTeamWon, GameController.Instance.BattleState);
        var data = missions.GetMissionData(1);
        Assert.Equal(1, data.Wins);
        Assert.InRange(data.Stars, 1, 3);
        Assert.Equal(data.Stars, missions.GetTotalEarnedStars());
        Assert.Equal(data.Stars, Enumerable.Range(0, 3).Count(i => GameHost.Find("VictoryMenu(Clone)/stars" + i) != null));
        Assert.Equal(0, RankStorage.Instance.XP);
        Assert.Equal(0, MoneyManager.Instance.Coins);

        Assert.True(GameHost.Tap("VictoryMenu(Clone)/buttonOk"));
        TestGame.RunUntil(() => MapController.Instance != null && RankStorage.Instance.XP > 0, 600, "the map to give the mission's XP");
        GameHost.Run(150);
        var reward = missions.GetMission(1).GetReward(true); // given once, on the map
        Assert.Equal(reward.XP, RankStorage.Instance.XP);
        Assert.Equal(reward.Currencies[InGameCurrencies.Coins], MoneyManager.Instance.Coins);

        TestGame.RunUntil(() => MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        TestGame.CloseTheOffer();
        Assert.True(GameHost.Tap("Cell 1 1"));
        Assert.Contains("textName \"Mission 1\"", GameHost.Screen());
        Assert.True(GameHost.Tap("buttonClose"));
        // Cell 0 2, opened for fuel, brings mission 3 in reach, and cell 2 1 mission 2; each tile opens its menu.
        Assert.True(GameHost.Tap("Cell 0 2"));
        TestGame.RunUntil(() => MapLoader.Instance.IsShowUnlockablesFinished && GameHost.Tap("Cell 1 4") && GameHost.OpenMenus().Any(), 300, "mission 3's menu");
        Assert.Contains("textName \"Mission 3\"", GameHost.Screen());
        Assert.True(GameHost.Tap("buttonClose"));
        Assert.True(GameHost.Tap("Cell 2 1"));
        TestGame.RunUntil(() => GameHost.Tap("Cell 3 1") && GameHost.OpenMenus().Any(), 300, "mission 2's menu");
        Assert.True(GameHost.Tap("buttonOK"));
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the second battle");
        GameHost.Run(60);
        Assert.NotNull(GameController.Instance.BattleBus.Presenter.Wheels);
        Assert.Empty(exceptions);
        Assert.Empty(untranslated);
        // The second battle may add its own XP; the restart must show what was saved.
        Environment.SetEnvironmentVariable("GAME_TEST_XP", RankStorage.Instance.XP.ToString());
        PauseAndQuit();
    }

    static void WinReloaded_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var missions = MissionsStorage.Instance;
        Assert.Equal(1, missions.GetMissionData(1).Wins);
        Assert.InRange(missions.GetMissionData(1).Stars, 1, 3);
        Assert.Equal(missions.GetMissionData(1).Stars, missions.GetTotalEarnedStars());
        GameHost.Run(150);
        Assert.Equal(Environment.GetEnvironmentVariable("GAME_TEST_XP"), RankStorage.Instance.XP.ToString());
        Assert.Equal(MissionsStorage.Instance.GetMission(1).GetReward(true).Currencies[InGameCurrencies.Coins], MoneyManager.Instance.Coins);
        GameHost.Stop();
    }

    // Job 7: after mission 1 is won (the tutorial left), mission 2 is picked by taps on its tile and the menu's OK;
    // no unit is hired, so the zombies reach the bus and the battle is lost into DefeatMenu with its retry buttons.
    [Fact]
    public void ALaterMissionPlayedWithoutHiringIsLostIntoDefeatMenu()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(WinFirst_);
        TestGame.Fresh(Lose_);
    }

    internal static void WinFirst_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.CloseTheOfferedBattle();
        MissionsStorage.Instance.AddMissionWin(1, 3, 100);
        // The tutorial battles' steps (mission 1's hire, mission 2's barrel) as passed, as those battles record them.
        TutorialStorage.Instance.UpdateTutorial("TutorialStep1");
        TutorialStorage.Instance.UpdateTutorial(TutorialStorage.TutorialBarrel);
        PauseAndQuit();
    }

    static void Lose_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.RunUntil(() => MissionsStorage.Instance.MissionIdToGiveReward == 0, 300, "the map to show the won mission");
        TestGame.RunUntil(() => MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        TestGame.CloseTheOffer();
        Assert.True(GameHost.Tap("Cell 2 1")); // the tile between, opened for fuel
        TestGame.RunUntil(() => MapLoader.Instance.IsShowUnlockablesFinished && GameHost.Tap("Cell 3 1") && GameHost.OpenMenus().Any(), 300, "mission 2's menu");
        Assert.Contains("textName \"Mission 2\"", GameHost.Screen());
        Assert.True(GameHost.Tap("buttonOK"));
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        // The bus falls and drives off; DefeatMenu is shown (MenuManager.Show) with the map and retry buttons.
        TestGame.RunUntil(() => GameHost.Find("DefeatMenu(Clone)/buttonMap") != null, 2400, "the defeat menu");
        Assert.Equal(GameController.BattleStateEnum.RightTeamWon, GameController.Instance.BattleState);
        Assert.False(MissionsStorage.Instance.IsMissionCompleted(2));
        TestGame.RunUntil(() => GameHost.Screen().Contains("DefeatMenu(Clone)/textLevelName"), 60, "the defeat menu's texts");
        var screen = GameHost.Screen();
        Assert.Contains("DefeatMenu(Clone)/textLevelName \"Mission 2\"", screen);
        Assert.Contains("DefeatMenu(Clone)/retryStaminaButtonHolder/prefab(Clone)/buttonRetry", screen);

        // The stamina retry takes the mission's fuel and plays mission 2 again; lost again, the map button leaves to the map.
        int fuel = StaminaManager.Instance.Stamina;
        var lost = GameController.Instance;
        Assert.True(GameHost.Tap("DefeatMenu(Clone)/retryStaminaButtonHolder/prefab(Clone)/buttonRetry"));
        TestGame.RunUntil(() => GameController.Instance != null && !ReferenceEquals(GameController.Instance, lost), 300, "the battle to restart");
        Assert.Equal(fuel - WebConfigParams.Instance.StaminaSpendBattle, StaminaManager.Instance.Stamina);
        Assert.Same(MissionsStorage.Instance.Missions[2], GameController.Settings.Mission);
        Assert.Equal(GameController.BattleStateEnum.InProgress, GameController.Instance.BattleState);
        TestGame.RunUntil(() => GameHost.Find("DefeatMenu(Clone)/buttonMap") != null, 2400, "the defeat menu again");
        Assert.True(GameHost.Tap("DefeatMenu(Clone)/buttonMap"));
        TestGame.RunUntil(() => MapController.Instance != null, 300, "the map");
        Assert.Equal(2, MissionsStorage.Instance.GetMissionData(2).Attempts);
        GameHost.Stop();
    }

    // Job 26: rank 2's reward (rank_2: one of each of the config's buffs) is taken by RankGainedMenu's OK; with the
    // stars that open buffs (BuffUnlockStars) EnterTheBattleMenu shows them with their counts, and so does the battle's
    // buff panel: a tap on EnhancedTeam takes one from the stock and starts it (BuffActionsManager), which raises the
    // hired unit's damage, its time counted down on the panel's timer until it ends. The stock is saved.
    [Fact]
    public void ABuffFromTheRankRewardIsUsedInBattleByATapAndKept()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(BuffUsed_);
        TestGame.Fresh(BuffKept_);
    }

    const string Buffs = "buffsViewerPrefab(Clone)/buttonsHolder/buffButtonPrefab(Clone)";

    static void BuffUsed_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.CloseTheOfferedBattle();
        foreach (var id in new[] { 1, 2 }) MissionsStorage.Instance.AddMissionWin(id, 3, 100);
        TutorialStorage.Instance.UpdateTutorial("TutorialStep1");
        TutorialStorage.Instance.UpdateTutorial(TutorialStorage.TutorialBarrel);
        RankStorage.Instance.AddXP(60);
        TestGame.RunUntil(() => GameHost.Find("RankGainedMenu(Clone)/buttonOk") != null, 300, "the rank menu's OK");
        Assert.Contains("rewardPanelInstance/prefab(Clone)/buffsRow/textBuffs \"3\"", GameHost.Screen());
        Assert.True(GameHost.Tap("RankGainedMenu(Clone)/buttonOk"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 300, "the rank menu to close");
        Assert.True(GameHost.Tap("Cell 1 1"));
        var screen = GameHost.Screen();
        foreach (var i in new[] { 1, 2, 3 }) Assert.Contains("EnterTheBattleMenu(Clone)/buffsViewerHolder/" + Buffs + "[" + i + "]/buffCount \"1\"", screen);

        Assert.True(GameHost.Tap("buttonOK"));
        TestGame.RunUntil(() => GameController.Instance != null && GameHost.Find(Buffs + "[1]/buffButton") != null, 600, "the buff panel's buttons");
        Assert.Contains("GameController/buffPanel/buffsViewerHolder/" + Buffs + "[1]/buffCount \"1\"", GameHost.Screen());
        var g = GameController.Instance;
        CommonUnitBehaviour unit = null;
        for (int frames = 0; (unit = g.UnitRegister.LeftUnits.OfType<CommonUnitBehaviour>().FirstOrDefault()) == null; frames += 30)
        {
            Assert.True(frames < 600, "a hired unit");
            if (!GameHost.Tap("commonHireBtnPrefab(Clone)/buttonToPress")) GameHost.Run(30);
        }
        int damage = unit.Creature.MeleeDamage.Value;
        Assert.True(GameHost.Tap(Buffs + "[1]/buffButton"));
        var used = g.BuffActionsManager;
        Assert.Equal(BuffManager.Type.EnhancedTeam, used.ActiveBuff);
        Assert.Equal(0, BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam));
        Assert.True(used.IsUnitBuffedWithEnhancedTeam(unit));
        Assert.Equal(damage + 1, unit.Creature.MeleeDamage.Value);   // buff_EnhancedTeam's Value 1: 1% more, at least 1
        TestGame.RunUntil(() => !GuideTappedAway() && GameHost.Screen().Contains("buffPanel/timer "), 90, "the buff's timer");
        TestGame.RunUntil(() => !GuideTappedAway() && used.ActiveBuff == BuffManager.Type.None, 120, "the buff to end");
        PauseAndQuit();
    }

    /// A hint of TutorialManager (an elite hire's, 5% of hires; full rage's; ...) pauses the battle under the guide,
    /// which a player taps away.
    static bool GuideTappedAway() => GameHost.Find("balloon") != null && GameHost.Tap("driver");

    static void BuffKept_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(new[] { 0, 1, 1 }, new[] { BuffManager.Type.EnhancedTeam, BuffManager.Type.ImprovedGenerator, BuffManager.Type.EnergyDrink }
            .Select(BuffManager.Instance.GetBuffCount));
        TestGame.CloseTheOffer();
        Assert.True(GameHost.Tap("Cell 1 1"));
        var screen = GameHost.Screen();
        Assert.Contains(Buffs + "[2]/buffCount \"1\"", screen);
        Assert.DoesNotContain(Buffs + "[3]", screen);   // the two buffs left
        GameHost.Stop();
    }

    /// The game saves when it goes to the background (Game.OnApplicationPause -> SaveGameService), not on quit.
    static void PauseAndQuit()
    {
        EngineLoop.Pause(true);
        GameHost.Stop();
    }
}
