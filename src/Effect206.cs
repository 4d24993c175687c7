/*
 * Sets the lightning-spell exclusion flag from whether saved talent 206 is enabled; the effect
 * level and extra value are ignored.
 */
using UnityEngine;

public class Effect206 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        TalentSaveItem talent = TalentManager.LoadTalentSaveDataById(206);
        if (talent.isEnabled)
        {
            stats.excludeLightningSpells = true;
        }
        else
        {
            stats.excludeLightningSpells = false;
        }
    }
}
