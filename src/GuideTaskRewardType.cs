using System;

[Serializable]
public enum GuideTaskRewardType
{
    /// <summary>
    /// None is 0, the default for an unset reward type.
    /// </summary>
    None,
    Material,//材料
    SwordHit,//武器触发
    Prop//道具
}
