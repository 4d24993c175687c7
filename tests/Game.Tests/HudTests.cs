using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 35: the battle HUD (health, countdown, currencies, building counts), the progress bar's mine carts and
/// end, the minimap.</summary>
public class HudTests : GameTest
{
    static GameManager Game => UISingleton<GameManager>.Instance;

    /// <summary>The battle scene and its HUD panels.</summary>
    static (PlayerManager, UIHud, UIGold, UIMinMap, MapLevelEventTips) Hud() =>
        (CombatScene.Build(), Object.FindObjectOfType<UIHud>(), Object.FindObjectOfType<UIGold>(), UISingleton<UIMinMap>.Instance, UISingleton<MapLevelEventTips>.Instance);

    [Fact]
    public void TheHudCountsDownAndAThirdOfTheRunBringsAMineCartBesideThePlayerOntoTheMinimap()
    {
        var (player, hud, gold, map, _) = Hud();
        ScenePlayerData.goinNum = 42;
        EventBus.GoldChanged();   // as a pickup tells the HUD

        Seconds(2.1f);

        int hp = (int)player.CharacterStats.Hp;
        Assert.Equal($"{hp}/{hp}", T4Scene.Text(hud, "txtHp"));
        Assert.Equal("1", T4Scene.Text(hud, "txtLevel"));
        Assert.Equal("04:58", T4Scene.Text(gold, "txtTimer"));
        Assert.Equal("1-L1-D0", T4Scene.Text(map, "txtTitle"));
        Assert.Equal("0/0", T4Scene.Text(gold, "txtBuilding2"));
        Assert.Equal("42", T4Scene.Text(gold, "txtGold"));

        ScenePlayerData.fightDuration = 99;   // a third of the level's 300 seconds has passed
        Seconds(1);

        GameObject cart = Game.mapManager.buildings.Single(b => b.GetComponent<MapBuilding0>());
        Assert.InRange(Vector2.Distance(cart.transform.position, player.transform.position), 0.99f, 1.01f);
        Assert.Equal(new List<GameObject> { cart }, map.GetIconTarget(MinMapIconType.MineCart));
        Assert.True(ScenePlayerData.firstMineCartSpawned && !ScenePlayerData.lastProgressMineCartSpawned);
        Assert.Equal(100f / 300f, ((Image)T4Scene.Field(Game.uIBattleProgress, "progress")).fillAmount, 3);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(true)]    // after the tutorial run: the banner sends the player to the boss
    [InlineData(false)]   // in the tutorial run: the guide's block 3 takes over instead
    public void AtTheEndOfTheCountdownThePlayerIsSentToTheBoss(bool tutorialDone)
    {
        var (_, _, _, _, tips) = Hud();
        AppData.saveData.isGuideFinish2 = tutorialDone;
        ScenePlayerData.fightDuration = 299;

        Seconds(1.05f);

        Assert.True(ScenePlayerData.isTimerFinished);
        Assert.Equal(tutorialDone, tips.gameObject.activeSelf && T4Scene.Text(tips, "txtContent") == "找到Boss并迅速击杀");
        Assert.Equal(!tutorialDone, UISingleton<UIManager>.Instance.disableKeydown);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AMissingPromptKeyStopsTheEndBannerWithAnErrorInTheLog()
    {
        var (_, _, _, _, tips) = Hud();
        AppData.saveData.isGuideFinish2 = true;
        DataSource.Instance.promptsDatabase = ScriptableObject.CreateInstance<PromptsDatabase>();
        ScenePlayerData.fightDuration = 299;

        Seconds(1.05f);

        Assert.IsType<KeyNotFoundException>(EngineLoop.Exceptions.Single());
        Assert.False(tips.gameObject.activeSelf);
    }
}
