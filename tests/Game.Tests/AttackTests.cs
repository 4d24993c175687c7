/*
 * Runs the hero's weapon auto-attack in a combat scene and checks kills, experience, hits from
 * each weapon shape, repeated hits from an area effect, swings that strike two enemies, and the
 * pause on a hit enemy's body. Each test places enemies at set offsets from the hero. It then
 * moves game time forward with Step, Seconds or CombatScene.Until, and asserts that Until returns
 * true once its condition holds within the seconds given. Most tests end by asserting that the
 * engine loop recorded no exceptions.
 */
using UnityEngine;
using Xunit;

/// <summary>Job 25 (weapon auto-attack to kill): the mounted starting weapon kills, the hero levels, and
/// a hit enemy's body stops for 0.15 s.</summary>
public class AttackTests : GameTest
{
    readonly PlayerManager hero;
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a freshly built scene
    /// and hero.
    /// </summary>
    public AttackTests() { hero = CombatScene.Build(); }

    [Fact]
    public void StartingWeaponKillsAnEnemyInReachAndItsExpLevelsTheHeroUp()
    {
        var weapon = (WeaponData)AppData.GetPrimaryWeaponItem().BagItemBase;
        Assert.Equal($"Weapon{weapon.ShapeId}Attack", hero.Character.playerWeaponAttackBase.GetType().Name);
        // The 4 experience given beforehand, together with what this one kill yields, is expected
        // to carry the hero to level 2.
        hero.AddExp(4);
        EnemyManager enemy = CombatScene.Enemy(0, new Vector2(1.5f, 0));

        Assert.True(CombatScene.Until(() => !enemy.IsAlive, 3f));
        Assert.Equal(1, ScenePlayerData.killEnemyNum);
        // A kill needs at least the enemy's full HP in damage, so the running total can only be
        // equal or higher.
        Assert.True(ScenePlayerData.totalDamage >= enemy.EnemyStats.MaxHP);
        // The level-up is waited for on its own, after the death, with a longer bound.
        Assert.True(CombatScene.Until(() => ScenePlayerData.level == 2, 4f));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(4)]
    [InlineData(10)]
    [InlineData(11)]
    [InlineData(13)]
    [InlineData(17)]
    public void EveryShapeOfWeaponHitsTheNearestEnemy(int shape)
    {
        ((WeaponData)AppData.GetPrimaryWeaponItem().BagItemBase).ShapeId = shape;
        // The shape id is read when the weapon is mounted, so the weapon is mounted again after
        // the id changes, and Step lets the new attack component start before the enemy appears.
        hero.Character.MountWeapon();
        Step();
        EnemyManager enemy = CombatScene.Enemy(1, new Vector2(1.2f, 0.3f));
        Assert.True(CombatScene.Until(() => enemy.EnemyStats.Hp < enemy.EnemyStats.MaxHP, 2f));
        // The attack component's class name follows the shape id: shape 13, for example, gives
        // Weapon13Attack.
        Assert.Equal($"Weapon{shape}Attack", hero.Character.playerWeaponAttackBase.GetType().Name);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>With the strikes stopped, shape 4's last effect stays on the target and hits it again every 0.5 s;
    /// shape 0's hits once.</summary>
    [Theory]
    [InlineData(0, false)]
    [InlineData(4, true)]
    public void AnAreaShapeKeepsHittingAnEnemyThatStaysInItsEffect(int shape, bool hitAgain)
    {
        ((WeaponData)AppData.GetPrimaryWeaponItem().BagItemBase).ShapeId = shape;
        hero.Character.MountWeapon();
        Step();
        EnemyManager enemy = CombatScene.Enemy(3, new Vector2(1.2f, 0.3f));
        Assert.True(CombatScene.Until(() => enemy.EnemyStats.Hp < enemy.EnemyStats.MaxHP, 2f));
        // Turning off the attack component stops new strikes. The 0.6 s wait lets effects already
        // under way land before the HP is read, so only later repeat hits count.
        hero.Character.playerWeaponAttackBase.enabled = false;
        Seconds(0.6f);
        float hp = enemy.EnemyStats.Hp;
        Seconds(1f);
        Assert.Equal(hitAgain, enemy.EnemyStats.Hp < hp);
    }

    [Fact]
    public void WithTwoAttacksASwingHitsTheTwoNearestEnemies()
    {
        // Only attackCount is overwritten and the other stats stay as they are; the test name
        // reads a value of 1 as two attacks per swing.
        JsonUtility.FromJsonOverwrite("{\"attackCount\":1}", hero.CharacterStats.characterData);
        EnemyManager right = CombatScene.Enemy(1, new Vector2(1.2f, 0.5f));
        // Both enemies sit at the same distance, about 1.30 units, on opposite sides of the hero.
        EnemyManager left = CombatScene.Enemy(1, new Vector2(-1.2f, -0.5f));
        Assert.True(CombatScene.Until(() => right.EnemyStats.Hp < right.EnemyStats.MaxHP, 2f));
        // The left enemy must be hit within 0.3 s of the right one, which ties its hit to the same
        // swing rather than a later one.
        Assert.True(CombatScene.Until(() => left.EnemyStats.Hp < left.EnemyStats.MaxHP, 0.3f));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void HitEnemyBodyStopsAndComesBackAfterAFifteenthOfASecond()
    {
        // At 10 units the enemy is out of the weapon's reach, so only the direct TakeDamage call
        // hits it.
        EnemyManager brute = CombatScene.Enemy(1, new Vector2(10f, 0));
        brute.TakeDamage(new DamageResult(1, false));
        Assert.False(brute.rb.simulated);
        Seconds(0.1f);
        Assert.False(brute.rb.simulated);
        // The 0.1 s and 0.2 s checks bracket the 0.15 s stop.
        Seconds(0.1f);
        Assert.True(brute.rb.simulated);
    }
}
