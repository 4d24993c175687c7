/*
 * Turns on the extra starting spell flag; level and exValue are unused.
 */
using UnityEngine;

public class Effect213 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.startWithExtraSpell = true;
    }
}
