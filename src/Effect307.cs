/*
 * Overwrites the soul ingot cost reduction with the level's value.
 */
using UnityEngine;

public class Effect307 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.soulIngotCostReduction = effectLevel.value;
    }
}
