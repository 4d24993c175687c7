using System;

[Serializable]
public enum GuideTaskType
{
    /// <summary>
    /// None is 0, the default, marking a task with no target.
    /// </summary>
    None,//无目标任务
    KillMonster,//击杀怪物任务
    Synthesis,//合成任务
    Forge,//锻造任务
    AddToWishlist,//武器添加到愿望清单(需要在商店添加至愿望清单)
}
