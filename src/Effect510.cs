/*
 * Overwrites the free item probability with the level's value.
 */
using UnityEngine;

public class Effect510 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.freeItemProb = effectLevel.value;
    }
}
