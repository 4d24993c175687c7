/*
 * Overwrites the fixed-entry recast cost reduction with the level's value.
 */
using UnityEngine;

public class Effect311 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.fixedEntryRecastCostReduction = effectLevel.value;
    }
}
