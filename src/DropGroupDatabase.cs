/*
 * Inspector data for drop tables. Each group ties a drop source, a monster sub-branch and a chance
 * mode to a list of items with count ranges and chances. The database indexes the groups by source
 * type.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// One possible drop: its type, its inclusive-looking minimum and maximum counts as entered, and
/// its chance.
/// </summary>
[System.Serializable]
public class DropGroupItem
{
    [Header("掉落物品类型")]
    public DropType dropType;
    [Header("掉落最小数量")]
    public int dropMinNum;
    [Header("掉落最大数量")]
    public int dropMaxNum;
    [Header("掉落概率")]
    public float dropChance;
}

[System.Serializable]
public class DropGroupData
{
    [Header("掉落来源")]
    [SerializeField] private DropSourceType sourceType;
    [Header("掉落来源分支(怪物用)")]
    [SerializeField] private DropSourceSubType sourceSubType;
    [Header("掉落概率方式")]
    [SerializeField] private DropChanceType dropChanceType;
    [Header("掉落组")]
    [SerializeField] private List<DropGroupItem> dropGroupItems;
    public DropSourceType SourceType => sourceType;
    public DropSourceSubType SourceSubType => sourceSubType;
    public DropChanceType DropChanceType => dropChanceType;
    public List<DropGroupItem> DropGroupItems => dropGroupItems;
}


[CreateAssetMenu(fileName = "DropGroupDatabase", menuName = "Data/DropGroup Database")]
public class DropGroupDatabase : ScriptableObject
{
    /// <summary>
    /// Public, unlike the lists in the other databases, so callers can read or edit it directly.
    /// </summary>
    public List<DropGroupData> datas = new List<DropGroupData>();
    private Dictionary<DropSourceType, DropGroupData> cache = new Dictionary<DropSourceType, DropGroupData>();

    public int Count => datas.Count;

    public DropGroupData GetData(DropSourceType sourceType)
    {
        // The cache is keyed by source type alone, so for groups that share a source, only the
        // last one listed is returned by GetData.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].SourceType] = datas[i];
            }
        }
        return cache[sourceType];
    }
}
