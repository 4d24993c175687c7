using System;

/// <summary>
/// 天赋条目的效果倍率加成类型。
/// </summary>
[Serializable]
public enum TalentBonusType
{
    /// <summary>
    /// percent is 0, so an unset bonus type is percent, not none.
    /// </summary>
    percent,//百分比加成
    intager,//整数加成
    none,//无任何倍率加成
}
