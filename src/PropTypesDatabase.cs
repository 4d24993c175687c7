/*
 * Asset listing prop type entries, looked up by type through a dictionary filled on first use.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PropTypesDatabase", menuName = "Data/PropTypes Database")]
public class PropTypesDatabase : ScriptableObject
{
    [SerializeField] private List<PropTypeData> datas = new();
    private Dictionary<PropType, PropTypeData> cache = new();

    public int Count => datas.Count;

    public PropTypeData GetData(PropType type)
    {
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Type] = datas[i];
            }
        }

        // A type missing from the list throws KeyNotFoundException rather than returning null.
        return cache[type];
    }
}
