/*
 * Stores map level records in a ScriptableObject and finds one either by list index or by a
 * "level-difficulty" string key whose cache is built on the first keyed lookup.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MapLevelDatabase", menuName = "Data/MapLevel Database")]
public class MapLevelDatabase : ScriptableObject
{
    public int Count => datas.Count;
    [SerializeField] List<MapLevelData> datas = new List<MapLevelData>();

    public MapLevelData GetDataAt(int index)
    {
        return datas[index];
    }

    Dictionary<string, MapLevelData> cache = new Dictionary<string, MapLevelData>();

    public MapLevelData GetData(int level, int difficultyLevel)
    {
        var key = level + "-" + difficultyLevel;
        // The cache fills only while it is empty, so records added later stay unseen. A missing
        // pair makes cache[key] throw KeyNotFoundException; for example, level 2 at difficulty 1
        // needs a "2-1" record.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                var t = datas[i].Level + "-" + datas[i].DifficultyLevel;
                cache[t] = datas[i];
            }
        }

        return cache[key];
    }
}
