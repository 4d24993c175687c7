/*
 * Holds the boss's tuning values: a per-difficulty table (hp, contact damage, skill cooldown,
 * per-skill damage and duration) plus shared timing, spawn and projectile settings. Awake reads
 * BossLevel from AppData's current level data and stores it as the index used by every getter, so
 * getters must not be called before Awake runs. An index outside LevelConfigs makes every getter
 * throw. The two skill lookups scan the selected level's skill list by tag and return -1 when no
 * entry matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 单个难度档位下，单个技能的参数（与 levels 同长度，按 <see cref="EnemyBoss1001Config.LevelConfigs"/> 序号对应）。
/// </summary>
[Serializable]
public class Boss1001SkillConfig
{
    /// <summary>
    /// Key used by SkillDutation and SkillDamage; if two entries share a tag, only the first one in
    /// the list is ever read.
    /// </summary>
    public Boss1001Skill tag;
    [Header("伤害")]
    public float damage;
    [Header("持续时间")]
    public float duration;
}

/// <summary>
/// 单个难度档位下的 Boss1001 配置（与 levels 同长度，按 <see cref="EnemyBoss1001Config.LevelConfigs"/> 序号对应）。
/// </summary>
[Serializable]
public class Boss1001LevelConfig
{
    /// <summary>
    /// Read by GetMaxHp for the level selected at Awake.
    /// </summary>
    public float hp;

    [Header("碰撞伤害")]
    public float damage;

    [Header("技能冷却时间（单次技能完整结束后到下次蓄力）")]
    public float skillCooldown;
    
    [Header("技能伤害")]
    public List<Boss1001SkillConfig> skillLevels = new List<Boss1001SkillConfig>();
}

public class EnemyBoss1001Config : MonoBehaviour
{

    [Header("等级配置")]
    public List<Boss1001LevelConfig> LevelConfigs = new List<Boss1001LevelConfig>();

    [Header("潜水阶段持续时间")]
    public float diveDuration = 15f;



    [Header("狂暴状态持续的时间")]
    public float enrageDuration = 10f;



    [Header("释放技能前蓄力时间")]
    public float chargingDuration = 1f;

    [Header("护法触手同时存在上限")]
    public int maxTentacles = 6;

    [Header("阶段节奏")]
    public float phaseIdleDuration = 2.5f;
    public float postStateIdleDuration = 2.5f;
    public int skillsBeforeDive = 4;
    public float diveFallbackInterval = 50f;
    public int tentacleBeatEveryNSkills = 3;
    public int tentacleBeatSpawnCount = 2;
    public float tentacleRegenInterval = 8f;

    [Header("牢笼")]
    public int cageTentacleCount = 8;

    [Tooltip("牢笼内高空喷墨间隔（秒），越小越密")]
    public float cageInkInterval = 0.48f;

    public float cageInkDuration = 10f;

    [Header("狂暴横扫")]
    public float enrageSweepInterval = 3.5f;

    public int enrageExitTentacleCount = 5;

    public float enrageTentacleSpawnDelay = 0.6f;

    [Header("交叉火力 X 形")]
    [Tooltip("交叉火力预警时长（秒）")]
    public float crossfireWarnDuration = 1.35f;

    [Tooltip("单束墨线最大长度")]
    public float crossfireBeamRange = 9f;

    [Tooltip("交叉火力预警/墨束宽度")]
    public float crossfireBeamWidth = 0.45f;

    [Tooltip("每侧连续喷射段数")]
    public int crossfireBeamSegments = 20;

    [Tooltip("墨汁沿光束飞行速度")]
    public float crossfireTravelSpeed = 5f;

    [Tooltip("相邻两段墨汁生成间隔（秒）")]
    public float crossfireSpawnInterval = 0.16f;

    [Tooltip("相邻两段墨汁飞行时间重叠比例（越小越密）")]
    public float crossfireSegmentOverlap = 0.75f;

    [Header("雨刷扇扫")]
    [Tooltip("雨刷扇扫预警时长（秒）")]
    public float wiperWarnDuration = 1.05f;

    [Tooltip("雨刷完整扫过时长（秒）")]
    public float wiperSweepDuration = 4f;

    [Tooltip("单侧扫射弧宽（度）")]
    public float wiperArcSpan = 70f;

    [Tooltip("扫射过程中每次喷墨间隔（秒）")]
    public float wiperSprayInterval = 0.14f;

    [Header("追踪毒囊")]
    [Tooltip("追踪毒囊发射前预警（秒）")]
    public float homingWarnDuration = 1.15f;

    [Tooltip("追踪飞行速度（应低于主角移速）")]
    public float homingOrbSpeed = 0.95f;

    [Tooltip("追踪转向速率（度/秒）")]
    public float homingTurnRate = 72f;

    [Tooltip("毒囊存活时间（秒）")]
    public float homingOrbLifetime = 11f;

    [Tooltip("发射后先向两侧散开的速度")]
    public float homingDivergeSpeed = 1.4f;

    [Tooltip("向两侧散开持续时间（秒）")]
    public float homingDivergeDuration = 0.85f;

    [Tooltip("拖尾残影生成间隔（秒）")]
    public float homingGhostInterval = 0.025f;

    [Tooltip("拖尾残影淡出时长（秒）")]
    public float homingGhostFade = 0.32f;

    [Tooltip("拖尾相对本体向后的偏移距离")]
    public float homingGhostTrailOffset = 0.18f;

    [Tooltip("追踪毒囊本体颜色")]
    public Color homingOrbColor = new Color(0.45f, 0.98f, 0.78f, 1f);

    [Tooltip("追踪毒囊拖尾颜色")]
    public Color homingGhostColor = new Color(0.35f, 0.88f, 0.68f, 0.38f);

    [Header("毒液通用")]
    [Tooltip("高空落墨波数")]
    public int fallingWaveCount = 6;

    [Tooltip("高空落墨每波落点数量")]
    public int fallingPerWave = 5;

    [Tooltip("高空落墨波与波之间的间隔（秒）")]
    public float fallingWaveDelay = 0.55f;

    [Tooltip("高空落墨飞行速度（越小越慢、弧线越明显）")]
    public float fallingTravelSpeed = 4.5f;

    [Tooltip("单发落墨最短飞行时间（秒）")]
    public float fallingTravelTimeMin = 1.15f;

    [Tooltip("单发落墨最长飞行时间（秒）")]
    public float fallingTravelTimeMax = 2.65f;

    [Tooltip("抛射弧顶最小高度")]
    public float fallingJumpPowerMin = 3.8f;

    [Tooltip("抛射弧顶最大高度")]
    public float fallingJumpPowerMax = 6.8f;

    public float inkSpitRange = 9f;

    public float inkTravelSpeed = 10f;

    [Header("护法触手生成（主角周围随机分散）")]
    public float tentacleSpawnMinRadius = 1.4f;
    public float tentacleSpawnMaxRadius = 3.2f;
    public float tentacleMinSeparation = 1.3f;

    /// <summary>
    /// Index into LevelConfigs, set once in Awake and never changed, so every getter reads the same
    /// row for the object's lifetime.
    /// </summary>
    private int bossLevel;
    
    private void Awake()
    {
        // This runs in Awake rather than Start so that other components' Start methods can already
        // call the getters.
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
    /// Linear scan of the selected level's skill list. The first entry whose tag equals the
    /// argument gives its duration, for example {tag A, duration 3} yields 3 for A.
    /// </summary>
    public float SkillDutation(Boss1001Skill tag)
    {
        foreach (var skill in LevelConfigs[bossLevel].skillLevels)
        {
            if (skill.tag == tag)
                return skill.duration;
        }
        // -1 is the not-found result, so callers must check for a negative value before using it
        // as a time.
        return -1f;
    }

    /// <summary>
    /// Same first-match scan as SkillDutation, but it returns the damage field.
    /// </summary>
    public float SkillDamage(Boss1001Skill tag)
    {
        foreach (var skill in LevelConfigs[bossLevel].skillLevels)
        {
            if (skill.tag == tag)
                return skill.damage;
        }
        // A missing tag gives -1, which would be a negative damage value if a caller used it
        // unchecked.
        return -1f;
    }
}
