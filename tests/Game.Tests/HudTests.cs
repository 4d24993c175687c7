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

    /// <summary>The battle scene with its HUD panels, the map's builder and the mine cart prefab it places.</summary>
    static (PlayerManager, UIHud, UIGold, UIMinMap, MapLevelEventTips) Hud()
    {
        PlayerManager player = CombatScene.Build();
        T4Scene.Entries(player, "chatIconSprites", 2);
        Transform canvas = Game.mainCanvas;
        var gold = T4Scene.Panel<UIGold>(canvas, active: false);
        T4Scene.Entries(gold, "timerColors", 2);
        gold.gameObject.SetActive(true);
        if (!Game.buildingChat) Game.buildingChat = T4Scene.Panel<BuildingChat>(canvas);
        if (!Game.mapManager.mapCreate) Game.mapManager.mapCreate = Game.mapManager.gameObject.AddComponent<MapCreate>();
        if (!Game.mapManager.mapCreate.BuildingPrefab(MapBuildingType.MineCart))
        {
            var cart = T4Scene.UIPrefab<MapBuilding0>("Map_Tile_Building_0");
            cart.gameObject.AddComponent<MapTile>();
            foreach (string child in new[] { "Range", "Icon_F" }) BattleScene.UI(cart.transform, child, typeof(SpriteRenderer));
            Resources.Register("Prefabs/Map/Map_Tile_Building_0", cart.gameObject);
        }
        GameObject icon = UISingleton<EffectPool>.Instance.pools.Single(p => p.EffectTag == EffectType.Min_Map_Icon).Prefab;
        if (!icon.GetComponent<MinMapIcon>()) VillageScene.Fill(icon.AddComponent<MinMapIcon>());
        return (player, T4Scene.Panel<UIHud>(canvas), gold, T4Scene.Panel<UIMinMap>(canvas), T4Scene.Panel<MapLevelEventTips>(canvas, active: false));
    }

    [Fact]
    public void TheHudCountsDownAndAThirdOfTheRunBringsAMineCartBesideThePlayerOntoTheMinimap()
    {
        var (player, hud, gold, map, _) = Hud();
        ScenePlayerData.goinNum = 42;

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
        ScenePlayerData.exitBuilding = new GameObject("Exit");   // as the map's exit registers itself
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
        ScenePlayerData.exitBuilding = new GameObject("Exit");
        DataSource.Instance.promptsDatabase = ScriptableObject.CreateInstance<PromptsDatabase>();
        ScenePlayerData.fightDuration = 299;

        Seconds(1.05f);

        Assert.IsType<KeyNotFoundException>(EngineLoop.Exceptions.Single());
        Assert.False(tips.gameObject.activeSelf);
    }
}
