/*
 * Casts the level's value to int for the second storage expansion.
 */
using UnityEngine;

public class Effect406 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.storageExpansion2 = (int)effectLevel.value;
    }
}
