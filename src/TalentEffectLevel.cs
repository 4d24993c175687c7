using System;
using UnityEngine;

/// <summary>
/// One level of a talent: what it costs to reach and the values its Effect class applies.
/// </summary>
[Serializable]
public class TalentEffectLevel
{
    [Header("等级（从1开始）")]
    public int level;
    [Header("升级花费")]
    public long cost;
    [Header("效果值")]
    public float value;
    [Header("额外效果值")]
    public float exValue;
}
