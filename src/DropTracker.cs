/*
 * Keeps static per-type state for rare-drop pity and cooldown. RecordKill raises the kill count of
 * every type that has a threshold, and ShouldForceDrop reports when a count has reached that
 * threshold. ResetCounter zeroes a count and records Time.time, after which IsInCooldown reports
 * true for that type for 30 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
public static class DropTracker
{
    // 击杀计数器，key 是掉落物类型，value 是距离上次掉落的击杀数
    private static Dictionary<DropType, int> killCounters = new Dictionary<DropType, int>();

    // 定义各物品的保底阈值（击杀多少个怪后必掉）
    private static Dictionary<DropType, int> pityThresholds = new Dictionary<DropType, int>
    {
        { DropType.SowrdHit, 1600 },
        { DropType.Prop, 3000 },
        { DropType.Materail, 800 },
        { DropType.BagFragment, 5000 }
    };

    // 最小掉落间隔（秒）
    public static Dictionary<DropType, float> lastDropTime = new Dictionary<DropType, float>();
    private static float minInterval = 30f;

    // 击杀一个怪物时调用
    public static void RecordKill()
    {
        // Counters are created at 0 on first use, so after 800 calls Materail reaches its
        // threshold.
        foreach (var key in new List<DropType>(pityThresholds.Keys)) // 遍历所有可能掉落的物品类型
        {
            if (!killCounters.ContainsKey(key))
                killCounters[key] = 0;
            killCounters[key]++;
        }
    }

    // 是否因保底计数达到阈值而强制掉落
    public static bool ShouldForceDrop(DropType type)
    {
        if (pityThresholds.TryGetValue(type, out int threshold) &&
            killCounters.ContainsKey(type) &&
            killCounters[type] >= threshold)
        {
            return true;
        }
        return false;
    }

    // 掉落成功后重置计数器
    public static void ResetCounter(DropType type)
    {
        if (killCounters.ContainsKey(type))
            killCounters[type] = 0;
        // The drop time is recorded even for a type with no counter, so cooldown also applies to
        // it.
        lastDropTime[type] = Time.time;
    }

    // 是否仍在冷却期内
    public static bool IsInCooldown(DropType type)
    {
        if (lastDropTime.TryGetValue(type, out float lastTime))
        {
            return (Time.time - lastTime) < minInterval;
        }
        return false;
    }
}
