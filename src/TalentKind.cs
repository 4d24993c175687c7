using System;

[Serializable]
public enum TalentKind
{
    /// <summary>
    /// Default is 0, matching an unset talent kind.
    /// </summary>
    Default,//默认天赋
    EnableType//启用关闭天赋
}
