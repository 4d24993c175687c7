/*
 * Keeps a list of map events in a ScriptableObject and looks them up by integer id through a
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "MapEventDatabase", menuName = "Data/MapEvent Database")]
public class MapEventDatabase : ScriptableObject
{
    public int Count => datas.Count;
    [SerializeField] List<MapEventData> datas = new List<MapEventData>();
    Dictionary<int, MapEventData> cache = new Dictionary<int, MapEventData>();
    /// <summary>
    /// Returns null for an id that is not in the cache instead of throwing.
    /// </summary>
    public MapEventData GetData(int id)
    {
        if (cache.ContainsKey(id))
        {
            return cache[id];
        }

        return null;
    }
}
