/*
 * Casts the level's value to int as the overlimit forge threshold.
 */
using UnityEngine;

public class Effect301 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.overlimitForgeThreshold = (int)effectLevel.value;
    }
}
