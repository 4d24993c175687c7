/*
 * Serializable two-way split of material use, with Forging at zero as default.
 */
using System;

[Serializable]
public enum MaterialUsageType
{
    Forging,    // 通用锻造
    Crafting    // 通用制作
}
