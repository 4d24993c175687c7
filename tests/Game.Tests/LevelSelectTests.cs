using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 6: the level select screen — a difficulty factor raised, the run started through the loading scene.</summary>
public class LevelSelectTests : GameTest
{
    /// <summary>Factors can only be raised, and so raise the difficulty, once the level has been cleared.</summary>
    [Theory]
    [InlineData(false, 0)]
    [InlineData(true, 1)]
    public void PlayerRaisesAFactorAndStartsTheRunAtTheDifficultyItGives(bool cleared, int difficulty)
    {
        VillageScene.Build(typeof(UISelectLevel));
        Transform screen = UnityEngine.Object.FindObjectOfType<UISelectLevel>(true).transform;
        Type rowType = typeof(UISelectLevel).Assembly.GetType("UISelectLevelParams");
        Component factor = VillageScene.Fill(BattleScene.UI(screen, "EnemyHp").AddComponent(rowType));
        BattleScene.Set(factor, "type", MapLevelFactorType.EnemyHp);
        BattleScene.Set(factor, "typeIndex", 1);
        AppData.saveData.levelRecords[0].difficultyRecords[0].cleared = cleared;
        Step();
        UISelectLevel select = VillageScene.Open<UISelectLevel>();

        var plus = (Button)rowType.GetField("plus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factor);
        VillageScene.Press(plus.gameObject);
        select.GameStart();
        Seconds(0.5f);

        Assert.Equal(difficulty, AppData.GetLastPlayInfo(1).curEnemyHp);
        Assert.Equal(1, AppData.curMapLevel);
        Assert.Equal(difficulty, AppData.curMapLevelDifficulty);
        Assert.Equal(SceneName.GameScene, AppData.nextLoadingScene);
        Assert.Equal(SceneName.LoadingScene.ToString(), SceneManager.GetActiveScene().name);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>Every mode of map 0, map 1's modes and map 2's one level can be chosen; a locked level answers with
    /// its prompt, and an unlocked one other than level 1 starts the battle on that level's rows.</summary>
    [Fact]
    public void PlayerChoosesEachMapAndModeAndStartsAnUnlockedLevel()
    {
        VillageScene.Build(typeof(UISelectLevel));
        Transform screen = UnityEngine.Object.FindObjectOfType<UISelectLevel>(true).transform;
        VillageScene.Fill(BattleScene.UI(screen, "EnemyAttack").AddComponent(typeof(UISelectLevel).Assembly.GetType("UISelectLevelParams")));
        Step();
        AppData.saveData.levelRecords[6].unlocked = true;
        UISelectLevel select = VillageScene.Open<UISelectLevel>();

        select.SetMode(1);
        select.SetMode(2);
        select.NextLevel();
        select.SetMode(1);
        select.SetMode(2);
        Assert.Equal(6, AppData.curMapLevel);
        select.GameStart();
        Assert.Equal("未解锁", ForgeScene.Prompt);
        EngineLoop.SceneBuilder = scene =>
        {
            if (scene == "LoadingScene") new GameObject("LoadingManager", typeof(LoadingManager));
            if (scene == "GameScene") BattleScene.Build();
        };
        select.NextLevel();
        select.GameStart();
        Seconds(1f);

        Assert.Equal(SceneName.GameScene.ToString(), SceneManager.GetActiveScene().name);
        Assert.Equal(7, ((MapLevelData)T4Scene.Field(UISingleton<GameManager>.Instance.mapLevelManager, "mapLevelData")).Level);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
