using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A weapon skill. QualityBonus holds one value per weapon quality, white first; when it is
/// longer than the number of qualities, the second block holds the Ex bonus (WeaponFactory).
/// Desc is a format string whose {0} and {1} take the two bonuses.
/// </summary>
[Serializable]
public class SkillData
{
    [SerializeField] private int id;
    [Header("技能名称")]
    [SerializeField] private LocalizedText name;
    [Header("技能描述")]
    [SerializeField] private LocalizedText desc;
    [Header("各品质加成（白、绿、蓝、紫、橙、红，之后为额外加成）")]
    [SerializeField] private List<float> qualityBonus;
    [Header("加成是否为整数")]
    public bool isInteger;
    [Header("掉落提升的材料种类")]
    [SerializeField] private MaterialType dropMaterailType;
    [Header("掉落概率提升")]
    [SerializeField] private float dropRateIncrease;
    [Header("技能图片")]
    [SerializeField] private Sprite icon;

    public int Id => id;
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public List<float> QualityBonus => qualityBonus;
    public MaterialType DropMaterailType => dropMaterailType;
    public float DropRateIncrease => dropRateIncrease;
    public Sprite Icon => icon;
}
