/*
 * Overwrites the bonus chance for other subclasses with the level's value.
 */
using UnityEngine;

public class Effect210 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.otherSubclassChanceBonus = effectLevel.value;
    }
}
