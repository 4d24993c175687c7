/*
 * Defines a map level's serialized configuration: the level record, its timed and random spawn
 * events, per-round enemy limits, per-enemy stat multipliers and the levels it opens. Each class
 * exposes Inspector-set fields through read-only properties. The only computed value is
 * LevelEvent.SpawnCount, which scales the authored count by the run-wide EnemyCountBonus held in
 * MapLevelStageConfig. List properties return the stored lists themselves, so edits made through
 * them change the shared data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs an enemy id with attack and health bonuses as plain public fields that any caller can read
/// or write.
/// </summary>
[Serializable]
public class levelMul
{
    public int enemyId;
    public float attackBonus;
    public float hpBonus;
}

/// <summary>
/// A spawn event scheduled by time within a level; MapLevelData also keeps a pool of these for
/// random events.
/// </summary>
[Serializable]
public class LevelEvent
{
    [SerializeField, Header("事件类型")] private LevelEventType type;

    [SerializeField, Header("事件提示")] private LocalizedText eventTip;

    [SerializeField, Header("发生事件时间(秒)")]private float eventTime;

    [SerializeField, Header("是否要提示")]private bool isNeedTip;

    [SerializeField, Header("怪物ID(随机其中一个出现)")]
    private List<int> enemyIds;

    [SerializeField, Header("出怪数量")]
    private int spawnCount;

    [SerializeField, Header("持续时间")]
    private float duration;

    [SerializeField, Header("出怪间隔")]
    private float spawnInterval;

    // 精英怪
    [SerializeField, Header("精英怪")]
    private bool isElite;

    [SerializeField, Header("属性加成(如精英怪)")]
    private float statsBonus;

    public LevelEventType Type => type;
    /// <summary>
    /// Calls GetText on every read instead of storing a string.
    /// </summary>
    public string EventTip => eventTip.GetText();
    public float EventTime => eventTime;

    public bool IsNeedTip => isNeedTip;

    public List<int> EnemyIds => enemyIds;

    /// <summary>
    /// Multiplies by 1 plus the stage's EnemyCountBonus and truncates toward zero, so 10 with a
    /// bonus of 0.25 gives (int)12.5 = 12, and 10 with no bonus stays 10. The bonus is read on each
    /// access, so the result changes as soon as MapLevelStageConfig is set or reset.
    /// </summary>
    public int SpawnCount => (int)(spawnCount * (1 + MapLevelStageConfig.EnemyCountBonus));

    public float Duration => duration;

    public float SpawnInterval => spawnInterval;

    public bool IsElite => isElite;

    public float StatsBonus => statsBonus;
}

/// <summary>
/// Identifies a level by its one-based level number and zero-based difficulty; MapLevelData lists
/// these in mapOpenLevels.
/// </summary>
[Serializable]
public class MapOpenLevel
{
    [SerializeField, Header("关卡重1开始")]
    private int level;

    [SerializeField, Header("关卡难度重0开始")]
    private int difficultyLevel;

    public int Level => level;
    public int DifficultyLevel => difficultyLevel;
}

/// <summary>
/// Per-enemy round limits: a starting count, a cap and how long the cap holds. MapEventData keeps a
/// list of these.
/// </summary>
[Serializable]
public class LevelRound
{
    [SerializeField, Header("怪物ID")]
    private int enemyId;

    [SerializeField, Header("怪物首次出现数量")]
    private int initialCount;

    [SerializeField, Header("怪物数量上限")]
    private int maxEnemyCount;

    [SerializeField, Header("达到怪物数量上限，持续时间(秒)")]
    private int maxEnemyDuration;

    public int EnemyId => enemyId;
    public int InitialCount => initialCount;
    public int MaxEnemyCount => maxEnemyCount;
    public int MaxEnemyDuration => maxEnemyDuration;
}

/// <summary>
/// One level at one difficulty. MapLevelDatabase keys records by that pair, so a later record with
/// the same pair replaces an earlier one in its lookup.
/// </summary>
[Serializable]
public class MapLevelData
{
    /// <summary>
    /// Title has no getter, so it stays only in the serialized data.
    /// </summary>
    [SerializeField] private string Title;

    [SerializeField, Header("关卡重1开始")] private int level;

    [SerializeField, Header("关卡难度重0开始")]
    private int difficultyLevel;

    [SerializeField, Header("是否奖励关卡")]
    private bool isGiftLevel;

    [SerializeField, Header("地图是否需要循环滚动")]
    private bool mapNeedLoop;


    [SerializeField, Header("是否有Boss")]
    private bool hasBoss;

    [SerializeField, Header("Boss等级")]
    private int bossLevel;


    [SerializeField, Header("普通怪 Id 列表")]
    private List<int> commonEnemyIds = new List<int>() { 0 };

    [SerializeField, Header("精英怪 Id 列表")]
    private List<int> eliteEnemyIds = new List<int>() { 3, 4, 5 };

    [SerializeField, Header("坦克怪 Id 列表")]
    private List<int> tankEnemyIds = new List<int>() { 1 };

    [SerializeField, Header("远程怪 Id 列表")]
    private List<int> rangeEnemyIds = new List<int>() { 2 };
    
    [SerializeField, Header("怪物关卡系数")] private List<levelMul> levelMultipliers = new List<levelMul>();

    [SerializeField, Header("通关时间(秒)")]
    private int completionTime;

    [SerializeField, Header("每隔多少秒，难度 +1")]
    private int difficultyLevelIntervalSeconds = 120;

    [SerializeField, Header("超时后,每隔多少秒，难度 +1")]
    private int difficultyLevelIntervalSecondsEx = 120;

    // ===== 怪物强度：随难度即时成长 =====
    [SerializeField, Header("怪物属性成长倍率(难度*系数)")]
    private float statGrowth = 0.4f;

    // ===== 出怪速度：随难度即时提升 =====
    [SerializeField, Header("基础每秒出怪数量")]
    private int baseSpawn = 2;

    [SerializeField, Header("出怪成长系数(难度*系数)")]
    private float spawnGrowth = 0.8f;

    // ===== 怪物上限（带随机波动）=====
    [SerializeField, Header("场景中基础最大怪物数量")]
    private int baseCap = 40;

    [SerializeField, Header("每个难度提升增加的最大怪物数")]
    private int capGrowth = 20;

    [SerializeField, Header("精英怪同屏最大数量（初始）")]
    private int eliteMaxAlive = 1;

    [SerializeField, Header("坦克怪同屏最大数量（初始）")]
    private int tankMaxAlive = 1;

    [SerializeField, Header("远程怪同屏最大数量（初始）")]
    private int rangeMaxAlive = 5;

    [SerializeField, Header("每隔多少个难度，精英怪最大数量 +1")]
    private int eliteCapIncreaseInterval = 6;

    [SerializeField, Header("每隔多少个难度，坦克怪最大数量 +1")]
    private int tankCapIncreaseInterval = 4;

    [SerializeField, Header("每隔多少个难度，远程怪最大数量 +1")]
    private int rangeCapIncreaseInterval = 4;

    // ===== 战局波段系统 =====
    [SerializeField, Header("波峰系数0.7-1.3")]
    private float waveMultiplierPeak = 1.15f;

    [SerializeField, Header("波谷系数0.7-1.3")]
    private float waveMultiplierTrough = 0.85f;

    [SerializeField, Header("开局预热时间（会缓慢出怪）")]
    private float warmupDuration = 30f;

    [SerializeField, Header("波段时长")]
    private float waveDuration = 40f;

    // mapLevelRandEvents
    [SerializeField, Header("可随机出现的事件")]
    private List<LevelEvent> levelRandEvents;


    /// <summary>
    /// Whole seconds stored as an int, unlike the float timings of the wave settings.
    /// </summary>
    [SerializeField, Header("随机事件发生间隔")]
    private int randEventInterval;

    // mapOpen
    [SerializeField, Header("通关后开启的关卡")]
    private List<MapOpenLevel> mapOpenLevels = new List<MapOpenLevel>();

    public int Level => level;
    public int DifficultyLevel => difficultyLevel;
    public bool IsGiftLevel => isGiftLevel;
    public bool MapNeedLoop => mapNeedLoop;

    public bool HasBoss => hasBoss;

    public int BossLevel => bossLevel;

    public List<int> CommonEnemyIds => commonEnemyIds;

    public List<int> EliteEnemyIds => eliteEnemyIds;

    public List<int> TankEnemyIds => tankEnemyIds;

    public List<int> RangeEnemyIds => rangeEnemyIds;

    public List<levelMul> LevelMultipliers => levelMultipliers;
    public int CompletionTime => completionTime;


    public int DifficultyLevelIntervalSeconds => difficultyLevelIntervalSeconds;
    public int DifficultyLevelIntervalSecondsEx => difficultyLevelIntervalSecondsEx;


    // ===== 怪物强度：随难度即时成长 =====
    public float StatGrowth => statGrowth;

    // ===== 出怪速度：随难度即时提升 =====
    public int BaseSpawn => baseSpawn;

    public float SpawnGrowth => spawnGrowth;

    // ===== 怪物上限（带随机波动）=====
    public int BaseCap => baseCap;

    public int CapGrowth => capGrowth;

    public int EliteMaxAlive => eliteMaxAlive;

    public int TankMaxAlive => tankMaxAlive;

    public int RangeMaxAlive => rangeMaxAlive;

    public int EliteCapIncreaseInterval => eliteCapIncreaseInterval;

    public int TankCapIncreaseInterval => tankCapIncreaseInterval;
    public int RangeCapIncreaseInterval => rangeCapIncreaseInterval;


    // ===== 战局波段系统 =====
    public float WaveMultiplierPeak => waveMultiplierPeak;

    public float WaveMultiplierTrough => waveMultiplierTrough;

    public float WarmupDuration => warmupDuration;

    public float WaveDuration => waveDuration;

    public List<LevelEvent> LevelRandEvents => levelRandEvents;

    public int RandEventInterval => randEventInterval;

    // mapOpen
    public List<MapOpenLevel> MapOpenLevels => mapOpenLevels;
}
