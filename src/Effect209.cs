/*
 * Overwrites the spell double-cast chance with the level's value.
 */
using UnityEngine;

public class Effect209 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.spellDoubleChance = effectLevel.value;
    }
}
