/*
 * Casts the level's value to int as the free entry lock count.
 */
using UnityEngine;

public class Effect310 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.freeLockEntryCount = (int)effectLevel.value;
    }
}
