/*
 * ScriptableObject of per-attribute advancement configs, with a lookup keyed by attribute type
 * that is built lazily.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "CharactersAdvDatabase", menuName = "Data/CharactersAdv Database")]
public class CharactersAdvDatabase : ScriptableObject
{
    [SerializeField]
    private List<CharacterAdvData> datas = new();

    public int Count
    {
        get { return datas.Count; }
    }

    /// <summary>
    /// Filled on the first GetData call; a later entry with a duplicate AffixesType overwrites an
    /// earlier one. An empty list leaves the cache empty, so it is rebuilt on every call.
    /// </summary>
    private Dictionary<WeaponAffixesType, CharacterAdvData> cache = new();
    public CharacterAdvData GetData(WeaponAffixesType affixesType)
    {
        if (cache.Keys.Count == 0)
        {
            for (int index = 0; index < Count; index++)
            {
                cache[datas[index].AffixesType] = datas[index];
            }
        }

        if (cache.ContainsKey(affixesType))
        {
            return cache[affixesType];
        }
        return null;
    }

    public List<CharacterAdvData> GetDatas()
    {
        return datas;
    }
}
