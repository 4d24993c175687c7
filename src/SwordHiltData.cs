/*
 * A sword hilt as a bag item, carrying base stats, quality, smelting count, a shape id and its own
 * affix list. Its generated id has the form SwordHilt_ followed by the Guid's 32 hex digits. Both
 * overrides read the hilt's stat by the name of the requested affix type; GetStatsBonus also adds
 * matching affixes, and GetStatsAdd does not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SwordHiltData : BagItemBase
{
    //武器名
    public string Name { get; set; }
    //剑格
    public string Id { get; set; } = $"SwordHilt_{Guid.NewGuid():N}";
    public QualityType Quality { get; set; }
    //铁炉冶炼次数
    public int SmeltTimes { get; set; }

    //攻击力
    public float Attack { get; set; }
    //防御力
    public float Defense { get; set; }
    //暴击率
    public float CritChance { get; set; }
    //暴击伤害
    public float CritDamage { get; set; }
    //多重攻击
    public float MultiAttack { get; set; }
    //攻击间隔
    public float AttackInterval { get; set; }

    //武器词条
    public List<WeaponAffixes> Affixes = new List<WeaponAffixes>();

    //武器外形ID
    public int ShapeId { get; set; }
    //武器图标
    public Sprite Icon()
    {
        return Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(ShapeId).Icon;
    }

    public override float GetStatsBonus(WeaponAffixesType type, AffixesBonusType computeType)
    {
        float bonus = 0;
        // When the requested type's ComputeType differs, the method returns 0 before looking at
        // any affix, even affixes that would otherwise match.
        if (Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type).ComputeType != computeType)
        {
            return bonus;
        }
        var value = AppData.GetValueByName(this, type.ToString());
        if (value != null)
        {
            // Example: asking for Attack with Attack = 10 and one qualifying affix of 2 gives 12.
            bonus = Convert.ToSingle(value);
        }

        var relatedTypes = AppData.GetAffixesRelatedTypes(type);

        for (int i = 0; i < Affixes.Count; i++)
        {
            WeaponAffixes weaponAffixes = Affixes[i];
            if (Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(weaponAffixes.Type).ComputeType == computeType &&
                relatedTypes.Contains(weaponAffixes.Type))
            {
                bonus += weaponAffixes.Bonus;
            }
        }
        return bonus;
    }

    public override float GetStatsAdd(float baseValue, WeaponAffixesType type)
    {
        var value = AppData.GetValueByName(this, type.ToString());
        if (value != null)
        {
            float bonus = Convert.ToSingle(value);
            // Only the hilt's own stat is folded in here; its Affixes list plays no part.
            baseValue = AppData.GetAffixesBonusValue(baseValue, bonus, type);
        }
        
        return baseValue;
    }
}
