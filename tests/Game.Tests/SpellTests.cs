/*
 * Tests that learned spells cast on their own and hurt enemies, that an upgrade choice varies a
 * spell's extra projectiles, and that enemy debuffs change HP, colour, body type and animation
 * speed. Each test starts from a hero built without a weapon, places enemies at fixed offsets,
 * then advances engine time with Until, Step or Seconds before asserting. Most tests also require
 * that no engine exceptions were recorded.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 26 (a learned spell casts by itself and hurts enemies) and 27 (debuffs on enemies).</summary>
public class SpellTests : GameTest
{
    /// <summary>
    /// Built unarmed, so any damage an enemy takes comes from a spell or a debuff.
    /// </summary>
    readonly PlayerManager hero;

    /// <summary>A hero with an empty bag, so only spells hurt.</summary>
    public SpellTests() { hero = CombatScene.Build(armed: false); }

    [Theory]
    [InlineData(42)]
    [InlineData(54)]
    [InlineData(60)]
    [InlineData(66)]
    [InlineData(71)]
    [InlineData(76)]
    [InlineData(81)]
    [InlineData(104)]   // the chain
    [InlineData(123)]   // the lunge
    [InlineData(161)]
    public void LearnedSpellCastsByItselfAndHurtsAnEnemyNearby(int id)
    {
        EnemyManager enemy = CombatScene.Enemy(1, new Vector2(1f, 0));
        UISingleton<MagicManger>.Instance.AddMagic(id);
        // Confirms that no weapon attack is mounted, so the HP drop checked below can only come
        // from the spell.
        Assert.Null(hero.Character.playerWeaponAttackBase);
        // Polls for up to 2 seconds of engine time until the enemy's HP falls below its maximum.
        Assert.True(CombatScene.Until(() => enemy.EnemyStats.Hp < enemy.EnemyStats.MaxHP, 2f));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AHalfMultiAttackUpgradeGivesTheSpellAnExtraProjectileAboutHalfTheTime()
    {
        UISingleton<MagicManger>.Instance.AddMagic(48);
        var multiAttack = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetData(53);
        ScenePlayerData.upgradeChoiceDatas.Add(new UpgradeChoiceDataInfo { upgradeChoiceData = multiAttack, finalQuality = QualityType.Purple });
        BaseMagic magic = UISingleton<MagicManger>.Instance.magics[0];

        // Reads the property 100 times; with a half-chance upgrade, both counts 1 and 2 are
        // expected to appear among the reads.
        var counts = Enumerable.Range(0, 100).Select(_ => magic.AttackCountAdd).ToList();

        Assert.Contains(1, counts);
        Assert.Contains(2, counts);
    }

    [Fact]
    public void TheFreezeSpellSpinsItsTickThenFreezesTheEnemiesOnScreen()
    {
        EnemyManager enemy = CombatScene.Enemy(1, new Vector2(3f, 0));
        UISingleton<MagicManger>.Instance.AddMagic(143);
        Assert.True(CombatScene.Until(() => enemy.buffManager.isFrozen, 3f));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void BurningEnemyLosesHpEveryTickShowsRedAndRecoversWhenItEnds()
    {
        EnemyManager enemy = CombatScene.Enemy(1, new Vector2(8f, 0));
        enemy.buffManager.AddBuff(BuffType.Fire);
        Step();
        Assert.True(enemy.buffManager.isBurning);
        Assert.Equal(Color.red, enemy.SpriteRenderer.color);
        Seconds(1f);
        // Two 4.8-point burn ticks within one second leave HP at most MaxHP minus 9.6, plus 0.01
        // of float tolerance.
        Assert.True(enemy.EnemyStats.Hp <= enemy.EnemyStats.MaxHP - 2 * 4.8f + 0.01f);
        Seconds(2.5f);
        Assert.False(enemy.buffManager.isBurning);
        Assert.Equal(Color.white, enemy.SpriteRenderer.color);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void FrozenEnemyGoesStiffAndPoisonedEnemyTakesAFifthMoreFromEachHit()
    {
        EnemyManager enemy = CombatScene.Enemy(1, new Vector2(8f, 0));
        enemy.buffManager.AddBuff(BuffType.Ice);
        Assert.Equal(RigidbodyType2D.Kinematic, enemy.rb.bodyType);
        Assert.Equal(0.7f, enemy.animator.speed, 3);
        enemy.buffManager.AddBuff(BuffType.Poison);
        float hp = enemy.EnemyStats.Hp;
        enemy.TakeDamage(new DamageResult(10, false), null, false);
        // Poison adds a fifth to each hit, so 10 damage takes off 12.
        Assert.Equal(hp - 12f, enemy.EnemyStats.Hp, 3);
        Seconds(2.1f);
        Assert.False(enemy.buffManager.isFrozen);
        Assert.Equal(RigidbodyType2D.Dynamic, enemy.rb.bodyType);
        Assert.Equal(1f, enemy.animator.speed);
    }

    [Fact]
    public void ShockJumpsToAnEnemyBesideTheShockedOne()
    {
        EnemyManager shocked = CombatScene.Enemy(1, new Vector2(8f, 0));
        EnemyManager beside = CombatScene.Enemy(1, new Vector2(8f, 1f));
        shocked.buffManager.AddBuff(BuffType.Electric);
        Step(2);
        // After two steps the neighbour has lost exactly 5 HP, while the shocked enemy itself
        // keeps full HP.
        Assert.Equal(beside.EnemyStats.MaxHP - 5f, beside.EnemyStats.Hp, 3);
        Assert.Equal(shocked.EnemyStats.MaxHP, shocked.EnemyStats.Hp);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
