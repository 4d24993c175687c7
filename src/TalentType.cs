using UnityEngine;

// 天赋类型
public enum TalentType
{
    /// <summary>
    /// Normal is 0, Disable 1 and Enable 2.
    /// </summary>
    Normal,//常规类型天赋
    Disable,//禁用类型
    Enable,//启用类型
}
