using System;

[Serializable]
public enum TimedItemType
{
    /// <summary>
    /// None is 0, the default for an unset timed item.
    /// </summary>
    None,           // 默认
    EndTrigger,     // 结束触发
    PeriodicTrigger // 周期触发
}
