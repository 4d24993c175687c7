/*
 * Casts the level's value to int as the free shop refresh count.
 */
using UnityEngine;

public class Effect500 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.freeRefreshCount = (int)effectLevel.value;
    }
}
