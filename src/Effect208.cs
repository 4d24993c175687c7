/*
 * Adds the exValue spell id to the excluded spell ids while saved talent 208 is enabled, and
 * removes that id when it is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class Effect208 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        TalentSaveItem talent = TalentManager.LoadTalentSaveDataById(208);
        if (talent.isEnabled)
        {
            stats.excludeSpellIds.Add(exValue);
        }
        else
        {
            stats.excludeSpellIds.Remove(exValue);
        }
    }
}
