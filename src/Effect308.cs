/*
 * Overwrites the min-range upgrade cost reduction with the level's value.
 */
using UnityEngine;

public class Effect308 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.minRangeUpgradeCostReduction = effectLevel.value;
    }
}
