/*
 * Casts the level's value to int as the maximum smelt count.
 */
using UnityEngine;

public class Effect305 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.maxSmeltCount = (int)effectLevel.value;
    }
}
