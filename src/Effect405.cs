/*
 * Overwrites the bag shard drop rate bonus with the level's value.
 */
using UnityEngine;

public class Effect405 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.bagShardDropRateBonus = effectLevel.value;
    }
}
