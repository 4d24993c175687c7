/*
 * Overwrites the added overlimit probability with the level's value.
 */
using UnityEngine;

public class Effect302 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.overlimitProbAdd = effectLevel.value;
    }
}
