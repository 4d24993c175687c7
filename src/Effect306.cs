/*
 * Overwrites the smelt attribute upper limit with the level's value.
 */
using UnityEngine;

public class Effect306 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.smeltAttributeMaxLimit = effectLevel.value;
    }
}
