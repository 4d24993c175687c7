/*
 * Overwrites the material buy-one-get-one probability with the level's value.
 */
using UnityEngine;

public class Effect509 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.materialBuyOneGetOneProb = effectLevel.value;
    }
}
