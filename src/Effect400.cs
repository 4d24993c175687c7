/*
 * Overwrites the tailor shard return chance with the level's value.
 */
using UnityEngine;

public class Effect400 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.tailorReturnShardChance = effectLevel.value;
    }
}
