/*
 * Builds an unarmed combat scene per test and checks that drops from a killed enemy, a magnet
 * effect and a prop drop all end up collected by the hero. Loot reads the shared
 * ScenePlayerData.totalCoinsAndExps list, keeping only live, active objects without duplicates, so
 * a test can wait until it is empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 28: loot from a kill, picked up by walking near it, pulled in by a magnet, items into the bag.</summary>
public class LootTests : GameTest
{
    readonly PlayerManager hero;
    public LootTests() { hero = CombatScene.Build(armed: false); }

    /// <summary>The coins and gems lying on the map (the shared list the magnet pulls from).</summary>
    static System.Collections.Generic.List<GameObject> Loot() => ScenePlayerData.totalCoinsAndExps.Where(d => d && d.activeSelf).Distinct().ToList();

    [Fact]
    public void KilledEnemyScattersExpAndCoinsThatFlyToTheHeroNearby()
    {
        // Enemy type 3 at one unit away, killed outright by a 1000 damage hit; its drops must hold
        // at least two ExpDrop gems and at least one other item.
        CombatScene.Enemy(3, new Vector2(1f, 0)).TakeDamage(new DamageResult(1000, false));
        var drops = Loot();
        int gems = drops.Count(d => d.GetComponent<ExpDrop>());
        Assert.True(gems >= 2 && drops.Count > gems);

        Assert.True(CombatScene.Until(() => Loot().Count == 0, 4f));
        Assert.Equal(gems, ScenePlayerData.totalExp);
        // Each non-gem drop counts once across gold and the three soul materials, so their sum
        // must equal the drop count minus the gems.
        Assert.Equal(drops.Count - gems, ScenePlayerData.goinNum + ScenePlayerData.SoulDust + ScenePlayerData.SoulIngot + ScenePlayerData.SoulThread);
        Assert.All(drops, d => Assert.False(d.activeSelf));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void PickedMagnetPullsEveryCoinAndGemFromAfar()
    {
        // At 12 units the drops lie out of pickup range; after two seconds they are still on the
        // map, so only the magnet can collect them.
        CombatScene.Enemy(3, new Vector2(12f, 0)).TakeDamage(new DamageResult(1000, false));
        Seconds(2f);
        Assert.NotEmpty(Loot());
        GameObject magnet = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magnet_Drop);
        magnet.transform.position = new Vector3(0.5f, 0);

        Assert.True(CombatScene.Until(() => Loot().Count == 0, 6f));
        Assert.False(magnet.activeSelf);
        Assert.True(ScenePlayerData.totalExp >= 2);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void DroppedPropNearbyGoesIntoTheBag()
    {
        var herb = DataSource.Instance.propsDatabase.GetData(1);
        GameObject drop = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
        drop.GetComponent<ItemDrop>().SetItemData(herb, EffectType.Item_Drop_Prop);
        drop.transform.position = new Vector3(0.5f, 0);

        Assert.True(CombatScene.Until(() => !drop.activeSelf, 2f));
        Assert.Contains(PlayerBagGrid.Instance.itemDatas[0], i => i.BagItemBase == herb);
        Assert.Empty(ScenePlayerData.dropItems);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(33, true)]
    public void ScavengerUpgradeRaisesTheMaterialDropOfAKilledEnemy(int bonus, bool dropsMaterial)
    {
        var scavenger = new UpgradeChoiceData();
        // Upgrade id 15 with extraValue1 as its bonus; with 0 the seeded roll misses and no
        // MaterialData drops, with 33 one does.
        JsonUtility.FromJsonOverwrite("{\"id\":15,\"extraValue1\":" + bonus + "}", scavenger);
        ScenePlayerData.upgradeChoiceDatas.Add(new UpgradeChoiceDataInfo { upgradeChoiceData = scavenger });
        Random.InitState(1); // a run whose 3% material roll of a normal enemy misses
        CombatScene.Enemy(0, new Vector2(12f, 0)).TakeDamage(new DamageResult(1000, false));

        Assert.Equal(dropsMaterial, Object.FindObjectsOfType<ItemDrop>().Any(d => d.GetDropItemData() is MaterialData));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
