/*
 * Checks the victory screen's payout, its clear record and the way home. Win sets level 1 at a
 * difficulty, builds the combat scene and writes the run's gold, soul dust and kill count into
 * ScenePlayerData. The first test opens the screen and waits for the count to end. It then reloads
 * the save to prove the loot and clear were stored, and presses south to leave. The second test
 * wins difficulty 1 and checks that no further level opens.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Job 39: the victory screen pays the run's loot, records the clear, unlocks what it opens and goes home.</summary>
public class VictoryTests : GameTest
{
    /// <summary>A run of level 1 at the difficulty, with loot picked up.</summary>
    static UIGameWin Win(int difficulty)
    {
        AppData.SetLevelInfo(1, difficulty);
        CombatScene.Build();
        // The run's numbers are set after taking the screen but before OpenUI. The second test
        // checks the clear right after OpenUI with no step, so the record is written on opening.
        var win = UISingleton<UIGameWin>.Instance;
        ScenePlayerData.goinNum = 100;
        ScenePlayerData.SoulDust = 3;
        ScenePlayerData.killEnemyNum = 7;
        return win;
    }

    [Fact]
    public void WinningPaysTheLootRecordsTheClearAndSouthGoesHomeThroughTheLoadingScreenOnlyOnceTheCountEnds()
    {
        UIGameWin win = Win(0);
        long gold = AppData.saveData.playerGold;

        UISingleton<UIManager>.Instance.OpenUI(win.gameObject);   // the exit or the boss's chest opens it
        Seconds(1);
        // This press comes one second into the count and is expected to be ignored.
        Gamepad.current.buttonSouth.Press();   // still counting: stays
        Step(2);
        Gamepad.current.buttonSouth.Release();
        Assert.True(win.gameObject.activeInHierarchy);
        Seconds(5);

        Assert.Equal("100", T4Scene.Text(win, "txtCoin"));
        // Resetting saveData and the private isLoadData flag makes LoadData read the stored save
        // again. The checks below therefore see what was written, not the copy in memory.
        AppData.saveData = new AppSaveData();
        typeof(AppData).GetField("isLoadData", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        AppData.LoadData();
        Assert.Equal(gold + 100, AppData.saveData.playerGold);
        Assert.Equal(3, AppData.saveData.SoulDust);
        DifficultyRecord cleared = AppData.saveData.levelRecords[0].difficultyRecords[0];
        Assert.True(cleared.cleared);
        Assert.Equal(7, cleared.killCount);
        // Clearing difficulty 0 unlocks difficulty 1 of the same level.
        Assert.True(AppData.saveData.levelRecords[0].difficultyRecords[1].unlocked);

        Assert.True(((GameObject)T4Scene.Field(win, "btnGoBack")).activeInHierarchy);
        // Only once btnGoBack is shown does the press leave for LoadingScene, with the village
        // queued as the next scene.
        Gamepad.current.buttonSouth.Press();
        Step(2);

        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
        Assert.Equal(SceneName.VillageScene, AppData.nextLoadingScene);
        Assert.False(AppData.isInBattle);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void WinningTheLastDifficultyOfALevelClearsItAndOpensNothingElse()
    {
        UIGameWin win = Win(1);

        UISingleton<UIManager>.Instance.OpenUI(win.gameObject);

        Assert.True(AppData.saveData.levelRecords[0].difficultyRecords[1].cleared);
        Assert.Empty(AppData.saveData.newLevelOpends);
        // A single level record is still unlocked, so clearing level 1's difficulty 1 opened no
        // next level.
        Assert.Equal(1, AppData.saveData.levelRecords.Count(r => r.unlocked));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
