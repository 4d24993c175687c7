/*
 * Serializable guide-task configuration records edited in the Inspector. Each GuideTaskData holds
 * localized texts, the accepting NPC, a prerequisite task ID and three lists: targets to meet,
 * rewards to grant, and gifts handed out on acceptance. Rewards and gifts share the
 * GuideTaskReward shape, with a reward type and two free float parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GuideTaskTarget
{
    [Header("无确定目标填0")]
    public int id;
    public int num;
}

[Serializable]
public class GuideTaskReward
{
    [Header("无确定目标填0")]
    public int id;
    public int num;
    [Header("奖励类型")]
    public GuideTaskRewardType type;
    [Header("扩展参数")]
    public float ex1;
    [Header("扩展参数")]
    public float ex2;
}

[Serializable]
public class GuideTaskData
{
    [Header("任务ID")]
    public int id;

    [Header("任务名称")]
    public LocalizedText title;

    [Header("任务描述")]
    public LocalizedText desc;

    [Header("任务目标")]
    public LocalizedText targetDesc;

    [Header("任务类型")]
    public GuideTaskType type;

    [Header("哪个NPC接取")]
    public NpcType acceptNpcType;

    [Header("前置任务ID (无则填-1)")]
    public int preTaskId = -1;
    [Header("任务目标")]
    public List<GuideTaskTarget> targets = new List<GuideTaskTarget>();

    [Header("任务奖励")]
    public List<GuideTaskReward> rewards = new List<GuideTaskReward>();

    [Header("任务赠与(接任务给予)")]
    public List<GuideTaskReward> gifts = new List<GuideTaskReward>();
}
