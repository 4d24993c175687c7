using System;

/// <summary>
/// 星星效果施加的目标类型。
/// </summary>
[Serializable]
public enum StarEffectTarget
{
    /// <summary>
    /// None is 0, so an unset target is None.
    /// </summary>
    None,                               // 无特殊目标
    Weapon                              // 目标为武器        
}
