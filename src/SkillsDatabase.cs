using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SkillsDatabase", menuName = "Data/Skills Database")]
public class SkillsDatabase : ScriptableObject
{
    [SerializeField] private List<SkillData> datas = new List<SkillData>();
    Dictionary<int, SkillData> cache = new Dictionary<int, SkillData>();
    public int Count => datas.Count;

    /// <summary>
    /// The cache is built once on first call. An unknown id throws, and a duplicate id keeps the
    /// last entry. Recipe forges pass a random number below Count, so skill ids run from 0.
    /// </summary>
    public SkillData GetData(int id)
    {
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Id] = datas[i];
            }
        }
        return cache[id];
    }
}
