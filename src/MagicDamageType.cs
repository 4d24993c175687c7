using System;

/// <summary>
/// 道具法术伤害类型枚举
/// </summary>
[Serializable]
public enum MagicDamageType
{
    /// <summary>
    /// The order differs from BuffType: here Ice is 1, there Poison is 0.
    /// </summary>
    Physical,   // 0 物理基础伤害
    Ice,        // 1 冰冻伤害
    Fire,       // 2 燃烧伤害
    Poison,     // 3 瘟疫伤害
    Electric    // 4 导电伤害
}
