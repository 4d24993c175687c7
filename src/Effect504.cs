/*
 * Sets the discount chance from the level's value and the discount rate from the level's own
 * exValue, not the exValue parameter.
 */
using UnityEngine;

public class Effect504 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.discountItemProb = effectLevel.value;
        stats.discountItemRate = effectLevel.exValue;
    }
}
