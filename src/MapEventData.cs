/*
 * Holds one map event's Inspector-set settings as read-only properties: its event type, zero-based
 * difficulty, per-enemy round limits, completion time, periodic stat and spawn increase values,
 * and scheduled level events. It has no logic of its own, so any scaling of these numbers happens
 * in the code that reads them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MapEventData
{
    /// <summary>
    /// Title has no getter, so it stays only in the serialized data.
    /// </summary>
    [SerializeField]private string Title;
    [SerializeField,Header("事件类型")]private MapEventType eventId;
    [SerializeField,Header("关卡难度重0开始")]private int difficultyLevel;

    [SerializeField,Header("关卡轮次数据")]private List<LevelRound> levelRounds;


    [SerializeField,Header("通关时间(秒)")]private int completionTime;

    [SerializeField,Header("怪物属性加强时间间隔(秒)")]private float statsIncreaseInterval;
    [SerializeField,Header("怪物属性加强比率")]private float statsIncreaseRate;

    [SerializeField,Header("刷怪时间间隔(秒)")]private int spawnInterval;
    [SerializeField,Header("刷怪增量每时间间隔(秒) 每2秒多1个")]private int spawnNumInterval;

    [SerializeField,Header("关卡事件")]private List<LevelEvent> levelEvents;

    public MapEventType EventId => eventId;
    public int DifficultyLevel => difficultyLevel;

    /// <summary>
    /// Returns the stored list itself, so a caller that edits it changes the shared event data.
    /// </summary>
    public List<LevelRound> LevelRounds => levelRounds;


    public int CompletionTime => completionTime;
    public float StatsIncreaseInterval => statsIncreaseInterval;
    public float StatsIncreaseRate => statsIncreaseRate;
    public int SpawnInterval => spawnInterval;
    public int SpawnNumInterval => spawnNumInterval;

    public List<LevelEvent> LevelEvents => levelEvents;
}
