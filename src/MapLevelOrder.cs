/*
 * Holds a serialized pacing record for one level and difficulty: difficulty step intervals, stat
 * and spawn growth, on-screen caps and their growth intervals, wave multipliers and timings, and
 * random events. Its fields mirror the pacing part of MapLevelData with the same defaults, but it
 * has no enemy id lists, multipliers, gift or loop flags, boss level or opened levels. All values
 * are set in the Inspector and read through properties, with no logic here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MapLevelOrder
{
    /// <summary>
    /// Tile has no getter, so it stays only in the serialized data.
    /// </summary>
    [SerializeField] private string Tile;

    [SerializeField, Header("关卡重1开始")] private int level;

    [SerializeField, Header("关卡难度重0开始")]
    private int difficultyLevel;

    [SerializeField, Header("是否有Boss")]
    private bool hasBoss;

    [SerializeField, Header("通关时间(秒)")]
    private int completionTime;

    /// <summary>
    /// Both interval defaults are 120 seconds, so the difficulty steps at the same pace before and
    /// after completionTime unless one is changed in the Inspector.
    /// </summary>
    [SerializeField, Header("每隔多少秒，难度 +1")]
    private int difficultyLevelIntervalSeconds = 120;

    [SerializeField, Header("超时后,每隔多少秒，难度 +1")]
    private int difficultyLevelIntervalSecondsEx = 120;

    [SerializeField, Header("怪物属性成长倍率(难度*系数)")]
    private float statGrowth = 0.4f;

    [SerializeField, Header("基础每秒出怪数量")]
    private int baseSpawn = 2;

    [SerializeField, Header("出怪成长系数(难度*系数)")]
    private float spawnGrowth = 0.8f;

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

    /// <summary>
    /// By default elite caps grow most slowly, every 6 difficulty steps, against every 4 for tank
    /// and ranged enemies.
    /// </summary>
    [SerializeField, Header("每隔多少个难度，精英怪最大数量 +1")]
    private int eliteCapIncreaseInterval = 6;

    [SerializeField, Header("每隔多少个难度，坦克怪最大数量 +1")]
    private int tankCapIncreaseInterval = 4;

    [SerializeField, Header("每隔多少个难度，远程怪最大数量 +1")]
    private int rangeCapIncreaseInterval = 4;

    [SerializeField, Header("波峰系数0.7-1.3")]
    private float waveMultiplierPeak = 1.15f;

    [SerializeField, Header("波谷系数0.7-1.3")]
    private float waveMultiplierTrough = 0.85f;

    [SerializeField, Header("开局预热时间（会缓慢出怪）")]
    private float warmupDuration = 30f;

    [SerializeField, Header("波段时长")]
    private float waveDuration = 40f;

    /// <summary>
    /// Has no initializer, so a record constructed in code has a null list here.
    /// </summary>
    [SerializeField, Header("可随机出现的事件")]
    private List<LevelEvent> levelRandEvents;

    [SerializeField, Header("随机事件发生间隔")]
    private int randEventInterval;

    public int Level => level;
    public int DifficultyLevel => difficultyLevel;

    public bool HasBoss => hasBoss;

    public int CompletionTime => completionTime;

    public int DifficultyLevelIntervalSeconds => difficultyLevelIntervalSeconds;
    public int DifficultyLevelIntervalSecondsEx => difficultyLevelIntervalSecondsEx;

    public float StatGrowth => statGrowth;

    public int BaseSpawn => baseSpawn;

    public float SpawnGrowth => spawnGrowth;

    public int BaseCap => baseCap;

    public int CapGrowth => capGrowth;

    public int EliteMaxAlive => eliteMaxAlive;

    public int TankMaxAlive => tankMaxAlive;

    public int RangeMaxAlive => rangeMaxAlive;

    public int EliteCapIncreaseInterval => eliteCapIncreaseInterval;

    public int TankCapIncreaseInterval => tankCapIncreaseInterval;
    public int RangeCapIncreaseInterval => rangeCapIncreaseInterval;

    public float WaveMultiplierPeak => waveMultiplierPeak;

    public float WaveMultiplierTrough => waveMultiplierTrough;

    public float WarmupDuration => warmupDuration;

    public float WaveDuration => waveDuration;

    public List<LevelEvent> LevelRandEvents => levelRandEvents;

    public int RandEventInterval => randEventInterval;
}
