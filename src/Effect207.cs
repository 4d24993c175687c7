/*
 * Sets the poison-spell exclusion flag from whether saved talent 207 is enabled; the effect level
 * and extra value are ignored.
 */
using UnityEngine;

public class Effect207 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        TalentSaveItem talent = TalentManager.LoadTalentSaveDataById(207);
        if (talent.isEnabled)
        {
            stats.excludePoisonSpells = true;
        }
        else
        {
            stats.excludePoisonSpells = false;
        }
    }
}
