/*
 * Plain data carriers for drops: a drop type paired with a count, and a modifier holding flat and
 * multiplicative adjustments to a type's chance and count.
 */
using DG.Tweening;
using UnityEngine;

public struct DropResult
{
    public DropType dropType;
    public int count;

    public DropResult(DropType type, int count)
    {
        dropType = type;
        this.count = count;
    }
}

// 定义修饰器类
public class DropModifier
{
    public DropType dropType;
    public int flatCountBonus;
    public float chanceMultiplier = 1f;
    public float countMultiplier = 1f;

    // 辅助属性（快速判断修饰器类型）
    public bool AffectChance => chanceMultiplier != 1f;
    /// <summary>
    /// Count counts as affected when the flat bonus is nonzero or the multiplier is not 1.
    /// </summary>
    public bool AffectCount => flatCountBonus != 0 || countMultiplier != 1f;
}
