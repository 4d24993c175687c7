/*
 * Casts the level's value to int for the shop item lock setting.
 */
using UnityEngine;

public class Effect507 : ITalentEffect
{
    public void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel, int exValue)
    {
        stats.canLockShopItem = (int)effectLevel.value;
    }
}
