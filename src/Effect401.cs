/*
 * Casts the level's value to int for the first mine cart expansion.
 */
using UnityEngine;

public class Effect401 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.mineCartExpansion1 = (int)effectLevel.value;
    }
}
