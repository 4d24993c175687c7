using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the job tests: a fresh engine, a save folder of the test's own, the project's layers, and the
/// game's static state (singletons, AppData's save and session flags, static event handlers, drop counters) back to how a new session starts.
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
        ResetSessionStatics();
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

    /// <summary>A new session: the singletons' statics and AppData's loaded save are cleared, level 1 difficulty 0 chosen and
    /// not in battle, as on a fresh start.</summary>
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
        AppData.SetLevelInfo(1, 0);
        AppData.curMapIndex = 0;
        AppData.isInBattle = AppData.isDeadBack = false;
    }

    /// <summary>ScenePlayerData's fields as the process started them.</summary>
    static readonly (FieldInfo, object)[] RunStart = typeof(ScenePlayerData).GetFields(BindingFlags.Static | BindingFlags.Public)
        .Where(f => !f.IsLiteral).Select(f => (f, f.GetValue(null))).ToArray();

    /// <summary>The rest of a new process's state that plain statics carry from test to test: no scene builder, the
    /// session's flags (title menu not shown, not in battle or loading, no guide battle), the keyboard input mode, no
    /// per-frame input caches (frame numbers restart with the engine), no settings loaded (AudioSave keeps the folder
    /// it first saw: its file there is removed), no language chosen, no handlers on the static
    /// events (EventBus...) left by the destroyed objects of earlier tests, out of battle with no item carried and no
    /// talent bonus applied, and no run's state (ScenePlayerData as a new process holds it).</summary>
    static void ResetSessionStatics()
    {
        const BindingFlags S = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        EngineLoop.SceneBuilder = null;
        AppData.hasShownMain = AppData.isInBattle = AppData.isLoadingScene = false;
        foreach (Type t in typeof(GameInitializer).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            foreach (FieldInfo f in t.GetFields(S))
                if (f.FieldType == typeof(int) && f.Name.EndsWith("Frame") && !f.IsInitOnly && !f.IsLiteral) f.SetValue(null, -1);
                else if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly) f.SetValue(null, null);
        typeof(InputModeState).GetProperty(nameof(InputModeState.Current)).SetValue(null, InputMode.MouseKeyboard);
        string audio = (string)typeof(AudioSave).GetField("SavePath", S).GetValue(null);
        Directory.CreateDirectory(Path.GetDirectoryName(audio));
        File.Delete(audio);
        typeof(AudioSave).GetField("currentData", S).SetValue(null, null);
        typeof(LanguageManager).GetField("currentLanguage", S).SetValue(null, LanguageManager.Language.None);
        AppData.isInBattle = false;
        AppData.curDropingBagItem = null;
        TalentManager.talentBonus.InitData();
        foreach (var (f, value) in RunStart)
            if (f.GetValue(null) is System.Collections.IList list) list.Clear();
            else f.SetValue(null, value);
        DropTracker.lastDropTime.Clear();
        ((System.Collections.IDictionary)typeof(DropTracker).GetField("killCounters", S).GetValue(null)).Clear();
    }
}
