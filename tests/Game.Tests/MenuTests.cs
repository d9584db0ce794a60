using Xunit;

public class MenuTests
{
    // The host's input (issue 16): a tap on a button of the map's bottom panel opens its menu, the screen shows it,
    // its close button closes it; a name that matches nothing is answered and the game goes on.
    [Fact]
    public void BottomPanelButtonOpensItsMenuAndCloseButtonClosesIt() => TestGame.Fresh(OpenAndClose_);

    static void OpenAndClose_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.BottomButtonsPanel.gameObject.activeInHierarchy, 300, "the bottom panel to show");
        GameHost.Run(90); // a first start's map then offers the first battle (which hides other menus)
        Assert.Null(MenuManager.Instance.CurrentMenu);
        Assert.Contains("bottomButtonsPanel/leaderBoardButton", GameHost.Screen());

        // The leaderboard button: with PvP unavailable it opens the PvP info menu, which covers the panel.
        Assert.True(GameHost.Tap("bottomButtonsPanel/leaderBoardButton"));
        Assert.IsType<PVPAvailableMenu>(MenuManager.Instance.CurrentMenu);
        var screen = GameHost.Screen();
        Assert.Contains("menus: PVPAvailableMenu", screen);
        Assert.DoesNotContain("leaderBoardButton", screen);
        Assert.False(GameHost.Tap("leaderBoardButton"));

        Assert.True(GameHost.Tap("buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");
        Assert.Contains("menus: (none)", GameHost.Screen());
        GameHost.Stop();
    }
}
