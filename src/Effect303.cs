/*
 * Overwrites the minimum forge attribute threshold with the level's value.
 */
using UnityEngine;

public class Effect303 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.forgeAttributeMinThreshold = effectLevel.value;
    }
}
