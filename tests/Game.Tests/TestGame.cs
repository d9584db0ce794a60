// Test support: each game start runs in a fresh AppDomain, as a new process would, so the game's static
// singletons start anew; the host (host/GameHost.cs) does the engine's part as in `dotnet run --project host`.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    /// A new empty save folder.
    public static string NewSaveDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// A save folder shared by the fresh domains of one test (kept in the process environment, which all
    /// domains see): call NewSharedSaveDir() before the first Fresh, read SharedSaveDir inside each.
    public static string NewSharedSaveDir()
    {
        var dir = NewSaveDir();
        Environment.SetEnvironmentVariable("GAME_TEST_SAVE_DIR", dir);
        return dir;
    }

    public static string SharedSaveDir => Environment.GetEnvironmentVariable("GAME_TEST_SAVE_DIR");

    /// Runs body (a static method) in a fresh AppDomain; assertion failures come back as they are.
    public static void Fresh(Action body)
    {
        if (body.Target != null) throw new ArgumentException("Fresh takes a static method");
        var domain = AppDomain.CreateDomain("game-" + Guid.NewGuid().ToString("N"), null,
            new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
        // The domain is not unloaded: Mono can crash unloading a domain whose background threads (web
        // requests still waiting on unreachable hosts) are running its code. Each start stays small.
        var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
        runner.Run(body.Method.DeclaringType.AssemblyQualifiedName, body.Method.Name);
    }

    public sealed class Runner : MarshalByRefObject
    {
        public void Run(string type, string method)
        {
            var m = Type.GetType(type, true).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { throw new Exception(e.InnerException.ToString()); }
        }
    }

    /// Starts the game from its first scene and runs frames until the map scene's controller has started
    /// and the config, date and save have loaded, or fails after maxFrames.
    public static void StartToMap(string saveDir, int maxFrames = 1500)
    {
        GameHost.Start(saveDir);
        RunUntil(() => MapController.Instance != null && ConfigAndDateLoader.Instance.IsConfigLoaded && SaveGame.SaveGameService.Instance.IsLoaded, maxFrames, "the map to load");
    }

    /// A first start's map offers the first battle: its close button closes it, as a player does.
    public static void CloseTheOfferedBattle()
    {
        RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.CurrentMenu is EnterTheBattleMenu, 600, "the first battle to be offered");
        Assert.True(GameHost.Tap("buttonClose"));
    }

    /// A map shown with a new offer (after a battle, or a restart) presents OfferMenu (MapLoader.CoShowOfferMenu):
    /// its close closes it, as a player does.
    public static void CloseTheOffer()
    {
        RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.CurrentMenu is OfferMenu, 900, "the offer");
        Assert.True(GameHost.Tap("OfferMenu(Clone)/buttonClose"));
    }

    /// A button of the set menu's card for that set (the cards tell their set by their title).
    public static GameObject SetCardButton(int setId, string path) =>
        UnityEngine.Object.FindObjectsOfType<SetSelectCard>().Single(c => c.SetId == setId).transform.Find(path).gameObject;

    /// Runs frames until the condition holds; fails with what it waited for after maxFrames.
    public static void RunUntil(Func<bool> done, int maxFrames, string what)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done()) return;
            GameHost.Run(1);
        }
        Assert.True(done(), "waited " + maxFrames + " frames for " + what);
    }
}
