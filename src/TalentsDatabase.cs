using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One branch of the talent tree and its talents.
/// </summary>
[Serializable]
public class TalentTreeData
{
    [Header("天赋")]
    public List<TalentEffectData> effects = new List<TalentEffectData>();
}

[CreateAssetMenu(fileName = "TalentsDatabase", menuName = "Data/Talents Database")]
public class TalentsDatabase : ScriptableObject
{
    [SerializeField] private List<TalentTreeData> datas = new List<TalentTreeData>();
    Dictionary<int, TalentEffectData> cache = new Dictionary<int, TalentEffectData>();

    public List<TalentTreeData> GetDatas()
    {
        return datas;
    }

    /// <summary>
    /// Looks the talent up by id over every branch; the cache is built on the first call, a
    /// duplicate id keeps the last entry, and an unknown id gives null.
    /// </summary>
    public TalentEffectData GetTalentEffectData(int id)
    {
        if (cache.Keys.Count == 0)
        {
            foreach (var tree in datas)
            {
                foreach (var effect in tree.effects)
                {
                    cache[effect.id] = effect;
                }
            }
        }

        if (cache.ContainsKey(id))
        {
            return cache[id];
        }

        return null;
    }
}
