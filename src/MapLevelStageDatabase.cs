using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 关卡难度配置
/// </summary>
[CreateAssetMenu(fileName = "MapLevelStageDatabase", menuName = "Data/MapLevelStage Database")]
public class MapLevelStageDatabase : ScriptableObject
{
    public List<MapLevelStageData> datas = new List<MapLevelStageData>();
    Dictionary<int, MapLevelStageData> cache = new Dictionary<int, MapLevelStageData>();
    public int Count => datas.Count;

    /// <summary>
    /// Looks a level up by its Level; the cache is built on the first call, a duplicate level keeps
    /// the last entry, and an unknown level gives null.
    /// </summary>
    public MapLevelStageData GetData(int level)
    {
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Level] = datas[i];
            }
        }

        if (cache.ContainsKey(level))
        {
            return cache[level];
        }

        Debug.LogWarning($"MapLevelStageDatabase: level {level} not found in database");
        return null;
    }
}
