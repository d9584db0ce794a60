using Xunit;

public class MenuTests
{
    // The host's input (issue 16): a tap on a button of the map opens its menu, the screen shows it, its close
    // button closes it; a name that matches nothing is answered and the game goes on.
    [Fact]
    public void MapButtonOpensItsMenuAndCloseButtonClosesIt() => TestGame.Fresh(OpenAndClose_);

    static void OpenAndClose_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        // A first start's map offers the first battle; its close button closes it.
        TestGame.RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.CurrentMenu is EnterTheBattleMenu, 600, "the first battle to be offered");
        Assert.True(GameHost.Tap("buttonClose"));
        Assert.Null(MenuManager.Instance.CurrentMenu);
        Assert.Contains("setChangeButton/smallButton", GameHost.Screen());

        // The set-change button opens the set menu, which covers the button.
        Assert.True(GameHost.Tap("setChangeButton/smallButton"));
        Assert.IsType<SetSelectMenu_v2>(MenuManager.Instance.CurrentMenu);
        var screen = GameHost.Screen();
        Assert.Contains("menus: SetSelectMenu_v2", screen);
        Assert.DoesNotContain("smallButton", screen);
        Assert.False(GameHost.Tap("smallButton"));

        Assert.True(GameHost.Tap("buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");
        Assert.Contains("menus: (none)", GameHost.Screen());
        GameHost.Stop();
    }
}
