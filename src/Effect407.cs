/*
 * Casts the level's value to int for the preparation area expansion.
 */
using UnityEngine;

public class Effect407 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.preparationAreaExpansion = (int)effectLevel.value;
    }
}
