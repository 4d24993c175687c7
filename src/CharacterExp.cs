/*
 * Computes the experience curve. GetExpToNextLevel gives the cost of one level step from a
 * piecewise formula, and GetExpToLevel adds those steps up; level 3 needs 5 + 7 = 12.
 */
using UnityEngine;

/// <summary>
/// 角色经验
/// </summary>
public class CharacterExp
{
    public static int GetExpToLevel(int level)
    {
        if (level <= 1) return 0;
        int totalExp = 0;
        for (int i = 2; i <= level; i++)
        {
            totalExp += GetExpToNextLevel(i - 1); // 升级从前一级到当前级所需经验
        }
        return totalExp;
    }

    public static int GetExpToNextLevel(int level)
    {
        if (level <= 0) return 0;

        // Level 2 costs 2 × 2 + 3 = 7, and level 16 costs ceil(63 × 1.25) = 79.
        if (level == 1)
            return 5;            // 1→2 +5
        else if (level >= 2 && level <= 5)
            return 2 * level + 3;   // 2~5 级，经验增加较小
        else if (level >= 6 && level <= 15)
            return 5 * level - 12;  // 6~15 级，经验增加较大
        else
            return Mathf.CeilToInt(63 * Mathf.Pow(1.25f, level - 15));   // 15 级以上，经验增加急剧, 换算值
    }
}
