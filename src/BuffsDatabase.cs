/*
 * A ScriptableObject asset listing buff settings, looked up by type through a dictionary that is
 * built on the first call.
 */
using System.Collections.Generic;
using UnityEngine;
using static BuildingsDatabase;

[CreateAssetMenu(fileName = "BuffsDatabase", menuName = "Data/Buffs Database")]
public class BuffsDatabase : ScriptableObject
{
    [SerializeField] private List<BuffData> datas = new List<BuffData>();
    private Dictionary<BuffType,BuffData> cache = new Dictionary<BuffType,BuffData>();

    public int Count => datas.Count;

    public BuffData GetData(BuffType type)
    {
        // The cache is filled once, when it is empty; a later entry of the same type overwrites an
        // earlier one, and an absent type throws KeyNotFoundException.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Type] = datas[i];
            }
        }
        return cache[type];
    }
}
