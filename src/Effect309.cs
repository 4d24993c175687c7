/*
 * Overwrites the chance to keep an entry when smelting with the level's value.
 */
using UnityEngine;

public class Effect309 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.keepEntryOnSmeltProb = effectLevel.value;
    }
}
