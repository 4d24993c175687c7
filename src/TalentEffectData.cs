using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A talent of the talent tree. Its id is also its effect id: TalentManager applies it through
/// the class named "Effect" + id. Level n reads talentEffectLevels[n - 1].
/// </summary>
[Serializable]
public class TalentEffectData
{
    [Header("天赋ID（效果类Effect+ID）")]
    public int id;
    [Header("名称")]
    public LocalizedText name;
    [Header("描述")]
    public LocalizedText description;
    [Header("图标")]
    public Sprite icon;
    [Header("花费货币")]
    public CurrencyType currencyType;
    [Header("数值显示类型")]
    public TalentBonusType talentBonusType;
    [Header("天赋种类")]
    public TalentKind talentKind;
    [Header("各等级效果")]
    public TalentEffectLevel[] talentEffectLevels;
    [Header("点亮后关闭的天赋")]
    public List<int> ClosedTalentIds;
}
