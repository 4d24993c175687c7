/*
 * Casts the level's value to int as the extra shop slot count.
 */
using UnityEngine;

public class Effect501 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.extraShopSlotCount = (int)effectLevel.value;
    }
}
