using System.IO;
using Xunit;

public class ZzExploreTests
{
    [Fact]
    public void Explore() => TestGame.Fresh(Run_);

    static void Log(string s) => File.AppendAllText("/tmp/explore/out.txt", s + "\n");
    static void Tap(string n) { System.Console.WriteLine("#### TAP " + n); Log("tap " + n + ": " + GameHost.Tap(n)); Log(GameHost.Screen()); }

    static void Run_()
    {
        var w = new StreamWriter("/tmp/explore/log.txt") { AutoFlush = true };
        System.Console.SetOut(w); System.Console.SetError(w);
        TestGame.StartToMap(TestGame.NewSaveDir());
        GameHost.Run(90);
        int id = MissionsStorage.Instance.FirstMission.Id;
        MissionsStorage.Instance.AddMissionWin(id, 3, 100);
        GameHost.Run(60);
        Log("weekly: avail " + WeeklyEventManager.Instance.IsFeatureAvailable + " visible " + WeeklyEventManager.Instance.EventData.EventButtonVisible + " rate " + RateGame.Instance.NeedRate);
        Log("shopbundle " + (DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current != null) + " vp " + (DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Current != null));
        Log("coins " + MoneyManager.Instance.Coins);
        Tap("coinsBar");
        GameHost.Run(30);
        Log("coins " + MoneyManager.Instance.Coins);
        Tap("staminaBar");
        Tap("bottomButtonsPanel/teamButton");
        GameHost.Stop();
    }
}
