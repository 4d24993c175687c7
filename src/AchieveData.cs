/*
 * Serializable achievement entry pairing an achievement type with its list of conditions, both set
 * in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AchieveData
{
    [Header("成就类型")]
    [SerializeField]
    private AchieveType type;
    public AchieveType Type { get { return type; } }

    [Header("成就条件组")]
    [SerializeField]
    private List<AchieveCondition> conditions;
    public List<AchieveCondition> Conditions { get { return conditions; } }
}
