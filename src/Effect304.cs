/*
 * Overwrites the material return probability with the level's value.
 */
using UnityEngine;

public class Effect304 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.materialReturnProb = effectLevel.value;
    }
}
