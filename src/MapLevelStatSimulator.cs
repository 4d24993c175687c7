/*
 * Computes enemy HP and attack as continuous functions of game time from a plain parameter object,
 * without needing live units. Game time becomes a stepped difficulty level and a sine wave, and
 * the two combine into one stat multiplier. CalcMaxHp and CalcAttack then scale that multiplier
 * differently per enemy kind. SampleAt bundles these values for one instant, and BuildCurve
 * samples them over a time range. The Apply methods copy asset data into Params;
 * ApplyLevelMultipliers matches entries against the enemy IDs already stored in Params, so
 * ApplyEnemyData should run first when the IDs change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 地图关卡敌人属性计算器（连续曲线，不依赖运行时单位）。
/// 数值 1:1 对应 MapLevelManager/MapLevelStageConfig，参数从资源字段加载。
/// </summary>
public static class MapLevelStatSimulator
{
    [Serializable]
    public class Params
    {
        [Header("MapLevelManager 属性成长")]
        public float statGrowth = 0.4f;
        public float waveDuration = 40f;
        [Header("关卡时间")]
        public int completionTime = 900;
        public int difficultyLevelIntervalSeconds = 120;
        public int difficultyLevelIntervalSecondsEx = 120;

        [Header("MapLevelStageConfig 变异加成")]
        public float enemyAttackBonus;
        public float enemyHpBonus;

        [Header("普通怪")]
        public int commonEnemyId;
        public float commonBaseHp = 10f;
        public float commonBaseAttack = 5f;
        public float commonHpLevelBonus = 1f;
        public float commonAttackLevelBonus = 1f;

        [Header("精英怪")]
        public int eliteEnemyId = 3;
        public float eliteBaseHp = 50f;
        public float eliteBaseAttack = 10f;
        public float eliteHpLevelBonus = 1f;
        public float eliteAttackLevelBonus = 1f;
    }

    public enum EnemyKind
    {
        Normal,     // 普通怪
        Elite,      // 精英怪：生命受难度额外压制
        Tank        // 肉盾怪：生命受难度更强压制
    }

    public struct TimeSample
    {
        public float GameTime;
        public int DifficultyLevel;
        public float Wave;
        public float WaveStat;
        public float StatMultiplier;
        public float NormalHp, NormalAttack;
        public float EliteHp, EliteAttack;
    }

    /// <summary>
    /// Up to completionTime, a level is added every difficultyLevelIntervalSeconds. After that, the
    /// levels reached by completion are kept and further levels use the Ex interval. Example with
    /// 900/120/120: t=1000 gives front=7 and back=floor(100/120)=0, so the level is 7.
    /// </summary>
    public static int CalcDifficultyLevel(float gameTime, Params p)
    {
        if (gameTime <= p.completionTime)
            return Mathf.FloorToInt(gameTime / p.difficultyLevelIntervalSeconds);

        int front = Mathf.FloorToInt((float)p.completionTime / p.difficultyLevelIntervalSeconds);
        int back = Mathf.FloorToInt((gameTime - p.completionTime) / p.difficultyLevelIntervalSecondsEx);
        return front + back;
    }

    public static float CalcWave(float gameTime, Params p)
    {
        // One full sine period lasts waveDuration seconds; with 40, t=10 gives sin(π/2)=1 and t=30
        // gives -1.
        return Mathf.Sin(gameTime / p.waveDuration * Mathf.PI * 2f);
    }

    // 正弦波属性 [-1,1] 映射到 [0.9, 1.15]
    public static float CalcWaveStat(float wave)
    {
        // Example: wave 0 gives a lerp factor of 0.5, so the result is 1.025.
        return Mathf.Lerp(0.9f, 1.15f, (wave + 1f) * 0.5f);
    }

    public static float CalcStatMultiplier(float gameTime, Params p,
        out int difficultyLevel, out float wave, out float waveStat)
    {
        difficultyLevel = CalcDifficultyLevel(gameTime, p);
        wave = CalcWave(gameTime, p);
        waveStat = CalcWaveStat(wave);
        // Example: level 2, statGrowth 0.4 and waveStat 1.025 give 1.8 × 1.025 = 1.845.
        return (1f + difficultyLevel * p.statGrowth) * waveStat;
    }

    public static float CalcMaxHp(float statMultiplier, int difficultyLevel,
        float baseHp, float levelHpBonus, float stageHpBonus, EnemyKind kind)
    {
        float m = statMultiplier;
        if (kind == EnemyKind.Elite)
        {
            // Mathf.Lerp clamps its factor to [0,1], so the elite HP coefficient falls from 1.0 at
            // level 0 to 0.8 at level 25 and then stays there. Level 5 gives 0.96.
            float eliteCoef = Mathf.Lerp(1.0f, 0.8f, difficultyLevel / 25f);
            m = statMultiplier * eliteCoef;
        }
        else if (kind == EnemyKind.Tank)
        {
            // Tanks fall faster and further: from 1.0 to 0.65 by level 20, then fixed. Level 10
            // gives 0.825.
            float tankCoef = Mathf.Lerp(1.0f, 0.65f, difficultyLevel / 20f);
            m = statMultiplier * tankCoef;
        }
        // Normal keeps the unmodified multiplier. stageHpBonus is an additive fraction, so 0.2
        // means ×1.2.
        return baseHp * levelHpBonus * (1f + stageHpBonus) * m;
    }

    public static float CalcAttack(float statMultiplier,
        float baseAttack, float levelAttackBonus, float stageAttackBonus, EnemyKind kind)
    {
        float atkMul;
        // Attack ignores difficulty beyond what is already inside statMultiplier. It scales the
        // multiplier down and caps it per kind. With 0.6 and a cap of 2, normal attack stops
        // growing once the multiplier reaches about 3.33. Elite attack hits its 1.5 cap at 3.75.
        switch (kind)
        {
            case EnemyKind.Elite:
                atkMul = Mathf.Min(statMultiplier * 0.4f, 1.5f);
                break;
            case EnemyKind.Tank:
                atkMul = Mathf.Min(statMultiplier * 0.4f, 2f);
                break;
            default:
                atkMul = Mathf.Min(statMultiplier * 0.6f, 2f);
                break;
        }
        return baseAttack * levelAttackBonus * (1f + stageAttackBonus) * atkMul;
    }

    public static TimeSample SampleAt(float gameTime, Params p)
    {
        int diff;
        float wave, waveStat;
        // The same multiplier and level feed every stat. Only Normal and Elite are sampled here,
        // both sharing the stage bonuses.
        float global = CalcStatMultiplier(gameTime, p, out diff, out wave, out waveStat);

        return new TimeSample
        {
            GameTime = gameTime,
            DifficultyLevel = diff,
            Wave = wave,
            WaveStat = waveStat,
            StatMultiplier = global,
            NormalHp = CalcMaxHp(global, diff, p.commonBaseHp, p.commonHpLevelBonus, p.enemyHpBonus, EnemyKind.Normal),
            NormalAttack = CalcAttack(global, p.commonBaseAttack, p.commonAttackLevelBonus, p.enemyAttackBonus, EnemyKind.Normal),
            EliteHp = CalcMaxHp(global, diff, p.eliteBaseHp, p.eliteHpLevelBonus, p.enemyHpBonus, EnemyKind.Elite),
            EliteAttack = CalcAttack(global, p.eliteBaseAttack, p.eliteAttackLevelBonus, p.enemyAttackBonus, EnemyKind.Elite)
        };
    }

    public static List<TimeSample> BuildCurve(Params p, float durationSeconds, float stepSeconds)
    {
        // The step is kept at least 0.1 s and the duration at least one step, which bounds the
        // sample count.
        stepSeconds = Mathf.Max(0.1f, stepSeconds);
        durationSeconds = Mathf.Max(stepSeconds, durationSeconds);

        // The count includes t=0 and a final sample at the duration. Example: duration 10 and step
        // 3 give ceil(3.33)+1=5 samples, at 0, 3, 6, 9 and 10; the last is clamped by Mathf.Min.
        int count = Mathf.CeilToInt(durationSeconds / stepSeconds) + 1;
        var list = new List<TimeSample>(count);
        for (int i = 0; i < count; i++)
        {
            float t = Mathf.Min(i * stepSeconds, durationSeconds);
            list.Add(SampleAt(t, p));
        }
        return list;
    }

    /// <summary>把数据库里的关卡参数（时间/成长）拷进仿真器（编辑器/运行时通用）。</summary>
    public static void ApplyMapLevelData(MapLevelData data, Params p)
    {
        // With null, p is left unchanged.
        if (data == null) return;
        p.completionTime = data.CompletionTime;
        p.difficultyLevelIntervalSeconds = data.DifficultyLevelIntervalSeconds;
        p.difficultyLevelIntervalSecondsEx = data.DifficultyLevelIntervalSecondsEx;
        p.statGrowth = data.StatGrowth;
        p.waveDuration = data.WaveDuration;
    }

    /// <summary>把数据库里的怪物基础属性拷进仿真器（根据 ID）。</summary>
    public static void ApplyEnemyData(EnemiesDatabase database, Params p, int commonId, int eliteId)
    {
        if (database == null) return;
        p.commonEnemyId = commonId;
        p.eliteEnemyId = eliteId;
        // If an ID is absent, the previous base values remain. If commonId equals eliteId, only
        // the common fields are set because of the else-if. A later matching entry overwrites an
        // earlier one.
        foreach (var data in database.GetDatas())
        {
            if (data.Id == commonId)
            {
                p.commonBaseHp = data.Hp;
                p.commonBaseAttack = data.Attack;
            }
            else if (data.Id == eliteId)
            {
                p.eliteBaseHp = data.Hp;
                p.eliteBaseAttack = data.Attack;
            }
        }
    }

    /// <summary>把数据库中的关卡进度倍率拷进仿真器（对应 MapLevelStageConfig 的 HP/攻击倍率）。</summary>
    public static void ApplyLevelMultipliers(MapLevelData data, Params p)
    {
        if (data == null) return;
        // 重置为默认（对应运行时静态读取前的重置）
        p.commonHpLevelBonus = 1f; p.commonAttackLevelBonus = 1f;
        p.eliteHpLevelBonus = 1f; p.eliteAttackLevelBonus = 1f;

        // Because the bonuses were reset to 1 above, enemies without an entry fall back to ×1.
        // Matching uses the IDs already in p, not the data's own.
        foreach (var m in data.LevelMultipliers)
        {
            if (m.enemyId == p.commonEnemyId)
            {
                p.commonHpLevelBonus = m.hpBonus;
                p.commonAttackLevelBonus = m.attackBonus;
            }
            else if (m.enemyId == p.eliteEnemyId)
            {
                p.eliteHpLevelBonus = m.hpBonus;
                p.eliteAttackLevelBonus = m.attackBonus;
            }
        }
    }
}
