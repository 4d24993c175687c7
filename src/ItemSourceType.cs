using System;

[Serializable, Flags]
public enum ItemSourceType
{
    /// <summary>
    /// Each source is its own bit so sources combine. HasFlag(None) is always true.
    /// </summary>
    None = 0,          // 无来源（隐藏）
    Drop = 1 << 0,     // 怪物/宝箱等掉落
    Collected = 1 << 1,// 城镇采集（NPC输送矿、圣碑、宝箱等）
    Crafted = 1 << 2,  // 玩家自制
    Shop = 1 << 3,     // 商店
    QuestReward = 1 << 4 // 任务奖励（预留）
}
