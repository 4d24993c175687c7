/*
 * Overwrites the item sell price rate with the level's value.
 */
using UnityEngine;

public class Effect503 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.itemSellPriceRate = effectLevel.value;
    }
}
