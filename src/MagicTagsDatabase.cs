/*
 * Asset listing magic tag entries, looked up by tag through a dictionary built on first use.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MagicTagsDatabase", menuName = "Data/MagicTags Database")]
public class MagicTagsDatabase : ScriptableObject
{
    [SerializeField] private List<MagicTagData> datas = new();
    private Dictionary<MagicTag, MagicTagData> cache = new();

    public int Count => datas.Count;

    public MagicTagData GetData(MagicTag type)
    {
        // The cache fills only while empty; a later duplicate tag overwrites an earlier one, and a
        // missing tag logs a warning and returns null.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Type] = datas[i];
            }
        }

        if (cache.ContainsKey(type))
            return cache[type];
        else
        {
            Debug.LogWarning($"MagicTagsDatabase: Tag '{type}' not found in database");
            return null;
        }
    }
}
