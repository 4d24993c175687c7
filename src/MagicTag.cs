using System;
using UnityEngine;

[Flags]
public enum MagicTag
{
    /// <summary>
    /// Each tag is one bit, so Physical and Magic can both be set.
    /// </summary>
    None     = 0,
    Area     = 1 << 0,   // 范围
    Plague   = 1 << 1,   // 瘟疫
    Pierce   = 1 << 2,   // 穿透
    Burn     = 1 << 3,   // 燃烧
    Freeze   = 1 << 4,   // 冰冻
    Conduct  = 1 << 5,   // 导电
    Physical = 1 << 6, // 物理伤害
    Magic    = 1 << 7  // 魔法伤害
}
