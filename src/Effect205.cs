/*
 * Sets the ice-spell exclusion flag from whether saved talent 205 is enabled; the effect level and
 * extra value are ignored.
 */
using UnityEngine;

public class Effect205 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        TalentSaveItem talent = TalentManager.LoadTalentSaveDataById(205);
        if (talent.isEnabled)
        {
            stats.excludeIceSpells = true;
        }
        else
        {
            stats.excludeIceSpells = false;
        }
    }
}
