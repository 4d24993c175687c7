/*
 * Tests the combat scene's start-up (the weapon's attack component, the progress bars and the
 * battle flags), the recycling of enemies left off screen, level spawning and chasing, walking
 * around obstacle tiles, and timed level events. Scenes come from the CombatScene and BattleScene
 * builders, and time advances with Step and Seconds. Distances and counts are checked against
 * ranges, not exact values.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>Jobs 22 (battle scene start, far enemies recycled) and 23 (enemy waves and level events).</summary>
public class BattleStartTests : GameTest
{
    /// <summary>
    /// A shortcut to the GameManager singleton used throughout the tests.
    /// </summary>
    static GameManager Game => UISingleton<GameManager>.Instance;

    [Fact]
    public void EnteringTheBattleShowsTheProgressBarPlaysBattleMusicAndMountsTheStartingWeapon()
    {
        PlayerManager player = CombatScene.Build();

        var weapon = (WeaponData)AppData.GetPrimaryWeaponItem().BagItemBase;
        // The attack component's class name is built from the primary weapon's ShapeId, so shape 9
        // gives Weapon9Attack.
        Assert.Equal($"Weapon{weapon.ShapeId}Attack", player.Character.playerWeaponAttackBase.GetType().Name);
        Assert.True(Game.uIBattleProgress.gameObject.activeSelf && !Game.uiGiftProgress.gameObject.activeSelf);
        Assert.True(AppData.isInBattle);
        Assert.Equal(1, AppData.saveData.lastPlayLevel);
        Assert.True(Game.uiKeyPrompt.gameObject.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(9, BuffType.Fire)]   // a weapon shape that burns from the start
    [InlineData(0, BuffType.None)]
    public void TheStartingWeaponsShapeGivesItsStrikesTheirInitialStatus(int shape, BuffType strikes)
    {
        BattleScene.Build();
        AppData.saveData.isGuideFinish1 = true;
        ((WeaponData)AppData.saveData.BagItems.Single().itemData).ShapeId = shape;

        Step();

        Assert.Equal($"Weapon{shape}Attack", PlayerManager.Instance.Character.playerWeaponAttackBase.GetType().Name);
        Assert.Equal(strikes, ScenePlayerData.attackBuffType);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(0, false)]   // a common enemy goes back to the pool
    [InlineData(3, true)]    // an elite is brought back to the spawn ring instead
    public void AnEnemyFiveSecondsOffScreenIsRecycled(int id, bool keptInFight)
    {
        PlayerManager player = CombatScene.Build();
        // The spawn radius is set to 10 and the enemy is placed at (40,0), well outside it. Six
        // seconds is longer than the five it must stay out.
        Game.mapLevelManager.spawnRadius = 10;
        EnemyManager enemy = CombatScene.Enemy(id, new Vector2(40, 0));

        Seconds(6);

        Assert.Equal(keptInFight, enemy.gameObject.activeSelf && ScenePlayerData.enemies.Contains(enemy));
        // A kept elite is brought back to within 8 to 12 units, which is the spawn radius of 10
        // plus or minus 2.
        if (keptInFight) Assert.InRange(Vector2.Distance(enemy.transform.position, player.transform.position), 8f, 12f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void OnceTheLevelStartsEnemiesSpawnAtFullHealthJustOffScreenAndWalkToThePlayer()
    {
        PlayerManager player = CombatScene.Build();
        // The level manager is switched on here, which starts spawning.
        Game.mapLevelManager.gameObject.SetActive(true);

        Seconds(3.5f);

        var enemies = ScenePlayerData.enemies.ToList();
        // Between 2 and 4 enemies are expected after 3.5 seconds.
        Assert.InRange(enemies.Count, 2, 4);
        float radius = Game.mapLevelManager.spawnRadius;
        foreach (EnemyManager e in enemies)
        {
            Assert.True(e.gameObject.activeInHierarchy && e.transform.parent == Game.enemyLayer);
            Assert.Equal(0, e.Id);
            Assert.Equal(e.EnemyStats.MaxHP, e.EnemyStats.Hp);
            // Each enemy stands at least 4 units away and no farther than 1.15 times the spawn
            // radius.
            Assert.InRange(Vector2.Distance(e.transform.position, player.transform.position), 4f, radius * 1.15f);
        }
        float before = Vector2.Distance(enemies[0].transform.position, player.transform.position);
        Seconds(1);
        // In one second the first enemy must close the distance by more than one unit.
        Assert.True(Vector2.Distance(enemies[0].transform.position, player.transform.position) < before - 1f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AGhoulWalksAroundAWallToThePlayerInsteadOfIntoIt()
    {
        PlayerManager player = CombatScene.Build();
        Tilemap wall = Game.mapManager.obstacleTilemap;
        // Builds a seven-tile wall at x = 3, from y -3 to 3, between the ghoul at x 6.5 and the
        // player.
        for (int y = -3; y <= 3; y++) wall.SetTile(new Vector3Int(3, y, 0), ScriptableObject.CreateInstance<TileBase>());
        // The flow field is recalculated after the tiles change so that paths route around them.
        Game.mapManager.flowFieldManager.RequestRecalculate();
        EnemyManager ghoul = CombatScene.Enemy(0, new Vector2(6.5f, 0.5f));

        bool inWall = false;
        // Runs up to 480 frames (8 × 60) or until the ghoul is within 1.5 units. inWall stays true
        // if any frame finds it in a wall cell.
        for (int i = 0; i < 8 * 60 && Vector2.Distance(ghoul.transform.position, player.transform.position) > 1.5f; i++)
        {
            Step();
            inWall |= wall.HasTile(wall.WorldToCell(ghoul.transform.position));
        }

        Assert.False(inWall);
        Assert.True(Vector2.Distance(ghoul.transform.position, player.transform.position) <= 1.5f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AMinuteIntoTheLevelARandomEventIsAnnouncedAndItsEnemiesArrive()
    {
        CombatScene.Build();
        var tips = UISingleton<MapLevelEventTips>.Instance;
        ScenePlayerData.isStopAllEnemy = true;   // the horde holds still: only the level's spawning runs, no fight
        Game.mapLevelManager.gameObject.SetActive(true);

        Seconds(61);
        // The event is found by matching the tip's text to EventTip. Single throws unless exactly
        // one event matches.
        LevelEvent ev = AppData.GetCurLevelData().LevelRandEvents.Single(e => e.EventTip == T4Scene.Text(tips, "txtContent"));
        // The count taken before the wait is the baseline for the spawn increase checked below.
        int before = ScenePlayerData.enemies.Count(e => e.Id == ev.EnemyIds[0]);
        Seconds(2.5f);
        // Enemies are let go again before the assertions.
        ScenePlayerData.isStopAllEnemy = false;

        Assert.False(tips.gameObject.activeSelf);
        // The increase must be at least SpawnCount. The event type is the failure message.
        Assert.True(ScenePlayerData.enemies.Count(e => e.Id == ev.EnemyIds[0]) - before >= ev.SpawnCount, ev.Type.ToString());
        Assert.Empty(EngineLoop.Exceptions);
    }
}
