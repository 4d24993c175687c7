using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One quality tier's values of an upgrade choice; ParamList holds one per quality, white first.
/// </summary>
[Serializable]
public class UpgradeChoiceParam
{
    [Header("扩展值1")]
    [SerializeField] private float extraValue1;
    [Header("扩展值2")]
    [SerializeField] private float extraValue2;

    public float ExtraValue1 => extraValue1;
    public float ExtraValue2 => extraValue2;
}

/// <summary>
/// An entry of the level-up three-choice pool. Spells derive from it as MagicData; Desc is a
/// format string whose {0} and {1} take the picked quality's two values.
/// </summary>
[Serializable]
public class UpgradeChoiceData
{
    [SerializeField] private int id;
    [Header("名称")]
    [SerializeField] private LocalizedText name;
    [Header("描述")]
    [SerializeField] private LocalizedText desc;
    [Header("详细描述")]
    [SerializeField] private LocalizedText detail;
    [Header("图片")]
    [SerializeField] private Sprite icon;
    [Header("升级目标类型")]
    [SerializeField] private UpgradeTargetType targetType;
    [Header("升级目标ID")]
    [SerializeField] private int targetId;
    /// <summary>
    /// 0 means the choice can be taken any number of times.
    /// </summary>
    [Header("最大次数（0无限）")]
    [SerializeField] private int maxCount;
    [Header("初始品质")]
    [SerializeField] private QualityType initQualityType = QualityType.White;
    [Header("加成词条类型")]
    [SerializeField] private WeaponAffixesType affixesType;
    [Header("扩展值1")]
    [SerializeField] private float extraValue1;
    [Header("各品质数值（白、绿、蓝、紫、橙）")]
    [SerializeField] private List<UpgradeChoiceParam> paramList = new List<UpgradeChoiceParam>();

    public int Id => id;
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public string Detail => detail.GetText();
    public Sprite Icon => icon;
    /// <summary>
    /// Spells are the MagicData entries; code that sees IsMagic casts the entry to MagicData.
    /// </summary>
    public bool IsMagic => this is MagicData;
    public UpgradeTargetType TargetType => targetType;
    public int TargetId => targetId;
    public int MaxCount => maxCount;
    public QualityType InitQualityType => initQualityType;
    public WeaponAffixesType AffixesType => affixesType;
    public float ExtraValue1 => extraValue1;
    public List<UpgradeChoiceParam> ParamList => paramList;
}
