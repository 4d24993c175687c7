/*
 * Stores pacing records in a ScriptableObject and finds one by a "level-difficulty" string key,
 * filling the cache from the list on the first lookup.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "MapLevelOrderDatabase", menuName = "Data/MapLevelOrder Database")]
public class MapLevelOrderDatabase : ScriptableObject
{
    public int Count => datas.Count;
    [SerializeField] List<MapLevelOrder> datas = new List<MapLevelOrder>();
    Dictionary<string, MapLevelOrder> cache = new Dictionary<string, MapLevelOrder>();

    public MapLevelOrder GetData(int level, int difficultyLevel)
    {
        var key = level + "-" + difficultyLevel;
        // Uses the same lazy fill as MapLevelDatabase: a later duplicate pair overwrites an
        // earlier one, and an absent pair throws KeyNotFoundException.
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
