/*
 * Holds the boss's per-level tuning. Each Boss1000LevelConfig gives HP, contact damage, skill
 * cooldown and a list of damage and duration entries keyed by skill tag. EnemyBoss1000Config picks
 * one entry by the current level's BossLevel, read in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Boss1000SkillConfig
{
    public Boss1000Skill tag;
    [Header("伤害")] public float damage;
    [Header("持续时间")] public float duration;
}

[System.Serializable]
public class Boss1000LevelConfig
{
    public float hp;
    [Header("碰撞伤害")] public float damage;
    [Header("技能冷却时间")] public float skillCooldown;
    [Header("技能伤害")] public List<Boss1000SkillConfig> skillLevels = new List<Boss1000SkillConfig>();
}

public class EnemyBoss1000Config : MonoBehaviour
{
    /// <summary>
    /// Index into LevelConfigs, set in Awake; the getters rely on Awake having run and on this
    /// index being within the list.
    /// </summary>
    private int bossLevel;

    [Header("等级配置")] public List<Boss1000LevelConfig> LevelConfigs = new List<Boss1000LevelConfig>();

    [Header("圆形地刺施层数")] public int circleLayers;
    [Header("小刀波速度")] public float attack0Speed = 1.5f;
    [Header("大刀波速度")] public float attack2Speed = 1.5f;
    [Header("全屏地刺数量")] public int fullScreenThornNum;

    private void Awake()
    {
        bossLevel = AppData.GetCurLevelData().BossLevel;
    }

    private void Start()
    {
    }

    public float GetMaxHp()
    {
        return LevelConfigs[bossLevel].hp;
    }

    public float GetAttack()
    {
        return LevelConfigs[bossLevel].damage;
    }

    public float SkillCoolDown()
    {
        return LevelConfigs[bossLevel].skillCooldown;
    }

    /// <summary>
    /// The first entry with this tag wins; returns -1 when the level has no entry for tag.
    /// </summary>
    public float SkillDutation(Boss1000Skill tag)
    {
        foreach (var config in LevelConfigs[bossLevel].skillLevels)
        {
            if (config.tag == tag)
            {
                return config.duration;
            }
        }

        return -1;
    }

    /// <summary>
    /// Same lookup as SkillDutation; -1 when the tag is absent.
    /// </summary>
    public float SkillDamage(Boss1000Skill tag)
    {
        foreach (var config in LevelConfigs[bossLevel].skillLevels)
        {
            if (config.tag == tag)
            {
                return config.damage;
            }
        }

        return -1;
    }
}
