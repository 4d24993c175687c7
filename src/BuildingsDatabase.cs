/*
 * An asset listing building entries, with id lookup through a dictionary built on demand and a
 * filtered list of the entries flagged for display.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "BuildingsDatabase", menuName = "Data/Building Database")]
public class BuildingsDatabase : ScriptableObject
{
    [SerializeField] private List<BuildingData> datas = new List<BuildingData>();
    private Dictionary<int, BuildingData> cache = new Dictionary<int, BuildingData>();

    public int Count => datas.Count;

    public BuildingData GetData(int id)
    {
        // The cache is built on the first lookup; an id that is not listed throws
        // KeyNotFoundException.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Id] = datas[i];
            }
        }
        return cache[id];
    }

    public List<BuildingData> GetDatas()
    {
        // Returns the backing list itself, so changes made by a caller change the asset's data.
        return datas;
    }

    public List<BuildingData> GetShowDatas()
    {
        // Builds a new list on every call.
        return datas.Where(item => item.IsShow).ToList();
    }
}
