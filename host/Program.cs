// The start: does the engine's part of loading the battle scene and runs the frame loop.
// Usage: dotnet run --project host -- <save folder> [frames]
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project host -- <save folder> [frames]");
            return 2;
        }
        string folder = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(folder);
        int frames = args.Length > 1 ? int.Parse(args[1]) : 300;

        Application.persistentDataPath = folder;
        BattleScene.DefineLayers();
        EngineLoop.RunRuntimeInitializeMethods(typeof(GameInitializer).Assembly);
        BattleScene.Build();
        int ran = EngineLoop.Run(frames);
        Debug.Log($"[host] ran {ran} frames; {EngineLoop.Exceptions.Count} exception(s) in scripts");
        return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
    }
}
