using System.IO;
using System.Linq;
using Xunit;

public class StartTests
{
    // Job 1: the start runs Starter -> Splash (Game) -> Map; every manager of Game.Awake initialises,
    // the config applies and the local save is written.
    [Fact]
    public void GameStartsFromItsFirstSceneToTheMap() => TestGame.Fresh(StartToMap);

    static void StartToMap()
    {
        var dir = TestGame.NewSaveDir();
        TestGame.StartToMap(dir);
        Assert.Equal(new[] { "Starter", "Splash" }, GameHost.LoadedScenes.Take(2));
        Assert.Contains("Map", GameHost.LoadedScenes);
        Assert.NotNull(Game.Instance);
        Assert.NotNull(MissionsStorage.Instance.FirstMission);
        GameHost.Stop();
        Assert.NotEmpty(Directory.GetFiles(dir, "*.sav"));
    }
}
