using Xunit;

public class MenuTests
{
    // The host's input (issue 16): a tap on a button of the map's bottom panel opens its menu, the screen shows it,
    // its close button closes it; a name that matches nothing (or a covered button) is answered and the game goes on.
    [Fact]
    public void MapButtonOpensItsMenuAndCloseButtonClosesIt() => TestGame.Fresh(OpenAndClose_);

    static void OpenAndClose_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        // A first start's map offers the first battle; its close button closes it.
        TestGame.RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.CurrentMenu is EnterTheBattleMenu, 600, "the first battle to be offered");
        Assert.True(GameHost.Tap("buttonClose"));
        Assert.Null(MenuManager.Instance.CurrentMenu);
        Assert.Contains("bottomButtonsPanel/teamButton", GameHost.Screen());

        // The team button opens the team menu, which covers the panel.
        Assert.True(GameHost.Tap("bottomButtonsPanel/teamButton"));
        Assert.IsType<TeamMenu>(MenuManager.Instance.CurrentMenu);
        var screen = GameHost.Screen();
        Assert.Contains("menus: TeamMenu", screen);
        // Job 29: the menu shows its English texts, not its localization keys.
        Assert.Contains("TeamMenu(Clone)/caption \"Team\"", screen);
        Assert.DoesNotContain("teamButton", screen);
        Assert.False(GameHost.Tap("teamButton"));
        Assert.False(GameHost.Tap("no-such-button"));

        Assert.True(GameHost.Tap("buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");
        Assert.Contains("menus: (none)", GameHost.Screen());
        GameHost.Stop();
    }
}
