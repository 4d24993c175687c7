/*
 * Fights single enemies in level 1's battle with an unarmed hero at the origin. Each test spawns
 * an enemy at a set offset, then runs frames until the hero is hurt or a time limit passes. It
 * then checks the damage taken, the enemy's position, the boss HUD and timer, or the boss's state.
 * Every test ends by checking that the engine logged no exception.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 31: ranged enemies keep their distance and shoot; the boss takes over the HUD and casts its skills.</summary>
public class EnemyTests : GameTest
{
    /// <summary>
    /// Set by Battle, which every test calls first.
    /// </summary>
    PlayerManager hero;

    /// <summary>The battle of level 1 at the difficulty, unarmed.</summary>
    void Battle(int difficulty = 0)
    {
        // The level and difficulty are set before Build, so the scene starts with them.
        AppData.SetLevelInfo(1, difficulty);
        hero = CombatScene.Build(armed: false);
    }

    /// <summary>The first hit takes one attack's damage (attack 4 less the defence: 2.4), once.</summary>
    [Theory]
    [InlineData(2, true)]
    [InlineData(22, true)]
    [InlineData(23, true)]
    [InlineData(21, false)]
    public void RangedEnemyStopsAtItsRangeAndItsAttackHurtsTheHero(int id, bool fromAfar)
    {
        Battle();
        EnemyManager enemy = CombatScene.Enemy(id, new Vector2(9f, 0));
        float range = enemy.EnemyStats.enemyData.AttackDistance;
        // Waits up to 10 × 60 = 600 frames for the first loss of health. If no hit lands in that
        // time, the assert fails.
        Assert.True(CombatScene.Until(() => hero.CharacterStats.CurrentHp < hero.CharacterStats.Hp, 10f));
        // A loss of exactly 2.4 (to 3 decimals) shows a single hit had landed when the wait
        // stopped.
        Assert.Equal(2.4f, hero.CharacterStats.Hp - hero.CharacterStats.CurrentHp, 3);
        // Ranged ids must end no closer than their attack distance less 0.5. Id 21 is checked only
        // for the damage.
        if (fromAfar) Assert.True(Vector2.Distance(enemy.transform.position, hero.transform.position) > range - 0.5f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void BossTakesOverTheHudStopsTheTimerAndItsSpikesHurtTheHero()
    {
        Battle();
        EnemyManager boss = CombatScene.Enemy(1000, new Vector2(8f, 0));
        // One frame after the spawn, the boss's arrival has stopped the timer, hidden the progress
        // bar and bound the boss HUD.
        Step();
        GameManager gm = UISingleton<GameManager>.Instance;
        Assert.True(ScenePlayerData.isStopTimer);
        Assert.False(gm.uIBattleProgress.gameObject.activeSelf);
        Assert.Same(boss, gm.uIBossHud.bossManager);
        Assert.True(gm.uIBossHud.gameObject.activeSelf);

        Seconds(4f);
        var spikes = Object.FindObjectsOfType<BossSkillCollision>().Where(s => s.gameObject.activeInHierarchy).ToList();
        Assert.NotEmpty(spikes);
        // Every spike but the first is switched off and the hero is moved onto that one, so
        // exactly one spike can hit.
        foreach (BossSkillCollision other in spikes.Skip(1)) other.gameObject.SetActive(false);
        float hp = hero.CharacterStats.CurrentHp;
        hero.transform.position = spikes[0].transform.position;
        Step(2);
        // Two frames on that spike take exactly 10 health.
        Assert.Equal(10f, hp - hero.CharacterStats.CurrentHp, 3);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void SecondBossRaisesTentaclesAroundTheHeroAndOnceTheyAreCutDownItsEnragedSweepHurtsHim()
    {
        Battle();
        // The cast gives access to levelConfig and curState. The boss spawns 4 units above the
        // hero.
        var boss = (EnemyBoss1001)CombatScene.Enemy(1001, new Vector2(0, 4f));
        Seconds(1f);
        Assert.Same(boss, UISingleton<GameManager>.Instance.uIBossHud.bossManager);
        Assert.True(UISingleton<GameManager>.Instance.uIBossHud.gameObject.activeSelf);
        var tentacles = ScenePlayerData.enemies.Where(e => e.Id == 1002 && e.IsAlive).ToList();
        Assert.Equal(boss.levelConfig.maxTentacles, tentacles.Count);
        // After a second, the living enemies with id 1002 number maxTentacles, each within 1.3 to
        // 3.3 units of the hero.
        Assert.All(tentacles, t => Assert.InRange(Vector2.Distance(t.transform.position, hero.transform.position), 1.3f, 3.3f));
        // A 100-damage hit on each tentacle is what the test relies on to cut them all down before
        // the sweep.
        foreach (EnemyManager t in tentacles) t.TakeDamage(new DamageResult(100, false));
        // Waits up to 480 frames. The first hit must cost exactly 15, and the boss must be Enraged
        // by then.
        Assert.True(CombatScene.Until(() => hero.CharacterStats.CurrentHp < hero.CharacterStats.Hp, 8f));
        Assert.Equal(15f, hero.CharacterStats.Hp - hero.CharacterStats.CurrentHp, 3);   // a boss skill deals at least 15
        Assert.Equal(EnemyBoss1001.BossState.Enraged, boss.curState);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>Level 1's second difficulty names boss level 1: the boss comes with that level's config (twice the HP and
    /// attack of level 0's), its touch hurts by that attack, and its sector warning grows.</summary>
    [Fact]
    public void ABossOfTheSecondDifficultyArrivesWithItsLevelsConfigHitsTheHeroAndWarnsOfItsSectorSpikes()
    {
        Battle(difficulty: 1);
        // Spawned 0.3 units away so its touch reaches the hero within the 3 s wait.
        EnemyManager boss = CombatScene.Enemy(1000, new Vector2(0.3f, 0));
        Step();
        // At this difficulty the boss's HP is twice its data value.
        Assert.Equal(2 * boss.EnemyStats.enemyData.Hp, boss.EnemyStats.Hp);

        Assert.True(CombatScene.Until(() => hero.CharacterStats.CurrentHp < hero.CharacterStats.Hp, 3f));
        // One touch costs twice the data attack.
        Assert.Equal(2 * boss.EnemyStats.enemyData.Attack, hero.CharacterStats.Hp - hero.CharacterStats.CurrentHp, 3);
        // Health is raised far above any hit seen so far, so the hero's death does not cut short
        // the wait of up to 30 s for the warning.
        hero.CharacterStats.CurrentHp = hero.CharacterStats.Hp = 100000;
        Assert.True(CombatScene.Until(() => Object.FindObjectsOfType<BossSkillWarning>().Any(w => w.gameObject.activeInHierarchy
            && w.name.StartsWith(nameof(EffectType.Skill_Warning_1))), 30f));
        // Ten more frames let the warning grow, and the final check catches any exception thrown
        // while it does.
        Step(10);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
