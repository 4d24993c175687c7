/*
 * Casts the level's value to int for the second mine cart expansion.
 */
using UnityEngine;

public class Effect404 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.mineCartExpansion2 = (int)effectLevel.value;
    }
}
