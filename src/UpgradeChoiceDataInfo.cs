using System;
using UnityEngine;

/// <summary>
/// One picked (or offered) upgrade choice: the data entry and the quality it was rolled at. The
/// values come from the entry's ParamList row for that quality; an entry without a ParamList
/// (spells, fixed choices) uses its own ExtraValue1.
/// </summary>
[Serializable]
public class UpgradeChoiceDataInfo
{
    public UpgradeChoiceData upgradeChoiceData;
    public QualityType finalQuality;

    public int Id => upgradeChoiceData.Id;
    public float ExtraValue1 => GetParam()?.ExtraValue1 ?? upgradeChoiceData.ExtraValue1;
    public float ExtraValue2 => GetParam()?.ExtraValue2 ?? 0;

    /// <summary>
    /// The ParamList row of finalQuality (White is row 0); a quality past the last row reads the
    /// last row. Null when the entry has no rows.
    /// </summary>
    private UpgradeChoiceParam GetParam()
    {
        var paramList = upgradeChoiceData.ParamList;
        if (paramList.Count == 0)
        {
            return null;
        }
        int index = Mathf.Clamp((int)finalQuality - 1, 0, paramList.Count - 1);
        return paramList[index];
    }

    /// <summary>
    /// Affix and main-weapon upgrades add ExtraValue1 to the stat their AffixesType is related to,
    /// on the pass whose compute type matches the affix's; spells and other upgrades add nothing.
    /// </summary>
    public float GetStatsBonus(WeaponAffixesType type, AffixesBonusType computeType)
    {
        if (upgradeChoiceData.IsMagic)
        {
            return 0;
        }
        if (upgradeChoiceData.TargetType != UpgradeTargetType.Affix && upgradeChoiceData.TargetType != UpgradeTargetType.MainWeapon)
        {
            return 0;
        }
        if (!AppData.GetAffixesRelatedTypes(type).Contains(upgradeChoiceData.AffixesType))
        {
            return 0;
        }
        if (Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(upgradeChoiceData.AffixesType).ComputeType != computeType)
        {
            return 0;
        }
        return ExtraValue1;
    }
}
