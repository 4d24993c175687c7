/*
 * Unlocks overlimit forging by setting its flag; level and exValue are unused.
 */
using UnityEngine;

public class Effect300 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.isOverlimitUnlocked = true;
    }
}
