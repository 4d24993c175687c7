/*
 * Models a forged weapon built from a sword hilt, a list of weighted materials, skills and
 * affixes. The six stat properties start from the hilt's value and add each material's
 * special-type bonus scaled by its AbsRate, so SwordHilt must be set before any of them is read.
 * GetStatsBonus adds the weapon's own named stat to the qualifying affixes of both the weapon and
 * the hilt. GetStatsAffixesAdd folds only the weapon's own affixes into a value. WeaponBluePrint
 * is a recipe line used by weapon shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//剑材料ID
[Serializable]
public class WeaponMaterialId
{
    public int Id { get; set; }
    //该材料是否已获取
    public bool IsObtained { get; set; }
    //该材料的绝对值占比
    public float AbsRate { get; set; }
}

//剑技能
[Serializable]
public class WeaponSkill
{
    public int SkillId { get; set; }
    //品质差异值加成
    public float QualityBonus { get; set; }
    public float QualityBonusEx { get; set; }
}

//武器词条
[Serializable]
public class WeaponAffixes
{
    public WeaponAffixesType Type { get; set; }
    public float Bonus { get; set; }
    public QualityType Quality { get; set; }
}

[Serializable]
public class WeaponData : BagItemBase
{
    //武器名
    public string Name { get; set; }
    //剑柄数据
    public SwordHiltData SwordHilt { get; set; }
    //剑ID
    public string Id { get; set; } = $"Weapon_{Guid.NewGuid():N}";
    public QualityType Quality { get; set; }
    //武器外形ID
    public int ShapeId { get; set; }
    //铁炉冶炼次数
    public int SmeltTimes { get; set; }
    public Sprite Icon()
    {
        return Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(ShapeId).Icon;
    }

    //剑材料
    public List<WeaponMaterialId> MaterialIds = new List<WeaponMaterialId>();
    //武器技能
    public List<WeaponSkill> Skills = new List<WeaponSkill>();
    //武器词条
    public List<WeaponAffixes> Affixes = new List<WeaponAffixes>();

    //攻击力
    public float Attack => GetMetailAdd(SwordHilt.Attack, WeaponAffixesType.Attack);
    //防御力
    public float Defense => GetMetailAdd(SwordHilt.Defense, WeaponAffixesType.Defense);
    //暴击率
    public float CritChance => GetMetailAdd(SwordHilt.CritChance, WeaponAffixesType.CritChance);
    //暴击伤害
    public float CritDamage => GetMetailAdd(SwordHilt.CritDamage, WeaponAffixesType.CritDamage);
    //多重攻击
    public float MultiAttack => GetMetailAdd(SwordHilt.MultiAttack, WeaponAffixesType.MultiAttack);
    //攻击间隔
    public float AttackInterval => GetMetailAdd(SwordHilt.AttackInterval, WeaponAffixesType.AttackInterval);

    public override float GetStatsBonus(WeaponAffixesType type, AffixesBonusType computeType)
    {
        float bonus = 0;
        // Unlike SwordHiltData, a ComputeType mismatch skips only the weapon's own named stat;
        // matching affixes from both lists are still summed.
        if(Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type).ComputeType == computeType)
        {
            var value = AppData.GetValueByName(this, type.ToString());
            if (value != null)
            {
                bonus = Convert.ToSingle(value);
            }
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
        // The hilt's affixes count toward the weapon, but the hilt's base stats are not added
        // here.
        for (int i = 0; i < SwordHilt.Affixes.Count; i++)
        {
            WeaponAffixes weaponAffixes = SwordHilt.Affixes[i];
            if (Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(weaponAffixes.Type).ComputeType == computeType &&
                relatedTypes.Contains(weaponAffixes.Type))
            {
                bonus += weaponAffixes.Bonus;
            }
        }
        return bonus;
    }

    public float GetStatsAffixesAdd(float baseValue, WeaponAffixesType type)
    {
        var relatedTypes = AppData.GetAffixesRelatedTypes(type);

        for (int i = 0; i < Affixes.Count; i++)
        {
            WeaponAffixes weaponAffixes = Affixes[i];
            if (relatedTypes.Contains(weaponAffixes.Type))
                baseValue = AppData.GetAffixesBonusValue(baseValue, weaponAffixes.Bonus, weaponAffixes.Type);
        }

        return baseValue;
    }

    public float GetMetailAdd(float baseValue, WeaponAffixesType type)
    {
        for (int i = 0; i < MaterialIds.Count; i++)
        {
            MaterialData materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(MaterialIds[i].Id);
            // Example: hilt Attack 10 with two materials whose special Attack bonuses are 4 and 2
            // and whose AbsRates are 0.5 and 0.25 gives 10 + 2 + 0.5 = 12.5.
            baseValue += materialData.GetStatsBonus(type, AffixesBonusType.special) * MaterialIds[i].AbsRate;
        }
        return baseValue;
    }
}

[Serializable]
public class WeaponBluePrint
{
    public MaterialType type;
    public int grade;
    public int count;
}
