using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A forge material. Its bonuses go into a weapon forged from it (WeaponData.GetMetailAdd).
/// SkillIds and WeaponShapeIds are the skills and shapes a weapon can take when this material is
/// drawn as its base; materials of one type and grade sit at consecutive ids, one per quality.
/// </summary>
[Serializable]
public class MaterialData : BagItemBase
{
    [SerializeField] private int id;
    [Header("材料名称")]
    [SerializeField] private LocalizedText name;
    [Header("材料描述")]
    [SerializeField] private LocalizedText desc;
    [Header("材料等级")]
    [SerializeField] private int grade;
    [Header("材料品质")]
    [SerializeField] private QualityType quality;
    [Header("材料种类")]
    [SerializeField] private MaterialType type;
    [Header("材料加成")]
    [SerializeField] private List<MaterialBonus> bonusList;
    [Header("武器技能")]
    [SerializeField] private List<int> skillIds;
    [Header("武器外形")]
    [SerializeField] private List<int> weaponShapeIds;
    [Header("材料背包中外形图片")]
    [SerializeField] private Sprite icon;

    public int Id => id;
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public int Grade => grade;
    public QualityType Quality => quality;
    public MaterialType Type => type;
    public List<MaterialBonus> BonusList => bonusList;
    public List<int> SkillIds => skillIds;
    public List<int> WeaponShapeIds => weaponShapeIds;
    public Sprite Icon => icon;

    /// <summary>
    /// A material's bonuses go into the weapon forged from it, so only the special pass reads
    /// them (WeaponData.GetMetailAdd and the forge preview): the Bonus of every entry of exactly
    /// this type is summed. On the hero's flat and percent passes a material lying in the bag adds
    /// nothing.
    /// </summary>
    public override float GetStatsBonus(WeaponAffixesType type, AffixesBonusType computeType)
    {
        float bonus = 0;
        if (computeType != AffixesBonusType.special)
        {
            return bonus;
        }
        for (int i = 0; i < BonusList.Count; i++)
        {
            MaterialBonus materialBonus = BonusList[i];
            if (materialBonus.Type == type)
            {
                bonus += materialBonus.Bonus;
            }
        }

        return bonus;
    }
}
