// The host's entry point: `dotnet run --project host [-- frames [saveDir]]` starts the game from its first scene,
// runs the frames, then plays the commands read from standard input (GameHost.Help).
using System;
using System.Globalization;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = GameHost.DefaultFrames;
        if (args.Length > 0 && (!int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out frames) || frames < 0))
        {
            Console.Error.WriteLine("usage: Host [frames (default " + GameHost.DefaultFrames + ")] [saveDir (default ./savedata)]");
            return 2;
        }
        string saveDir = args.Length > 1 ? args[1] : GameHost.DefaultSaveDir;
        if (args.Length > 2)
        {
            Console.Error.WriteLine("usage: Host [frames] [saveDir]");
            return 2;
        }

        GameHost.Start(saveDir);
        GameHost.Run(frames);
        // Then a player's taps and drags, one command a line, until the end of the input, where the player leaves.
        GameHost.Play(Console.In);
        return 0;
    }
}
