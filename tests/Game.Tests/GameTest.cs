using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the job tests: a fresh engine, a save folder of the test's own, the project's layers, and the
/// game's static state (singletons, AppData's save, the run's ScenePlayerData) back to how a new session starts.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string SaveFolder;

    protected GameTest()
    {
        EngineLoop.Reset();
        ResetGameStatics();
        SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveFolder);
        Application.persistentDataPath = SaveFolder;
        BattleScene.DefineLayers();
        UnityEngine.Random.InitState(12345);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
    }

    /// <summary>Runs n frames of 1/60 s.</summary>
    protected static void Step(int n = 1) => EngineLoop.Run(n);

    /// <summary>Runs frames until seconds of game time have passed.</summary>
    protected static void Seconds(float seconds) => EngineLoop.Run((int)Math.Ceiling(seconds * 60f) + 1);

    /// <summary>A new session: the singletons' statics and AppData's loaded save are cleared, as on a fresh start.</summary>
    static void ResetGameStatics()
    {
        Assembly game = typeof(GameInitializer).Assembly;
        foreach (Type t in game.GetTypes())
        {
            for (Type b = t.BaseType; b != null; b = b.BaseType)
            {
                if (!b.IsGenericType || b.ContainsGenericParameters) continue;
                foreach (FieldInfo f in b.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.FieldType == typeof(bool) || f.FieldType == b.GetGenericArguments()[0]))
                        f.SetValue(null, f.FieldType == typeof(bool) ? false : null);
            }
        }
        typeof(AppData).GetField("isLoadData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        AppData.saveData = new AppSaveData();
    }
}
