using System.IO;
using Xunit;

public class ZzExploreTests
{
    [Fact]
    public void Explore() => TestGame.Fresh(Run_);

    static void Log(string s) => File.AppendAllText("/tmp/explore/out.txt", s + "\n");

    static void Run_()
    {
        var w = new StreamWriter("/tmp/explore/log.txt") { AutoFlush = true };
        System.Console.SetOut(w); System.Console.SetError(w);
        TestGame.StartToMap(TestGame.NewSaveDir());
        GameHost.Run(90);
        int id = MissionsStorage.Instance.FirstMission.Id;
        MissionsStorage.Instance.AddMissionWin(id, 3, 100);
        MissionsStorage.Instance.AddMissionWin(id, 3, 100);
        MissionsStorage.Instance.AddMissionWin(id, 3, 100);
        GameHost.Run(60);
        Log("=== after wins\n" + GameHost.Screen());
        System.Console.WriteLine("#### TAP");
        Log("tap: " + GameHost.Tap("questButtonPrefab(Clone)/button"));
        Log("=== after tap\n" + GameHost.Screen());
        int coins = MoneyManager.Instance.Coins;
        Log("tap2: " + GameHost.Tap("buttonClaim"));
        GameHost.Run(60);
        Log("coins " + coins + " -> " + MoneyManager.Instance.Coins);
        Log("=== after claim\n" + GameHost.Screen());
        GameHost.Stop();
    }
}
