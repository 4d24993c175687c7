/*
 * Allows selling super weapons by setting its flag; level and exValue are unused.
 */
using UnityEngine;

public class Effect505 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.canSellSuperWeapon = true;
    }
}
