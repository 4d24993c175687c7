/*
 * Casts the level's value to int for the max spell count bonus.
 */
using UnityEngine;

public class Effect212 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.maxSpellCountBonus = (int)effectLevel.value;
    }
}
