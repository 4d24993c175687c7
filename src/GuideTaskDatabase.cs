/*
 * Asset holding the guide task list. GetData builds an id lookup on its first call, and later
 * entries win when ids repeat.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GuideTaskDatabase", menuName = "Data/GuideTask Database")]
public class GuideTaskDatabase : ScriptableObject
{
    [SerializeField]
    private List<GuideTaskData> datas = new List<GuideTaskData>();
    private Dictionary<int, GuideTaskData> cache = new Dictionary<int, GuideTaskData>();
    public int Count => datas.Count;

    public GuideTaskData GetData(int id)
    {
        if (cache.Keys.Count == 0) for (int i = 0; i < Count; i++) cache[datas[i].id] = datas[i];
        // An id that is not in the list throws KeyNotFoundException.
        return cache[id];
    }

    public List<GuideTaskData> GetDatas()
    {
        return datas;
    }
}
