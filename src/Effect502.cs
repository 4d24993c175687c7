/*
 * Overwrites the shop price reduction with the level's value.
 */
using UnityEngine;

public class Effect502 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.shopPriceReduction = effectLevel.value;
    }
}
