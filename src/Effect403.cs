/*
 * Casts the level's value to int for the first storage expansion.
 */
using UnityEngine;

public class Effect403 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.storageExpansion1 = (int)effectLevel.value;
    }
}
