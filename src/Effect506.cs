/*
 * Casts the level's value to int as the discounted item count.
 */
using UnityEngine;

public class Effect506 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.discountItemCount = (int)effectLevel.value;
    }
}
