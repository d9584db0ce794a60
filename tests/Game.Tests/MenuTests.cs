using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    // Menus (issue: MenuManager): a click on a button of the map's bottom panel opens its menu through MenuManager, and the menu's
    // close button closes it again.
    [Fact]
    public void BottomPanelButtonOpensItsMenuAndCloseButtonClosesIt() => TestGame.Fresh(OpenAndClose_);

    static void OpenAndClose_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.RunUntil(() => MenuManager.Instance != null, 300, "the map's menus");
        var panel = MenuManager.Instance.BottomButtonsPanel;
        TestGame.RunUntil(() => panel.gameObject.activeInHierarchy, 300, "the bottom panel to show");
        GameHost.Run(90); // a first start's map then offers the first battle (which hides other menus)
        Assert.Null(MenuManager.Instance.CurrentMenu);

        // The leaderboard button: with PvP unavailable it opens the PvP info menu.
        var button = (Button)typeof(BottomButtonsPanel).GetField("leaderBoardButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        button.onClick.Invoke();
        GameHost.Run(30);
        var menu = Assert.IsType<PVPAvailableMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(menu.gameObject.activeInHierarchy);

        var close = (Button)typeof(WindowMenu).GetProperty("ButtonClose", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
        close.onClick.Invoke();
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");
        GameHost.Stop();
    }
}
